/*
 * Drives one ad type through the ad SDK's shared instance. RequestAd subscribes to the
 * availability events and asks for a banner or an interstitial. The availability handlers
 * unsubscribe again and either mark the ad loaded or report the failure. Show displays a loaded
 * ad, or sets showOnLoad and requests one. Because the SDK events carry the ad type, each handler
 * ignores answers meant for the other type.
 */
using System;
using SpilGames.Unity;
using SpilGames.Unity.Base.SDK;

namespace Common.Advertisement
{
    /// <summary>
    /// One Spil ad (banner or interstitial). Callbacks are replaced by whoever shows the ad.
    /// </summary>
    public sealed class AdvertisementBase
    {
        private readonly enumAdType adType;
        /// <summary>
        /// Set only in OnAvailable. Showing an interstitial clears it, but a banner keeps it true,
        /// so later Show calls on a banner display it at once.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Set when Show finds nothing loaded. OnAvailable consumes it; a failed load and Hide
        /// clear it.
        /// </summary>
        private bool showOnLoad;

        /// <summary>
        /// These are plain fields, so assigning with = drops any handler set earlier.
        /// </summary>
        public Action OnAdLoaded;
        public Action OnAdFailedToLoad;
        public Action OnAdClosed;

        public AdvertisementBase(enumAdType adType)
        {
            this.adType = adType;
        }

        public void RequestAd()
        {
            // Unsubscribing first keeps a repeated request from attaching the handlers twice;
            // removing a handler that was never added does nothing.
            StopListening();
            Spil.Instance.OnAdAvailable += OnAvailable;
            Spil.Instance.OnAdNotAvailable += OnNotAvailable;
            if (adType == enumAdType.Banner)
            {
                Spil.Instance.RequestBannerAd();
            }
            else
            {
                Spil.Instance.RequestInterstitial();
            }
        }

        /// <summary>
        /// An ad that has not loaded yet is requested and shown once it loads.
        /// </summary>
        public void Show()
        {
            if (!isLoaded)
            {
                showOnLoad = true;
                RequestAd();
                return;
            }

            if (adType == enumAdType.Banner)
            {
                Spil.Instance.ShowBannerAd();
                return;
            }

            // An interstitial plays once per load.
            isLoaded = false;
            // Removing before adding leaves exactly one OnFinished subscription, however often an
            // interstitial is shown.
            Spil.Instance.OnAdFinished -= OnFinished;
            Spil.Instance.OnAdFinished += OnFinished;
            Spil.Instance.ShowInterstitial();
        }

        /// <summary>
        /// Also drops a pending request, so an ad hidden before it loads never shows.
        /// </summary>
        public void Hide()
        {
            showOnLoad = false;
            StopListening();
            // Only banners are hidden here; an interstitial that is already playing is left alone.
            if (adType == enumAdType.Banner)
            {
                Spil.Instance.HideBannerAd();
            }
        }

        private void StopListening()
        {
            Spil.Instance.OnAdAvailable -= OnAvailable;
            Spil.Instance.OnAdNotAvailable -= OnNotAvailable;
        }

        private void OnAvailable(enumAdType type)
        {
            if (type != adType)
            {
                return;
            }

            isLoaded = true;
            StopListening();
            OnAdLoaded?.Invoke();
            // The flag is cleared before calling Show, so a later load does not show the ad again.
            // isLoaded is now true, so Show displays the ad instead of requesting another.
            if (showOnLoad)
            {
                showOnLoad = false;
                Show();
            }
        }

        private void OnNotAvailable(enumAdType type)
        {
            if (type != adType)
            {
                return;
            }

            StopListening();
            showOnLoad = false;
            OnAdFailedToLoad?.Invoke();
        }

        private void OnFinished(SpilAdFinishedResponse response)
        {
            // Finish events for other ad kinds are ignored, and the subscription stays in place
            // for the interstitial's own finish event.
            if (response.type != "interstitial")
            {
                return;
            }

            Spil.Instance.OnAdFinished -= OnFinished;
            OnAdClosed?.Invoke();
        }
    }
}
