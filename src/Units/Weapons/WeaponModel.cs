/*
 * Serializable weapon data that holds only its name.
 */
using System;

namespace Units.Weapons
{
    [Serializable]
    public sealed class WeaponModel
    {
        public string WeaponName;
    }
}
