/*
 * Serializable zombie stats. Each TakeDamage lowers health, clamped at 0, and raises
 * HealthChanged; Destroyed is raised whenever a hit leaves health at 0, including further hits
 * after that.
 */
using System;
using Common.DamageSystem;

namespace Units.Zombies
{
    /// <summary>
    /// An enemy's stats; Health runs from StartHealth down to 0, when Destroyed is raised.
    /// </summary>
    [Serializable]
    public sealed class ZombieModel : IDestroyableModel
    {
        public string ZombieName;
        public float StartHealth;
        public int Points;
        public float Damage;
        public float Speed;
        public float TurnRate;

        private float health;

        #region IDestroyableModel implementation

        public event Action Destroyed = delegate { };
        public event Action HealthChanged = delegate { };

        public bool Enemy { get { return true; } }

        public float Health { get { return health; } }

        public void TakeDamage(float damage)
        {
            // For example, with health 10 a hit of 15 gives Max(0, -5) = 0, so HealthChanged fires
            // and then Destroyed.
            health = Math.Max(0f, health - damage);
            HealthChanged();

            if (health <= 0)
            {
                Destroyed();
            }
        }

        #endregion

        public void Restore()
        {
            health = StartHealth;
            HealthChanged();
        }

        public ZombieModel Clone()
        {
            var clone = (ZombieModel)MemberwiseClone();
            // MemberwiseClone also copies the event delegates, so both events are reset here;
            // without this the template's subscribers would fire for every clone.
            clone.Destroyed = delegate { };
            clone.HealthChanged = delegate { };
            clone.health = StartHealth;
            return clone;
        }
    }
}
