/*
 * A database row pairing a level index with its LevelParameters. The index is read-only and, as a
 * uint, never negative; code can replace the parameters through the setter.
 */
using System;

using UnityEngine;

using Level;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class LevelRecord : BaseRecord
    {
        [SerializeField]
        private uint levelIndex;
        [SerializeField]
        private LevelParameters levelParameters;

        public uint LevelIndex
        {
            get { return levelIndex; }
        }

        public LevelParameters LevelParameters
        {
            get { return levelParameters; }
            set { levelParameters = value; }
        }
    }
}
