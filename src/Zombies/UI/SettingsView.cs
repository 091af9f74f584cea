/*
 * Settings window for toggling sound and music, showing the device id, and signing in or out of
 * the social platform. OnEnable binds to the application's settings object, or to a fresh local
 * one when no application manager exists, and then refreshes icons and buttons. Each toggle flips
 * a flag, updates its sprite and saves. Settings are saved again on disable and on destroy. The
 * back button alternates between Show and Hide. With a pause view, showing pauses the game and
 * listens for pause changes so that it can pause again.
 */
using System.Collections.Generic;
using Common.GUI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Common.Achievements;
using Zombies.Application;
using Common.FSM;
using Zombies.Application.Install.States;

namespace Zombies.UI
{
    /// <summary>
    /// Settings window.
    /// </summary>
    public sealed class SettingsView : BaseViewer
    {
        [SerializeField]
        private Button soundButton;
        [SerializeField]
        private Button musicButton;
        [SerializeField]
        private Sprite soundOnSprite;
        [SerializeField]
        private Sprite soundOffSprite;
        [SerializeField]
        private Sprite musicOnSprite;
        [SerializeField]
        private Sprite musicOffSprite;
        [SerializeField]
        private Text deviceIdText;
        [SerializeField]
        private GameObject loginButton;
        [SerializeField]
        private GameObject logoutButton;
        [SerializeField]
        private GameObject achievementsButton;
        [SerializeField]
        private PauseView pauseView;
        [SerializeField]
        private AnimatedBlocks animatedBlock;

        [SerializeField]
        private List<GameObject> iosIcons = new List<GameObject>() { };
        [SerializeField]
        private List<GameObject> androidIcons = new List<GameObject>() { };

        private ApplicationSettings applicationSettings;

        private void OnEnable()
        {
            // The platform icons are set the same way on every platform: iOS icons are hidden and
            // Android icons are shown.
            iosIcons.ForEach(i => i.SetActive(false));
            androidIcons.ForEach(i => i.SetActive(true));

            deviceIdText.text = string.Format("{0}", SystemInfo.deviceUniqueIdentifier);

            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                applicationSettings = Container.ContainerManager.Get<ApplicationManager>().ApplicationSettings;
            }
            else
            {
                // This fallback object is never saved, because every save path requires an
                // application manager.
                applicationSettings = new ApplicationSettings();
            }

            // Removing the runtime listeners first keeps repeated enables from stacking click
            // handlers.
            soundButton.onClick.RemoveAllListeners();
            soundButton.onClick.AddListener(OnSoundButtonClick);
            musicButton.onClick.RemoveAllListeners();
            musicButton.onClick.AddListener(OnMusicButtonClick);

            ApplySettings();
            UpdateButtons();

            // While the window is closed, the back button opens it, but only when a pause view is
            // assigned.
            if (pauseView != null)
            {
                NativeWindowView.OnBackButtonClicked = Show;
            }
        }

