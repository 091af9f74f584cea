using System;
using UniRx;
using UnityEngine;

namespace Zombies.UI
{
    /// <summary>
    /// Handles the hardware back key; with no persistent listeners a double press within the
    /// cooldown quits.
    /// </summary>
    public sealed class NativeBackButton : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.Events.UnityEvent onClick = null;

        private const float CLICK_COOLDOWN = 0.2f;

        private IDisposable updater;

        private int clicksCounter;
        private float timer;

        /// <summary>
        /// Действия, выполняемые при активации объекта
        /// </summary>
        private void OnEnable()
        {
            if (updater != null)
            {
                updater.Dispose();
            }
            // Disposes any earlier subscription first so repeated enables never poll twice per
            // frame.
            updater = Observable.EveryGameObjectUpdate().Subscribe(_ => DoUpdate());
        }

        /// <summary>
        /// Действия, выполняемые при деактивации объекта
        /// </summary>
        private void OnDisable()
        {
            if (updater != null)
            {
                updater.Dispose();
            }   
        }

        /// <summary>
        /// Действия, выполняемые при уничтожении объекта
        /// </summary>
        private void OnDestroy()
        {
            if (updater != null)
            {
                updater.Dispose();
            }  
        }

        /// <summary>
        /// Обработка нажатия на клавишу возврата (Android back button)
        /// </summary>
        private void DoUpdate()
        {
            // The timer runs only after a first press, and the count resets once CLICK_COOLDOWN
            // passes.
            if (clicksCounter > 0)
            {
                timer += Time.deltaTime;
            }

            if (timer > CLICK_COOLDOWN)
            {
                timer = 0;
                clicksCounter = 0;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                clicksCounter += 1;

                // Listeners added at runtime are not counted here, so such an event can still quit
                // on a second press.
                if (onClick.GetPersistentEventCount() == 0 && clicksCounter >= 2)
                {
                    UnityEngine.Application.Quit();
                }
                else if (onClick != null)
                {
                    onClick.Invoke();
                } 
            }
        }
    }
}
