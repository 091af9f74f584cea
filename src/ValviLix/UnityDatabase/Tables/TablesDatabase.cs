/*
 * Table asset whose records are TableRecord entries pointing at other tables.
 */
using UnityEngine;

using ValviLix.UnityDatabase.Records;

namespace ValviLix.UnityDatabase.Tables
{
    public sealed class TablesDatabase : BaseTable<TableRecord>
    {
        public TablesDatabase()
        { }
    }
}
