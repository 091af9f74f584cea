using UnityEngine;

namespace Units.Obstacles
{
    public static class ObstaclePresetFactory
    {
        private const string PREFABS_PATH = "Prefabs/Walls/";

        /// <summary>
        /// Places the walls prefab named by the level's WallsPresetId.
        /// </summary>
        public static void Create(string presetId)
        {
            Object.Instantiate(Resources.Load<GameObject>(PREFABS_PATH + presetId));
        }
    }
}
