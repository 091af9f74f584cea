/*
 * StartWork starts a self-rescheduling ambient clip loop. With an ApplicationManager, it also
 * fades the music in and keeps both volumes matched to the music and sounds settings. FinishWork
 * and OnDisable stop the loop and the settings watch, and FinishWork also fades the music out. The
 * inspector volumes, captured in StartWork, serve as the full volumes that the settings scale by
 * zero or one.
 */
using Common.Extensions;
using DG.Tweening;
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using Zombies.Application;
namespace Level
{
    /// <summary>
    /// Plays random ambient clips at random intervals and fades the level music in and out,
    /// following the music and sounds settings.
    /// </summary>
    public sealed class LevelSounds : MonoBehaviour
    {
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField]
        private AudioSource backgroundMusic;
        [SerializeField]
        private AudioClip[] clips;
        [SerializeField]
        private float minDelay;
        [SerializeField]
        private float maxDelay;
        /// <summary>
        /// Holds only the latest scheduled clip, since each ApplyRandomSound call replaces it.
        /// Disposing it stops the chain.
        /// </summary>
        private IDisposable randomSoundsDisposable;
        private IDisposable musicVolumeDisposable;
        private float startMusicVolume;
        private float startSoundsVolume;
        private const float FADE_DURATION = 1f;
        public void StartWork()
        {
            if (randomSoundsDisposable != null)
            {
                randomSoundsDisposable.Dispose();
            }

            ApplyRandomSound();

            // Captured before muting; these are the full volumes that OnMusicVolumeChanged and the
            // fade-in scale.
            startMusicVolume = backgroundMusic.volume;
            startSoundsVolume = audioSource.volume;
            backgroundMusic.volume = 0f;
            backgroundMusic.Play();

            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                // Watches the music and sounds settings each frame so a toggle during the level
                // takes effect at once.
                musicVolumeDisposable = Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings
                    .ObserveEveryValueChanged(x => (x.IsMusicOn, x.IsSoundsOn))
                    .Subscribe(_ => OnMusicVolumeChanged());
                OnMusicVolumeChanged();
                // The settings set the full volume above; the music fades in from silence.
                backgroundMusic.volume = 0f;
                // SetUpdate(true) lets the fade run regardless of Time.timeScale, so it still
                // progresses while the game is frozen.
                backgroundMusic.DOFade(startMusicVolume * (Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsMusicOn ? 1f : 0f), FADE_DURATION).SetUpdate(true);
                audioSource.volume = startSoundsVolume * (Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsSoundsOn ? 1f : 0f);

            }
        }

        public void FinishWork()
        {
            if (randomSoundsDisposable != null)
            {
                randomSoundsDisposable.Dispose();
            }
            if (musicVolumeDisposable != null)
            {
                musicVolumeDisposable.Dispose();
            }

            // The fade-out runs even without an ApplicationManager, in which case the volume watch
            // was never created.
            backgroundMusic.DOFade(0f, FADE_DURATION).SetUpdate(true);
        }

        private void OnDisable()
        {
            if (randomSoundsDisposable != null)
            {
                randomSoundsDisposable.Dispose();
            }

            if (musicVolumeDisposable != null)
            {
                musicVolumeDisposable.Dispose();
            }
        }

        /// <summary>
        /// Plays a random clip now, then schedules itself again after a random delay between
        /// minDelay and maxDelay seconds.
        /// </summary>
        private void ApplyRandomSound()
        {
            audioSource.clip = clips.Random();
            audioSource.Play();
            float delay = UnityEngine.Random.Range(minDelay, maxDelay);
            randomSoundsDisposable = Scheduler.Schedule(Scheduler.MainThread, Scheduler.MainThread.Now.AddSeconds(delay), ApplyRandomSound);
        }

        /// <summary>
        /// The settings act as on/off switches. For example, a start volume of 0.6 stays 0.6 when
        /// the setting is on and becomes 0 when it is off.
        /// </summary>
        private void OnMusicVolumeChanged()
        {
            backgroundMusic.volume = startMusicVolume * (Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsMusicOn ? 1f : 0f);
            audioSource.volume = startSoundsVolume * (Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsSoundsOn ? 1f : 0f);
        }
    }
}
