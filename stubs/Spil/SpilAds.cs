// Stand-in for the Spil SDK (ads service): banner, interstitial and rewarded video; a request fills on the next step, a shown interstitial or rewarded video ends on the next step.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SpilGames.Unity
{
    public partial class SpilInstance
    {
        public const string BannerAd = "banner";
        public const string InterstitialAd = "interstitial";
        public const string RewardedVideoAd = "rewardVideo";

        private readonly HashSet<string> filledAds = new HashSet<string>();

        /// <summary>Raised with the ad type when a request has filled.</summary>
        public event Action<string> OnAdAvailable;
        /// <summary>Raised with the ad type when a request found no ad.</summary>
        public event Action<string> OnAdNotAvailable;
        /// <summary>Raised with the ad type and whether the reward was earned when a shown ad closes.</summary>
        public event Action<string, bool> OnAdFinished;

        /// <summary>Stand-in only: false makes every rewarded video request answer OnAdNotAvailable.</summary>
        public bool RewardedVideoAvailable { get; set; } = true;
        /// <summary>Stand-in only: false makes a shown rewarded video close without its reward.</summary>
        public bool RewardedVideoWatched { get; set; } = true;
        /// <summary>Stand-in only: whether a banner is on screen.</summary>
        public bool BannerVisible { get; private set; }

        public bool IsAdAvailable(string adType) => filledAds.Contains(adType);

        public void RequestAd(string adType)
        {
            EngineLoop.RunNextStep(() =>
            {
                if (adType == RewardedVideoAd && !RewardedVideoAvailable)
                {
                    OnAdNotAvailable?.Invoke(adType);
                    return;
                }
                filledAds.Add(adType);
                OnAdAvailable?.Invoke(adType);
            });
        }

        /// <summary>A banner shows at once and stays; an interstitial or rewarded video plays and closes on the next step.</summary>
        public void PlayAd(string adType)
        {
            Debug.Log("Spil: showing " + adType);
            if (adType == BannerAd)
            {
                BannerVisible = true;
                return;
            }
            filledAds.Remove(adType);
            var rewarded = adType == RewardedVideoAd && RewardedVideoWatched;
            EngineLoop.RunNextStep(() => OnAdFinished?.Invoke(adType, rewarded));
        }

        public void HideBanner() => BannerVisible = false;
    }
}
