/*
 * Drives the end-of-level results screen. Show prepares the rewarded-video multiplier offer (x2,
 * or x4 once the ad manager reports its maximum coefficient) and may request a bottom banner. It
 * also caches unfinished-level progress to PlayerPrefs for LevelProgressView and routes the native
 * back button to the lobby action. After the show animations, the four totals count up one after
 * another through chained per-frame subscriptions that share one disposable field. Both exit
 * actions load the main menu; the lobby action may first show an interstitial after every few
 * failed levels.
 */
namespace Zombies.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    using UniRx;

    using DG.Tweening;

    using Common.Advertisement;
    using Common.GUI;
    using Common.Serialization;

    using Zombies.Application;
    using Zombies.Application.Services;

    using Analytic;

    using Container;

    /// <summary>
    /// Represents gui representation of level finish.
    /// </summary>
    public sealed class LevelFinishView : BaseTargetViewer<LevelFinishView.LevelFinishViewData>
    {
        [SerializeField]
        private Text killedZombiesAmount;

        [SerializeField]
        private Text collectedBucksAmount;

        [SerializeField]
        private Text distanceCoveredAmount;

        [SerializeField]
        private Text totalAmount;

        [SerializeField]
        private Text progress;

        [SerializeField]
        private Button lobbyButton;

        [SerializeField]
        private Button freeBucksButton;

        [SerializeField]
        private Text freeBucksButtonText;

        [SerializeField]
        private Text freeBucksAmount;

        [SerializeField]
        private float amountIncreaseDuration;

        [SerializeField]
        private float lobbyButtonScaleSpeed;

        [SerializeField]
        private PauseView pauseView;

        /// <summary>
        /// Holds the count-up subscription that is running now; each new count replaces it, and
        /// Hide and OnDestroy dispose whichever is current.
        /// </summary>
        private System.IDisposable disposable;

        /// <summary>
        /// Banner requested in Show when allowed, kept so Hide can take it down.
        /// </summary>
        private AdvertisementBase bottomMenuBanner;

        #region INSTANCE API

        /// <summary>
        /// Unity's OnDestroy callback.
        /// Calls when the scene was been destroying.
        /// </summary>
        protected override void OnDestroy()
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
            // Show points NativeWindowView's static back-button callback at this view, so it is
            // cleared here to keep it from outliving the view.
            NativeWindowView.OnBackButtonClicked = null;
            // A video still loading must not reach this screen's button once it is gone.
            RewardedVideoHolder.OnLoaded = null;
            RewardedVideoHolder.OnFailed = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Shows view with target's data.
        /// </summary>
        /// <param name="target">Target's data.</param>
        public override void Show(LevelFinishViewData target)
        {
            base.Show(target);
            // The button stays hidden until a rewarded video is known to be ready.
            freeBucksButton.gameObject.SetActive(false);
            if (ContainerManager.Contains<AdvertisementManager>())
            {
                // The counter is advanced on every results screen before IsMaxCoefficient is read,
                // so the labels reflect the multiplier this showing offers.
                ContainerManager.Get<AdvertisementManager>().IncreaseCoefficientCounter();
                freeBucksButtonText.text = string.Format("X{0}", !ContainerManager.Get<AdvertisementManager>().IsMaxCoefficient ? "2" : "4");
                // Shows the full multiplied total: a total of 150 becomes "$300" at x2 or "$600"
                // at x4.
                freeBucksAmount.text = string.Format("${0}", !ContainerManager.Get<AdvertisementManager>().IsMaxCoefficient ? Target.TotalAmount * 2 : Target.TotalAmount * 4);
                // The callbacks are reset and reassigned before any request, so a load or failure
                // reported later toggles this screen's button.
                RewardedVideoHolder.Reset();
                RewardedVideoHolder.OnLoaded = () =>
                {
                    freeBucksButton.gameObject.SetActive(true);
                };
                RewardedVideoHolder.OnFailed = () =>
                {
                    freeBucksButton.gameObject.SetActive(false);
                };
                // If a video is already loaded, no load event will follow, so the button is shown
                // directly.
                if (!RewardedVideoHolder.IsReady)
                {
                    RewardedVideoHolder.RequestVideo();
                }
                else
                {
                    freeBucksButton.gameObject.SetActive(true);
                }                
                if (ContainerManager.Get<AdvertisementManager>().IsAvailable &&
                    ContainerManager.Contains<ApplicationManager>() &&
                    ContainerManager.Get<ApplicationManager>().GlobalSettings.ShowLevelEndBanner)
                {
                    bottomMenuBanner = ContainerManager.Get<AdvertisementManager>().GetAdvertisement(AdvertisementPlaces.DefaultBanner);
                    if (bottomMenuBanner != null)
                    {
                        // The banner shows itself as soon as it finishes loading.
                        bottomMenuBanner.OnAdLoaded = bottomMenuBanner.Show;
                        bottomMenuBanner.RequestAd();
                    }
                }
            }

            if (pauseView != null)
            {
                pauseView.gameObject.SetActive(false);
            }
           
            // Only an unfinished run's level and percentage are stored. LevelProgressView reads
            // them back under the same key to mark where the last attempt on that level ended.
            if (!Target.LevelCompleted)
            {
                CachedProgressData cachedProgress = new CachedProgressData() { Level = Target.CurrentLevel, Progress = Target.Progress };               
                PlayerPrefs.SetString(LevelProgressView.CACHED_PROGRESS_KEY, JsonSerializer.Serialize(cachedProgress));
            }            
            // Completed levels show the word "Level" instead of a percentage; 57.9 percent
            // displays as "57%".
            progress.text = !Target.LevelCompleted ? string.Format("{0}%", (int)Target.Progress) : "Level";
            NativeWindowView.OnBackButtonClicked = OnLobbyButtonClicked;
        }

        /// <summary>
        /// Counts text up from current to targetAmount over roughly amountIncreaseDuration seconds,
        /// then calls onComplete. With a zero duration it writes the final value at once. Otherwise
        /// the per-frame step is fixed from the frame time when it is called: a target of 600 over
        /// 2 seconds at 0.02 s per frame adds 6 per frame, which takes about 100 frames.
        /// </summary>
        private void IncreaseAmount(Text text, float current, int targetAmount, System.Action onComplete)
        {
            if (amountIncreaseDuration == 0)
            {
                text.text = string.Format("${0}", CurrencyView.ToCurrencyFormat(targetAmount));
                onComplete();
                return;
            }
            var increaseStep = targetAmount * Time.deltaTime / amountIncreaseDuration;
            disposable = Observable.EveryGameObjectUpdate().Subscribe(_ => 
            {
                // The text is written before the increment, so each frame shows the previous value
                // and the last frame snaps to the exact target.
                text.text = string.Format("${0}", CurrencyView.ToCurrencyFormat((int)current));
                current += increaseStep;
                if (current >= targetAmount)
                {
                    current = targetAmount;
                    text.text = string.Format("${0}", CurrencyView.ToCurrencyFormat(targetAmount));
                    // Disposing before onComplete matters because onComplete starts the next
                    // count, which overwrites disposable with its own subscription.
                    disposable.Dispose();
                    onComplete();
                }
            });
        }

        /// <summary>
        /// Counts the zombies, collected bucks, distance and total in sequence, each starting only
        /// when the previous one reaches its target.
        /// </summary>
        public void OnShowAnimationsComplete()
        {
            IncreaseAmount(killedZombiesAmount, 0,
                           (int)Target.DestroyedZombiesAmount,
                             () => IncreaseAmount(collectedBucksAmount, 0,
                                               (int)Target.CollectedCurrencyAmount,
                                                () => IncreaseAmount(distanceCoveredAmount, 0,
                                                                  (int)Target.DistanceCoveredAmount,
                                                                   () => IncreaseAmount(totalAmount, 0, (int)Target.TotalAmount, () => { }))));

        }

        /// <summary>
        /// Hides gui viewer.
        /// </summary>
        public override void Hide()
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
            if (bottomMenuBanner != null)
            {
                bottomMenuBanner.Hide();
            }
            base.Hide();
        }

        public void OnFreeBucksButtonClicked()
        {
            freeBucksButton.gameObject.SetActive(false);
            if (ContainerManager.Contains<AdvertisementManager>())
            {
                // The multiplier is captured now, before the counter may be reset below, so the
                // reward uses the same value the button showed.
                int coefficient = !ContainerManager.Get<AdvertisementManager>().IsMaxCoefficient ? 2 : 4;
                RewardedVideoHolder.OnRewarded = () =>
                {
                    if (ContainerManager.Contains<ApplicationManager>())
                    {                        
                        // Credits only the amount above the base total: with a total of 150, x2
                        // adds 150 and x4 adds 450.
                        ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.IncreaseCurrency(Target.TotalAmount * coefficient - Target.TotalAmount);
                        ContainerManager.Get<ApplicationManager>().SavePlayerAccount();
                    }
                };
                AnalyticsSender.LogEvent(string.Format("x{0}RewardUse", coefficient), string.Empty, string.Empty);
                ScenesLoader.LoadScene(ApplicationScenes.MainMenu, true);
                RewardedVideoHolder.Show();
                // Once the x4 offer has been taken, the coefficient counter starts over.
                if (ContainerManager.Get<AdvertisementManager>().IsMaxCoefficient)
                {
                    ContainerManager.Get<AdvertisementManager>().ResetCoefficientCounter();
                }
            }
        }

        public void OnLobbyButtonClicked()
        {
            if (ContainerManager.Contains<ApplicationManager>() &&
                ContainerManager.Contains<AdvertisementManager>() &&
                ContainerManager.Get<AdvertisementManager>().IsAvailable)
            {
                var failedLevelsCount = ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.FailedLevelsCount;
                // An interstitial is due only when the failed-level count is a positive multiple
                // of DEATH_INTERSTITIAL_FREQUENCY; with a frequency of 3, counts 3, 6 and 9
                // qualify.
                if (failedLevelsCount > 0 && failedLevelsCount % ApplicationConstants.DEATH_INTERSTITIAL_FREQUENCY == 0)
                {
                    var interstitialAd = ContainerManager.Get<AdvertisementManager>().GetAdvertisement(AdvertisementPlaces.Every3rdDeath);
                    if (interstitialAd != null)
                    {
                        // Each handler clears the other, so whichever of failure or close comes
                        // first leaves no stale callback on the ad object.
                        interstitialAd.OnAdFailedToLoad = () =>
                        {
                            interstitialAd.OnAdClosed = null;
                        };
                        interstitialAd.OnAdClosed = () => 
                        {
                            interstitialAd.OnAdFailedToLoad = null;
                        };
                        ScenesLoader.LoadScene(ApplicationScenes.MainMenu, true);
                        interstitialAd.Show();
                        ContainerManager.Get<AdvertisementManager>().OnInterstitialShown();
                        return;
                    }
                }
            }
            // Reached when no interstitial is due or none is available.
            ScenesLoader.LoadScene(ApplicationScenes.MainMenu, true);
        }

        #endregion

        #region INSTANCE TYPES

        /// <summary>
        /// Represents level finish's view data.
        /// </summary>
        public sealed class LevelFinishViewData
        {
            public readonly uint CurrentLevel;

            public readonly float DestroyedZombiesAmount;

            public readonly float CollectedCurrencyAmount;

            public readonly float DistanceCoveredAmount;

            /// <summary>
            /// Reward total before any ad multiplier; both the free-bucks offer and the credited
            /// extra are computed from it.
            /// </summary>
            public readonly float TotalAmount;

            public readonly bool LevelCompleted;

            /// <summary>
            /// Completion percentage from 0 to 100, as used by the progress text and the cached
            /// progress.
            /// </summary>
            public readonly float Progress;

            public LevelFinishViewData(
                uint currentLevel,
                float destroyedZombiesAmount,
                float collectedCurrencyAmount,
                float distanceCovered,
                float totalAmount,
                bool levelCompleted,
                float progress)
            {
                CurrentLevel = currentLevel;
                DestroyedZombiesAmount = destroyedZombiesAmount;
                CollectedCurrencyAmount = collectedCurrencyAmount;
                DistanceCoveredAmount = distanceCovered;
                TotalAmount = totalAmount;
                LevelCompleted = levelCompleted;
                Progress = progress;
            }
        }

        #endregion
    }

    /// <summary>
    /// Serialized as JSON to PlayerPrefs under LevelProgressView.CACHED_PROGRESS_KEY; Progress is a
    /// percentage.
    /// </summary>
    public sealed class CachedProgressData
    {
        public uint Level;

        public float Progress;
    }
}
