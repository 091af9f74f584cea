/*
 * Runs the main menu. Awake first prepares the animated blocks. It then chooses between two paths:
 * an upgrade tutorial step, or the usual work of the first launch (rate-us counter, notification
 * service) followed by daily bonuses. After that it requests a bottom banner when ads are
 * available and enabled. OnEnable starts the background music from silence and fades it up, and a
 * subscription to the music setting keeps the volume in step until OnDisable disposes it and hides
 * the banner. The settings, race button and tutorial callback show or hide the banner through
 * ShowMenuAds and HideMenuAds, which do nothing while no banner is held.
 */
using Common;
using Common.Advertisement;
using Common.DailyBonus;
using Common.Tutorial;
using Container;
using DG.Tweening;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Zombies.Application;
using Zombies.Application.Services;

namespace Zombies.UI
{
    /// <summary>
    /// Класс, описывающий поведение главного меню
    /// </summary>
    public sealed class MainMenuView : MonoBehaviour
    {
        [SerializeField]
        private SettingsView settingsView = null;
        [SerializeField]
        private AudioSource backgroundMusic = null;
        [SerializeField]
        private PopupView popupView;
        [SerializeField]
        private AnimatedBlocks animatedBlocks = null;
        [SerializeField]
        private DailyBonusesView dailyBonusesView = null;

        /// <summary>
        /// Stays null when ads are unavailable, the menu banner is off in global settings, no
        /// banner is returned, or Awake returned early for the tutorial; every ad call below checks
        /// for null.
        /// </summary>
        private AdvertisementBase bottomMenuBanner;
        private IDisposable musicVolumeDisposable;
        /// <summary>
        /// Static, so it keeps its value across loads of the menu scene within one process, and the
        /// rate-us and notification block runs at most once per process.
        /// </summary>
        private static bool firstLaunch = true;
        /// <summary>
        /// Volume captured in OnEnable before muting; it is the target of the fade-in and the level
        /// restored when music is switched on.
        /// </summary>
        private float startMusicVolume;

        private const float FADE_DURATION = 0.5f;
        private const string FIRST_RUN_KEY = "HasPlayed";
        private const string LAST_APP_VERSION_KEY = "LastVersion";

        /// <summary>
        /// Действия, выполняемые при пробуждении
        /// </summary>
        private void Awake()
        {
            animatedBlocks.Prepare();
            if (ContainerManager.Contains<ApplicationManager>())
            {
                var activeCar = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar;
                if (activeCar != null)
                {
                    var userCurrency = ContainerManager.Get<ApplicationManager>().RemotePlayerAccount.Currency;
                    // The tutorial is offered when some grade of some ability costs no more than
                    // the player's currency and no ability has been upgraded yet. For example,
                    // with 500 currency, a grade priced 300 and every CurrentGradeLevel at 0, the
                    // step is created.
                    if (activeCar.Abilities.Any(a => a.GradeLevels.Any(g=> g.Price <= userCurrency)) &&
                        !activeCar.Abilities.Any(a=> a.CurrentGradeLevel > 0) &&
                        ContainerManager.Contains<TutorialManager>())
                    {
                        // Daily bonuses and ShowMenuAds move into the step's callback.
                        ContainerManager.Get<TutorialManager>().CreateTutorialStep(TutorialSteps.Upgrade, () => 
                        {
                            if (ContainerManager.Contains<DailyBonusManager>())
                            {
                                dailyBonusesView.Show();
                            }
                            ShowMenuAds();
                        });
                        // Returning here skips the rest of Awake, including the first-launch block
                        // and the banner request.
                        return;
                    }
                }

                if (firstLaunch)
                {
                    firstLaunch = false;

                    // Seeds the counter at 0 on first use; a stored -1 stops counting, and this
                    // method never writes -1 itself.
                    if (!PlayerPrefs.HasKey(ApplicationConstants.RATE_US_KEY)) PlayerPrefs.SetInt(ApplicationConstants.RATE_US_KEY, 0);

                    if (PlayerPrefs.GetInt(ApplicationConstants.RATE_US_KEY) != -1)
                    {
                        var rateUs = PlayerPrefs.GetInt(ApplicationConstants.RATE_US_KEY);
                        rateUs++;
                        PlayerPrefs.SetInt(ApplicationConstants.RATE_US_KEY, rateUs);
                        // The popup shows when the new count equals the first trigger exactly, and
                        // again at every multiple of the second trigger.
                        if (rateUs == ApplicationConstants.RATE_US_FIRST_TRIGGER || rateUs % ApplicationConstants.RATE_US_SECOND_TRIGGER == 0) popupView.OnRatePopUp();
                    }

                    var firstRun = PlayerPrefs.GetInt(FIRST_RUN_KEY, 0);
                    // A missing key defaults to the current version, so only a version that
                    // differs from the stored one forces firstRun to 0.
                    var appVersion = PlayerPrefs.GetString(LAST_APP_VERSION_KEY, UnityEngine.Application.version);
                    if (appVersion != UnityEngine.Application.version)
                    {
                        firstRun = 0;
                    }
                    // Passes true on the very first run and on the first launch after each app
                    // version change.
                    NotificationService.LaunchService(firstRun == 0);
                    // Written after the check, so the next launch sees a played flag and the
                    // current version.
                    PlayerPrefs.SetInt(FIRST_RUN_KEY, 1);
                    PlayerPrefs.SetString(LAST_APP_VERSION_KEY, UnityEngine.Application.version);
                }

                if (ContainerManager.Contains<DailyBonusManager>())
                {
                    dailyBonusesView.Show();
                }
            }

            if (ContainerManager.Contains<AdvertisementManager>() &&
                ContainerManager.Get<AdvertisementManager>().IsAvailable &&
                ContainerManager.Contains<ApplicationManager>() &&
                ContainerManager.Get<ApplicationManager>().GlobalSettings.ShowMenuBanner)
            {
                bottomMenuBanner = ContainerManager.Get<AdvertisementManager>().GetAdvertisement(AdvertisementPlaces.DefaultBanner);
                if (bottomMenuBanner != null)
                {
                    // The banner shows itself once its load finishes; the handler is set before
                    // RequestAd starts the load.
                    bottomMenuBanner.OnAdLoaded = bottomMenuBanner.Show;
                    bottomMenuBanner.RequestAd();
                }
            }
        }

