/*
 * Table type for ObstacleRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class ObstaclesTable : BaseTable<ObstacleRecord>
    {
        public ObstaclesTable()
        { }
    }
}
