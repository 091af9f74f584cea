/*
 * Merges a platform achievement, its description and the reward state with the matching local
 * AchievementRecord into a GameAchievement. The record contributes only the sprite and the enum
 * name; when no record shares the achievement id, these fall back to null and
 * AchievementsNames.None.
 */
using System.Linq;
using Common.Economics;
using Data.Records;
using ValviLix.UnityDatabase;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Common.Achievements
{
    public sealed class AchievementBuilder
    {
        public AchievementBuilder()
        {
        }
        
        public IGameAchievement Build(IAchievement achievement, IAchievementDescription description, bool rewardCollected, ICurrency reward)
        {
            // Runs a linear scan of the table on each call; if ids repeat, the first matching
            // record wins.
            var achievementRecord =
                Database.RuntimeInstance
                  .GetTable<AchievementRecord>().Records
                  .FirstOrDefault(a => a.AchievementId == achievement.id);

            Sprite sprite = achievementRecord == null ? null : achievementRecord.AchievementSprite;

            AchievementsNames name = achievementRecord == null ? AchievementsNames.None : achievementRecord.AchievementsName;
            
            return new GameAchievement(
                achievement.id,
                name,
                description.achievedDescription,
                achievement.percentCompleted,
                rewardCollected,
                achievement.completed,
                sprite,
                reward
            );
        }
    }
}