        /// <summary>
        /// Действия, выполняемые при активации объекта
        /// </summary>
        private void OnEnable()
        {
            // Captured before zeroing, so it holds the level the source had when it was enabled.
            startMusicVolume = backgroundMusic.volume;
            backgroundMusic.volume = 0.0f;
            backgroundMusic.Play();

            if (ContainerManager.Contains<ApplicationManager>())
            {
                // Polls IsMusicOn each frame and calls OnMusicVolumeChanged on every change, which
                // sets the volume at once without a fade.
                musicVolumeDisposable = ContainerManager.Get<ApplicationManager>().ApplicationSettings
                    .ObserveEveryValueChanged(s => s.IsMusicOn)
                    .Subscribe(_ => OnMusicVolumeChanged());
                // The subscription set the full volume; the music fades in from silence.
                backgroundMusic.volume = 0.0f;

                // Targets startMusicVolume with music on and 0 with it off, over FADE_DURATION;
                // SetUpdate(true) runs the tween on unscaled time, so it still plays while
                // timeScale is 0.
                backgroundMusic.DOFade(startMusicVolume * (ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsMusicOn ? 1.0f : 0.0f), FADE_DURATION)
                    .SetUpdate(true);
            }
        }

        /// <summary>
        /// Действия, выполняемые при запуске
        /// </summary>
        private void Start()
        {
            if (ContainerManager.Contains<SceneLoadingView>())
            {
                ContainerManager.Get<SceneLoadingView>().Hide();
            }

            // Runs after the loading screen is hidden, so the blocks animate in view.
            animatedBlocks.Show();
        }

        /// <summary>
        /// Действия, выполняемые при деактивации объекта
        /// </summary>
        private void OnDisable()
        {
            if (musicVolumeDisposable != null)
            {
                musicVolumeDisposable.Dispose();
            }

            HideMenuAds();
        }

        /// <summary>
        /// Отображает настройки
        /// </summary>
        public void ShowSettings()
        {
            settingsView.Show();
            // The banner is hidden while settings are open and shown again by HideSettings.
            HideMenuAds();
        }

        /// <summary>
        /// Скрывает настройки
        /// </summary>
        public void HideSettings()
        {
            // Replays the menu block animation when coming back from settings.
            animatedBlocks.Show();
            settingsView.Hide();
            ShowMenuAds();
        }

        /// <summary>
        /// Действия, выполняемые при нажатии на кнопку "Приступить к гонкам"
        /// </summary>
        public void OnRaceButtonClicked()
        {
            HideMenuAds();
            // Fades the music out on unscaled time while the race is loading.
            backgroundMusic.DOFade(0.0f, FADE_DURATION).SetUpdate(true);
        }

        /// <summary>
        /// Отображает настройки приватности по GDPR
        /// </summary>
        public void ShowPrivacyPolicySettings()
        {
            SpilGames.Unity.Spil.Instance.ShowPrivacyPolicySettings();
        }

        /// <summary>
        /// Отображает баннер
        /// </summary>
        public void ShowMenuAds()
        {
            if (bottomMenuBanner != null)
            {
                bottomMenuBanner.Show();
            }
        }

        /// <summary>
        /// Скрывает баннер
        /// </summary>
        public void HideMenuAds()
        {
            if (bottomMenuBanner != null)
            {
                bottomMenuBanner.Hide();
            }
        }

        /// <summary>
        /// Действия, выполняемые при изменении громкости музыки
        /// </summary>
        private void OnMusicVolumeChanged()
        {
            if (ContainerManager.Contains<ApplicationManager>())
            {
                // Music on gives startMusicVolume, off gives 0; nothing changes if
                // ApplicationManager is no longer in the container.
                backgroundMusic.volume = startMusicVolume * (ContainerManager.Get<ApplicationManager>().ApplicationSettings.IsMusicOn ? 1.0f : 0.0f);
            }
        }
    }
}
