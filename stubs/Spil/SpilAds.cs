// Stand-in for the Spil SDK (ads service): banner, interstitial and rewarded video; a request fills on the next step, a shown interstitial or rewarded video ends on the next step.
using System;
using SpilGames.Unity.Base.SDK;
using UnityEngine;

namespace SpilGames.Unity.Base.SDK
{
    public enum enumAdType
    {
        RewardVideo,
        Interstitial,
        Banner
    }

    public class SpilAdFinishedResponse
    {
        /// <summary>"rewardVideo" or "interstitial".</summary>
        public string type;
        /// <summary>"close" after a watched ad, "dismiss" when closed early.</summary>
        public string reason;
    }
}

namespace SpilGames.Unity
{
    public partial class SpilInstance
    {
        public event Action<enumAdType> OnAdAvailable;
        public event Action<enumAdType> OnAdNotAvailable;
        public event Action<SpilAdFinishedResponse> OnAdFinished;

        /// <summary>Stand-in only: false makes every rewarded video request answer OnAdNotAvailable.</summary>
        public bool RewardedVideoAvailable { get; set; } = true;
        /// <summary>Stand-in only: false makes a shown rewarded video close early, without its reward.</summary>
        public bool RewardedVideoWatched { get; set; } = true;
        /// <summary>Stand-in only: whether a banner is on screen.</summary>
        public bool BannerVisible { get; private set; }

        public void RequestRewardVideo(string location = null, string rewardType = null) =>
            EngineLoop.RunNextStep(() =>
            {
                if (RewardedVideoAvailable)
                {
                    OnAdAvailable?.Invoke(enumAdType.RewardVideo);
                }
                else
                {
                    OnAdNotAvailable?.Invoke(enumAdType.RewardVideo);
                }
            });

        public void PlayVideo(string location = null, string rewardType = null) =>
            Finish("rewardVideo", RewardedVideoWatched ? "close" : "dismiss");

        public void RequestInterstitial() => EngineLoop.RunNextStep(() => OnAdAvailable?.Invoke(enumAdType.Interstitial));

        public void ShowInterstitial() => Finish("interstitial", "close");

        public void RequestBannerAd() => EngineLoop.RunNextStep(() => OnAdAvailable?.Invoke(enumAdType.Banner));

        public void ShowBannerAd()
        {
            Debug.Log("Spil: showing banner");
            BannerVisible = true;
        }

        public void HideBannerAd() => BannerVisible = false;

        private void Finish(string type, string reason)
        {
            Debug.Log("Spil: showing " + type);
            EngineLoop.RunNextStep(() => OnAdFinished?.Invoke(new SpilAdFinishedResponse { type = type, reason = reason }));
        }
    }
}
