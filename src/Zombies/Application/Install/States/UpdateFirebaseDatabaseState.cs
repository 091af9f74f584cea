/*
 * Install-time state that copies remote config values into the in-memory database tables and into
 * live services. On entry it schedules StateComplete after a fixed delay, requests a config
 * refresh and subscribes a handler. Once the update arrives, that handler reads one config key per
 * record or settings block and passes the values to per-type handlers. Those handlers match each
 * key back to its record by stripping the key prefix, then replace the record's model with the
 * deserialized JSON. Completion is driven by time alone, so the state may finish before or after
 * the update is applied.
 */
using System;
using System.Linq;
using Common.DailyBonus;
using Common.FSM;
using Common.Serialization;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;
using Level;
using SpilGames.Unity;
using UnityEngine;
using Units.Abilities;
using Units.Cars;
using Units.Obstacles;
using Units.Weapons;
using Units.Zombies;
using UniRx;
using Zombies.Social;

namespace Zombies.Application.Install.States
{
    public sealed class UpdateFirebaseDatabaseState : IState
    {
        /// <summary>
        /// StateComplete fires this many seconds after entry, whether or not the config has
        /// arrived.
        /// </summary>
        private const float LOADING_DELAY = 5.0f;
        private const long CONFIG_EXPIRATION_TIME = 60;

        /// <summary>
        /// Starting with an empty delegate lets the event be scheduled or invoked with no
        /// subscribers and no null check.
        /// </summary>
        public event Action StateComplete = () => { };

        void IState.OnEnterState()
        {
            // Passing StateComplete here captures its current invocation list, so handlers added
            // to the event after this line are not called.
            Scheduler.Schedule(Scheduler.MainThread, Scheduler.MainThread.Now.AddSeconds(LOADING_DELAY), StateComplete);

            Spil.Instance
              .GetFirebaseRemoteConfig()
              .RequestRemoteConfig(CONFIG_EXPIRATION_TIME);

            // The handler stays subscribed, so every later config update runs all the loaders
            // again.
            Spil.Instance.OnFirebaseRemoteConfigUpdated += () =>
            {
                LoadCars();
                LoadZombies();
                LoadObstacles();
                LoadWeapons();
                LoadLevels();
                LoadGlobalSettings();
                LoadDailyBonus();
                LoadGlobalLevelSettings();
                LoadNotificationsSettings();
            };
        }

        void IState.OnExitState() { }

        private void LoadCars()
        {
            // Builds one key per car; a CarId of "Jeep" gives "Cars_Jeep", and OnCarsLoaded strips
            // that prefix to find the record again.
            string[] carsNames = Database.RuntimeInstance
                .GetTable<CarRecord>().Records
                .Select(r => string.Format("Cars_{0}", r.CarModel.CarId)).ToArray();

            LoadAssets(carsNames, null, OnCarsLoaded, OnLoadingErrorGot);
        }

        private void LoadZombies()
        {
            // A ZombieName is keyed as "Zombies_" plus the name, and OnZombiesLoaded reverses this
            // to match records.
            string[] zombiesNames = Database.RuntimeInstance
                .GetTable<ZombieRecord>().Records
                .Select(r => string.Format("Zombies_{0}", r.ZombieModel.ZombieName)).ToArray();
            
            LoadAssets(zombiesNames, null, OnZombiesLoaded, OnLoadingErrorGot);
        }

        private void LoadObstacles()
        {
            string[] obstaclesNames = Database.RuntimeInstance
                .GetTable<ObstacleRecord>().Records
                .Select(r => string.Format("Obstacles_{0}", r.ObstacleModel.ObstacleName)).ToArray();
            
            LoadAssets(obstaclesNames, null, OnObstaclesLoaded, OnLoadingErrorGot);
        }

        private void LoadWeapons()
        {
            string[] weaponsNames = Database.RuntimeInstance
                .GetTable<WeaponRecord>().Records
                .Select(r => string.Format("Weapons_{0}", r.WeaponModel.WeaponName)).ToArray();
            
            LoadAssets(weaponsNames, null, OnWeaponsLoaded, OnLoadingErrorGot);
        }

        private void LoadLevels()
        {
            // A LevelIndex of 3 gives "Levels_Level3"; OnLevelsLoaded strips "Levels_Level" and
            // compares the remainder as a string.
            string[] levelsNames = Database.RuntimeInstance
                .GetTable<LevelRecord>().Records
                .Select(r => string.Format("Levels_Level{0}", r.LevelIndex)).ToArray();
            
            LoadAssets(levelsNames, null, OnLevelsLoaded, OnLoadingErrorGot);
        }

        private void LoadGlobalSettings()
        {
            // The settings blocks use a single fixed key each, and their handlers read only the
            // first entry of the result.
            string[] filesNames = { "Global_Settings" };
            
            LoadAssets(filesNames, null, OnGlobalSettingsLoaded, OnLoadingErrorGot);
        }

