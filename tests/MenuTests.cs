/*
 * Runs the MainMenu scene's screens through xUnit tests, acting as a player would. Each test first
 * installs the services with Install, or runs the real start with Launch. BuildMenu then builds
 * the menu's objects under an inactive canvas and wires their private fields in the scene's order,
 * and only then activates the canvas. The test calls the views' handlers and advances time with
 * Step. It checks the views' private parts through Part, and also PlayerPrefs, Spil tracking
 * events, reported achievements and scheduled notifications. Statics that act as process state are
 * reset in the constructor and in NewProcess. NewProcess followed by Install shows what a
 * restarted game reads back from storage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Advertisement;
using Common.DailyBonus;
using Common.Effects;
using Common.EventsSystem;
using Common.FSM;
using Common.General;
using Common.GUI;
using Common.Purchases;
using Common.Serialization;
using Container;
using DG.Tweening;
using GooglePlayGames;
using SpilGames.Unity;
using SpilGames.Unity.Base.Implementations.Tracking;
using Units.Abilities;
using Units.Cars;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Zombies.Application;
using Zombies.Application.Install.States;
using Zombies.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The MainMenu scene's screens, built as the scene wires them and driven as a player would.</summary>
    public sealed class MenuTests : GameTest
    {
        /// <summary>
        /// The message the popup shows when a billing button is pressed before Store has
        /// initialised the store manager, as the buying and no-ads tests assert.
        /// </summary>
        private const string NoConnection = "There is no Internet connection available. Please try again later.";
        /// <summary>
        /// Set by Install, or read from the container after Launch in the first test.
        /// </summary>
        private ApplicationManager app;
        /// <summary>
        /// The canvas that BuildMenu fills. It stays inactive until every view under it is wired.
        /// </summary>
        private ViewersController root;
        private MainMenuView menu;
        private AnimatedBlocks blocks;
        private PopupView popup;
        private SettingsView settings;
        private DailyBonusesView bonuses;
        /// <summary>
        /// The fourteen day tiles in the bonus grid, in page order.
        /// </summary>
        private DailyBonusView[] days;
        private CarChooseView chooser;
        /// <summary>
        /// Thirteen car views under the chooser's carsContainer, handed to the chooser as its cars
        /// array.
        /// </summary>
        private CarView[] carViews;
        private PurchaseView purchase;
        /// <summary>
        /// One view per AbilitiesTypes value, in enum order, so index 0 is the first type's view
        /// (speed in the upgrade test).
        /// </summary>
        private AbilityView[] abilityViews;
        /// <summary>
        /// The shared currency view. Its first DOTweenAnimation plays when a purchase or upgrade is
        /// unaffordable.
        /// </summary>
        private CurrencyView wallet;
        private PlayerAccountView account;

        public MenuTests()
        {
            // These statics outlive a scene, so each test starts as a fresh process: firstLaunch
            // set, and no cross-promo entry chosen (index -1, no data).
            SetStatic(typeof(MainMenuView), "firstLaunch", true);
            SetStatic(typeof(CrossPromoView), "currentIndex", -1);
            SetStatic(typeof(CrossPromoView), "currentData", null);
        }

        public override void Dispose()
        {
            // The scene closes first, so the views are destroyed and drop their static listeners
            // before the back-button handler and the rewarded-video holder are cleared.
            CloseScene();
            NativeWindowView.OnBackButtonClicked = null;
            RewardedVideoHolder.Reset();
            base.Dispose();
        }

        // ---- the scene ----

        /// <summary>A scene change destroys the views, so they drop their static event listeners.</summary>
        private static void CloseScene()
        {
            // Unity applies LoadScene on the next frame, so the short step is what actually
            // destroys the old scene's objects.
            SceneManager.LoadScene("Empty");
            EngineLoop.Step(0.01f);
        }

        /// <summary>
        /// Acts as a restart: the scene is closed, the base test's Restart runs, and firstLaunch is
        /// raised again, because the menu treats that static as once per process.
        /// </summary>
        private static void NewProcess()
        {
            CloseScene();
            Restart();
            SetStatic(typeof(MainMenuView), "firstLaunch", true);
        }

        private static ViewersController Root()
        {
            // Created inactive so that no child component's Awake or OnEnable runs until BuildMenu
            // has set every reference and activates the object.
            var gameObject = new GameObject("Canvas");
            gameObject.SetActive(false);
            return gameObject.AddComponent<ViewersController>();
        }

        /// <summary>An object with T under parent; its unset references to plain UI parts get child objects, as in the scene.</summary>
        private static T Add<T>(Component parent, bool hideOnAwake = true) where T : Component
        {
            // Fields are filled one type at a time, starting at T and walking up the base types.
            // The walk stops at the first type from UnityEngine's own assembly, so only the game's
            // declared fields are touched.
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.transform.SetParent(parent.transform);
            var component = gameObject.AddComponent<T>();
            for (var type = typeof(T); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var fieldType = field.FieldType;
                    object value = null;
                    // objectToHide is left for the tests to set by hand, as the settings and
                    // cross-promo tests do. Fields that already hold a value are kept.
                    if (field.Name == "objectToHide" || field.GetValue(component) != null) continue;
                    // Each sprite is named after its field. The tests read names such as
                    // soundOnSprite or activeSprite back to tell which sprite a view chose.
                    if (fieldType == typeof(Sprite)) value = new Sprite { name = field.Name };
                    else if (fieldType == typeof(GameObject) || fieldType == typeof(Transform)) value = Child(gameObject, field.Name);
                    else if (fieldType.Assembly == typeof(Object).Assembly && typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        // A text sits in its own block (price buttons hide the text's parent).
                        var holder = Child(fieldType == typeof(Text) ? Child(gameObject, field.Name + "Block") : gameObject, field.Name);
                        // The added Image is what button.image returns, which the settings test
                        // reads sprite names from.
                        if (fieldType == typeof(Button)) holder.AddComponent<Image>();
                        // Only concrete UnityEngine component types get a holder. Game types and
                        // abstract types stay null, and the caller must set them.
                        value = holder.AddComponent(fieldType);
                    }
                    if (value == null) continue;
                    // A Transform field gets the child's transform rather than the GameObject
                    // itself.
                    field.SetValue(component, value is GameObject child && fieldType == typeof(Transform) ? child.transform : value);
                }
            }
            // Viewers hide themselves on Awake unless told otherwise. The wallet, account and
            // chooser pass false because they are visible from the start.
            if (component is Viewer) Set(component, "hideOnAwake", hideOnAwake);
            return component;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        /// <summary>
        /// AnimatedBlocks is given blocks built here. The first test asserts each item's scale is
        /// zero right after building and one after the show animation.
        /// </summary>
        private static Transform Block(Component parent, int children)
        {
            var block = Child(parent.gameObject, "block");
            for (var i = 0; i < children; i++) Child(block, "item");
            return block.transform;
        }

        /// <summary>The MainMenu scene: menu, popups, settings, daily bonuses, car choice with purchase and upgrades, account.</summary>
        private void BuildMenu()
        {
            root = Root();
            popup = Add<PopupView>(root);
            // All three popup windows start hidden, so a test that finds one active knows the menu
            // opened it.
            foreach (var window in new[] { "rateWindow", "dialogWindow", "messageWindow" }) Window(window).SetActive(false);
            // Two blocks with two and three items, shared by the menu and the settings view.
            blocks = Set(Add<AnimatedBlocks>(root), "animatedBlocks", new[] { Block(root, 2), Block(root, 3) });
            wallet = Add<CurrencyView>(root, false);
            // The only animation on the wallet, which Played later watches for completion.
            Set(wallet, "animations", new[] { Add<DOTweenAnimation>(wallet) });
            account = Set(Add<PlayerAccountView>(root, false), "currencyView", wallet);
            settings = Set(Add<SettingsView>(root), "animatedBlock", blocks);
            var effects = Add<EffectsSystem>(root);
            var sound = new GameObject("UpgradeSound");
            // The Upgrade effect's prefab is the UpgradeSound object. The upgrade test counts its
            // "(Clone)" copies to see that one upgrade spawned exactly one effect.
            Set(effects, "effects", new[] { new EffectsSystem.Effect { Id = "Upgrade", Prefab = sound } }.ToList());

            chooser = Add<CarChooseView>(root, false);
            // carsContainer is a Transform that Add filled with a child, so the car views become
            // that child's children.
            var container = (Transform)Get(chooser, "carsContainer");
            carViews = Enumerable.Range(0, 13).Select(i => Add<CarView>(container)).ToArray();
            purchase = Set(Set(Add<PurchaseView>(chooser), "popupView", popup), "globalCurrency", wallet);
            var abilities = Add<AbilitiesView>(chooser);
            // Each ability view gets its type, the shared wallet, its own price CurrencyView and
            // three grade point images. This is why 15 upgrades in all reach the top in the
            // upgrade test.
            abilityViews = Enum.GetValues(typeof(AbilitiesTypes)).Cast<AbilitiesTypes>().Select(type =>
            {
                var view = Set(Set(Add<AbilityView>(abilities), "abilityType", type), "globalCurrency", wallet);
                Set(view, "currencyView", Add<CurrencyView>(view));
                return Set(view, "gradePoints", Enumerable.Range(0, 3).Select(i => Add<Image>(view)).ToArray());
            }).ToArray();
            // The abilities view is bound to the first car view and to the effects system holding
            // the Upgrade effect.
            Set(Set(Set(abilities, "abilitiesViews", abilityViews), "carView", carViews[0]), "effectsSystem", effects);
            // The chooser is wired last in its group, after its purchase and abilities views
            // exist.
            Set(Set(Set(Set(chooser, "cars", carViews), "purchaseView", purchase), "abilitiesView", abilities), "swipeArea", Add<SwipeArea>(chooser));

            // The bonus window gets the chooser, so claiming the seventh day's car can make it
            // active and show the race button.
            bonuses = Set(Add<DailyBonusesView>(root), "carChooseView", chooser);
            var grid = Child(bonuses.gameObject, "grid");
            days = Enumerable.Range(0, 14).Select(i => Add<DailyBonusView>(grid.transform)).ToArray();
            var newCar = Add<AnimatedBlocks>(bonuses);
            // The new-car blocks start inactive. The daily bonus test expects them active after
            // the car is claimed.
            Set(newCar, "animatedBlocks", new[] { Block(newCar, 1) }).gameObject.SetActive(false);
            // The small and big current bonus views sit beside the grid. The small one takes the
            // due day's place in the grid, as the daily bonus test asserts.
            Set(Set(Set(bonuses, "dailyBonusViewers", days), "currentBonusSmall", Add<DailyBonusView>(bonuses)), "currentBonusBig", Add<DailyBonusView>(bonuses));
            Set(bonuses, "newCarBlocks", newCar);

            menu = Add<MainMenuView>(root);
            ((AudioSource)Get(menu, "backgroundMusic")).volume = 0.8f;
            // The menu is built last because it refers to the settings, popup, blocks and bonus
            // window.
            Set(Set(Set(Set(menu, "settingsView", settings), "popupView", popup), "animatedBlocks", blocks), "dailyBonusesView", bonuses);
            // Activating the canvas runs every view's Awake and OnEnable in one go, with all
            // references set.
            root.gameObject.SetActive(true);
        }

        /// <summary>
        /// One of the popup's private window objects: rateWindow, dialogWindow or messageWindow.
        /// </summary>
        private GameObject Window(string name) => (GameObject)Get(popup, name);
        /// <summary>
        /// Reads a private field through the base test's Get and casts it. A wrong type throws an
        /// InvalidCastException.
        /// </summary>
        private T Part<T>(object owner, string field) => (T)Get(owner, field);
        private AudioSource Music => Part<AudioSource>(menu, "backgroundMusic");
        /// <summary>
        /// True if Spil tracking recorded at least one event with this name since the test began.
        /// </summary>
        private static bool Tracked(string name) => SpilTracking.Tracked.Any(e => e.Name == name);

        // ---- the services ----

        /// <summary>The services as ApplicationManagerInstallState registers them, with Spil initialised.</summary>
        private void Install(float currency = 0)
        {
            ((IState)new ApplicationManagerInstallState()).OnEnterState();
            // Reading Spil.Instance creates the Spil instance, so the banner and tracking calls
            // that follow have one.
            _ = Spil.Instance;
            app = ContainerManager.Get<ApplicationManager>();
            // The starting currency goes on the remote account, the same account the purchase and
            // upgrade checks read Currency from.
            app.RemotePlayerAccount.IncreaseCurrency(currency);
            // A short step lets the installed services finish their first frame before any view is
            // built.
            Step(0.1f);
        }

        private static void Store()
        {
            // Until Init runs, pressing a billing button only shows the NoConnection message, as
            // the tests assert before and after calling Store.
            ContainerManager.Get<IStoreManager>().Init();
            Step(0.1f);
        }

        /// <summary>The start as the launcher runs it.</summary>
        /// <summary>Saved daily bonus progress: the first <paramref name="rewarded"/> taken, the last one hours ago.</summary>
        private static void SavedBonuses(int rewarded, double hoursAgo) =>
            PlayerPrefs.SetString("daily_bonus_data", JsonSerializer.Serialize(new DailyBonuses
            {
                LastRewardDateTime = DateTime.UtcNow.AddHours(-hoursAgo).ToString("yyyy-MM-dd\\THH:mm:ss\\Z"),
                Bonuses = Enumerable.Range(0, 16).Select(i => new DailyBonus { Rewarded = i < rewarded }).ToArray()
            }));

        private static void SignIn()
        {
            // Play Games takes the player id from this environment variable. The empty callback
            // ignores the sign-in result, and the step lets it settle.
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player-1");
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate((success, error) => { });
            Step(0.1f);
        }

        /// <summary>
        /// Returns the ids of the reported achievements. It depends on LoadAchievements calling
        /// back before it returns; otherwise the result stays null.
        /// </summary>
        private static string[] Reported()
        {
            string[] ids = null;
            Social.LoadAchievements(a => ids = a.Select(x => x.id).ToArray());
            return ids;
        }

        /// <summary>
        /// Listens for the animation's completion and then runs 1.1 s of engine time. It returns
        /// true only if the animation finished in that window, so it must be called right after the
        /// action that should start the animation.
        /// </summary>
        private static bool Played(DOTweenAnimation animation)
        {
            var played = false;
            animation.onComplete.AddListener(() => played = true);
            Step(1.1f);
            return played;
        }

        // ---- 1. main menu ----

        [Fact]
        public void MainMenuOpensAfterTheStartWithBlocksMusicAndBanner()
        {
            // Runs the real start and gives it 13 s to reach the MainMenu scene, with the real
            // loading view.
            Launch();
            Step(13f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            app = ContainerManager.Get<ApplicationManager>();
            var loading = ContainerManager.Get<SceneLoadingView>();
            BuildMenu();

            // Right after building, every block item is at scale zero. By 0.6 s later all are at
            // scale one.
            Assert.All(blocks.GetComponentsInChildren<Transform>().Where(t => t.name == "item"), t => Assert.Equal(Vector3.zero, t.localScale));
            Step(0.3f);
            Assert.False(loading.gameObject.activeSelf);
            Assert.True(Spil.Instance.BannerVisible);
            Step(0.3f);
            // Music is back at the 0.8 set on the background AudioSource in BuildMenu.
            Assert.Equal(0.8f, Music.volume, 3);
            Assert.All(blocks.GetComponentsInChildren<Transform>().Where(t => t.name == "item"), t => Assert.Equal(Vector3.one, t.localScale));
            // A new player's first bonus is not due yet.
            Assert.False(bonuses.gameObject.activeSelf);

            // The music follows the settings' music toggle.
            menu.ShowSettings();
            // Opening settings hides the banner. Closing them brings it back.
            Assert.False(Spil.Instance.BannerVisible);
            // One press mutes the music and a second press restores the earlier volume, each
            // within 0.1 s.
            Part<Button>(settings, "musicButton").onClick.Invoke();
            Step(0.1f);
            Assert.Equal(0f, Music.volume);
            Part<Button>(settings, "musicButton").onClick.Invoke();
            Step(0.1f);
            Assert.Equal(0.8f, Music.volume, 3);
            menu.HideSettings();
            Assert.True(Spil.Instance.BannerVisible);

            // Pressing race hides the banner at once, and the music fades to zero within 0.6 s.
            menu.OnRaceButtonClicked();
            Assert.False(Spil.Instance.BannerVisible);
            Step(0.6f);
            Assert.Equal(0f, Music.volume);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The launch rules: rate prompt counting, reminder scheduling and banner gating, each on a
        /// freshly built menu.
        /// </summary>
        [Fact]
        public void LaunchCountsRatePromptsSchedulesRemindersAndGatesTheBanner()
        {
            // An affordable upgrade with none bought: the tutorial runs, then the due bonus window.
            SavedBonuses(2, 13);
            // Two bonuses taken 13 hours ago makes the third due, because the gap exceeds 12
            // hours. The 150 currency covers an upgrade, so the upgrade tutorial runs first.
            Install(150);
            BuildMenu();
            Assert.True(app.RemotePlayerAccount.IsTutorialStepCompleted(TutorialSteps.Upgrade));
            Assert.True(bonuses.gameObject.activeSelf);
            // In this tutorial run neither the rate counter is written nor any reminder scheduled.
            Assert.False(PlayerPrefs.HasKey("rateUs"));
            Assert.Empty(AndroidNotificationCenter.Scheduled);
            Object.DestroyImmediate(root.gameObject);
            // Takes back the 150, so the later builds start with no currency.
            app.RemotePlayerAccount.DecreaseCurrency(150);

            // The rate prompt on the 2nd and every 7th launch, never after -1; reminders all on the first run only.
            foreach (var (before, shown) in new[] { (0, false), (1, true), (5, false), (13, true), (-1, false) })
            {
                // Raised on every pass so that each build counts as a new launch.
                SetStatic(typeof(MainMenuView), "firstLaunch", true);
                PlayerPrefs.SetInt("rateUs", before);
                BuildMenu();
                Assert.Equal(shown, Window("rateWindow").activeSelf);
                Assert.Equal(before < 0 ? -1 : before + 1, PlayerPrefs.GetInt("rateUs"));
                // Three reminders are expected when the counter was 0 (a first run), and two
                // otherwise.
                Assert.Equal(before == 0 ? 3 : 2, AndroidNotificationCenter.Scheduled.Count);
                Object.DestroyImmediate(root.gameObject);
            }
            // Once per process; a new version counts as a first run.
            PlayerPrefs.SetInt("rateUs", 1);
            BuildMenu();
            // firstLaunch was cleared by the last build, so this build in the same process leaves
            // the counter at 1.
            Assert.Equal(1, PlayerPrefs.GetInt("rateUs"));
            Object.DestroyImmediate(root.gameObject);
            SetStatic(typeof(MainMenuView), "firstLaunch", true);
            // A changed application version makes the build count as a first run, so three
            // reminders are scheduled even though the counter is not 0. The version is restored
            // straight after.
            UnityEngine.Application.version = "2.0";
            BuildMenu();
            UnityEngine.Application.version = "1.0";
            Assert.Equal(3, AndroidNotificationCenter.Scheduled.Count);
            Object.DestroyImmediate(root.gameObject);

            // No banner while ads are off or ShowMenuBanner is false.
            ContainerManager.Get<AdvertisementManager>().IsAvailable = false;
            BuildMenu();
            Step(0.2f);
            Assert.False(Spil.Instance.BannerVisible);
            Object.DestroyImmediate(root.gameObject);
            ContainerManager.Get<AdvertisementManager>().IsAvailable = true;
            app.GlobalSettings.ShowMenuBanner = false;
            BuildMenu();
            Step(0.2f);
            Assert.False(Spil.Instance.BannerVisible);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 2. settings ----

        [Fact]
        public void SettingsToggleAndSaveAtOnceAndFollowTheSignIn()
        {
            Install();
            BuildMenu();
            // The native window view handles the device back key for the open popups and windows.
            var back = Set(Create<NativeWindowView>(), "nativePopup", popup);
            back.gameObject.SetActive(true);
            Step(0.1f);
            menu.ShowSettings();
            Assert.True(settings.gameObject.activeSelf);
            // The settings show the device's unique identifier as its id text.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, Part<Text>(settings, "deviceIdText").text);
            foreach (var name in new[] { "sound", "music" })
            {
                var button = Part<Button>(settings, name + "Button");
                // The sprite names come from Add, so "soundOnSprite" means the toggle shows its on
                // state.
                Assert.Equal(name + "OnSprite", button.image.sprite.name);
                button.onClick.Invoke();
                Assert.Equal(name + "OffSprite", button.image.sprite.name);
            }
            // Both toggles are already saved off in PlayerPrefs under the settings key, so no
            // separate save step is needed.
            var saved = JsonSerializer.Deserialize<ApplicationSettings>(PlayerPrefs.GetString(ApplicationManager.APPLICATION_SETTINGS_KEY));
            Assert.False(saved.IsSoundsOn || saved.IsMusicOn);

            // Signed out: only login; after signing in, logout and achievements, which open the platform's screen.
            Func<string, bool> shown = name => Part<GameObject>(settings, name + "Button").activeSelf;
            Assert.True(shown("login") && !shown("logout") && !shown("achievements"));
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player-1");
            settings.OnLogin();
            // Signing in takes several seconds of engine time. Afterwards the store is initialised
            // as well, as the next assertion shows.
            Step(7.5f);
            Assert.True(!shown("login") && shown("logout") && shown("achievements"));
            Assert.True(ContainerManager.Get<IStoreManager>().IsInitialized);
            settings.OnAchievementsButtonClicked();
            Assert.True(PlayGamesPlatform.Instance.AchievementsUIShown);
            settings.OnLogout();
            Assert.True(shown("login") && !shown("logout"));

            // The back key closes the window.
            Input.SetKey(KeyCode.Escape, true);
            Step(0.1f);
            Input.SetKey(KeyCode.Escape, false);
            Step(0.1f);
            Assert.False(settings.gameObject.activeSelf);
            Step(0.2f);
            // 0.2 s after the window closed, the static back handler has been cleared.
            Assert.Null(NativeWindowView.OnBackButtonClicked);

            // In a level (with a pause view) the back key opens it, pausing, and closes it again.
            var level = Root();
            // PauseView needs a list for its textSequence. An empty list is enough here.
            var pause = Set(Add<PauseView>(level), "textSequence", new System.Collections.Generic.List<Text>());
            var panel = Child(level.gameObject, "panel");
            // This settings view has a pause view, so it behaves as the in-level variant. The back
            // key toggles its panel through objectToHide.
            var paused = Set(Set(Set(Add<SettingsView>(level, false), "objectToHide", panel), "pauseView", pause), "animatedBlock", blocks);
            var states = new System.Collections.Generic.List<bool>();
            pause.PauseStateChanged += states.Add;
            level.gameObject.SetActive(true);
            NativeWindowView.OnBackButtonClicked();
            Assert.True(panel.activeSelf);
            NativeWindowView.OnBackButtonClicked();
            Assert.False(panel.activeSelf);
            // Across both presses the pause view reports a single change, to paused.
            Assert.Equal(new[] { true }, states);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 3. car choice ----

        [Fact]
        public void CarChoiceStepsThroughTheCarsAndShowsWhatEachCosts()
        {
            Install();
            Store();
            CarView changed = null;
            Action<CarView> onChanged = view => changed = view;
            // The listener records the car view passed with each CarChanged event. It is removed
            // in the finally block so that later tests are not affected.
            EventHolder<GlobalEvents>.Dispatcher.AddListener(GlobalEvents.CarChanged, onChanged);
            try
            {
                BuildMenu();
                // Building the menu announces the first car.
                Assert.Same(carViews[0], changed);
                // The first car is owned, so race and upgrades are shown and the purchase view is
                // hidden.
                Assert.True(Part<Button>(chooser, "raceButton").gameObject.activeSelf && Part<AbilitiesView>(chooser, "abilitiesView").gameObject.activeSelf);
                Assert.False(purchase.gameObject.activeSelf);
                changed = null;
                // At the first car a left press announces nothing.
                chooser.OnLeftArrowClicked();
                Assert.Null(changed);

                // A swipe to the left shows the next car: its soft price and the store's real-money price.
                var swipe = Part<SwipeArea>(chooser, "swipeArea");
                ((IDragHandler)swipe).OnDrag(new PointerEventData { delta = new Vector2(-120, 10) });
                ((IEndDragHandler)swipe).OnEndDrag(null);
                // A drag of -120 in x, ended, counts as a left swipe and moves to the next car
                // view.
                Assert.Same(carViews[1], changed);
                Assert.Equal("02", app.PlayerAccount.ActiveCar.CarId);
                Assert.False(Part<Button>(chooser, "raceButton").gameObject.activeSelf || Part<AbilitiesView>(chooser, "abilitiesView").gameObject.activeSelf);
                Assert.True(purchase.gameObject.activeSelf);
                // Car 02 costs 500 in game currency, and the store lists its real-money price.
                Assert.Equal("500", Part<Text>(purchase, "ingameCurrencyText").text);
                Assert.Equal("USD 1.49", Part<Text>(purchase, "realMoneyCurrencyText").text);

                // The car the daily bonus still owes, then the end of the row.
                for (var i = 0; i < 10; i++) chooser.OnRightArrowClicked();
                // The car that the daily bonus still owes hides its currency price and shows the
                // unlock text instead.
                Assert.Equal("03", app.PlayerAccount.ActiveCar.CarId);
                Assert.True(Part<GameObject>(purchase, "dailyBonusInfoRoot").activeSelf);
                Assert.False(Part<Text>(purchase, "ingameCurrencyText").transform.parent.gameObject.activeSelf);
                Assert.Equal("PLAY 7 DAYS TO UNLOCK THE CAR!", Part<Text>(purchase, "dailyBonusRewardText").text);
                chooser.OnRightArrowClicked();
                // One more right press reaches the last used car view, index 7. A further press at
                // the end announces nothing.
                Assert.Same(carViews[7], changed);
                changed = null;
                chooser.OnRightArrowClicked();
                Assert.Null(changed);

                // A car the store knows as owned counts as bought.
                UnityPurchasing.MarkOwned(ContainerManager.Get<IStoreManager>().GetStoreId("02"));
                for (var i = 0; i < 11; i++) chooser.OnLeftArrowClicked();
                Assert.True(app.PlayerAccount.ActiveCar.Bought);
                Assert.True(Part<Button>(chooser, "raceButton").gameObject.activeSelf);
            }
            finally
            {
                // Removing the listener keeps the test's closure from outliving it.
                EventHolder<GlobalEvents>.Dispatcher.RemoveListener(GlobalEvents.CarChanged, onChanged);
            }
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 4. buying a car ----

        [Fact]
        public void BuyingACarPaysSoftCurrencyWhileBillingStaysUnpaid()
        {
            // Starts with 100 currency, signed in so that achievements can be reported, on the
            // second car, which costs 500.
            Install(100);
            SignIn();
            BuildMenu();
            chooser.OnRightArrowClicked();
            var car = app.PlayerAccount.ActiveCar;

            // Before Store runs, real-money buying only shows the no-connection message.
            purchase.OnRealMoneyCurrencyButtonClicked();
            Assert.True(Window("messageWindow").activeSelf);
            Assert.Equal(NoConnection, Part<Text>(popup, "messageText").text);
            Store();
            // With the store ready, the press starts billing but buys nothing and tracks no
            // iapPurchased event within 0.2 s.
            purchase.OnRealMoneyCurrencyButtonClicked();
            Step(0.2f);
            Assert.False(car.Bought);
            Assert.False(Tracked("iapPurchased"));

            // 100 is below the 500 price: nothing is bought and the wallet animation plays.
            purchase.OnIngameCurrencyButtonClicked();
            Assert.False(car.Bought);
            Assert.True(Played(Part<DOTweenAnimation[]>(wallet, "animations")[0]));

            app.RemotePlayerAccount.IncreaseCurrency(450);
            // 100 + 450 = 550, and after paying 500 the player keeps 50. The car is bought, the
            // unlock is tracked and the race button returns.
            purchase.OnIngameCurrencyButtonClicked();
            Assert.True(car.Bought);
            Assert.Equal(50f, app.RemotePlayerAccount.Currency);
            Assert.True(Tracked("SkinUnlocked"));
            Assert.True(Part<Button>(chooser, "raceButton").gameObject.activeSelf);
            Assert.False(purchase.gameObject.activeSelf);
            Assert.Subset(Reported().ToHashSet(), new[] { "achievement_armorer", "achievement_racer", "achievement_roadhog" }.ToHashSet());

            // After a restart the second car is still bought and the 50 remains, so both were
            // saved.
            NewProcess();
            Install();
            Assert.True(app.PlayerAccount.Cars.ElementAt(1).Bought);
            Assert.Equal(50f, app.RemotePlayerAccount.Currency);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 5. upgrades ----

        [Fact]
        public void UpgradesBuyGradesUpToTheTop()
        {
            // 250 currency. Moving right and back to the first car, then a step, sets up its
            // ability views.
            Install(250);
            SignIn();
            BuildMenu();
            chooser.OnRightArrowClicked();
            chooser.OnLeftArrowClicked();
            Step(0.1f);
            var speed = abilityViews[0];
            // The price shown in an ability view's own currency view, and a grade point's sprite
            // name.
            Func<AbilityView, string> price = view => Part<Text>(Part<CurrencyView>(view, "currencyView"), "currencyAmount").text;
            Func<AbilityView, int, string> point = (view, i) => Part<Image[]>(view, "gradePoints")[i].sprite.name;
            Assert.Equal("100", price(speed));
            Assert.Equal(1f, Part<CanvasGroup>(speed, "canvasGroup").alpha);
            Assert.True(Part<GameObject>(speed, "indicator").activeSelf);
            Assert.Equal("currentPointSprite", point(speed, 0));
            var upgrades = 0;
            Action upgraded = () => upgrades++;
            EventHolder<GlobalEvents>.Dispatcher.AddListener(GlobalEvents.CarUpgrade, upgraded);
            try
            {
                // A press and release buys one grade: 250 - 100 = 150. The next grade shows 200.
                speed.OnPointerDown();
                speed.OnPointerUp();
                Assert.Equal(1, upgrades);
                Assert.Equal(150f, app.RemotePlayerAccount.Currency);
                Assert.Equal(1, app.PlayerAccount.ActiveCar.Abilities[0].CurrentGradeLevel);
                Assert.Equal("200", price(speed));
                // Here, with 150 below the 200 price, the view's alpha is 0.5, and the first point
                // shows as graded.
                Assert.Equal(0.5f, Part<CanvasGroup>(speed, "canvasGroup").alpha);
                Assert.Equal("gradedPointSprite", point(speed, 0));
                Assert.Equal("closedPointSprite", point(speed, 1));
                Assert.Equal(1, Object.FindObjectsOfType<GameObject>().Count(o => o.name == "UpgradeSound(Clone)"));

                // Too little currency: the currency animation, nothing bought.
                speed.OnPointerDown();
                Assert.Equal(1, upgrades);
                Assert.True(Played(Part<DOTweenAnimation[]>(wallet, "animations")[0]));

                // Every ability to its last grade: Mechanic, MadMechanic and CarFullUpgrade; then a shake.
                app.RemotePlayerAccount.IncreaseCurrency(3350);
                // 150 + 3350 = 3500. Fourteen more grades raise the total to 15, and 100 is left,
                // so these grades cost 3400. The fourth press on speed, already at the top, buys
                // nothing.
                foreach (var view in abilityViews)
                    for (var i = 0; i < 3; i++)
                    {
                        view.OnPointerDown();
                        view.OnPointerUp();
                    }
                Assert.Equal(15, upgrades);
                Assert.Equal(100f, app.RemotePlayerAccount.Currency);
                Assert.True(Tracked("CarFullUpgrade"));
                Assert.Subset(Reported().ToHashSet(), new[] { "achievement_mechanic", "achievement_madmechanic" }.ToHashSet());
                // At the top grade the price's currency view is hidden.
                Assert.False(Part<CurrencyView>(speed, "currencyView").gameObject.activeSelf);
                Step(0.2f);
                // Pressing a maxed ability shakes its grade icon but raises no upgrade event.
                speed.OnPointerDown();
                Step(0.05f, 0.05f);
                Assert.NotEqual(Vector3.one, Part<Image>(speed, "gradeIcon").transform.localScale);
                Assert.Equal(15, upgrades);
            }
            finally
            {
                EventHolder<GlobalEvents>.Dispatcher.RemoveListener(GlobalEvents.CarUpgrade, upgraded);
            }
            // After a restart every ability of the active car reads grade 3.
            NewProcess();
            Install();
            Assert.All(app.PlayerAccount.ActiveCar.Abilities, a => Assert.Equal(3, a.CurrentGradeLevel));
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 6. daily bonus ----

        [Fact]
        public void DailyBonusWindowShowsItsPageAndClaimPaysOrUnlocksTheCar()
        {
            // Three bonuses taken 13 hours ago, so the fourth bonus (index 3) is due.
            SavedBonuses(3, 13);
            Install();
            BuildMenu();
            Func<DailyBonusView, string, string> text = (view, field) => Part<Text>(view, field).text;
            var small = Part<DailyBonusView>(bonuses, "currentBonusSmall");
            Assert.True(bonuses.gameObject.activeSelf);
            // The three taken days are dimmed to 0.5 and the rest are at full opacity.
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 1f, 1f }, days.Take(5).Select(d => Part<CanvasGroup>(d, "canvasGroup").alpha));
            Assert.Equal("DAY 1", text(days[0], "statusText"));
            Assert.False(days[3].gameObject.activeSelf);
            // The due day's tile is hidden, and the small current view sits in the same grid at
            // the same sibling index 3.
            Assert.Same(days[3].transform.parent, small.transform.parent);
            Assert.Equal(3, small.transform.GetSiblingIndex());
            var big = Part<DailyBonusView>(bonuses, "currentBonusBig");
            Assert.Equal(new[] { "200", "200", "DAY 4" }, new[] { text(small, "currencyText"), text(big, "currencyText"), text(small, "statusText") });
            // Day 7's tile shows a car instead of currency.
            Assert.True(Part<Text>(days[6], "carText").gameObject.activeSelf && !Part<Text>(days[6], "currencyText").gameObject.activeSelf);

            // Claiming closes the window, pays 200 and tracks it. After a restart the day is 4 and
            // no bonus is due.
            bonuses.OnClaimButtonClicked();
            Assert.False(bonuses.gameObject.activeSelf);
            Assert.Equal(200f, app.RemotePlayerAccount.Currency);
            Assert.True(Tracked("RewardedDaily"));
            NewProcess();
            Install();
            Assert.Equal(200f, app.RemotePlayerAccount.Currency);
            Assert.Equal(4, app.RemotePlayerAccount.Day);
            Assert.Equal(-1, ContainerManager.Get<DailyBonusManager>().RequestCurrentBonusId());

            // The 7th day's car: bought, made active, the new car blocks shown.
            NewProcess();
            // Six taken makes the seventh, the car day, due. Claiming buys car 03, makes it active
            // and shows the new-car blocks.
            SavedBonuses(6, 13);
            Install();
            BuildMenu();
            bonuses.OnClaimButtonClicked();
            Assert.Equal("03", app.PlayerAccount.ActiveCar.CarId);
            Assert.True(app.PlayerAccount.ActiveCar.Bought);
            Assert.True(Part<AnimatedBlocks>(bonuses, "newCarBlocks").gameObject.activeSelf);
            Assert.True(Part<Button>(chooser, "raceButton").gameObject.activeSelf);
            bonuses.OnUseCarButtonClicked();
            Assert.False(bonuses.gameObject.activeSelf);

            // After the last bonus the days past the first page come round again.
            NewProcess();
            // With 15 of 16 taken, claiming the last one leaves day 14 and 14 flags taken, so the
            // later days come round again.
            SavedBonuses(15, 13);
            Install();
            BuildMenu();
            bonuses.OnClaimButtonClicked();
            Assert.Equal(14, app.RemotePlayerAccount.Day);
            Assert.Equal(14, ContainerManager.Get<DailyBonusManager>().LoadDailyBonuses().Bonuses.Count(b => b.Rewarded));
            NewProcess();
            // With 14 taken, the window labels the current bonus DAY 1 and day two's tile DAY 2,
            // and hides the third tile.
            SavedBonuses(14, 13);
            Install();
            BuildMenu();
            Assert.Equal("DAY 1", text(Part<DailyBonusView>(bonuses, "currentBonusSmall"), "statusText"));
            Assert.Equal("DAY 2", text(days[1], "statusText"));
            Assert.False(days[2].gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void DailyBonusIsDueTwelveHoursAfterTheLast()
        {
            // Traced with five taken: 11.9 hours gives -1 (not due), and 12.1 hours gives 5, the
            // first bonus not yet taken.
            foreach (var (hours, due) in new[] { (11.9, -1), (12.1, 5) })
            {
                SavedBonuses(5, hours);
                Assert.Equal(due, new DailyBonusManager().RequestCurrentBonusId());
            }
            // A new player's first bonus waits its 12 hours too.
            PlayerPrefs.DeleteAll();
            Assert.Equal(-1, new DailyBonusManager().RequestCurrentBonusId());
        }

        // ---- 7. no ads and VIP ----

        [Fact]
        public void NoAdsAndVipButtonsGoToBillingAndTurnAdsOffOnceOwned()
        {
            Install();
            BuildMenu();
            var buttons = Root();
            // The no-ads button needs the popup for its messages and a place name. The tracked
            // event noAdsMenu reflects the place name Menu.
            var noAds = Set(Set(Add<NoAdsButton>(buttons), "popupView", popup), "placeName", "Menu");
            var vip = Add<SubscriptionButton>(buttons);
            // Both scripts are driven through a Button added on their own object.
            foreach (var button in new Component[] { noAds, vip }) button.gameObject.AddComponent<Button>();
            buttons.gameObject.SetActive(true);
            Step(0.2f);
            Assert.True(Spil.Instance.BannerVisible);

            noAds.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(NoConnection, Part<Text>(popup, "messageText").text);
            Store();
            // Once the store is ready, a tap on either button starts billing but buys nothing, and
            // both buttons stay visible.
            foreach (var button in new Component[] { noAds, vip })
            {
                Assert.True(button.gameObject.activeSelf);
                button.GetComponent<Button>().onClick.Invoke();
                Step(0.1f);
                Assert.True(button.gameObject.activeSelf);
            }
            Assert.True(Tracked("noAdsMenu"));
            Assert.False(Tracked("iapPurchased"));
            Assert.True(ContainerManager.Contains<AdvertisementManager>());

            // Once no-ads is owned, a tap hides the button, removes the advertisement manager from
            // the container and takes the banner down.
            UnityPurchasing.MarkOwned(NoAdsButton.PURCHASE_ID);
            noAds.GetComponent<Button>().onClick.Invoke();
            Step(0.1f);
            Assert.False(noAds.gameObject.activeSelf);
            Assert.False(ContainerManager.Contains<AdvertisementManager>());
            Assert.False(Spil.Instance.BannerVisible);
            // An owned subscription hides the VIP button and tracks iapPurchased with the
            // subscription's id as skuId.
            UnityPurchasing.MarkOwned(SubscriptionButton.PURCHASE_ID);
            vip.GetComponent<Button>().onClick.Invoke();
            Step(0.1f);
            Assert.False(vip.gameObject.activeSelf);
            Assert.Contains(SpilTracking.Tracked, e => e.Name == "iapPurchased" && (string)e.Parameters["skuId"] == SubscriptionButton.PURCHASE_ID);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Without Store ever being called, a VIP tap buys nothing and leaves the button visible.
        /// </summary>
        [Fact]
        public void VipTapBeforeTheStoreAnswersBuysNothingAndTheButtonStays()
        {
            Install();
            var buttons = Root();
            var vip = Add<SubscriptionButton>(buttons);
            vip.gameObject.AddComponent<Button>();
            buttons.gameObject.SetActive(true);

            vip.GetComponent<Button>().onClick.Invoke();
            Step(0.1f);
            Assert.True(vip.gameObject.activeSelf);
            Assert.False(Tracked("iapPurchased"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Runs the real start twice, once without and once with the no-ads product owned, each
        /// time after a fresh process.
        /// </summary>
        [Fact]
        public void AtStartAdsWaitForTheStoreThenFollowTheNoAdsPurchase()
        {
            foreach (var owned in new[] { false, true })
            {
                NewProcess();
                if (owned) UnityPurchasing.MarkOwned(NoAdsButton.PURCHASE_ID);
                PlayerPrefs.SetInt("logout", 1);
                Launch();
                var waited = 0;
                // Polls in 0.1 s steps, at most 100, until the store is registered and
                // initialised. While it is registered but not ready, ads must stay unavailable.
                for (var i = 0; i < 100 && !(ContainerManager.Contains<IStoreManager>() && ContainerManager.Get<IStoreManager>().IsInitialized); i++)
                {
                    if (ContainerManager.Contains<IStoreManager>() && ++waited > 0) Assert.False(ContainerManager.Get<AdvertisementManager>().IsAvailable);
                    EngineLoop.Step(0.1f);
                }
                // At least one such waiting poll must have happened. Afterwards ads are available
                // only if no-ads is not owned.
                Assert.True(waited > 0 && ContainerManager.Get<IStoreManager>().IsInitialized);
                Assert.Equal(!owned, ContainerManager.Get<AdvertisementManager>().IsAvailable);
            }
        }

        // ---- 8. account view ----

        [Fact]
        public void AccountViewShowsShortenedCurrencyLevelAndIdsAndRefreshes()
        {
            // 999 currency and level 7, which the account shows as 07.
            Install(999);
            app.RemotePlayerAccount.SetCurrentLevel(7);
            BuildMenu();
            Step(0.1f);
            var amount = Part<Text>(wallet, "currencyAmount");
            Assert.Equal("999", amount.text);
            Assert.Equal("07", Part<Text>(account, "currentLevelText").text);
            Assert.Equal(app.RemotePlayerAccount.PlayerId, Part<Text>(account, "userIdText").text);
            Assert.Equal(Spil.Instance.GetSpilUserId(), Part<Text>(account, "spilUserIdText").text);

            // 999 + 501 = 1500, shown as 1.5K. In that state the currency icon's x is expected at
            // -220.
            app.RemotePlayerAccount.IncreaseCurrency(501);
            Assert.Equal("1.5K", amount.text);
            Assert.Equal(-4 * 55f, Part<Image>(wallet, "currencyIcon").transform.localPosition.x);
            app.RemotePlayerAccount.SetCurrentLevel(12);
            // The press upgrades the first ability for 100, leaving 1400 (1.4K). The level text
            // now reads 12.
            abilityViews[0].OnPointerDown();
            Assert.Equal("1.4K", amount.text);
            Assert.Equal("12", Part<Text>(account, "currentLevelText").text);

            // Thousands keep one floored decimal, millions none.
            var amounts = new[] { 999, 1000, 1999, 1000000, 2500000 };
            Assert.Equal(new[] { "999", "1K", "1.9K", "1M", "2M" }, amounts.Select(CurrencyView.ToCurrencyFormat));
        }

        // ---- 9. cross promotion ----

        [Fact]
        public void CrossPromotionDownloadsCachesPlaysAndSwitchesItsVideos()
        {
            // Binding port 0 lets the system pick a free port, which the HTTP listener then uses.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var requests = 0;
            using var http = new HttpListener();
            http.Prefixes.Add(url);
            http.Start();
            // Serves any path: .mp4 requests get 200 with the path as their body, and everything
            // else gets 404. Each request is counted.
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await http.GetContextAsync();
                    Interlocked.Increment(ref requests);
                    var path = context.Request.Url.AbsolutePath;
                    context.Response.StatusCode = path.EndsWith(".mp4") ? 200 : 404;
                    context.Response.OutputStream.Write(Encoding.ASCII.GetBytes(path));
                    context.Response.Close();
                }
            });
            // Steps the engine by 1 ms with 5 ms sleeps, so the downloads can finish on other
            // threads, for at most 5 s. It then asserts the condition.
            void Until(Func<bool> done)
            {
                for (var clock = Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < 5000; Thread.Sleep(5)) EngineLoop.Step(0.001f);
                Assert.True(done());
            }
            Install();
            // Videos switch to the next entry after every two loops.
            app.GlobalSettings.SwitchBannerEachX = 2;
            // A shown entry whose URL ends in .txt gets a 404, so loading fails.
            app.GlobalSettings.CrossPromoList.Add(new CrossPromoData { Show = true, DisplayText = "Gone", VideoURL = url + "gone.txt" });
            var scene = Root();
            var view = Add<CrossPromoView>(scene);
            var panel = Child(view.gameObject, "panel");
            Set(view, "objectToHide", panel);
            var player = Part<VideoPlayer>(view, "videoPlayer");

            // A failed download leaves the promotion hidden.
            scene.gameObject.SetActive(true);
            // After the failed download the view's static index drops below zero, and the panel
            // stays hidden.
            Until(() => (int)typeof(CrossPromoView).GetField("currentIndex", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) < 0);
            Assert.False(panel.activeSelf);

            // Three entries, one not shown. The query string is dropped from the cached file name,
            // so A is stored as A.mp4.
            app.GlobalSettings.CrossPromoList = new[] { ("A", true), ("Hidden", false), ("B", true) }
                .Select(e => new CrossPromoData { Show = e.Item2, DisplayText = e.Item1, PlayStoreURL = "market://" + e.Item1, VideoURL = url + "v/" + e.Item1 + ".mp4?v=1" }).ToList();
            // Turning the view off and on makes it start again with the new list.
            view.gameObject.SetActive(false);
            view.gameObject.SetActive(true);
            Until(() => panel.activeSelf);
            Assert.Equal("A", Part<Text>(view, "displayText").text);
            Assert.Equal("file://" + DataPath + "/Data/A.mp4", player.url);
            // The cached file holds the server's body, the request path.
            Assert.Equal("/v/A.mp4", File.ReadAllText(Path.Combine(DataPath, "Data", "A.mp4")));
            Assert.True(player.isPlaying);
            view.OnPlayButtonClicked();
            Assert.Equal("market://A", UnityEngine.Application.LastOpenedUrl);
            Assert.Contains(SpilTracking.Tracked, e => e.Name == "CrosspromoClicked" && (string)e.Parameters["displayName"] == "A");

            // Every second loop the next shown entry plays; a video once fetched comes from the cache.
            Step(VideoPlayer.ClipLength + 0.1f);
            Assert.Equal("A", Part<Text>(view, "displayText").text);
            Step(VideoPlayer.ClipLength);
            Until(() => Part<Text>(view, "displayText").text == "B");
            Step(2 * VideoPlayer.ClipLength);
            // Two more loops bring A back from the cache, so only gone.txt, A and B were
            // requested: three requests.
            Until(() => Part<Text>(view, "displayText").text == "A");
            Assert.Equal(3, requests);

            // The next menu's view goes on from the entry shown and still switches after its loops.
            CloseScene();
            scene = Root();
            view = Add<CrossPromoView>(scene);
            Set(view, "objectToHide", Child(view.gameObject, "panel"));
            scene.gameObject.SetActive(true);
            Until(() => Part<Text>(view, "displayText").text == "A");
            Step(2 * VideoPlayer.ClipLength);
            Until(() => Part<Text>(view, "displayText").text == "B");

            // A loader used again after a failed download downloads again.
            var loader = new VideoLoader();
            var failures = 0;
            loader.Load(url + "gone.txt", _ => { }, () => failures++);
            Until(() => failures == 1);
            loader.Load(url + "gone.txt", _ => { }, () => failures++);
            Until(() => failures == 2);
            Assert.Empty(EngineLoop.Exceptions);
        }

        // ---- 10. free power-up ----

        [Fact]
        public void FreePowerUpComesWithAWatchedRewardedVideo()
        {
            Install();
            // The loading view is put in the container so the power-up can show and hide it around
            // a video.
            var loading = Create<SceneLoadingView>();
            ContainerManager.Add(loading);
            var hud = Root();
            var power = Add<WeaponAbilityView>(hud, false);
            var icon = Part<Image>(power, "abilityIcon");
            hud.gameObject.SetActive(true);
            // The button starts disabled and turns active within 0.1 s while a rewarded video is
            // available.
            Assert.Equal("disableSprite", icon.sprite.name);
            Step(0.1f);
            Assert.Equal("activeSprite", icon.sprite.name);

            // Closed before its end: no reward, a new video is requested.
            Spil.Instance.RewardedVideoWatched = false;
            power.OnPointerClick();
            Assert.True(loading.gameObject.activeSelf);
            Step(0.1f);
            Assert.False(loading.gameObject.activeSelf || app.FreePowerupIsAvailable);
            Step(0.1f);
            Assert.Equal("activeSprite", icon.sprite.name);

            // A watched video grants the free power-up and disables the button.
            Spil.Instance.RewardedVideoWatched = true;
            power.OnPointerClick();
            Step(0.1f);
            Assert.True(app.FreePowerupIsAvailable);
            Assert.Equal("disableSprite", icon.sprite.name);
            Assert.False(loading.gameObject.activeSelf);

            // Shown again, a video closed before its end hides the loading view and requests the next one.
            power.gameObject.SetActive(false);
            power.gameObject.SetActive(true);
            Step(0.1f);
            Spil.Instance.RewardedVideoWatched = false;
            power.OnPointerClick();
            Step(0.2f);
            Assert.False(loading.gameObject.activeSelf);
            Assert.Equal("activeSprite", icon.sprite.name);

            // No video to be had: the button stays off and a click does nothing.
            Spil.Instance.RewardedVideoAvailable = false;
            power.gameObject.SetActive(false);
            power.gameObject.SetActive(true);
            Step(0.2f);
            Assert.Equal("disableSprite", icon.sprite.name);
            power.OnPointerClick();
            Assert.False(loading.gameObject.activeSelf);
        }

        // ---- 11. small ones ----

        [Fact]
        public void SmallButtonsLoadScenesOpenAddressesKeepTogglesAndTrack()
        {
            Install();
            var loading = Create<SceneLoadingView>();
            // Kept across the scene load, so the test can still check it after Level has loaded.
            Object.DontDestroyOnLoad(loading.gameObject);
            ContainerManager.Add(loading);
            var scene = Root();
            // The launcher loads the Level scene asynchronously.
            var launcher = Set(Set(Add<SceneLauncherButton>(scene), "ascyncLoad", true), "targetScene", ApplicationScenes.Level);
            var link = Add<UrlOpenButton>(scene);
            var toggle = Add<Toggle>(scene);
            var cached = Set(Set(Add<CachedStateToggle>(scene), "key", "tips"), "toggle", toggle);
            scene.gameObject.SetActive(true);

            // With no url set, Open opens nothing.
            link.Open();
            Assert.Null(UnityEngine.Application.LastOpenedUrl);
            Set(link, "url", "https://example.org/privacy");
            link.Open();
            Assert.Equal("https://example.org/privacy", UnityEngine.Application.LastOpenedUrl);

            // The toggle starts on. Its change to off is saved under "tips", and re-enabling the
            // cached toggle restores off over the later on.
            Assert.True(toggle.isOn);
            toggle.isOn = false;
            cached.OnStateChanged();
            cached.enabled = false;
            toggle.isOn = true;
            cached.enabled = true;
            Assert.False(toggle.isOn);

            // Accepting the privacy policy tracks GDPRAccept.
            Add<PrivacyPolicyView>(scene).OnAcceptButonClicked();
            Assert.True(Tracked("GDPRAccept"));

            // The loading view appears while the load is unfinished. After one step Level is
            // active and the old scene's root is destroyed.
            launcher.OnButtonClicked();
            Assert.True(loading.gameObject.activeSelf);
            Assert.False(loading.Target.isDone);
            Step(0.1f);
            Assert.Equal("Level", SceneManager.GetActiveScene().name);
            Assert.True(loading.Target.isDone);
            Assert.True(scene == null);
        }

        [Fact]
        public void PopupsRateAskToQuitAndShowMessages()
        {
            Install();
            BuildMenu();
            Func<string, Button> button = name => Part<Button>(popup, name);
            // "Later" closes the window and leaves the rate counter off -1. "Rate" opens the Play
            // Store page for this application's identifier.
            popup.OnRatePopUp();
            button("rateLaterButton").onClick.Invoke();
            Assert.False(Window("rateWindow").activeSelf);
            Assert.NotEqual(-1, PlayerPrefs.GetInt("rateUs"));
            popup.OnRatePopUp();
            button("rateButton").onClick.Invoke();
            Assert.Equal("https://play.google.com/store/apps/details?id=" + UnityEngine.Application.identifier, UnityEngine.Application.LastOpenedUrl);
            Assert.False(Window("rateWindow").activeSelf);
            // After the rate press the counter reads -1 in the next process.
            NewProcess();
            Assert.Equal(-1, PlayerPrefs.GetInt("rateUs"));

            Install();
            BuildMenu();
            popup.OnRatePopUp();
            // "Never" sets -1 whatever the counter held before, here 3.
            PlayerPrefs.SetInt("rateUs", 3);
            Part<Button>(popup, "rateNeverButton").onClick.Invoke();
            Assert.Equal(-1, PlayerPrefs.GetInt("rateUs"));

            // A message's text is shown, and OK closes its window.
            popup.OnMessagePopUp("Title", "Hello");
            Assert.Equal("Hello", Part<Text>(popup, "messageText").text);
            button("okButton").onClick.Invoke();
            Assert.False(Window("messageWindow").activeSelf);
            // The dialog shows its title and message. No closes it without quitting, and yes quits
            // the application.
            popup.OnDialogPopUp("Zombies", "Exit Zombies?");
            Assert.Equal(new[] { "Zombies", "Exit Zombies?" }, new[] { "dialogTitle", "dialogMessage" }.Select(t => Part<Text>(popup, t).text));
            button("noButton").onClick.Invoke();
            Assert.False(Window("dialogWindow").activeSelf || UnityEngine.Application.IsQuitting);
            popup.OnDialogPopUp("Zombies", "Exit Zombies?");
            button("yesButton").onClick.Invoke();
            Assert.True(UnityEngine.Application.IsQuitting);
        }
    }
}
