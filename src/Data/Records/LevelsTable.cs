/*
 * Table type for LevelRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class LevelsTable : BaseTable<LevelRecord>
    {
        public LevelsTable()
        { }
    }
}
