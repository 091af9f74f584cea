/*
 * End-to-end play tests that build the Level scene by hand, start it through the launcher and
 * drive the engine in fixed time steps. Along the way they assert on HUD texts, account state,
 * tracking events and where objects end up. The constructor runs the start-up states so the
 * application, server connection and input strategy exist before a level loads, and it captures
 * every log line so each test can end by asserting nothing errored. LoadLevel wires views, camera
 * rig, spawn zone, effects, cheer words and sounds into LevelSettings before activating the
 * launcher; Reload reloads the scene and rebuilds it for another try on the same account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.AccelerationSystem;
using Common.Advertisement;
using Common.Components;
using Common.Control;
using Common.Effects;
using Common.FSM;
using Common.GUI;
using Common.Serialization;
using Common.Tutorial;
using Container;
using Data.Records;
using DG.Tweening;
using GooglePlayGames;
using Level;
using SpilGames.Unity;
using SpilGames.Unity.Base.Implementations.Tracking;
using Units.Cars;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using ValviLix.UnityDatabase;
using Xunit;
using Zombies.Application;
using Zombies.Application.Install.States;
using Zombies.Social;
using Zombies.UI;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public sealed class LevelTests : GameTest
    {
        /// <summary>
        /// Each engine log line as "Type: message", read by AssertNoErrors and, after being
        /// cleared, by the interstitial test.
        /// </summary>
        private readonly List<string> logs = new List<string>();
        /// <summary>
        /// References kept from the latest LoadLevel so tests can read HUD texts, audio and panels
        /// once the level is running; every LoadLevel replaces them.
        /// </summary>
        private LevelSettings settings;
        private AudioSource ambient, music;
        private Text healthText, killsText, bucksText, wordText, totalText;
        private RectTransform cachedMarker;
        private Image fuel;
        private GameObject revivePanel;
        private ReviveView reviveView;
        private LevelFinishView finishView;
        private Button freeBucksButton;

        public LevelTests()
        {
            // Subscribed before start-up so its logs are captured too; Dispose unsubscribes before
            // the base cleanup so later tests stop writing into this list.
            Application.logMessageReceived += OnLog;
            StartUp();
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        private void OnLog(string text, string stackTrace, LogType type) => logs.Add(type + ": " + text);

        /// <summary>The start-up's services (ads stay available: no store), and Spil connected.</summary>
        private static void StartUp()
        {
            // The states are entered directly, in this order, without a state machine, then one
            // 0.1-second step runs.
            foreach (IState state in new IState[] { new ApplicationManagerInstallState(), new ConnectToServerState(), new CreateInputStrategyState() }) state.OnEnterState();
            Step(0.1f);
        }

        private static ApplicationManager App => ContainerManager.Get<ApplicationManager>();
        private static RemotePlayerAccount Account => App.RemotePlayerAccount;
        /// <summary>
        /// Looked up again on every access, so it always finds the car built by the most recent
        /// LoadLevel.
        /// </summary>
        private static Transform Car => Object.FindObjectOfType<CarView>().transform;
        private static LevelRecord[] Records => Database.RuntimeInstance.GetTable<LevelRecord>().Records.ToArray();

        private static CarModel CarModel
        {
            get
            {
                // The TryGet result is ignored and the acceleration model registered for the car
                // transform is cast straight to CarModel.
                ContainerManager.Get<AccelerationManager>().TryGetAccelerationModel(Car, out var model);
                return (CarModel)model;
            }
        }

        /// <summary>Builds the Level scene for the player's level: HUD viewers under a ViewersController, the
        /// level's objects in LevelSettings, then the LevelLauncher, which starts the level in its Awake.</summary>
        private void LoadLevel(uint level = 1)
        {
            // The level has to be on the account before the launcher activates, because the
            // launcher starts the level in its Awake.
            Account.SetCurrentLevel(level);
            Text NewText() => new GameObject("Text").AddComponent<Text>();
            Image NewImage() => new GameObject("Image").AddComponent<Image>();
            var canvas = Create<ViewersController>("Canvas");
            // Creates a component under the canvas, sets its fields from alternating name/value
            // pairs, then activates it, so the view's start-up code already sees those fields.
            T View<T>(params object[] fields) where T : Component
            {
                var view = Create<T>(typeof(T).Name, canvas.transform);
                for (var i = 0; i < fields.Length; i += 2) Set(view, (string)fields[i], fields[i + 1]);
                view.gameObject.SetActive(true);
                return view;
            }

            var launcher = Create<LevelLauncher>();
            var pauseView = Create<PauseView>("Pause", canvas.transform);
            // isIndependentUpdate makes the countdown tween run on unscaled time, so it can finish
            // while timeScale is 0; on completion it calls PauseView.OnAnimationComplete.
            var countdown = pauseView.gameObject.AddComponent<DOTweenAnimation>();
            countdown.isIndependentUpdate = true;
            countdown.onComplete.AddPersistentListener(pauseView.OnAnimationComplete);
            Set(pauseView, "objectsToHide", new GameObject("Countdown"));
            Set(pauseView, "tweenAnimation", countdown);
            Set(pauseView, "textSequence", new List<Text> { NewText() });
            pauseView.gameObject.SetActive(true);

            View<HealthView>("healthText", healthText = NewText());
            View<DeathCounterView>("deathAmount", killsText = NewText());
            View<CurrencyView>("currencyAmount", bucksText = NewText());
            View<GasTankView>("fuelLevelImage", fuel = NewImage(), "lowLevelIndicator", NewImage());
            View<CheerfulWordsView>("wordText", wordText = NewText(), "contentSizeFitter", new GameObject().AddComponent<ContentSizeFitter>(), "moveDuration", 1f, "showDelay", 1f);
            var progressBar = NewImage();
            // The bar is 400 wide; the failed-level test expects the cached progress marker at 400
            // × progress / 100 along it.
            progressBar.rectTransform.sizeDelta = new Vector2(400f, 20f);
            var progressView = View<LevelProgressView>("carIcon", NewImage(), "carDistance", NewImage(), "cachedProgressIcon", cachedMarker = NewImage().rectTransform,
                "progress", progressBar, "currrentValueText", NewText(), "targetValueText", NewText(), "levelCompleteSprite", new GameObject());
            freeBucksButton = new GameObject("FreeBucks").AddComponent<Button>();
            finishView = View<LevelFinishView>("killedZombiesAmount", NewText(), "collectedBucksAmount", NewText(), "distanceCoveredAmount", NewText(),
                "totalAmount", totalText = NewText(), "progress", NewText(), "lobbyButton", new GameObject().AddComponent<Button>(), "freeBucksButton", freeBucksButton,
                "freeBucksButtonText", NewText(), "freeBucksAmount", NewText(), "amountIncreaseDuration", 1f, "pauseView", pauseView);
            var blocks = new GameObject("Blocks").AddComponent<AnimatedBlocks>();
            Set(blocks, "animatedBlocks", new Transform[0]);
            reviveView = View<ReviveView>("objectToHide", revivePanel = new GameObject("RevivePanel"), "timer", NewText(), "pauseView", pauseView,
                "timerImage", NewImage(), "progressText", NewText(), "levelLauncher", launcher, "animatedBlocks", blocks);

            // The camera sits under the rig. The start test expects the rig to end up parented to
            // the car, and the completion test expects the camera unparented once the level ends.
            var rig = new GameObject("CameraRig");
            var camera = new GameObject("MainCamera").AddComponent<Camera>();
            camera.transform.SetParent(rig.transform);
            var zone = new GameObject("SpawnZone");
            zone.AddComponent<Collider>().radius = 50f;
            var effects = Create<EffectsSystem>();
            var effect = new GameObject("Blood");
            // Every effect id uses the same Blood object, so any of these kills leaves a
            // Blood(Clone) in the scene.
            Set(effects, "effects", new[] { "Walker", "Barrel", "01" }.Select(id => new EffectsSystem.Effect { Id = id, Prefab = effect }).ToList());
            effects.gameObject.SetActive(true);
            var words = Create<CheerfulWords>();
            // Cheer words by kill count: the first kill shows Nice.
            Set(words, "words", new[] { new CheerfulWords.CheerfulWord { Kills = 1, Word = "Nice" }, new CheerfulWords.CheerfulWord { Kills = 3, Word = "Massacre" } });
            words.gameObject.SetActive(true);
            var sounds = Create<LevelSounds>();
            ambient = sounds.gameObject.AddComponent<AudioSource>();
            music = sounds.gameObject.AddComponent<AudioSource>();
            ambient.volume = 0.5f;
            music.volume = 0.8f;
            // The ambient source plays the clips at delays between 2 and 4 seconds and the other
            // source plays music. Their volumes, 0.5 and 0.8, are the levels the settings tests
            // expect restored.
            Set(sounds, "audioSource", ambient);
            Set(sounds, "backgroundMusic", music);
            Set(sounds, "clips", new[] { new AudioClip(), new AudioClip() });
            Set(sounds, "minDelay", 2f);
            Set(sounds, "maxDelay", 4f);
            sounds.gameObject.SetActive(true);

            // The LevelIndex given here is overwritten from the account, as the start test reads 4
            // after LoadLevel(4). TileSize 10 is the step the plane snaps to, and ZombieReward 1
            // is what the kill test reads as one buck per kill.
            settings = new LevelSettings
            {
                LevelIndex = 1, MainCamera = camera, GUIRoot = canvas.transform, EffectsSystem = effects, CheerfulWords = words, LevelSounds = sounds,
                CameraRig = rig, ProgressView = progressView, ControlsUI = new[] { new GameObject("Joystick") }, ZombieReward = 1,
                Plane = new GameObject("Plane").transform, TileSize = 10f, SpawnZoneCollider = zone.AddComponent<ColliderTrigger>()
            };
            // The LevelRules text maps the player's level to a level record.
            Set(launcher, "reusableLevelsRules", Resources.Load<TextAsset>("LevelRules"));
            Set(launcher, "levelSettings", settings);
            Set(launcher, "pauseView", pauseView);
            canvas.gameObject.SetActive(true);
            launcher.gameObject.SetActive(true);
        }

        /// <summary>The next try: the Level scene loaded again.</summary>
        private void Reload(uint level = 1)
        {
            // The account lives on across the reload, which is how failed counts and the cached
            // progress marker carry over to the next try.
            SceneManager.LoadScene("Level");
            Step(0.1f);
            LoadLevel(level);
        }

        private static bool StepUntil(Func<bool> condition, float seconds = 15f)
        {
            // Checks the condition before each 0.1-second step and stops once it holds; the final
            // check reports whether it held within the limit (15 s by default, 150 steps).
            for (var t = 0f; t < seconds && !condition(); t += 0.1f) EngineLoop.Step(0.1f);
            return condition();
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects, so pooled, deactivated units are not
        /// counted; only root-level clones are taken as units on the road.
        /// </summary>
        private static Transform[] OnRoad(string name) =>
            Object.FindObjectsOfType<Transform>().Where(t => t.name == name + "(Clone)" && t.parent == null).ToArray();

        /// <summary>Waits for a unit of that name on the road, puts it just ahead of the car and drives into it.</summary>
        private static void RunOver(string name = "Walker")
        {
            Assert.True(StepUntil(() => OnRoad(name).Any()));
            var unit = OnRoad(name)[0];
            // The unit is put 2.5 ahead along the car's heading so the next steps drive into it;
            // it counts as hit once destroyed or deactivated within 2 seconds.
            unit.position = Car.position + Car.forward * 2.5f;
            Assert.True(StepUntil(() => unit == null || !unit.gameObject.activeSelf, 2f));
        }

        /// <summary>Plays the level to its end, shortened by the remote distance multiplier.</summary>
        private void CompleteLevel()
        {
            // A LevelDistance multiplier of 0.03 shortens the level enough for the finish view to
            // appear within StepUntil's default 15 seconds.
            App.UpdateGlobalLevelSettings("{\"LevelDistance\":0.03}");
            LoadLevel();
            Assert.True(StepUntil(() => finishView.gameObject.activeSelf));
        }

        /// <summary>
        /// Counts tracked events of that name over the whole test, reloads included.
        /// </summary>
        private static int Tracked(string name) => SpilTracking.Tracked.Count(e => e.Name == name);

        /// <summary>
        /// Matches the "Error" and "Exception" prefixes that OnLog builds from the LogType.
        /// </summary>
        private void AssertNoErrors() => Assert.DoesNotContain(logs, l => l.StartsWith("Error") || l.StartsWith("Exception"));

        [Fact]
        public void StartBuildsTheCarThenStartsPlayAfterTheInputTutorial()
        {
            // Level 4 runs through the input tutorial at start, so the step is already completed
            // and the HUD reads 100 health, 0 kills and 0 bucks when LoadLevel returns.
            LoadLevel(4);

            // The rules CSV maps level 4 to record 2.
            Assert.Same(Records[1].LevelParameters.LevelSegments, settings.LevelParameters.LevelSegments);
            Assert.Equal(4u, settings.LevelIndex);
            Assert.Same(Car, settings.CameraRig.transform.parent);
            Assert.True(ContainerManager.Contains<LevelManager>());
            Assert.True(Account.IsTutorialStepCompleted(TutorialSteps.Input));
            Assert.Equal(("100", "0", "0"), (healthText.text, killsText.text, bucksText.text));
            Assert.True(settings.ProgressView.gameObject.activeSelf);
            Assert.True(music.isPlaying);
            Assert.Equal(1, Tracked("Level_4_start"));
            Assert.Empty(OnRoad("Walker"));

            // The banner and the first walker appear only after about two seconds of play, not at
            // load.
            Step(2.1f);
            Assert.True(Spil.Instance.BannerVisible);
            Assert.Single(OnRoad("Walker"));

            // Leaving hides the banner; none while ads are unavailable or the remote settings turn it off.
            ContainerManager.Get<AdvertisementManager>().IsAvailable = false;
            Reload(4);
            Step(0.2f);
            Assert.False(Spil.Instance.BannerVisible);
            ContainerManager.Get<AdvertisementManager>().IsAvailable = true;
            App.UpdateGlobalSettings("{\"ShowLevelBanner\":false}");
            Reload(4);
            Step(0.2f);
            Assert.False(Spil.Instance.BannerVisible);
            // One start event per load: the first load and the two reloads.
            Assert.Equal(3, Tracked("Level_4_start"));
            AssertNoErrors();
        }

        [Fact]
        public void PastTheRulesTableLevelsCycleThroughReusableRecordsElseTakeTheLast()
        {
            // Level 7 is past the table's 5: (7 - 3 records - 1) wrapped by the 2 reusable ones picks the second;
            // with none reusable, the last record.
            foreach (var reusable in new[] { true, false })
            {
                // Each pass restarts and runs the start-up again, so the Reusable flags cleared in
                // the second pass only affect that pass.
                Restart();
                StartUp();
                if (!reusable) foreach (var r in Records) r.LevelParameters.Reusable = false;
                LoadLevel(7);
                // Both passes expect record 3: the second reusable record, or the last record when
                // none is reusable.
                Assert.Same(Records[2].LevelParameters.LevelSegments, settings.LevelParameters.LevelSegments);
            }
        }

        [Fact]
        public void UnitsSpawnAheadPerSegmentAndLeavingTheZoneAreRecycled()
        {
            // High start health keeps the car alive through the many hits of this long run.
            App.PlayerAccount.ActiveCar.StartHealth = 10000f;
            LoadLevel(2);
            var ai = ContainerManager.Get<AI.AIManager>();
            // Five units are built up front and parked inactive far below the road before anything
            // spawns.
            Assert.Equal(5, ai.AiTransforms.Count());
            Assert.All(ai.AiTransforms, t => Assert.True(!t.gameObject.activeSelf && t.position.y < -900f));
            Assert.NotNull(GameObject.Find("Road(Clone)"));

            Step(2.1f);
            var walker = Assert.Single(OnRoad("Walker"));
            // The first walker appears 37 to 41 from the car and not behind it.
            Assert.InRange(Vector3.Distance(walker.position, Car.position), 37f, 41f);
            Assert.True(Vector3.Dot(walker.position - Car.position, Car.forward) > -2f);
            Assert.Equal(5, ai.AiTransforms.Count());

            // Walkers the car leaves behind come back ahead and restart the spawn timer, so the fourth comes later.
            Step(10f);
            // Ten seconds later three walkers and two barrels are live, one more unit has been
            // built (six in all), and no runners have come yet.
            Assert.Equal(3, OnRoad("Walker").Length);
            Assert.Equal(6, ai.AiTransforms.Count());
            Assert.Equal(2, OnRoad("Barrel").Length);
            Assert.Empty(OnRoad("Runner"));

            walker = OnRoad("Walker")[0];
            // A walker 200 behind the car is out of the spawn zone and is moved back ahead of the
            // car instead of being destroyed.
            walker.position = Car.position - Car.forward * 200f;
            Step(0.2f);
            Assert.True(walker.gameObject.activeSelf);
            Assert.InRange(Vector3.Distance(walker.position, Car.position), 37f, 42f);
            var plane = settings.Plane.position;
            // The plane snaps to multiples of TileSize 10 and stays within one tile of the car
            // along z.
            Assert.Equal((0f, 0f), (plane.x % 10f, plane.z % 10f));
            Assert.InRange(Mathf.Abs(plane.z - Car.position.z), 0f, 10f);
            // Driving straight along the road, the plane never steps sideways.
            EngineLoop.Step(0.01f);
            // Vector3 is a struct, so plane still holds the position from before the 0.01-second
            // step; equal x values before and after show no sideways step.
            Assert.Equal((0f, 0f), (plane.x, settings.Plane.position.x));

            Step(7.4f);
            Assert.Equal(4, OnRoad("Walker").Length);
            // The second segment allows 3 walkers: what leaves the zone past that goes to the pool.
            Step(1f);
            // All walkers are pushed behind at once; the segment's limit is 3, so the surplus goes
            // to the pool and no new unit is built.
            foreach (var t in OnRoad("Walker")) t.position = Car.position - Car.forward * 200f;
            Step(0.2f);
            Assert.Equal(3, OnRoad("Walker").Length);
            Assert.Equal(6, ai.AiTransforms.Count());
            Step(6f);
            // Later segments bring runners and one car wreck.
            Assert.NotEmpty(OnRoad("Runner"));
            Assert.Single(OnRoad("Car_Wreck"));
            AssertNoErrors();
        }

        [Fact]
        public void CarSpeedsUpDrivesOnAndTurnsTowardStickAndButtons()
        {
            LoadLevel();
            Step(4f);
            // After 4 seconds the car is at its top speed of 15 and between 35 and 50 along z.
            Assert.Equal(15f, CarModel.CurrentMoveSpeed);
            Assert.InRange(Car.position.z, 35f, 50f);
            var tail = Car.GetComponent<CarView>().GetTail().transform;
            Assert.Equal(Car.position - Car.forward * 7.5f, tail.position); // a frame behind

            var wheel = Object.FindObjectsOfType<ParticleSystem>()[0];
            // With the stick full right the wheel particles emit while turning. After 0.3 seconds
            // the car faces 90 degrees and emission stops.
            CrossPlatformInputManager.SetAxis(InputManager.RIGHT_HORIZONTAL_AXIS_NAME, 1f);
            Step(0.1f);
            Assert.True(wheel.emission.enabled);
            Step(0.2f);
            Assert.Equal(90f, Car.eulerAngles.y, 1);
            Assert.False(wheel.emission.enabled);
            CrossPlatformInputManager.SetAxis(InputManager.RIGHT_HORIZONTAL_AXIS_NAME, 0f);
            var at = Car.position;
            Step(1f);
            // Facing +x at 15 per second, one second moves the car 15 along x.
            Assert.Equal(15f, Car.position.x - at.x, 1);

            // A tapped left button turns the car from 90 to 30 degrees, and the tail swings in, so
            // it sits closer than its 7.5 trailing distance.
            CrossPlatformInputManager.SetButtonDown(InputManager.LEFT_BUTTON_NAME);
            Step(0.1f);
            CrossPlatformInputManager.SetButtonUp(InputManager.LEFT_BUTTON_NAME);
            Assert.Equal(30f, Car.eulerAngles.y, 1);
            Assert.InRange(Vector3.Distance(tail.position, Car.position), 6f, 7.5f);
            AssertNoErrors();
        }

        [Fact]
        public void KillsPayCountCheerAndTriggerTheSpecialMoveOnce()
        {
            // A player id for the Play Games platform this test activates, so the cleaner
            // achievement can be read at the end.
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player");
            PlayGamesPlatform.Activate();
            Social.localUser.Authenticate((ok, error) => { });
            LoadLevel(2);
            var gui = settings.GUIRoot;

            RunOver();
            // The kill is counted and cheered at once, while the bucks text catches up about 2.5
            // seconds later.
            Assert.Equal(("1", "Nice", "0"), (killsText.text, wordText.text, bucksText.text));
            Assert.True(Account.IsTutorialStepCompleted(TutorialSteps.Zombie));
            Assert.NotNull(GameObject.Find("Blood(Clone)"));
            Step(2.5f);
            Assert.Equal("1", bucksText.text);

            // Kills 2 to 4 leave the GUI at full scale. The fifth starts the special move, which
            // hides the GUI (scale 0) and holds the car at top speed for about 3 seconds.
            for (var kills = 2; kills <= 4; kills++) RunOver();
            Assert.Equal(Vector3.one, gui.localScale);
            RunOver();
            Assert.Equal(("5", "5"), (killsText.text, bucksText.text));
            Assert.Equal(Vector3.zero, gui.localScale);
            Assert.Equal(CarModel.MaxMoveSpeed, CarModel.CurrentMoveSpeed);
            Step(3.1f);
            Assert.Equal(Vector3.one, gui.localScale);
            // A sixth kill after the move ends does not start it again.
            RunOver();
            Assert.Equal(Vector3.one, gui.localScale);
            double cleaner = 0;
            PlayGamesPlatform.Instance.LoadAchievements(a => cleaner = a.Single(x => x.id == "achievement_cleaner").percentCompleted);
            // The cleaner achievement reports 6, one per kill so far.
            Assert.Equal(6, cleaner);

            RunOver("Barrel");
            // After six kills and the barrel the bucks text reads 7.
            Assert.Equal("7", bucksText.text);
            AssertNoErrors();
        }

        [Fact]
        public void CompletionRaisesTheLevelAndPaysAllRewardsAfterTheFinishDelay()
        {
            // A LevelDistance of 0.05 keeps the level short. The level counter rises on
            // completion, while the finish view appears only 1.4 to 1.6 seconds later.
            App.UpdateGlobalLevelSettings("{\"LevelDistance\":0.05}");
            LoadLevel();
            RunOver();
            Assert.True(StepUntil(() => Account.CurrentLevel == 2));
            Assert.Equal(1, Tracked("Level_1_complete"));
            Assert.Null(settings.MainCamera.transform.parent);
            Assert.False(finishView.gameObject.activeSelf);
            Step(1.4f);
            Assert.False(finishView.gameObject.activeSelf);
            Step(0.2f);

            var result = finishView.Target;
            Assert.True(result.LevelCompleted);
            // A completed level pays the full distance of 100, plus the kills, plus the collected
            // bucks. All of it is credited to the account and saved with level 2.
            Assert.Equal(100f, result.DistanceCoveredAmount);
            Assert.True(result.DestroyedZombiesAmount >= 1f);
            Assert.Equal(result.DestroyedZombiesAmount + result.CollectedCurrencyAmount + 100f, result.TotalAmount);
            Assert.Equal(result.TotalAmount, Account.Currency);
            var saved = JsonSerializer.Deserialize<RemotePlayerAccount>(PlayerPrefs.GetString(ApplicationManager.PLAYER_REMOTE_ACCOUNT_KEY));
            Assert.Equal((result.TotalAmount, 2u), (saved.Currency, saved.CurrentLevel));
            AssertNoErrors();
        }

        [Fact]
        public void DeathOffersOneReviveThenTheFailedFinishPaysByProgress()
        {
            // With 10 health one walker kills the car, which is shrunk to zero scale and tracked
            // as failed.
            App.PlayerAccount.ActiveCar.StartHealth = 10f;
            LoadLevel();
            Assert.Equal("10", healthText.text);
            RunOver();
            Assert.Equal("0", healthText.text);
            Assert.Equal(1, Tracked("Level_1_failed"));
            Assert.Equal(Vector3.zero, Car.localScale);
            // The revive panel opens between 1.4 and 1.6 seconds after death and stops time.
            Step(1.4f);
            Assert.False(revivePanel.activeSelf);
            Step(0.2f);
            Assert.True(revivePanel.activeSelf);
            Assert.Equal(0f, Time.timeScale);

            // Reviving restores health, scale and time, and the walker run over right after it
            // leaves health at 10.
            reviveView.OnReviveButtonClicked();
            Step(0.1f);
            Assert.Equal(("10", 1f), (healthText.text, Time.timeScale));
            Assert.Equal(Vector3.one, Car.localScale);
            Assert.False(revivePanel.activeSelf);
            RunOver();
            Assert.Equal("10", healthText.text);
            // The second death skips the revive offer even with a video ready and goes straight to
            // the failed finish.
            Step(3f);
            RewardedVideoHolder.RequestVideo(); // a video is ready again, yet no second offer
            RunOver();
            Assert.Equal("0", healthText.text);
            Step(1.6f);
            Assert.False(revivePanel.activeSelf);
            Assert.True(finishView.gameObject.activeSelf);

            var result = finishView.Target;
            Assert.False(result.LevelCompleted);
            // A failed finish pays the whole-number progress percentage as distance, and the
            // failed count rises while the level stays at 1.
            Assert.InRange(result.Progress, 1f, 99f);
            Assert.Equal((int)result.Progress, result.DistanceCoveredAmount);
            Assert.Equal(result.TotalAmount, Account.Currency);
            Assert.Equal((1u, 1u), (Account.FailedLevelsCount, Account.CurrentLevel));

            // On the next try the cached marker shows where the car died, at 400 × progress / 100
            // along the 400-wide bar.
            Reload();
            Assert.True(cachedMarker.gameObject.activeSelf);
            Assert.Equal(400f * result.Progress / 100f, cachedMarker.localPosition.x, 3);
            AssertNoErrors();
        }

        [Fact]
        public void DecliningTheTimerOrNoVideoEndTheLevelFailed()
        {
            App.PlayerAccount.ActiveCar.StartHealth = 10f;
            // Three failure paths, each on a fresh reload of the same account, so the failed count
            // reaches 3.
            foreach (var path in new[] { "no video", "decline", "timer" })
            {
                // Without a video no panel opens. Declining, or letting the 5-second timer run
                // out, closes it, and in every path the failed finish shows with time running
                // again.
                Spil.Instance.RewardedVideoAvailable = path != "no video";
                Reload();
                RunOver();
                Step(1.6f);
                Assert.Equal(path != "no video", revivePanel.activeSelf);
                if (path == "decline") reviveView.OnCancelButtonClicked();
                if (path == "timer") Step(5f);
                Step(0.3f);
                Assert.False(revivePanel.activeSelf);
                Assert.True(finishView.gameObject.activeSelf);
                Assert.False(finishView.Target.LevelCompleted);
                Assert.Equal(1f, Time.timeScale);
            }
            Assert.Equal(3u, Account.FailedLevelsCount);
            AssertNoErrors();
        }

        [Fact]
        public void FinishScreenCountsUpAndTheVideoDoublesTheReward()
        {
            CompleteLevel();
            var total = finishView.Target.TotalAmount;
            // Finishing the show animations starts the count-up; the total text reaches its value
            // after about 4.5 seconds, and then the free bucks button is shown.
            finishView.OnShowAnimationsComplete();
            Step(0.1f);
            Assert.NotEqual("$" + total, totalText.text);
            Step(4.5f);
            Assert.Equal("$" + total, totalText.text);
            Assert.True(freeBucksButton.gameObject.activeSelf);

            // The video doubles the credited total, tracks one x2RewardUse event, saves the
            // account and goes back to the main menu.
            finishView.OnFreeBucksButtonClicked();
            Step(0.2f);
            Assert.Equal(2 * total, Account.Currency);
            Assert.Equal(1, Tracked("x2RewardUse"));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            var saved = JsonSerializer.Deserialize<RemotePlayerAccount>(PlayerPrefs.GetString(ApplicationManager.PLAYER_REMOTE_ACCOUNT_KEY));
            Assert.Equal(2 * total, saved.Currency);
            AssertNoErrors();
        }

        [Fact]
        public void LobbyShowsAnInterstitialOnEveryThirdFailedLevelAndTheMaxCoefficientQuadruples()
        {
            var ads = ContainerManager.Get<AdvertisementManager>();
            // failed levels before the lobby click, ads available → interstitial shown
            foreach (var (failed, available, shown) in new[] { (1, true, false), (3, false, false), (3, true, true) })
            {
                while (Account.FailedLevelsCount < failed) Account.IncreaseFailedLevels();
                CompleteLevel();
                ads.IsAvailable = available;
                // Cleared here so that only logs from this lobby click are checked.
                logs.Clear();
                finishView.OnLobbyButtonClicked();
                Step(0.3f);
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Assert.Equal(shown, logs.Contains("Log: Spil: showing interstitial"));
            }

            CompleteLevel(); // the fourth finish screen: the coefficient is at its maximum
            var (before, total) = (Account.Currency, finishView.Target.TotalAmount);
            finishView.OnFreeBucksButtonClicked();
            Step(0.2f);
            // At the maximum coefficient the video adds three more totals, and the max flag is
            // cleared once used.
            Assert.Equal(before + 3 * total, Account.Currency);
            Assert.False(ads.IsMaxCoefficient);
            AssertNoErrors();
        }

        [Fact]
        public void LosingFocusPausesUntilTheResumeCountdownEnds()
        {
            LoadLevel();
            // objectsToHide holds the Countdown object that LoadLevel gave the pause view.
            var countdown = (GameObject)Get(Object.FindObjectOfType<PauseView>(), "objectsToHide");
            Step(1f);
            Assert.True(Spil.Instance.BannerVisible);
            // Losing focus stops time and hides both the banner and the countdown, and the car
            // stays put through a second of steps.
            EngineLoop.SetApplicationFocus(false);
            Assert.Equal(0f, Time.timeScale);
            Assert.False(Spil.Instance.BannerVisible || countdown.activeSelf);
            var at = Car.position;
            Step(1f);
            Assert.Equal(at, Car.position);

            // With focus back, the countdown shows with time and sound still off; about 1.2
            // seconds later both are restored and the banner returns.
            EngineLoop.SetApplicationFocus(true);
            Step(0.5f);
            Assert.Equal((0f, 0f), (Time.timeScale, AudioListener.volume));
            Assert.True(countdown.activeSelf);
            // Focus lost again during the countdown: the sound comes back at its level all the same.
            EngineLoop.SetApplicationFocus(false);
            EngineLoop.SetApplicationFocus(true);
            Step(1.2f);
            Assert.Equal((1f, 1f), (Time.timeScale, AudioListener.volume));
            Assert.False(countdown.activeSelf);
            Assert.True(Spil.Instance.BannerVisible);
            Assert.NotEqual(at, Car.position);
            AssertNoErrors();
        }

        [Fact]
        public void AmbientSoundsPlayAtRandomIntervalsAndMusicFollowsItsSetting()
        {
            LoadLevel();
            Step(1f);
            Assert.True(ambient.isPlaying && music.isPlaying);
            Assert.Equal((0.5f, 0.8f), (ambient.volume, music.volume));
            // With the clip cleared, a new one is chosen within the 2 to 4 second delay.
            ambient.clip = null;
            Step(4f);
            Assert.NotNull(ambient.clip);

            // The music setting mutes only the music, and turning it back on restores 0.8.
            App.ApplicationSettings.IsMusicOn = false;
            Step(0.1f);
            Assert.Equal((0.5f, 0f), (ambient.volume, music.volume));
            App.ApplicationSettings.IsMusicOn = true;
            Step(0.1f);
            Assert.Equal(0.8f, music.volume);
            AssertNoErrors();
        }

        [Fact]
        public void ReplayingScalesTheRecordsDistanceAndRewardOnce()
        {
            // Trace: the distance multiplier 0.08 and reward multiplier 2 are applied once even
            // across two loads; 12 and 300 are record 2's 150 × 0.08 and 150 × 2, not compounded.
            App.UpdateGlobalLevelSettings("{\"LevelDistance\":0.08,\"LevelReward\":2}");
            LoadLevel(4);
            Reload(4);
            Assert.Equal(12f, settings.ProgressView.Target.LevelDistance, 3);
            Assert.Equal(300f, settings.LevelParameters.LevelReward, 3);
            AssertNoErrors();
        }

        [Fact]
        public void TheSpecialMoveHoldsTheTopSpeedUntilItCompletes()
        {
            // A threshold of one kill means the first walker starts the special move, and a barrel
            // hit during the move leaves the car at top speed.
            Records[1].LevelParameters.ZombiesForSpecialAbility = 1;
            LoadLevel(2);
            RunOver();
            Step(0.2f);
            Assert.Equal(CarModel.MaxMoveSpeed, CarModel.CurrentMoveSpeed);
            RunOver("Barrel");
            Assert.Equal(Vector3.zero, settings.GUIRoot.localScale);
            Assert.Equal(CarModel.MaxMoveSpeed, CarModel.CurrentMoveSpeed);

            // Once it completes, a barrel slows the car again.
            Step(3.1f);
            RunOver("Barrel");
            Assert.True(CarModel.CurrentMoveSpeed < CarModel.MaxMoveSpeed);
            AssertNoErrors();
        }

        [Fact]
        public void TheFuelGaugeDrainsFromTheLevelsCapacity()
        {
            // Trace: with a capacity of 20, 10 seconds leave the gauge half full, so it drains one
            // unit per second.
            Records[0].LevelParameters.LevelFuelCapacity = 20f;
            LoadLevel();
            Step(10f);
            Assert.Equal(0.5f, fuel.fillAmount, 2);
            AssertNoErrors();
        }

        [Fact]
        public void AmbientSoundsFollowTheSoundsSetting()
        {
            LoadLevel();
            // The sounds setting mutes only the ambient source, and turning it back on restores
            // 0.5.
            App.ApplicationSettings.IsSoundsOn = false;
            Step(0.1f);
            Assert.Equal(0f, ambient.volume);
            App.ApplicationSettings.IsSoundsOn = true;
            Step(0.1f);
            Assert.Equal(0.5f, ambient.volume);
            AssertNoErrors();
        }
    }
}
