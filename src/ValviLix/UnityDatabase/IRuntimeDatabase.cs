/*
 * Looks up a table or one record by record type and id, or a table by its own type.
 */
using ValviLix.UnityDatabase.Records;
using ValviLix.UnityDatabase.Tables;

namespace ValviLix.UnityDatabase
{
    public interface IRuntimeDatabase
    {
        ITable<TRecord> GetTable<TRecord>() where TRecord : IRecord;

        TRecord GetRecord<TRecord>(int recordId) where TRecord : IRecord;

        TTable GetTableDirectly<TTable>() where TTable : class;
    }
}
