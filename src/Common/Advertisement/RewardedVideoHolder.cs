using System;
using SpilGames.Unity;
using SpilGames.Unity.Base.SDK;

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

        /// <summary>
        /// True from the video's load until it is shown.
        /// </summary>
        public static bool IsReady { get; private set; }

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
            Spil.Instance.RequestRewardVideo();
        }

        public static void Show()
        {
            Listen();
            IsReady = false;
            Spil.Instance.PlayVideo();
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

        private static void OnAvailable(enumAdType adType)
        {
            if (adType == enumAdType.RewardVideo)
            {
                IsReady = true;
                OnLoaded?.Invoke();
            }
        }

        private static void OnNotAvailable(enumAdType adType)
        {
            if (adType == enumAdType.RewardVideo)
            {
                IsReady = false;
                OnFailed?.Invoke();
            }
        }

        private static void OnFinished(SpilAdFinishedResponse response)
        {
            if (response.type != "rewardVideo")
            {
                return;
            }

            if (response.reason == "close")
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
