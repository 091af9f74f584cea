/*
 * Tests the game's cloud save against a real HTTP key-value server. CloudTest binds a
 * KeyValueListener to a free loopback port and publishes its address through
 * KEY_VALUE_SERVICE_URL. StepUntil advances frames while the listener answers in real time. Each
 * test either enters the install state directly or launches the game. It then drives events,
 * sign-in or the settings view, and checks what reached Cloud.Values and PlayerPrefs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.DailyBonus;
using Common.EventsSystem;
using Common.FSM;
using Common.Purchases;
using Common.Serialization;
using Common.Tutorial;
using Container;
using KeyValueServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zombies.Application;
using Zombies.Application.Install.States;
using Zombies.Social;
using Zombies.UI;

namespace Game.Tests
{
    /// <summary>A GameTest whose cloud store is the KeyValueServer on a free local port.</summary>
    public abstract class CloudTest : GameTest
    {
        protected readonly KeyValueListener Cloud;
        protected readonly string CloudUrl;

        protected CloudTest()
        {
            // Port 0 lets the OS pick a free loopback port. The probe is stopped at once so that
            // the KeyValueListener can bind that same port under the URL built from it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            CloudUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Cloud = new KeyValueListener(CloudUrl);
            // Every test starts pointed at this listener. The failed-fetch test swaps the variable
            // to a silent port, then sets it back to CloudUrl.
            Environment.SetEnvironmentVariable("KEY_VALUE_SERVICE_URL", CloudUrl);
        }

        public override void Dispose()
        {
            base.Dispose();
            Cloud.Dispose();
        }

        /// <summary>
        /// Enters the install state by hand rather than launching the game, then returns the
        /// ApplicationManager it registered in the container.
        /// </summary>
        protected static ApplicationManager InstallManager()
        {
            ((IState)new ApplicationManagerInstallState()).OnEnterState();
            return ContainerManager.Get<ApplicationManager>();
        }

        /// <summary>Steps small frames, giving HTTP answers real time, until done (at most 5 s of game time).</summary>
        protected static void StepUntil(Func<bool> done)
        {
            // 500 frames of 0.01 s bound the wait at 5 s of game time. The 5 ms sleep before each
            // frame, about 2.5 s in all, gives the listener's replies time to arrive. The final
            // Assert evaluates done once more, so a wait that runs out fails the test.
            for (var i = 0; i < 500 && !done(); i++)
            {
                Thread.Sleep(5);
                EngineLoop.Step(0.01f);
            }
            Assert.True(done());
        }
    }

    public sealed class CloudSaveTests : CloudTest
    {
        private static RemotePlayerAccount Remote => ContainerManager.Get<ApplicationManager>().RemotePlayerAccount;

        [Fact]
        public void ADayChangeSavesTheRemoteAccountToTheCloudUnderItsPlayerId()
        {
            var manager = InstallManager();
            manager.RemotePlayerAccount.IncreaseCurrency(250);
            var id = manager.RemotePlayerAccount.PlayerId;

            // The 3 passed with DayChanged becomes the Day of the saved account checked below.
            EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.DayChanged, 3);
            StepUntil(() => Cloud.Values.ContainsKey(id));

            // The cloud value is the very JSON string stored locally under
            // PLAYER_REMOTE_ACCOUNT_KEY. The car data inside it equals PlayerAccount in remote
            // format.
            Assert.Equal(PlayerPrefs.GetString(ApplicationManager.PLAYER_REMOTE_ACCOUNT_KEY), Cloud.Values[id]);
            var saved = JsonSerializer.Deserialize<RemotePlayerAccount>(Cloud.Values[id]);
            Assert.Equal(250f, saved.Currency);
            Assert.Equal(3, saved.Day);
            Assert.Equal(manager.PlayerAccount.ToRemoteFormat(), saved.CarsData);
        }

        [Fact]
        public void SignInAtStartRestoresTheCloudSave()
        {
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player-7");
            // Cloud account: currency 300, level 5, day 4. Its car data is two six-character
            // groups followed by 66 zeros, 78 characters in all.
            var cloudAccount = new RemotePlayerAccount("player-7", "", "120000" + "100000" + new string('0', 66), 300, 5) { Day = 4 };
            Cloud.Values["player-7"] = JsonSerializer.Serialize(cloudAccount);

            Launch();
            StepUntil(() => ContainerManager.Contains<ApplicationManager>() && Remote.CurrentLevel == 5);

            // The merge rules are UpdatePlayerAccountMergesByItsRules'; here the later day, grades and bonuses taken.
            Assert.Equal(4, Remote.Day);
            Assert.Equal(2, ContainerManager.Get<ApplicationManager>().PlayerAccount.Cars.First().Abilities[0].CurrentGradeLevel);
            Assert.Equal(4, ContainerManager.Get<DailyBonusManager>().LoadDailyBonuses().Bonuses.Count(b => b.Rewarded));
        }

        [Fact]
        public void SignInWithAFailedFetchKeepsTheCloudSave()
        {
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player-7");
            var cloudSave = JsonSerializer.Serialize(new RemotePlayerAccount("player-7", "", new string('0', 78), 300, 5) { Day = 4 });
            Cloud.Values["player-7"] = cloudSave;
            // The fetch goes to a port that takes the connection and never answers; closing it fails the fetch.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Environment.SetEnvironmentVariable("KEY_VALUE_SERVICE_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");

            Launch();
            StepUntil(() => PlayerPrefs.GetInt("logout", -1) == 0);
            Environment.SetEnvironmentVariable("KEY_VALUE_SERVICE_URL", CloudUrl);
            // CloudUrl is restored before the silent port closes. Any save sent after the failed
            // fetch therefore lands in Cloud, where the checks below would see it overwrite the
            // cloud copy.
            silent.Stop();
            StepUntil(() => ContainerManager.Contains<IStoreManager>());
            // Thirty more 0.01 s frames with 10 ms sleeps give any late upload time to arrive.
            for (var i = 0; i < 30; i++, Thread.Sleep(10)) EngineLoop.Step(0.01f);

            // The cloud copy is unchanged and the local level is still 1. A failed fetch neither
            // applies the cloud save nor replaces it with the local account.
            Assert.Equal(cloudSave, Cloud.Values["player-7"]);
            Assert.Equal(1u, Remote.CurrentLevel);
        }

        [Fact]
        public void UpdatePlayerAccountMergesByItsRules()
        {
            var manager = InstallManager();
            var local = manager.RemotePlayerAccount;
            local.IncreaseCurrency(50);
            local.Day = 5;
            local.IncreaseTutorialStep(TutorialSteps.Upgrade);
            var id = local.PlayerId;

            // Empty data changes nothing; data that reads as null pushes the local account instead.
            manager.UpdatePlayerAccount("");
            Assert.Equal(50f, local.Currency);
            manager.UpdatePlayerAccount("null");
            StepUntil(() => Cloud.Values.ContainsKey(id));

            // Remote account: id cloud-id, currency 20, level 3, day 3, the Input tutorial step,
            // and only the second car group set.
            var remote = new RemotePlayerAccount("cloud-id", "", "000000" + "100000" + new string('0', 66), 20, 3) { Day = 3 };
            remote.IncreaseTutorialStep(TutorialSteps.Input);
            manager.UpdatePlayerAccount(JsonSerializer.Serialize(remote));

            // Traced against the local values: id, level, currency and bought cars come from the
            // remote. Day keeps the later 5 over 3. Tutorial steps are the union of Input and
            // Upgrade. Both accounts are then written to PlayerPrefs.
            Assert.Equal("cloud-id", local.PlayerId);
            Assert.Equal(3u, local.CurrentLevel);
            Assert.Equal(20f, local.Currency);
            Assert.Equal(5, local.Day);
            Assert.True(local.IsTutorialStepCompleted(TutorialSteps.Input));
            Assert.True(local.IsTutorialStepCompleted(TutorialSteps.Upgrade));
            Assert.Equal(new[] { "02" }, manager.PlayerAccount.Cars.Where(c => c.Bought).Select(c => c.CarId));
            Assert.Equal(JsonSerializer.Serialize(local), PlayerPrefs.GetString(ApplicationManager.PLAYER_REMOTE_ACCOUNT_KEY));
            Assert.Equal(JsonSerializer.Serialize(manager.PlayerAccount), PlayerPrefs.GetString(ApplicationManager.PLAYER_ACCOUNT_KEY));
        }

        [Fact]
        public void LoginButtonSignsInOrTimesOutAndLogoutSignsOut()
        {
            InstallManager();
            var view = Create<SettingsView>();
            Set(view, "deviceIdText", Create<Text>());
            Set(view, "soundButton", Create<Image>().gameObject.AddComponent<Button>());
            Set(view, "musicButton", Create<Image>().gameObject.AddComponent<Button>());
            var logout = new GameObject("Logout");
            Set(view, "loginButton", new GameObject("Login"));
            Set(view, "logoutButton", logout);
            view.gameObject.SetActive(true);
            var store = ContainerManager.Get<IStoreManager>();

            // No player id: sign-in fails at once, and only the 7 s timeout completes the state.
            view.OnLogin();
            Step(0.1f);
            Assert.Equal(1, PlayerPrefs.GetInt("logout"));
            // 0.1 + 6.5 = 6.6 s is short of the 7 s timeout, so the store is not yet initialized.
            // Another 0.6 s makes 7.2 s and completes the state.
            Step(6.5f);
            Assert.False(store.IsInitialized);
            Step(0.6f);
            Assert.True(store.IsInitialized);

            // Signed in, the fetch finds nothing stored: the local account becomes the cloud save.
            Environment.SetEnvironmentVariable("PLAY_GAMES_PLAYER_ID", "player-7");
            view.OnLogin();
            StepUntil(() => logout.activeSelf && Cloud.Values.ContainsKey("player-7"));
            Assert.Equal("player-7", Remote.PlayerId);
            Assert.Equal(0, PlayerPrefs.GetInt("logout"));
            Assert.Equal(JsonSerializer.Serialize(Remote), Cloud.Values["player-7"]);

            view.OnLogout();
            Assert.False(Social.localUser.authenticated);
            Assert.Equal(1, PlayerPrefs.GetInt("logout"));
        }
    }
}
