/*
 * Table of CarRecord rows; the store registers one product per row.
 */
using ValviLix.UnityDatabase.Tables;

namespace Data.Records
{
    public sealed class CarsTable : BaseTable<CarRecord>
    {
        public CarsTable()
        { }
    }
}
