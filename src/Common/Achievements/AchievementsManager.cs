using System;
using System.Collections.Generic;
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
        private readonly AchievementBuilder builder = new AchievementBuilder();
        private List<IGameAchievement> achievements = new List<IGameAchievement>();

        public Type ItemType => typeof(AchievementsManager);

        /// <summary>
        /// Adds progress steps; a name without a record is ignored.
        /// </summary>
        public void ReportProgress(AchievementsNames achievement, int progress)
        {
            var record = Database.RuntimeInstance.GetTable<AchievementRecord>().Records
                .FirstOrDefault(r => r.AchievementsName == achievement);

            if (record == null) return;

            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(record.AchievementId, progress, success => { });
        }

        /// <summary>
        /// Loads the platform's achievements with their descriptions, then opens its achievements screen.
        /// </summary>
        public void LoadAchievements()
        {
            UnityEngine.Social.LoadAchievements(loaded =>
            {
                UnityEngine.Social.LoadAchievementDescriptions(descriptions =>
                {
                    achievements = loaded
                        .Select(a => new { Achievement = a, Description = descriptions.FirstOrDefault(d => d.id == a.id) })
                        .Where(a => a.Description != null)
                        .Select(a => builder.Build(a.Achievement, a.Description, false, null))
                        .ToList();

                    UnityEngine.Social.ShowAchievementsUI();
                });
            });
        }

        public void Dispose()
        {
        }
    }
}
