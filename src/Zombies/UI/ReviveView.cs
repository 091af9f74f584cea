/*
 * Offers the player a revive in exchange for a rewarded video while a countdown runs. Show freezes
 * the game with timeScale 0 and starts a tween that fills the timer image. When the tween
 * finishes, it counts as a cancel. If no video is ready, Show cancels at once and the window never
 * appears. The revive button plays the video, and the video callbacks set in OnEnable either
 * revive the player (reward) or cancel (close). The caller passes its revive and cancel actions,
 * the level progress and the level number through ReviveViewData.
 */
using System;
using Analytic;
using Common.Advertisement;
using Common.GUI;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Level;

namespace Zombies.UI
{
    public sealed class ReviveView : BaseTargetViewer<ReviveView.ReviveViewData>
    {
        /// <summary>
        /// Default of 5 seconds, replaced in Awake by the global revive-offer setting when an
        /// application manager is registered. Show uses the copy held in fullTimer.
        /// </summary>
        [SerializeField]
        private float timerValue = 5;
        [SerializeField]
        private Text timer;
        [SerializeField]
        private PauseView pauseView;
        [SerializeField]
        private Image timerImage;
        [SerializeField]
        private Text progressText;
        [SerializeField]
        private LevelLauncher levelLauncher;
        [SerializeField]
        private AnimatedBlocks animatedBlocks;
        private DG.Tweening.Tween timerTween;
        private float fullTimer;
        private const float HIDE_DELAY = 0.2f;

        public sealed class ReviveViewData
        {
            public readonly Action ReviveButtonClicked;
            public readonly Action CancelButtonClicked;
            public readonly float Progress;
            public readonly int CurrentLevel;

            public ReviveViewData(Action reviveButtonClicked, Action cancelButtonClicked, float progress, int currentLevel)
            {
                ReviveButtonClicked = reviveButtonClicked;
                CancelButtonClicked = cancelButtonClicked;
                Progress = progress;
                CurrentLevel = currentLevel;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (Container.ContainerManager.Contains<Application.ApplicationManager>())
            {
                timerValue = Container.ContainerManager.Get<Application.ApplicationManager>().GlobalSettings.ReviveOfferTimer;
            }

            fullTimer = timerValue;
        }

        void OnEnable()
        {
            // RewardedVideoHolder's callbacks are static. Whichever view assigned them last, this
            // one or the weapon ability view, receives the video events, so they are reset and
            // bound again on every enable.
            RewardedVideoHolder.Reset();
            RewardedVideoHolder.OnRewarded = () =>
                {
                    if (Target != null)
                    {
                        if (Target.ReviveButtonClicked != null)
                        {
                            Target.ReviveButtonClicked();
                            AnalyticsSender.LogEvent(AnalyticsEvents.ReviveAccept, AnalyticsParameters.LevelNumber, Target.CurrentLevel);
                            levelLauncher.ShowLevelAds();
                        }
                    }

                    Hide();
                    if (Container.ContainerManager.Contains<SceneLoadingView>())
                    {
                        Container.ContainerManager.Get<SceneLoadingView>().Hide();
                    }
                };

            // Closing the video takes the same path as pressing cancel.
            RewardedVideoHolder.OnClose = () =>
                {
                    OnCancelButtonClicked();
                };
            RewardedVideoHolder.RequestVideo();
        }

        void OnDisable()
        {
            // Killing the tween stops it from firing OnCancelButtonClicked after the window is
            // gone.
            if (timerTween != null)
            {
                timerTween.Kill();
            }

            NativeWindowView.OnBackButtonClicked = null;
        }

        public override void Show(ReviveViewData target)
        {
            pauseView.gameObject.SetActive(false);
            timerImage.fillAmount = 0;
            // Without a ready video, the caller's cancel action runs straight away and none of the
            // window setup below happens.
            if (!RewardedVideoHolder.IsReady)
            {
                target.CancelButtonClicked();
                return;
            }
            animatedBlocks.Show();
            NativeWindowView.OnBackButtonClicked = OnCancelButtonClicked;
            // This freezes the game; the timer tween keeps running because SetUpdate(true) makes
            // it use unscaled time.
            Time.timeScale = 0;
           
            levelLauncher.HideLevelAds();
            base.Show(target);
            // Progress is truncated, not rounded. For example, 73.9 shows as "73%".
            progressText.text = string.Format("{0}%", (int)Target.Progress);
            AnalyticsSender.LogEvent(AnalyticsEvents.ReviveShow, AnalyticsParameters.LevelNumber, Target.CurrentLevel);
            // Fills the image from 0 to 1 over fullTimer seconds. With a 5-second timer, the offer
            // cancels itself 5 real seconds after it appears.
            timerTween = timerImage.DOFillAmount(1, fullTimer).OnComplete(OnCancelButtonClicked).SetUpdate(true);
        }

        public override void Hide()
        {
            if (timerTween != null)
            {
                timerTween.Kill();
            }

            pauseView.gameObject.SetActive(true);
            base.Hide();
        }

        public void OnReviveButtonClicked()
        {
            if (timerTween != null)
            {
                timerTween.Kill();
            }
            if (Container.ContainerManager.Contains<SceneLoadingView>())
            {
                Container.ContainerManager.Get<SceneLoadingView>().Show(null);
            }

            // Scaling to zero hides the window without deactivating its GameObject, so OnDisable
            // does not run and the video callbacks stay bound while the video plays.
            transform.localScale = Vector3.zero;
            RewardedVideoHolder.Show();
        }

        public void OnCancelButtonClicked()
        {
            if (timerTween != null)
            {
                timerTween.Kill();
            }

            // With no target or no cancel action, nothing runs, not even Hide.
            if (Target != null)
            {
                if (Target.CancelButtonClicked != null)
                {
                    Target.CancelButtonClicked();
                    levelLauncher.ShowLevelAds();
                    AnalyticsSender.LogEvent(AnalyticsEvents.ReviveClose, AnalyticsParameters.LevelNumber, Target.CurrentLevel);
                    // Hide runs 0.2 seconds later on the unscaled scheduler, so the delay still
                    // passes while timeScale is 0.
                    Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(HIDE_DELAY), Hide);
                }
            }
        }
    }
}
