using System;
using System.Collections.Generic;
using Container;
using SpilGames.Unity.Base.SDK;
using UnityEngine;
using Zombies.Application;

namespace Common.Advertisement
{
    /// <summary>
    /// Hands out the ad for each place while ads are available and keeps the reward coefficient
    /// counter of the finish screen.
    /// </summary>
    public sealed class AdvertisementManager : IContainerItem
    {
        /// <summary>
        /// Finish screens counted before the reward coefficient is at its maximum.
        /// </summary>
        private const int MAX_COEFFICIENT_COUNTER = 3;

        private readonly Dictionary<AdvertisementPlaces, AdvertisementBase> advertisements = new Dictionary<AdvertisementPlaces, AdvertisementBase>();
        private int coefficientCounter;
        // No interstitial has been shown yet, so the first one is never held back.
        private float lastInterstitialTime = float.NegativeInfinity;

        public bool IsAvailable { get; set; } = true;

        public bool IsMaxCoefficient => coefficientCounter >= MAX_COEFFICIENT_COUNTER;

        public void IncreaseCoefficientCounter() => coefficientCounter++;

        public void ResetCoefficientCounter() => coefficientCounter = 0;

        public void OnInterstitialShown() => lastInterstitialTime = Time.realtimeSinceStartup;

        /// <summary>
        /// Null while ads are unavailable, and for an interstitial until GlobalSettings.InterstitialsTimer
        /// seconds have passed since the last one.
        /// </summary>
        public AdvertisementBase GetAdvertisement(AdvertisementPlaces place)
        {
            if (!IsAvailable)
            {
                return null;
            }

            if (place == AdvertisementPlaces.Every3rdDeath &&
                Time.realtimeSinceStartup - lastInterstitialTime < ContainerManager.Get<ApplicationManager>().GlobalSettings.InterstitialsTimer)
            {
                return null;
            }

            if (!advertisements.TryGetValue(place, out var advertisement))
            {
                advertisement = new AdvertisementBase(place == AdvertisementPlaces.DefaultBanner ? enumAdType.Banner : enumAdType.Interstitial);
                advertisements.Add(place, advertisement);
            }
            return advertisement;
        }

        public void HideAll()
        {
            foreach (var advertisement in advertisements.Values)
            {
                advertisement.Hide();
            }
        }

        #region IContainerItem implementation

        public Type ItemType => typeof(AdvertisementManager);

        public void Dispose()
        {
        }

        #endregion
    }
}
