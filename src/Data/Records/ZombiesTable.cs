/*
 * Table type for ZombieRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class ZombiesTable : BaseTable<ZombieRecord>
    {
        public ZombiesTable()
        { }
    }
}
