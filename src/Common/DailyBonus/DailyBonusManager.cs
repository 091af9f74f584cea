/*
 * Keeps a sequence of daily rewards. Bonus definitions come from a JSON config text, and each
 * entry's rewarded flag plus the last reward time persist as JSON in PlayerPrefs. Init merges the
 * two. Once twelve hours have passed since the last reward, Init points the current index at the
 * first unclaimed entry. RequestReward hands out that entry, stamps the time and clears the index
 * until Init runs again.
 */
using System;
using System.Linq;
using Common.EventsSystem;
using Common.Serialization;
using Container;
using ValviLix.UnityDatabase.Records;
using Zombies.Application;

namespace Common.DailyBonus
{
    public sealed class DailyBonusManager : IContainerItem, IDisposable
    {
        private DateTime lastRewardTime = new DateTime();
        private DailyBonuses dailyBonuses = null;
        /// <summary>
        /// Index of the bonus that can be claimed now, or -1 when none is due. Init makes it
        /// claimable and RequestReward clears it.
        /// </summary>
        private int currentId = -1;

        public const int ONE_PAGE_BONUSES_AMOUNT = 14;

        private const int HOURS_FOR_REWARD = 12;
        private const string DATA_KEY = "daily_bonus_data";
        private const string DATE_TIME_FORMAT = "yyyy-MM-dd\\THH:mm:ss\\Z";
        private const string DEFAULT_DAILY_CONFIG_NAME = "defaultDailyBonusConfig";

        public DailyBonusManager()
        {
            ConfigData = UnityEngine.Resources.Load<UnityEngine.TextAsset>(DEFAULT_DAILY_CONFIG_NAME).text;
            Init();
        }

        public static string ConfigData { get; set; }

        public void Init()
        {
            var config = JsonSerializer.Deserialize<DailyBonuses>(ConfigData);

            if (UnityEngine.PlayerPrefs.HasKey(DATA_KEY))
            {
                dailyBonuses = JsonSerializer.Deserialize<DailyBonuses>(UnityEngine.PlayerPrefs.GetString(DATA_KEY));
            }
            else
            {
                dailyBonuses = new DailyBonuses();
                // A fresh save gets one unrewarded entry per config bonus and the current time, so
                // the first reward is not due until twelve hours later.
                dailyBonuses.Bonuses = new DailyBonus[config.Bonuses.Length];
                for (int i = 0; i < dailyBonuses.Bonuses.Length; i++)
                    dailyBonuses.Bonuses[i] = new DailyBonus();

                dailyBonuses.LastRewardDateTime = DateTime.UtcNow.ToString(DATE_TIME_FORMAT);
                SaveDailyBonusProgress();
            }

            // Definitions are copied from the config onto saved entries by position, so the stored
            // array must be no longer than the config's.
            for (int i = 0; i < dailyBonuses.Bonuses.Length; i++)
            {
                dailyBonuses.Bonuses[i].Id = config.Bonuses[i].Id;
                dailyBonuses.Bonuses[i].CurrencyAmount = config.Bonuses[i].CurrencyAmount;
                dailyBonuses.Bonuses[i].CarId = config.Bonuses[i].CarId;
            }

            if (!string.IsNullOrEmpty(dailyBonuses.LastRewardDateTime))
            {
                lastRewardTime = DateTime.Parse(dailyBonuses.LastRewardDateTime);
                // Formatting and parsing "now" the same way as the stored value drops sub-second
                // precision and gives both times the same handling by Parse.
                var now = DateTime.Parse(DateTime.UtcNow.ToString(DATE_TIME_FORMAT));

                var hoursSinceReward = (now - lastRewardTime).TotalHours;
                // Example: the last reward was 13 hours ago and 3 entries are rewarded, so
                // currentId becomes 3, the next unclaimed entry.
                if (hoursSinceReward >= HOURS_FOR_REWARD)
                    currentId = dailyBonuses.Bonuses.Count(b => b.Rewarded);
            }
        }

        /// <summary>
        /// Marks the first targetId bonuses (a count of bonuses taken) as rewarded, then recomputes
        /// the current id from the stored time.
        /// </summary>
        public void SkipDays(int targetId)
        {
            if (targetId <= currentId)
                return;
            if (targetId <= 0)
                return;

            dailyBonuses.Bonuses.Take(targetId).ToList().ForEach(b => b.Rewarded = true);
            SaveDailyBonusProgress();
            Init();
        }

        public int RequestCurrentBonusId()
        {
            return currentId;
        }

        public DailyBonus RequestCarReward(string carId)
        {
            return dailyBonuses.Bonuses.FirstOrDefault(b => b.CarId == carId);
        }

        public DailyBonus RequestReward()
        {
            if (currentId < 0)
                return null;

            if (currentId >= dailyBonuses.Bonuses.Length)
                return null;

            var bonus = dailyBonuses.Bonuses[currentId];

            bonus.Rewarded = true;
            dailyBonuses.LastRewardDateTime = DateTime.UtcNow.ToString(DATE_TIME_FORMAT);
            // Clearing the index makes further calls return null until Init finds twelve hours
            // passed again.
            currentId = -1;

            // Example: with 28 bonuses all rewarded, entries 14 to 27 are cleared and the rewarded
            // count drops to 14, so the next cycle resumes at index 14 instead of 0.
            if (dailyBonuses.Bonuses.All(b => b.Rewarded))
                dailyBonuses.Bonuses.Skip(ONE_PAGE_BONUSES_AMOUNT).ToList().ForEach(b => b.Rewarded = false);

            EventHolder<GlobalEvents>.Dispatcher.Broadcast(GlobalEvents.DayChanged, dailyBonuses.Bonuses.Count(b => b.Rewarded));

            SaveDailyBonusProgress();

            return bonus;
        }


        public DailyBonuses LoadDailyBonuses() { return dailyBonuses;}


        private void SaveDailyBonusProgress()
        {
            UnityEngine.PlayerPrefs.SetString(DATA_KEY, JsonSerializer.Serialize(dailyBonuses));
            UnityEngine.PlayerPrefs.Save();
        }

        public Type ItemType
        {
            get { return typeof(DailyBonusManager); }
        }

        public void Dispose() 
        {
        }
    }
}
