/*
 * Builds an obstacle by name. It takes the first database record whose model has that name, and
 * First throws when none matches. It instantiates Resources/Prefabs/Obstacles/<name> and hands the
 * controller record.ObstacleModel.Clone().
 */
using System.Linq;
using Data.Records;
using UnityEngine;
using ValviLix.UnityDatabase;

namespace Units.Obstacles
{
    public static class ObstaclesFactory
    {
        private const string PREFABS_PATH = "Prefabs/Obstacles/";

        public static ObstacleController Create(string obstacleName)
        {
            var record = Database.RuntimeInstance.GetTable<ObstacleRecord>().Records.First(r => r.ObstacleModel.ObstacleName == obstacleName);
            var obstacleObject = Object.Instantiate(Resources.Load<GameObject>(PREFABS_PATH + obstacleName));
            return new ObstacleController(record.ObstacleModel.Clone(), obstacleObject);
        }
    }
}
