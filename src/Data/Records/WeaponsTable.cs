/*
 * Table type for WeaponRecord rows, with no behavior of its own.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class WeaponsTable : BaseTable<WeaponRecord>
    {
        public WeaponsTable()
        { }
    }
}
