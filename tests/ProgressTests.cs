/*
 * Tests that state, remote config, reminders and analytics behave correctly across app launches.
 * Each test drives the game through the test base's InstallManager, Restart, Launch and Step
 * helpers, then reads the results back through ContainerManager, the runtime Database tables,
 * PlayerPrefs-backed accounts or the recorded notification and tracking lists. Remote-config tests
 * must write their file with WriteRemoteConfig before Launch, because the values are only applied
 * during the start-up that Step then runs.
 */
using System;
using System.IO;
using System.Linq;
using Analytic;
using Common.DailyBonus;
using Common.Serialization;
using Common.Tutorial;
using Container;
using Data.Records;
using Newtonsoft.Json.Linq;
using SpilGames.Unity;
using SpilGames.Unity.Base.Implementations.Tracking;
using Unity.Notifications.Android;
using UnityEngine;
using ValviLix.UnityDatabase;
using Xunit;
using Zombies.Application;
using Zombies.Application.Services;

namespace Game.Tests
{
    public sealed class ProgressTests : CloudTest
    {
        [Fact]
        public void ProgressSurvivesARestart()
        {
            // Changes settings, the second car and the remote account, and saves both. After a
            // restart and a fresh InstallManager, every value must read back from storage.
            // IsSoundsOn is never touched, so it must keep its default.
            var manager = InstallManager();
            manager.ApplicationSettings.Volume = 0.4f;
            manager.ApplicationSettings.IsMusicOn = false;
            manager.SaveApplicationSettings();
            // The car at index 1 is the one whose CarId must later read "02" as the active car.
            var car = manager.PlayerAccount.Cars.ElementAt(1);
            car.Bought = true;
            car.Abilities[2].CurrentGradeLevel = 3;
            manager.PlayerAccount.SetActiveCar(car);
            var remote = manager.RemotePlayerAccount;
            remote.IncreaseCurrency(120);
            remote.IncreaseLevel();
            remote.IncreaseTutorialStep(TutorialSteps.Input);
            remote.Day = 2;
            var id = remote.PlayerId;
            manager.SavePlayerAccount();

            Restart();
            manager = InstallManager();

            Assert.Equal(0.4f, manager.ApplicationSettings.Volume);
            Assert.False(manager.ApplicationSettings.IsMusicOn);
            Assert.True(manager.ApplicationSettings.IsSoundsOn);
            remote = manager.RemotePlayerAccount;
            Assert.Equal(120f, remote.Currency);
            // A single IncreaseLevel call must yield level 2 after the reload.
            Assert.Equal(2u, remote.CurrentLevel);
            Assert.True(remote.IsTutorialStepCompleted(TutorialSteps.Input));
            Assert.Equal(2, remote.Day);
            // The PlayerId must be kept across the restart, not regenerated.
            Assert.Equal(id, remote.PlayerId);
            car = manager.PlayerAccount.Cars.ElementAt(1);
            Assert.True(car.Bought);
            Assert.Equal(3, car.Abilities[2].CurrentGradeLevel);
            Assert.Equal("02", manager.PlayerAccount.ActiveCar.CarId);
        }

        [Fact]
        public void ANewOrIncompleteAccountGetsTheFirstCarAndANewPlayerId()
        {
            var manager = InstallManager();
            Assert.Equal("01", manager.PlayerAccount.ActiveCar.CarId);
            Assert.True(Guid.TryParse(manager.RemotePlayerAccount.PlayerId, out _));
            // A fresh account has Day -1 until stored data says otherwise.
            Assert.Equal(-1, manager.RemotePlayerAccount.Day);

            // Clearing the container makes the next InstallManager build a new manager that reads
            // PlayerPrefs again. The stored JSON lacks a car and a PlayerId, but it does carry Day
            // 4, which must survive while the missing parts get defaults.
            ContainerManager.Clear();
            PlayerPrefs.SetString(ApplicationManager.PLAYER_ACCOUNT_KEY, "{}");
            PlayerPrefs.SetString(ApplicationManager.PLAYER_REMOTE_ACCOUNT_KEY, "{\"Day\":4}");
            manager = InstallManager();
            Assert.Equal("01", manager.PlayerAccount.ActiveCar.CarId);
            Assert.True(Guid.TryParse(manager.RemotePlayerAccount.PlayerId, out _));
            Assert.Equal(4, manager.RemotePlayerAccount.Day);
        }

