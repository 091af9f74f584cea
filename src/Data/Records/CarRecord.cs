/*
 * A database row holding one serialized CarModel. The setter lets code replace the car data;
 * UnityPurchases reads each row's car id.
 */
using System;

using UnityEngine;

using Units.Cars;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class CarRecord : BaseRecord
    {
        [SerializeField]
        private CarModel carModel;

        public CarModel CarModel
        {
            get { return carModel; }
            set { carModel = value; }
        }
    }
}