        void OnDisable()
        {
            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                Container.ContainerManager.Get<ApplicationManager>().SaveApplicationSettings();
            }
        }

        protected override void OnDestroy()
        {
            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                Container.ContainerManager.Get<ApplicationManager>().SaveApplicationSettings();
            }

            base.OnDestroy();
        }

        public override void Show()
        {
            animatedBlock.Show();
            base.Show();

            if (pauseView != null)
            {
                NativeWindowView.OnBackButtonClicked = Hide;
                pauseView.OnApplicationFocus(false);
                // Unsubscribed in Hide, so Show and Hide must alternate to avoid duplicate
                // handlers.
                pauseView.PauseStateChanged += OnPauseStatusChanged;
            }
            else
            {
                NativeWindowView.OnBackButtonClicked = Hide;
            }
        }

        public override void Hide()
        {
            if (pauseView != null)
            {
                NativeWindowView.OnBackButtonClicked = Show;
                pauseView.OnApplicationFocus(true);
                pauseView.PauseStateChanged -= OnPauseStatusChanged;
            }
            else
            {
                // Instead of being cleared at once, the back handler is cleared after a delay
                // equal to the last unscaled frame time.
                Scheduler.Schedule(Scheduler.MainThreadIgnoreTimeScale, Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(Time.unscaledDeltaTime), () =>
                {
                    NativeWindowView.OnBackButtonClicked = null;
                });
            }

            base.Hide();
        }

        public void OnLogout()
        {
            // The logout flag is stored even when the user is not signed in, so sign-out is only
            // attempted for an authenticated user.
            PlayerPrefs.SetInt(ApplicationConstants.LOG_OUT_KEY, 1);

            if (UnityEngine.Social.localUser.authenticated)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                UpdateButtons();
            }
        }

        public void OnLogin()
        {
            PlayerPrefs.SetInt(ApplicationConstants.LOG_OUT_KEY, 0);

            if (!UnityEngine.Social.localUser.authenticated)
            {
                // Runs the authorization state on its own by calling OnEnterState. Its completion
                // refreshes the buttons and, when a store manager exists, initializes the store.
                IState authState = new AuthorizationState();
                authState.StateComplete += () =>
                {
                    UpdateButtons();
                    if (Container.ContainerManager.Contains<Common.Purchases.IStoreManager>())
                    {
                        // Subscribed before Init is called, so the handler is in place when
                        // Initialized fires. Ads stay available only while the no-ads product is
                        // not owned.
                        Container.ContainerManager.Get<Common.Purchases.IStoreManager>().Initialized += () =>
                        {
                            Container.ContainerManager.Get<Common.Advertisement.AdvertisementManager>().IsAvailable = !Container.ContainerManager.Get<Common.Purchases.IStoreManager>()
                                .CheckPurchased("com.sylenix.zombieroad.noads");
                        };
                        Container.ContainerManager.Get<Common.Purchases.IStoreManager>().Init();
                    }
                };
                authState.OnEnterState();
            }
        }

        public void OnAchievementsButtonClicked()
        {
            if (Container.ContainerManager.Contains<AchievementsManager>())
            {
                Container.ContainerManager.Get<AchievementsManager>().LoadAchievements();
            }
        }

        private void UpdateButtons()
        {
            // Each button is optional; a missing reference just skips its update.
            if(loginButton != null && logoutButton != null)
            {
                loginButton.gameObject.SetActive(!UnityEngine.Social.localUser.authenticated);
                logoutButton.gameObject.SetActive(UnityEngine.Social.localUser.authenticated);
            }
            if(achievementsButton != null)
            {
                achievementsButton.SetActive(UnityEngine.Social.localUser.authenticated);
            }
        }

        public void OnSoundButtonClick()
        {
            applicationSettings.IsSoundsOn = !applicationSettings.IsSoundsOn;
            ApplySettings();
        }

        public void OnMusicButtonClick()
        {
            applicationSettings.IsMusicOn = !applicationSettings.IsMusicOn;
            ApplySettings();
        }

        /// <summary>
        /// Called from OnEnable as well as from the toggles, so settings are also saved every time
        /// the window is enabled.
        /// </summary>
        private void ApplySettings()
        {
            soundButton.image.sprite = applicationSettings.IsSoundsOn ? soundOnSprite : soundOffSprite;
            musicButton.image.sprite = applicationSettings.IsMusicOn ? musicOnSprite : musicOffSprite;

            if (Container.ContainerManager.Contains<ApplicationManager>())
            {
                Container.ContainerManager.Get<ApplicationManager>().SaveApplicationSettings();
            }
        }

        private void OnPauseStatusChanged(bool isPaused)
        {
            if (pauseView == null)
            {
                return;
            }

            // If the pause ends while the window is open, the pause view is told that focus is
            // lost again, which keeps the game paused.
            if (!isPaused)
            {
                pauseView.OnApplicationFocus(false);
            }
        }
    }
}
