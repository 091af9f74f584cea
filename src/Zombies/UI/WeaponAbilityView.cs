/*
 * Offers a free power-up in exchange for a rewarded video. InitReward takes over the shared video
 * callbacks, shows the disabled sprite and requests a video. A loaded video marks the view ready
 * and switches to the active sprite. A click while ready shows the loading view and plays the
 * video. The reward sets FreePowerupIsAvailable on the application manager. Closing without a
 * reward hides the loading view and requests a new video.
 */
using System;
using Zombies.Application;
using Common.Advertisement;
using Common.GUI;
using UnityEngine;

namespace Zombies.UI
{
    public sealed class WeaponAbilityView : BaseViewer
    {
        [SerializeField]
        private UnityEngine.UI.Image abilityIcon;
        [SerializeField]
        private Sprite activeSprite;
        [SerializeField]
        private Sprite disableSprite;

        private bool isRewarded;
        private bool isReady;

        protected override void Awake()
        {
            base.Awake();

            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                // Each new view starts with the free power-up unavailable until a video is watched
                // through it.
                Container.ContainerManager.Get<ApplicationManager>().FreePowerupIsAvailable = false;
            }
        }
        private void OnEnable()
        {
            InitReward();
        }

        public void OnPointerClick()
        {
            // Clicks are ignored until OnLoaded has fired for the current request.
            if (!isReady)
            {
                return;
            }
            if (Container.ContainerManager.Contains<SceneLoadingView>())
            {
                Container.ContainerManager.Get<SceneLoadingView>().Show(null);
            }
            RewardedVideoHolder.Show();
        }

        private void OnAdClosed()
        {
            if (isRewarded)
            {
                return;
            }
            // Hides the loading view that OnPointerClick showed, then starts a new request.
            if (Container.ContainerManager.Contains<SceneLoadingView>())
            {
                Container.ContainerManager.Get<SceneLoadingView>().Hide();
            }
            InitReward();
        }

        private void InitReward()
        {
            isReady = false;
            isRewarded = false;
            abilityIcon.sprite = disableSprite;
            // Reset runs before the callbacks are assigned because RewardedVideoHolder is static
            // and the revive window binds to it too.
            RewardedVideoHolder.Reset();
            RewardedVideoHolder.OnFailed = () => 
                {
                    isReady = false;
                    abilityIcon.sprite = disableSprite;
                };
            RewardedVideoHolder.OnLoaded = () =>
                {
                    isReady = true;
                    abilityIcon.sprite = activeSprite;
                };
            RewardedVideoHolder.OnRewarded = OnVideoWatched;
            RewardedVideoHolder.OnClose = OnAdClosed;
            RewardedVideoHolder.RequestVideo();
        }

        private void OnVideoWatched()
        {
            // Kept until the next video is requested, so closing this one requests none.
            isRewarded = true;
            isReady = false;
            abilityIcon.sprite = disableSprite;
            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                Container.ContainerManager.Get<ApplicationManager>().FreePowerupIsAvailable = true;
            }
            if (Container.ContainerManager.Contains<SceneLoadingView>())
            {
                // Hides the loading view that was shown when the video started.
                Container.ContainerManager.Get<SceneLoadingView>().Hide();
            }
        }
    }
}
