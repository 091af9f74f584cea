/*
 * Table type for AchievementRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class AchievementsTable : BaseTable<AchievementRecord>
    {
        public AchievementsTable()
        { }
    }
}