        private void WriteRemoteConfig(JObject config)
        {
            var path = Path.Combine(DataPath, "remote-config.json");
            // File.WriteAllText throws DirectoryNotFoundException when DataPath does not exist
            // yet, so the directory is created first.
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(path, config.ToString());
            // The file path is published in SPIL_REMOTE_CONFIG, and every caller invokes this
            // before Launch.
            Environment.SetEnvironmentVariable("SPIL_REMOTE_CONFIG", path);
        }

        /// <summary>
        /// First throws InvalidOperationException when no record matches, so a missing record fails
        /// the test loudly.
        /// </summary>
        private static T Record<T>(Func<T, bool> match) where T : ValviLix.UnityDatabase.Records.BaseRecord =>
            Database.RuntimeInstance.GetTable<T>().Records.First(match);

        [Fact]
        public void RemoteConfigReplacesRecordsAndSettings()
        {
            // Clone keeps the edits away from the live record, so the assertion on the database
            // price can only pass if the remote value replaced it.
            var car = Record<CarRecord>(r => r.CarModel.CarId == "02").CarModel.Clone();
            car.Price = 700;
            car.MaxMoveSpeed = 25;
            car.Abilities[1].GradeLevels[2].Price = 999;
            var bonuses = JsonSerializer.Deserialize<DailyBonuses>(Resources.Load<TextAsset>("defaultDailyBonusConfig").text);
            bonuses.Bonuses[0].CurrencyAmount = 75;
            var weapon = Record<WeaponRecord>(r => r.WeaponModel.WeaponName == "Rockets").WeaponModel;
            // Each key holds its value as a JSON string, not a nested object. For example,
            // "Levels_Level2" must land on the record whose LevelIndex is 2.
            WriteRemoteConfig(new JObject
            {
                ["Cars_02"] = JsonSerializer.Serialize(car),
                ["Zombies_Walker"] = "{\"ZombieName\":\"Walker\",\"StartHealth\":30}",
                ["Obstacles_Barrel"] = "{\"ObstacleName\":\"Barrel\",\"StartHealth\":4}",
                ["Weapons_Rockets"] = "{\"WeaponName\":\"Rockets\"}",
                ["Levels_Level2"] = "{\"LevelDistance\":300}",
                ["Global_Settings"] = "{\"ReviveOfferTimer\":9}",
                ["Daily_Bonus"] = JsonSerializer.Serialize(bonuses),
                ["GlobalLevelSettings"] = "{\"LevelReward\":2}",
                ["NotificationsSettings"] = "{\"notificationRecords\":[{\"notificationId\":2,\"notificationText\":\"Come back!\"}]}"
            });

            Launch();
            Step(13f);

            var manager = ContainerManager.Get<ApplicationManager>();
            var owned = manager.PlayerAccount.Cars.ElementAt(1);
            // Both the player's owned car and the database record must carry the remote price,
            // speed and grade price.
            Assert.Equal(new[] { 700f, 25f, 999f }, new[] { owned.Price, owned.MaxMoveSpeed, owned.Abilities[1].GradeLevels[2].Price });
            Assert.Equal(700f, Record<CarRecord>(r => r.CarModel.CarId == "02").CarModel.Price);
            Assert.Equal(30f, Record<ZombieRecord>(r => r.ZombieModel.ZombieName == "Walker").ZombieModel.StartHealth);
            Assert.Equal(4f, Record<ObstacleRecord>(r => r.ObstacleModel.ObstacleName == "Barrel").ObstacleModel.StartHealth);
            // The Rockets value only repeats its name, yet the record object must still be a new
            // instance.
            Assert.NotSame(weapon, Record<WeaponRecord>(r => r.WeaponModel.WeaponName == "Rockets").WeaponModel);
            Assert.Equal(300f, Record<LevelRecord>(r => r.LevelIndex == 2).LevelParameters.LevelDistance);
            Assert.Equal(9f, manager.GlobalSettings.ReviveOfferTimer);
            Assert.Equal(75, ContainerManager.Get<DailyBonusManager>().LoadDailyBonuses().Bonuses[0].CurrencyAmount);
            Assert.Equal(2f, manager.GlobalLevelSettings.LevelReward);
            Assert.Equal("Come back!", Record<NotificationRecord>(r => r.NotificationId == 2).NotificationText);
        }

