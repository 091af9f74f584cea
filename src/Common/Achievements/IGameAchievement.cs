/*
 * Read-only view of one achievement: its id, name, text, progress, completion flags, sprite and
 * currency reward.
 */
using Common.Economics;
using UnityEngine;

namespace Common.Achievements
{
    public interface IGameAchievement
    {
        string Id { get; }
        AchievementsNames Name { get; }
        string Description { get; }
        double PercentCompleted { get; }
        bool RewardCollected { get; }
        bool Completed { get; }
        Sprite Sprite { get; }
        ICurrency Reward { get; }
    }
}