        private void LoadDailyBonus()
        {
            string[] dailyBonusName = { "Daily_Bonus" };

            LoadAssets(dailyBonusName, null, OnDailyBonusLoaded, OnLoadingErrorGot);
        }

        private void LoadGlobalLevelSettings()
        {
            string[] globalLevelSettingsNames = {"GlobalLevelSettings"};

            LoadAssets(globalLevelSettingsNames, null, OnGlobalLevelSettingsLoaded, OnLoadingErrorGot);
        }

        private void LoadNotificationsSettings()
        {
            string[] notificationsSettingsNames = { "NotificationsSettings" };

            LoadAssets(notificationsSettingsNames, null, OnNotificationsSettingsLoaded, OnLoadingErrorGot);
        }
        
        /// <summary>
        /// Replaces each matching CarRecord model with the remote JSON, then copies the tuning
        /// values and ability grade prices onto the player's owned car with the same id, so owned
        /// cars take the new balance while keeping their other saved fields. Keys that have an
        /// empty value or no matching record are skipped.
        /// </summary>
        private void OnCarsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            // Stays null when no ApplicationManager is in the container, and then only the
            // database record is updated.
            PlayerAccount playerProfile = null;
            if (ContainerManager.Contains<ApplicationManager>())
            {
                playerProfile = ContainerManager.Get<ApplicationManager>().PlayerAccount;
            }
            
            assets.Keys.ToList().ForEach(k =>
            {
                var targetRecord = Database.RuntimeInstance
                  .GetTable<CarRecord>().Records
                  .FirstOrDefault(r => r.CarModel.CarId == k.Replace(".json", string.Empty).Replace("Cars_", string.Empty));

                if (!string.IsNullOrEmpty(assets[k]) && targetRecord != null)
                {
                    // The record's model is replaced as a whole, not merged, so any field missing
                    // from the JSON takes whatever value the deserializer assigns.
                    targetRecord.CarModel = JsonSerializer.Deserialize<CarModel>(assets[k]);
                    
                    if (playerProfile != null)
                    {
                        var carModel = playerProfile.Cars.FirstOrDefault(c => c.CarId == targetRecord.CarModel.CarId);

                        if (carModel != null)
                        {
                            carModel.AccelerationSpeed = targetRecord.CarModel.AccelerationSpeed;
                            carModel.CurrentMoveSpeed = targetRecord.CarModel.CurrentMoveSpeed;
                            carModel.MinMoveSpeed = targetRecord.CarModel.MinMoveSpeed;
                            carModel.MaxMoveSpeed = targetRecord.CarModel.MaxMoveSpeed;
                            carModel.RotationSpeed = targetRecord.CarModel.RotationSpeed;
                            carModel.ImpactDamage = targetRecord.CarModel.ImpactDamage;
                            carModel.Price = targetRecord.CarModel.Price;

                            // Abilities and grade levels are matched by index, so the remote model
                            // needs at least as many abilities, and as many grades per ability, in
                            // the same order as the player's car, or the indexing throws.
                            for (int i = 0; i < carModel.Abilities.Length; i++)
                            {
                                AbilityModel targetAbility = carModel.Abilities[i];

                                for (int j = 0; j < targetAbility.GradeLevels.Length; j++)
                                {
                                    targetAbility.GradeLevels[j].Price = targetRecord.CarModel.Abilities[i].GradeLevels[j].Price;
                                }
                            }
                        }
                    }
                }

            });
        }

