/*
 * Serializable record of one daily reward and whether it was claimed.
 */
using System;

namespace Common.DailyBonus
{
    [Serializable]
    public sealed class DailyBonus
    {
        public int Id;
        public int CurrencyAmount;
        public string CarId;
        public bool Rewarded;
    }
}
