/*
 * Base record with a serialized id, -1 until set in the asset, exposed read-only.
 */
using UnityEngine;

namespace ValviLix.UnityDatabase.Records
{
    [System.Serializable]
    public abstract class BaseRecord : IRecord
    {
        [SerializeField]
        private int id = -1;

        protected BaseRecord()
        { }

        public int Id
        {
            get { return id; }
        }
    }
}
