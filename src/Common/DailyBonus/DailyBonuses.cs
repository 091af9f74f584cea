/*
 * Serializable set of daily rewards, with the last reward time kept as text.
 */
using System;

namespace Common.DailyBonus
{
    [Serializable]
    public sealed class DailyBonuses
    {
        public string LastRewardDateTime;
        public DailyBonus[] Bonuses;
    }
}
