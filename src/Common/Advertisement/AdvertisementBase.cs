using System;
using SpilGames.Unity;

namespace Common.Advertisement
{
    /// <summary>
    /// One Spil ad (banner or interstitial). Callbacks are replaced by whoever shows the ad.
    /// </summary>
    public sealed class AdvertisementBase
    {
        private readonly string adType;
        private bool showOnLoad;

        public Action OnAdLoaded;
        public Action OnAdFailedToLoad;
        public Action OnAdClosed;

        public AdvertisementBase(string adType)
        {
            this.adType = adType;
        }

        public void RequestAd()
        {
            StopListening();
            Spil.Instance.OnAdAvailable += OnAvailable;
            Spil.Instance.OnAdNotAvailable += OnNotAvailable;
            Spil.Instance.RequestAd(adType);
        }

        /// <summary>
        /// An ad that has not loaded yet is requested and shown once it loads.
        /// </summary>
        public void Show()
        {
            if (!Spil.Instance.IsAdAvailable(adType))
            {
                showOnLoad = true;
                RequestAd();
                return;
            }

            if (adType != SpilInstance.BannerAd)
            {
                Spil.Instance.OnAdFinished -= OnFinished;
                Spil.Instance.OnAdFinished += OnFinished;
            }
            Spil.Instance.PlayAd(adType);
        }

        /// <summary>
        /// Also drops a pending request, so an ad hidden before it loads never shows.
        /// </summary>
        public void Hide()
        {
            showOnLoad = false;
            StopListening();
            if (adType == SpilInstance.BannerAd)
            {
                Spil.Instance.HideBanner();
            }
        }

        private void StopListening()
        {
            Spil.Instance.OnAdAvailable -= OnAvailable;
            Spil.Instance.OnAdNotAvailable -= OnNotAvailable;
        }

        private void OnAvailable(string type)
        {
            if (type != adType) return;

            StopListening();
            OnAdLoaded?.Invoke();
            if (showOnLoad)
            {
                showOnLoad = false;
                Show();
            }
        }

        private void OnNotAvailable(string type)
        {
            if (type != adType) return;

            StopListening();
            showOnLoad = false;
            OnAdFailedToLoad?.Invoke();
        }

        private void OnFinished(string type, bool rewarded)
        {
            if (type != adType) return;

            Spil.Instance.OnAdFinished -= OnFinished;
            OnAdClosed?.Invoke();
        }
    }
}
