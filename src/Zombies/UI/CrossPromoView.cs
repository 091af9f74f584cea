/*
 * Plays a looping promo video with its caption and opens the promoted store link on click. Banner
 * choice, loop count and the resolved video URL are static, so they survive the view being
 * disabled or recreated. After SwitchBannerEachX loops, the next promo flagged Show is chosen and
 * loaded.
 */
using Analytic;
using Common.General;
using Container;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Zombies.Application;

namespace Zombies.UI
{
	public sealed class CrossPromoView : Common.GUI.BaseViewer
	{
		[SerializeField]
		private VideoPlayer videoPlayer;
		[SerializeField]
		private Text displayText;

		private VideoLoader videoLoader;
		private static CrossPromoData currentData;
		private static int loopCount;
		private static string currentUrl;
		/// <summary>
		/// A value of -1 means no banner is chosen yet or the last load failed, so the next
		/// OnEnable picks one.
		/// </summary>
		private static int currentIndex = -1;

		private const string DISPLAY_TEXT_KEY = "displayName";
		private const string LINK_KEY = "link";

		private void OnEnable()
		{
			// Removing the handler first keeps a single subscription across repeated enables.
			videoPlayer.loopPointReached -= OnLoopPointReached;
			videoPlayer.loopPointReached += OnLoopPointReached;
			if (currentIndex < 0)
			{
				SwitchBanner();
			}

			if (currentData != null)
				Show();
		}

		protected override void OnDestroy()
		{
			videoPlayer.Stop();
			videoPlayer.loopPointReached -= OnLoopPointReached;
			videoLoader?.Dispose();
			base.OnDestroy();
		}

		public override void Show()
		{
			// Any loader still running for a previous banner is disposed before the new load
			// starts.
			videoLoader?.Dispose();
			videoLoader = new VideoLoader();

			videoLoader.Load(currentData.VideoURL, (url) =>
			{
				loopCount = 0;
				currentUrl = url;

				if (currentData != null && !string.IsNullOrEmpty(currentData.VideoURL))
				{
					displayText.text = currentData.DisplayText;
					videoPlayer.url = currentUrl;
					videoPlayer.Play();
					base.Show();
				}

			}, () => currentIndex = -1);
		}

		public void OnPlayButtonClicked()
		{
			if (currentData != null)
			{
				UnityEngine.Application.OpenURL(currentData.PlayStoreURL);
				AnalyticsSender.LogEvent(AnalyticsEvents.CrosspromoClicked.ToString(), DISPLAY_TEXT_KEY, currentData.DisplayText, LINK_KEY, currentData.PlayStoreURL);
			}
		}

		private void OnLoopPointReached(VideoPlayer videoPlayer)
		{
			loopCount++;

			if (ContainerManager.Contains<ApplicationManager>() && ContainerManager.Get<ApplicationManager>().GlobalSettings.SwitchBannerEachX <= loopCount)
			{
				SwitchBanner();
				Show();
			}

			// Restarts the last loaded URL. After a switch, the old video keeps playing until the
			// new video's load callback replaces it.
			videoPlayer.url = currentUrl;
			videoPlayer.Play();
		}

		private void SwitchBanner()
		{
			if (ContainerManager.Contains<ApplicationManager>())
			{
				var crossPromos = ContainerManager.Get<ApplicationManager>().GlobalSettings.CrossPromoList;

				if (crossPromos.Any(c => c.Show))
				{
					currentIndex++;
					var shownPromos = crossPromos.Where(c => c.Show).ToList();

					// Wraps to the first visible promo after the last one.
					if (currentIndex >= shownPromos.Count)
						currentIndex = 0;

					currentData = shownPromos[currentIndex];
					loopCount = 0;
				}
			}
		}
	}
}
