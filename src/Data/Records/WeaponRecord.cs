/*
 * A database row holding one serialized WeaponModel, which code can replace through the setter.
 */
using System;

using UnityEngine;

using Units.Weapons;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class WeaponRecord : BaseRecord
    {
        [SerializeField]
        private WeaponModel weaponModel;

        public WeaponModel WeaponModel
        {
            get { return weaponModel; }
            set { weaponModel = value; }
        }
    }
}
