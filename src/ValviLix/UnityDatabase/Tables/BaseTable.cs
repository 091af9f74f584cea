/*
 * Generic table asset holding a serialized list of records, with lookup by id and by list order.
 * RecordType reports the record type so RuntimeDatabase can match it.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using ValviLix.UnityDatabase.Records;

namespace ValviLix.UnityDatabase.Tables
{
    public abstract class BaseTable<TRecord>
        : ScriptableObjectTable, ITable<TRecord>
        where TRecord : class, IRecord
    {
        [SerializeField]
        private List<TRecord> records = new List<TRecord>();

        protected BaseTable()
        { }

        public TRecord GetRecord(int id)
        {
            // If ids repeat, the first record with the id wins; null when none matches.
            return records.FirstOrDefault(r => r.Id == id);
        }

        public TRecord NextRecord(int id)
        {
            var record = GetRecord(id);
            if (record == null) return null;

            var index = records.IndexOf(record);
            if (index < 0) return null;

            index++;

            // Null when the id is unknown or the record is last in the list.
            return records.ElementAtOrDefault(index);
        }

        public IEnumerable<TRecord> Records
        {
            get { return records; }
        }

        public override System.Type RecordType
        {
            get { return typeof (TRecord); }
        }
    }
}
