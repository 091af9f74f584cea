/*
 * A database row holding one serialized ObstacleModel, which code can replace through the setter.
 */
using System;

using UnityEngine;

using Units.Obstacles;
using ValviLix.UnityDatabase.Records;

namespace Data.Records
{
    [Serializable]
    public sealed class ObstacleRecord : BaseRecord
    {
        [SerializeField]
        private ObstacleModel obstacleModel;

        public ObstacleModel ObstacleModel
        {
            get { return obstacleModel; }
            set { obstacleModel = value; }
        }
    }
}
