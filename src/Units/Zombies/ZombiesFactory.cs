/*
 * Builds a zombie by name from the first database record whose model has that name, and First
 * throws when none matches. It instantiates Resources/Prefabs/Zombies/<name> and gives the
 * controller a fresh clone of the model at full health.
 */
using System.Linq;
using Data.Records;
using UnityEngine;
using ValviLix.UnityDatabase;

namespace Units.Zombies
{
    public static class ZombiesFactory
    {
        private const string PREFABS_PATH = "Prefabs/Zombies/";

        public static ZombieController Create(string zombieName)
        {
            var record = Database.RuntimeInstance.GetTable<ZombieRecord>().Records.First(r => r.ZombieModel.ZombieName == zombieName);
            var zombieObject = Object.Instantiate(Resources.Load<GameObject>(PREFABS_PATH + zombieName));
            return new ZombieController(record.ZombieModel.Clone(), zombieObject);
        }
    }
}
