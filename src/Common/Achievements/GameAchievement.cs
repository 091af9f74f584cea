/*
 * Holds one achievement as a fixed record. The constructor stores every value once and all
 * properties are get-only, so new progress or a collected reward needs a new instance.
 */
using Common.Economics;
using UnityEngine;

namespace Common.Achievements
{
    public sealed class GameAchievement : IGameAchievement
    {
        /// <summary>
        /// No argument is checked: a null id, sprite or reward is stored as given.
        /// </summary>
        public GameAchievement(string id, AchievementsNames name, string description, double percentCompleted, bool rewardCollected, bool completed, Sprite sprite, ICurrency reward)
        {
            Id = id;
            Name = name;
            Description = description;
            PercentCompleted = percentCompleted;
            RewardCollected = rewardCollected;
            Completed = completed;
            Sprite = sprite;
            Reward = reward;
        }

        #region IGameAchievement implementation

        public string Id { get; }
        public AchievementsNames Name { get; }
        public string Description { get; }
        public double PercentCompleted { get; }
        public bool RewardCollected { get; }
        public bool Completed { get; }
        public Sprite Sprite { get; }
        public ICurrency Reward { get; }

        #endregion
    }
}
