using System;
using SpilGames.Unity;

namespace Common.Advertisement
{
    /// <summary>
    /// The one rewarded video on Spil, shared by every screen that offers it; each sets its own
    /// callbacks after Reset.
    /// </summary>
    public static class RewardedVideoHolder
    {
        public static Action OnLoaded;
        public static Action OnFailed;
        public static Action OnRewarded;
        /// <summary>
        /// Raised only when the video is closed without its reward.
        /// </summary>
        public static Action OnClose;

        public static bool IsReady => Spil.Instance.IsAdAvailable(SpilInstance.RewardedVideoAd);

        public static void Reset()
        {
            OnLoaded = null;
            OnFailed = null;
            OnRewarded = null;
            OnClose = null;
        }

        public static void RequestVideo()
        {
            Listen();
            Spil.Instance.RequestAd(SpilInstance.RewardedVideoAd);
        }

        public static void Show()
        {
            Listen();
            Spil.Instance.PlayAd(SpilInstance.RewardedVideoAd);
        }

        // Spil.Instance may be a new one, so listeners are set again on every call, once each.
        private static void Listen()
        {
            Spil.Instance.OnAdAvailable -= OnAvailable;
            Spil.Instance.OnAdAvailable += OnAvailable;
            Spil.Instance.OnAdNotAvailable -= OnNotAvailable;
            Spil.Instance.OnAdNotAvailable += OnNotAvailable;
            Spil.Instance.OnAdFinished -= OnFinished;
            Spil.Instance.OnAdFinished += OnFinished;
        }

        private static void OnAvailable(string adType)
        {
            if (adType == SpilInstance.RewardedVideoAd) OnLoaded?.Invoke();
        }

        private static void OnNotAvailable(string adType)
        {
            if (adType == SpilInstance.RewardedVideoAd) OnFailed?.Invoke();
        }

        private static void OnFinished(string adType, bool rewarded)
        {
            if (adType != SpilInstance.RewardedVideoAd) return;

            if (rewarded)
            {
                OnRewarded?.Invoke();
            }
            else
            {
                OnClose?.Invoke();
            }
        }
    }
}
