/*
 * Owns the player's local account, remote account and application settings, stored as JSON in
 * PlayerPrefs, plus global and level settings replaced from server JSON. The constructor loads or
 * creates both accounts and subscribes to DayChanged; Dispose removes that subscription.
 * SavePlayerAccount writes both accounts locally and then pushes the remote one to the online
 * key-value store under the player's id. UpdatePlayerAccount merges incoming remote JSON into both
 * accounts and saves them locally only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Records;
using ValviLix.UnityDatabase;
using UnityEngine;
using Common.Serialization;
using Container;
using Common.EventsSystem;
using Zombies.Social;
using Common.Extensions;
using Common.DailyBonus;
using Common.KeyValueOnlineStorage;

namespace Zombies.Application
{
    [Serializable]
    public sealed class CrossPromoData
    {
        /// <summary>
        /// Every property starts at its default (false or null) until set.
        /// </summary>
        public CrossPromoData(){}
        
        public bool Show { get; set; }
        public string DisplayText { get; set; }
        public string PlayStoreURL { get; set; }

        public string AppStoreURL { get; set; }
        public string VideoURL { get; set; }
    }

    [Serializable]
    public sealed class GlobalSettings
    {
        /// <summary>
        /// These defaults stay in effect until UpdateGlobalSettings receives non-empty data, and
        /// come back when that data deserializes to null.
        /// </summary>
        public GlobalSettings()
        {
            ReviveOfferTimer = 5f;
            InterstitialsTimer = 60f;
            SwitchBannerEachX = 60;
            ShowLevelBanner = true;
            ShowLevelEndBanner = true;
            ShowMenuBanner = true;
            CrossPromoList = new List<CrossPromoData>();
        }

        public float ReviveOfferTimer {get; set; }
        public float InterstitialsTimer {get; set; }
        public bool ShowLevelBanner {get; set; }
        public bool ShowLevelEndBanner {get; set; }
        public bool ShowMenuBanner {get; set; }
        public int SwitchBannerEachX {get; set; }

        public List<CrossPromoData> CrossPromoList {get; set; }
    }

    public sealed class ApplicationManager : IContainerItem, IDisposable
    {
        private GlobalSettings globalSettings = null;
        private Level.GlobalLevelSettings globalLevelSettings  = null;
        private readonly PlayerAccount playerAccount                = null;
        private readonly RemotePlayerAccount remotePlayerAccount    = null;
        private readonly ApplicationSettings applicationSettings    = null;

        public const string APPLICATION_SETTINGS_KEY = "Settings";
        public const string PLAYER_ACCOUNT_KEY       = "Account";
        public const string PLAYER_REMOTE_ACCOUNT_KEY = "Remote_Account";

        public GlobalSettings GlobalSettings => globalSettings;
        public Level.GlobalLevelSettings GlobalLevelSettings => globalLevelSettings;
        public long ServerTimeOffset { get; set; } = 0;

        public PlayerAccount PlayerAccount => playerAccount;

        public bool FreePowerupIsAvailable {get; set; } = false;

        public RemotePlayerAccount RemotePlayerAccount => remotePlayerAccount;

        /// <summary>
        /// Settings and accounts are loaded independently; a missing settings key is created and
        /// saved at once.
        /// </summary>
        public ApplicationManager()
        {
            EventHolder<GlobalEvents>.Dispatcher.AddListener<int>(GlobalEvents.DayChanged, OnDayChanged);

            if (PlayerPrefs.HasKey(APPLICATION_SETTINGS_KEY))
            {
                applicationSettings = JsonSerializer.Deserialize<ApplicationSettings>(PlayerPrefs.GetString(APPLICATION_SETTINGS_KEY));
            }
            else
            {
                applicationSettings = new ApplicationSettings();
                SaveApplicationSettings();
            }

            if (PlayerPrefs.HasKey(PLAYER_ACCOUNT_KEY))
            {
                playerAccount = JsonSerializer.Deserialize<PlayerAccount>(PlayerPrefs.GetString(PLAYER_ACCOUNT_KEY));
                // The remote account is read only when the local key exists, since this class
                // always writes the two keys together.
                remotePlayerAccount = JsonSerializer.Deserialize<RemotePlayerAccount>(PlayerPrefs.GetString(PLAYER_REMOTE_ACCOUNT_KEY));

                // Older or merged saves may lack an active car; the first car record's model is
                // used.
                if (playerAccount.ActiveCar == null)
                {
                    playerAccount.SetActiveCar(Database.RuntimeInstance.GetTable<CarRecord>().Records.FirstOrDefault().CarModel);
                }

                if (string.IsNullOrEmpty(remotePlayerAccount.PlayerId))
                {
                    remotePlayerAccount.SetPlayerId(Guid.NewGuid().ToString());
                }
            }
            else
            {
                playerAccount = new PlayerAccount();
                remotePlayerAccount = new RemotePlayerAccount();

                remotePlayerAccount.SetPlayerId(Guid.NewGuid().ToString());
                // -1 is below any day id of 0 or more, so the first remote merge always adopts the
                // remote day.
                remotePlayerAccount.Day = -1;

                // Both new accounts are written to PlayerPrefs but not flushed with Save or pushed
                // online here.
                playerAccount.SetActiveCar(playerAccount.Cars.FirstOrDefault());
                var accountJson = JsonSerializer.Serialize(playerAccount);
                var remoteAccountJson = JsonSerializer.Serialize(remotePlayerAccount);
                PlayerPrefs.SetString(PLAYER_ACCOUNT_KEY, accountJson);
                PlayerPrefs.SetString(PLAYER_REMOTE_ACCOUNT_KEY, remoteAccountJson);
            }

            // Global and level settings are not persisted; each launch starts from defaults until
            // server data arrives.
            globalSettings = new GlobalSettings();
            globalLevelSettings = new Level.GlobalLevelSettings();
        }

        public ApplicationSettings ApplicationSettings => applicationSettings;

        #region Save/Load

        public void SaveApplicationSettings()
        {
            string settings = JsonSerializer.Serialize(applicationSettings);
            PlayerPrefs.SetString(APPLICATION_SETTINGS_KEY, settings);
        }

        public void SavePlayerAccount()
        {
            var accountJson = JsonSerializer.Serialize(playerAccount);

            // Cars data is copied from the local account first, so the remote JSON saved and
            // uploaded matches the current local state.
            remotePlayerAccount.SetCarsData(playerAccount.ToRemoteFormat());
            var remoteAccountJson = JsonSerializer.Serialize(remotePlayerAccount);

            PlayerPrefs.SetString(PLAYER_ACCOUNT_KEY, accountJson);
            PlayerPrefs.SetString(PLAYER_REMOTE_ACCOUNT_KEY, remoteAccountJson);
            // The local save is complete before the online push, so a failure in the push leaves
            // local data intact.
            PlayerPrefs.Save();
            
            try
            {
                // Errors raised synchronously are only logged; the callback just logs the returned
                // value.
                KeyValueService.SetValueAsync(remotePlayerAccount.PlayerId, remoteAccountJson, (s, value) => Debug.Log(value));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Empty data is ignored; data that deserializes to null triggers a full save, which
        /// uploads the local copy instead.
        /// </summary>
        public void UpdatePlayerAccount(string data)
		{
			if (String.IsNullOrEmpty(data))
            {
                return;
            }

            RemotePlayerAccount remoteAccount = JsonSerializer.Deserialize<RemotePlayerAccount>(data);
            if (remoteAccount == null)
            {
                SavePlayerAccount();
                return;
            }

            remotePlayerAccount.SetPlayerId(remoteAccount.PlayerId);
            remotePlayerAccount.SetCurrentLevel(remoteAccount.CurrentLevel);
            remotePlayerAccount.SetCarsData(remoteAccount.CarsData);
            // Currency is passed as remote minus local: local 100 and remote 250 gives 150, remote
            // 80 gives -20.
            remotePlayerAccount.IncreaseCurrency(remoteAccount.Currency - remotePlayerAccount.Currency);
            // The later day wins: local 5 and remote 3 keeps 5.
            if (remoteAccount.Day > remotePlayerAccount.Day) 
                remotePlayerAccount.Day = remoteAccount.Day;
            playerAccount.ApplyRemoteData(remoteAccount.CarsData);

            // Tutorial steps only move forward here; steps the remote account has not completed
            // are left as they are locally.
            if (remoteAccount.IsTutorialStepCompleted(TutorialSteps.Input))
                remotePlayerAccount.IncreaseTutorialStep(TutorialSteps.Input);

            if (remoteAccount.IsTutorialStepCompleted(TutorialSteps.Upgrade))
                remotePlayerAccount.IncreaseTutorialStep(TutorialSteps.Upgrade);

			// Same fallbacks as the constructor, applied after the merge.
			if (playerAccount.ActiveCar == null)
			{
				playerAccount.SetActiveCar(Database.RuntimeInstance.GetTable<CarRecord>().Records.FirstOrDefault().CarModel);
			}

			if (string.IsNullOrEmpty(remotePlayerAccount.PlayerId))
			{
				remotePlayerAccount.SetPlayerId(Guid.NewGuid().ToString());
			}

            // Only runs if a DailyBonusManager is already registered; it receives the merged day.
            if (ContainerManager.Contains<DailyBonusManager>())
                ContainerManager.Get<DailyBonusManager>().SkipDays(remotePlayerAccount.Day);

			// Unlike SavePlayerAccount, this neither refreshes CarsData from the local account nor
			// uploads the result.
			var accountJson = JsonSerializer.Serialize(playerAccount);
			var remoteAccountJson = JsonSerializer.Serialize(remotePlayerAccount);
			PlayerPrefs.SetString(PLAYER_ACCOUNT_KEY, accountJson);
			PlayerPrefs.SetString(PLAYER_REMOTE_ACCOUNT_KEY, remoteAccountJson);
			PlayerPrefs.Save();
		}

        /// <summary>
        /// Stores the new day and runs a full save, which also uploads the remote account.
        /// </summary>
        private void OnDayChanged(int dayId)
        {
            remotePlayerAccount.Day = dayId;
            SavePlayerAccount();
        }
        #endregion Save/Load

        public Type ItemType => typeof(ApplicationManager);

        #region Global Settings
        public void UpdateGlobalSettings(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            // A null result resets to defaults rather than keeping the previous settings.
            globalSettings = JsonSerializer.Deserialize<GlobalSettings>(data) ?? new GlobalSettings();
        }

        public void UpdateGlobalLevelSettings(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            globalLevelSettings = JsonSerializer.Deserialize<Level.GlobalLevelSettings>(data) ?? new Level.GlobalLevelSettings();
        }
        #endregion Global Settings

        /// <summary>
        /// Undoes the constructor's DayChanged subscription.
        /// </summary>
        public void Dispose()
        {
            EventHolder<GlobalEvents>.Dispatcher.RemoveListener<int>(GlobalEvents.DayChanged, OnDayChanged);
        }
   
    }
}
