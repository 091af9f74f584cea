using System;
using UniRx;
using UnityEngine;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение всплывающего диалогового окна, специфичного для ОС
    /// </summary>
    public sealed class NativeWindowView : MonoBehaviour
    {
        [SerializeField]
        private PopupView nativePopup = null;

        private int clicksCounter;
        private float timer;

        private const float COOLDOWN = 1.0f;

        /// <summary>
        /// Действие, выполняемое при нажатии на кнопку Back
        /// </summary>
        public static System.Action OnBackButtonClicked { get; set; }

        private static Action defaultAction;

        /// <summary>
        /// Действия, выполняемые при пробуждении
        /// </summary>
        private void Awake()
        {
            // Kept across scene loads so the back key is handled in every scene.
            DontDestroyOnLoad(gameObject);
            // Shows the exit dialog a frame later on unscaled time, so it also works while time is
            // paused.
            defaultAction = () =>
            {
                Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(Time.unscaledDeltaTime), _ =>
                {
                    nativePopup.OnDialogPopUp(UnityEngine.Application.productName, $@"Exit {UnityEngine.Application.productName}?");
                });
            };
        }

        /// <summary>
        /// Обработка событий в кадре
        /// </summary>
        void Update()
        {
            // After a press, further presses are ignored for COOLDOWN seconds of unscaled time.
            if (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                return;
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // A set handler replaces the exit dialog; it is static, so it stays set across
                // scenes until cleared.
                if (OnBackButtonClicked != null)
                {
                    OnBackButtonClicked();
                }
                else
                {
                    defaultAction();
                }

                timer = COOLDOWN;
            }    
        }
    }
}
