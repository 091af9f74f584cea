/*
 * A table of one record type, read by id or as a whole sequence of records.
 */
using System.Collections.Generic;

using ValviLix.UnityDatabase.Records;

namespace ValviLix.UnityDatabase.Tables
{
    public interface ITable<TRecord> where TRecord : IRecord
    {
        TRecord GetRecord(int id);

        IEnumerable<TRecord> Records { get; }
    }
}
