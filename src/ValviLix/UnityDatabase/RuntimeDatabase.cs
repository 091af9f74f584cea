/*
 * Finds tables and records in the table list held by TablesDatabase, matching either by exact
 * record type or by table class. A null source, kept when construction gets null, makes every
 * lookup return null or default.
 */
using System.Linq;

using UnityEngine;

using ValviLix.UnityDatabase.Records;
using ValviLix.UnityDatabase.Tables;

namespace ValviLix.UnityDatabase
{
    public sealed class RuntimeDatabase : IRuntimeDatabase
    {
        private readonly ITable<TableRecord> tablesDatabase;

        public RuntimeDatabase(ITable<TableRecord> tablesDatabase)
        {
            if (tablesDatabase == null)
            {
                Debug.LogError("RuntimeUnityDatabase: invalid value of Tables Database");
                return;
            }

            this.tablesDatabase = tablesDatabase;
        }

        private ITable<TRecord> GetTable<TRecord>() where TRecord : IRecord
        {
            if (tablesDatabase == null) return null;

            ITable<TRecord> resultTable = null;
            foreach (var tableRecord in tablesDatabase.Records)
            {
                // Entries without a table are skipped. The loop does not stop at a match, so the
                // last table with this record type wins.
                if (tableRecord == null || tableRecord.Table == null) continue;

                var recordType = tableRecord.Table.RecordType;
                // The comparison is exact, so a subclass record type does not match. The as cast
                // yields null if the table does not implement ITable of that type.
                if (recordType == typeof(TRecord))
                    resultTable = tableRecord.Table as ITable<TRecord>;
            }

            return resultTable;
        }

        ITable<TRecord> IRuntimeDatabase.GetTable<TRecord>()
        {
            return GetTable<TRecord>();
        }

        TRecord IRuntimeDatabase.GetRecord<TRecord>(int recordId)
        {
            var table = GetTable<TRecord>();

            if (table != null) return table.GetRecord(recordId);
            return default(TRecord);
        }

        TTable IRuntimeDatabase.GetTableDirectly<TTable>()
        {
            if (tablesDatabase == null) return null;

            return tablesDatabase.Records.Select(r => r.Table).OfType<TTable>().FirstOrDefault();
        }
    }
}
