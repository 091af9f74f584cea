using System;

using UnityEngine;

using Units.Zombies;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class ZombieRecord : BaseRecord
    {
        [SerializeField]
        private ZombieModel zombieModel;
        /// <summary>
        /// How many zombies of this kind the level pools before it starts.
        /// </summary>
        [SerializeField]
        private int preCreateAmount;

        public ZombieModel ZombieModel
        {
            get { return zombieModel; }
            set { zombieModel = value; }
        }

        public int PreCreateAmount
        {
            get { return preCreateAmount; }
        }
    }
}