        private void OnZombiesLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            // Follows the same matching rule as cars but does not sync anything to the player
            // profile.
            assets.Keys.ToList().ForEach(k =>
            {
                var targetRecord = Database.RuntimeInstance
                  .GetTable<ZombieRecord>().Records
                  .FirstOrDefault(r => r.ZombieModel.ZombieName == k.Replace(".json", string.Empty).Replace("Zombies_", string.Empty));

                if (!string.IsNullOrEmpty(assets[k]) && targetRecord != null)
                {
                    targetRecord.ZombieModel = JsonSerializer.Deserialize<ZombieModel>(assets[k]);
                }

            });
        }

        private void OnObstaclesLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            assets.Keys.ToList().ForEach(k =>
            {
                var targetRecord = Database.RuntimeInstance
                  .GetTable<ObstacleRecord>().Records
                  .FirstOrDefault(r => r.ObstacleModel.ObstacleName == k.Replace(".json", string.Empty).Replace("Obstacles_", string.Empty));

                if (!string.IsNullOrEmpty(assets[k]) && targetRecord != null)
                {
                    targetRecord.ObstacleModel = JsonSerializer.Deserialize<ObstacleModel>(assets[k]);
                }
            });
        }

        private void OnWeaponsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            assets.Keys.ToList().ForEach(k =>
            {
              var targetRecord = Database.RuntimeInstance
                .GetTable<WeaponRecord>().Records
                .FirstOrDefault(r => r.WeaponModel.WeaponName == k.Replace(".json", string.Empty).Replace("Weapons_", string.Empty));

              if (!string.IsNullOrEmpty(assets[k]) && targetRecord != null)
              {
                  targetRecord.WeaponModel = JsonSerializer.Deserialize<WeaponModel>(assets[k]);
              }
            });
        }

        private void OnLevelsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            assets.Keys.ToList().ForEach(k =>
            {
              var targetRecord = Database.RuntimeInstance
                .GetTable<LevelRecord>().Records
                .FirstOrDefault(r => r.LevelIndex.ToString() == k.Replace(".json", string.Empty).Replace("Levels_Level", string.Empty));

              if (!string.IsNullOrEmpty(assets[k]) && targetRecord != null)
              {
                  targetRecord.LevelParameters = JsonSerializer.Deserialize<LevelParameters>(assets[k]);
              }
            });
        }

        private void OnGlobalSettingsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            // An empty map returns early; otherwise only the first entry is used, since only one
            // key is requested.
            if (!assets.Any())
            {
                return;
            }
            
            var settingsJson = assets.FirstOrDefault().Value;

            // Only null is rejected here, so an empty string is still forwarded to
            // UpdateGlobalSettings.
            if (settingsJson != null && ContainerManager.Contains<ApplicationManager>())
            {
                ContainerManager.Get<ApplicationManager>().UpdateGlobalSettings(settingsJson);
            }
        }

        private void OnGlobalLevelSettingsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            if (!assets.Any())
            {
                return;
            }
            
            var globalLevelSettingsJson = assets.FirstOrDefault().Value;

            // As with global settings, an empty string passes this check and is forwarded.
            if (globalLevelSettingsJson != null && ContainerManager.Contains<ApplicationManager>())
            {
                ContainerManager.Get<ApplicationManager>().UpdateGlobalLevelSettings(globalLevelSettingsJson);
            }
        }

        private void OnNotificationsSettingsLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
          if (!assets.Any())
          {
              return;
          }

          var notificationsSettingsJson = assets.FirstOrDefault().Value;

          // Unlike the two global settings handlers, this one rejects an empty string as well as
          // null.
          if (!string.IsNullOrEmpty(notificationsSettingsJson))
          {
              var notificationsSettings = JsonSerializer.Deserialize<NotificationsSettings>(notificationsSettingsJson);

              var table = Database.RuntimeInstance.GetTable<NotificationRecord>();

              // Updates only the text of notifications already in the table; remote entries with
              // unknown ids are ignored and no records are added.
              for (int i = 0; i < notificationsSettings.notificationRecords.Length; i++)
              {
                NotificationRecord notification = notificationsSettings.notificationRecords[i];

                if (table.Records.Any(r => r.NotificationId == notification.NotificationId))
                {
                  table.Records.FirstOrDefault(r => r.NotificationId == notification.NotificationId).NotificationText = notification.NotificationText;
                }
              }
          }
        }

        private void OnDailyBonusLoaded(System.Collections.Generic.IDictionary<string, string> assets)
        {
            if (!assets.Any())
            {
                return;
            }
            
            var dailyBonusJson = assets.FirstOrDefault().Value;

            if (!string.IsNullOrEmpty(dailyBonusJson))
            {
                // The value is stored on the static property even when no manager is in the
                // container; a manager that is already registered is re-initialized after it is
                // set.
                DailyBonusManager.ConfigData = dailyBonusJson; 
                if (ContainerManager.Contains<DailyBonusManager>())
                {
                    ContainerManager.Get<DailyBonusManager>().Init();
                }
            }
        }
        
        /// <summary>
        /// Only logs the message; no other handler in this class is called as a result.
        /// </summary>
        private void OnLoadingErrorGot(string message)
        {
            Debug.LogError(message);
        }

        /// <summary>
        /// Reads each key synchronously from the remote config and invokes onComplete once, on the
        /// calling thread, with a map from each key to the string returned for it.
        /// </summary>
        private void LoadAssets(System.Collections.Generic.IEnumerable<string> files, Action<float> progressChanged,
            Action<System.Collections.Generic.IDictionary<string, string>> onComplete, Action<string> onError)
        {
            var results = new System.Collections.Generic.Dictionary<string, string>();
            files.ToList().ForEach(f =>
            {
                string result = Spil.Instance.GetFirebaseRemoteConfig().GetString(f);
                // Indexer assignment means a repeated name overwrites its entry rather than
                // throwing, so duplicate names produce a single entry.
                results[f] = result;
            });
            
            onComplete.Invoke(results);
        }
    }
}
