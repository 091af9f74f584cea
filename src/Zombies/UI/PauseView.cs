using DG.Tweening;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение меню паузы
    /// </summary>
    public sealed class PauseView : MonoBehaviour
    {
        [SerializeField]
        private GameObject objectsToHide = null;
        [SerializeField]
        private DOTweenAnimation tweenAnimation = null;
        [SerializeField]
        private List<Text> textSequence = null;
        [SerializeField]
        private float unpauseTime;

        public event Action<bool> PauseStateChanged = delegate { };

        private bool isPaused;
        private float soundsVolume;
        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Действия, выполняемые при уничтожении
        /// </summary>
        private void OnDestroy()
        {
            // Dispose also empties the set, so Clear here has nothing left to remove.
            disposables.Dispose();
            disposables.Clear();
        }

        /// <summary>
        /// Действия, выполняемые при смене состояния окна
        /// </summary>
        /// <param name="hasFocus"></param>
        public void OnApplicationFocus(bool hasFocus)
        {
            // Saves the listener volume before the resume countdown mutes it; while it is muted,
            // the volume saved before is kept.
            if (AudioListener.volume > 0)
            {
                soundsVolume = AudioListener.volume;
            }
            isPaused = !hasFocus;

            // Drops any earlier subscriptions so repeated focus changes never stack them.
            disposables.Dispose();
            disposables.Clear();
            // Number texts start at zero scale so the countdown animation grows them in.
            textSequence.ForEach(t => 
            {
                t.gameObject.SetActive(true);
                t.transform.localScale = Vector3.zero;
            });
            objectsToHide.SetActive(false);
            // On regaining focus the sound is muted and the countdown animation restarts;
            // OnAnimationComplete then reports the unpause.
            if (!isPaused)
            {
                AudioListener.volume = 0;
                objectsToHide.SetActive(true);
                tweenAnimation.DORestart();
            }
            else
            {
                PauseStateChanged(true);
            }
        }

        /// <summary>
        /// Действия, выполняемые при завершении анимации
        /// </summary>
        public void OnAnimationComplete()
        {
            objectsToHide.SetActive(false);
            // Restores the volume saved when focus came back.
            AudioListener.volume = soundsVolume;
            PauseStateChanged(false);
        }
    }
}
