using System;
using Common.DamageSystem;

namespace Units.Obstacles
{
    /// <summary>
    /// An obstacle's stats; it breaks when a hit takes its health to 0.
    /// </summary>
    [Serializable]
    public sealed class ObstacleModel : IDestroyableModel
    {
        public string ObstacleName;
        public float StartHealth;
        public int Points;
        /// <summary>
        /// Share of the speed the car loses on hitting it, e.g. 0.2 slows 10 to 8.
        /// </summary>
        public float Deceleration;

        private float health;

        #region IDestroyableModel implementation

        public event Action Destroyed = delegate { };
        public event Action HealthChanged = delegate { };

        public bool Enemy { get { return true; } }

        public float Health { get { return health; } }

        public void TakeDamage(float damage)
        {
            health = Math.Max(0f, health - damage);
            HealthChanged();

            if (health <= 0)
            {
                Destroyed();
            }
        }

        #endregion

        public ObstacleModel Clone()
        {
            var clone = (ObstacleModel)MemberwiseClone();
            clone.Destroyed = delegate { };
            clone.HealthChanged = delegate { };
            clone.health = StartHealth;
            return clone;
        }
    }
}