        /// <summary>
        /// Serializes the six record tables into one string, so a before/after comparison catches
        /// any change to any record.
        /// </summary>
        private static string Tables() => string.Join("\n",
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<CarRecord>().Records),
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<ZombieRecord>().Records),
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<ObstacleRecord>().Records),
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<WeaponRecord>().Records),
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<LevelRecord>().Records),
            JsonSerializer.Serialize(Database.RuntimeInstance.GetTable<NotificationRecord>().Records));

        [Fact]
        public void AWrongTypedRemoteValueIsLoggedAndTheStartGoesOn()
        {
            // StartHealth is given as text, which cannot be read as a number.
            WriteRemoteConfig(new JObject { ["Zombies_Walker"] = "{\"StartHealth\":\"very tough\"}" });

            Launch();
            Step(13f);

            // Start-up must still reach MainMenu, with exactly one JsonReaderException recorded.
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.IsType<Newtonsoft.Json.JsonReaderException>(Assert.Single(EngineLoop.Exceptions));
        }

        [Fact]
        public void EmptyRemoteValuesAndUnknownKeysChangeNothing()
        {
            WriteRemoteConfig(new JObject
            {
                ["Cars_01"] = "", ["Zombies_Walker"] = "", ["Obstacles_Barrel"] = "", ["Weapons_Rockets"] = "",
                ["Levels_Level1"] = "", ["Global_Settings"] = "", ["Daily_Bonus"] = "", ["GlobalLevelSettings"] = "",
                ["NotificationsSettings"] = "", ["Cars_014"] = "{\"CarId\":\"014\"}", ["Zombies_Ghost"] = "{\"ZombieName\":\"Ghost\"}"
            });
            // The snapshot is taken before Launch, so it captures the tables as they are before
            // any remote values could apply.
            var tables = Tables();

            Launch();
            Step(13f);

            // Empty strings, plus unknown keys such as Cars_014 or Zombies_Ghost, must leave every
            // table, the settings and the daily bonus text at their defaults, without raising
            // anything.
            Assert.Equal(tables, Tables());
            var manager = ContainerManager.Get<ApplicationManager>();
            Assert.Equal(JsonSerializer.Serialize(new GlobalSettings()), JsonSerializer.Serialize(manager.GlobalSettings));
            Assert.Equal(1f, manager.GlobalLevelSettings.LevelReward);
            Assert.Equal(Resources.Load<TextAsset>("defaultDailyBonusConfig").text, DailyBonusManager.ConfigData);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Moves a time into the daytime window and drops its minutes. For example, 14:30 becomes
        /// 18:00 the same day, 20:00 becomes 10:00 the next day, and 07:00 becomes 10:00 the same
        /// day.
        /// </summary>
        private static DateTime Daytime(DateTime time) =>
            time.Hour >= 10 && time.Hour < 18 ? time.Date.AddHours(18) : (time.Hour >= 18 ? time.Date.AddDays(1) : time.Date).AddHours(10);

        /// <summary>
        /// A ±2 second tolerance covers the gap between reading `now` and the scheduling inside
        /// LaunchService.
        /// </summary>
        private static void AssertNear(DateTime expected, AndroidNotification notification) =>
            Assert.InRange((notification.FireTime - expected).TotalSeconds, -2, 2);

        [Fact]
        public void RemindersShareOneChannelCarryTheirSymbolsAndFallInDaytime()
        {
            var channels = 0;
            // Counts channel registration log lines across two launches. Exactly one line proves
            // that the second launch reuses the channel.
            Application.LogCallback count = (text, stack, type) => channels += text.StartsWith("Notifications: channel registered") ? 1 : 0;
            Application.logMessageReceived += count;
            NotificationService.LaunchService(true);
            var now = DateTime.Now;
            NotificationService.LaunchService(true);
            // Unsubscribing keeps later log lines out of the count.
            Application.logMessageReceived -= count;

            // The list is read again after later calls without being fetched anew, so it must
            // reflect cancellations as they happen.
            var scheduled = AndroidNotificationCenter.Scheduled;
            Assert.Equal(1, channels);
            Assert.All(scheduled, n => Assert.Equal("zombies_channel", n.ChannelId));
            Assert.Equal("\U0001F9DF\u200D\u2640\uFE0F The zombies are waiting for you on the road!", scheduled[0].Notification.Text);
            Assert.StartsWith("\U0001F381 Your daily gift", scheduled[1].Notification.Text);
            Assert.StartsWith("\U0001F3C6 New records", scheduled[2].Notification.Text);
            // The first reminder fires 2 hours from now. The others fire at the daytime slot after
            // 24 and 72 hours: with `now` at 20:00, the +24h time is 20:00 the next day, which
            // moves to 10:00 the day after.
            AssertNear(now.AddHours(2), scheduled[0].Notification);
            AssertNear(Daytime(now.AddHours(24)), scheduled[1].Notification);
            AssertNear(Daytime(now.AddHours(72)), scheduled[2].Notification);

            // A later launch drops the first record.
            NotificationService.LaunchService(false);
            Assert.StartsWith("\U0001F381", scheduled[0].Notification.Text);

            // Each reminder is sent under its record's id, so cancelling that id removes just that one.
            LocalNotification.CancelNotification(Record<NotificationRecord>(r => r.NotificationId == 2).Id);
            Assert.StartsWith("\U0001F3C6", Assert.Single(scheduled).Notification.Text);
        }

        [Fact]
        public void CustomEventsWaitForSpilInitPurchaseEventsDoNot()
        {
            // Spil has not been touched yet, so the only event tracked at this point is the
            // purchase, as iapPurchased.
            AnalyticsSender.LogEvent(AnalyticsEvents.LevelStart, AnalyticsParameters.LevelNumber, 3);
            AnalyticsSender.LogPurchaseEvent("car_02", "t1");
            Assert.Equal(new[] { "iapPurchased" }, SpilTracking.Tracked.Select(e => e.Name));

            // Reading Spil.Instance creates the instance, and the short Step lets it run its
            // initialization.
            _ = Spil.Instance;
            Step(0.1f);
            AnalyticsSender.LogEvent(AnalyticsEvents.LevelStart, AnalyticsParameters.LevelNumber, 3);
            AnalyticsSender.LogPurchaseEvent("car_02", "t2");

            // The expected sequence holds one LevelStart, placed between the two purchases. The
            // second purchase adds both iapPurchased and IapPurchase.
            Assert.Equal(new[] { "iapPurchased", "LevelStart", "iapPurchased", "IapPurchase" }, SpilTracking.Tracked.Select(e => e.Name));
            Assert.Equal(3, SpilTracking.Tracked[1].Parameters["LevelNumber"]);
            // The product id passed to LogPurchaseEvent is reported as SkinId on the IapPurchase
            // event.
            Assert.Equal("car_02", SpilTracking.Tracked[3].Parameters["SkinId"]);
        }
    }
}
