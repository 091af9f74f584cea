using System;
using System.Linq;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;

namespace Common.Achievements
{
    /// <summary>
    /// Sends achievement progress to the social platform (Play Games) by the platform ids kept in
    /// the achievements table.
    /// </summary>
    public sealed class AchievementsManager : IContainerItem
    {
        /// <summary>
        /// Adds progress steps; a name without a record is ignored.
        /// </summary>
        public void ReportProgress(AchievementsNames achievement, int progress)
        {
            var record = Database.RuntimeInstance.GetTable<AchievementRecord>().Records
                .FirstOrDefault(r => r.AchievementsName == achievement);

            if (record == null)
            {
                return;
            }

            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(record.AchievementId, progress, success => { });
        }

        /// <summary>
        /// Opens the platform's achievements screen.
        /// </summary>
        public void LoadAchievements()
        {
            UnityEngine.Social.ShowAchievementsUI();
        }

        #region IContainerItem implementation

        public Type ItemType => typeof(AchievementsManager);

        public void Dispose()
        {
        }

        #endregion
    }
}
