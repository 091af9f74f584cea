/*
 * Record that points at a table asset; TablesDatabase lists these so RuntimeDatabase can find
 * tables by record type.
 */
using UnityEngine;
using ValviLix.UnityDatabase.Tables;

namespace ValviLix.UnityDatabase.Records
{
    [System.Serializable]
    public sealed class TableRecord : BaseRecord
    {
        [SerializeField]
        private ScriptableObjectTable table;

        public TableRecord()
        { }

        public ScriptableObjectTable Table
        {
            get { return table; }
        }
    }
}
