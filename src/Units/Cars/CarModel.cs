/*
 * Public fields hold the car's data as the cars table serializes it; the health field and its two
 * events make the same object a live damage model. Clone gives a level its own copy with fresh
 * events, cloned abilities and full health. ApplyAbilities then folds in the upgrades and resets
 * health to the upgraded StartHealth. The speed fields are exposed to the acceleration system
 * through explicit IAccelerationModel members, with TurnRate mapped to RotationSpeed.
 */
using System;
using System.Linq;
using Common.AccelerationSystem;
using Common.DamageSystem;
using Units.Abilities;

namespace Units.Cars
{
    /// <summary>
    /// A car's stats, price and upgrades; also its health and speed model while it drives.
    /// </summary>
    [Serializable]
    public sealed class CarModel : IDestroyableModel, IAccelerationModel
    {
        public string CarId;
        public string CarName;
        public bool Bought;
        public float Price;
        public float RMPrice;
        public float AccelerationSpeed;
        public float CurrentMoveSpeed;
        public float MinMoveSpeed;
        public float MaxMoveSpeed;
        public float RotationSpeed;
        public float ImpactDamage;
        public float StartHealth;
        public AbilityModel[] Abilities;

        /// <summary>
        /// Unity does not serialize this private field, so loaded car data has health 0 until Clone
        /// or ApplyAbilities sets it.
        /// </summary>
        private float health;

        #region IDestroyableModel implementation

        public event Action Destroyed = delegate { };
        public event Action HealthChanged = delegate { };

        /// <summary>
        /// Always false: this model never counts as an enemy.
        /// </summary>
        public bool Enemy { get { return false; } }

        public float Health
        {
            get { return health; }
            set
            {
                // HealthChanged is raised on every set, even when the value does not change.
                health = value;
                HealthChanged();
            }
        }

        public void TakeDamage(float damage)
        {
            // Example: with 30 health, 50 damage leaves 0 and raises Destroyed. Every later hit at
            // 0 raises Destroyed again.
            Health = Math.Max(0f, health - damage);

            if (health <= 0)
            {
                Destroyed();
            }
        }

        #endregion

        /// <summary>
        /// Example: 45 of 60 gives 0.75. A StartHealth of 0 gives NaN or infinity, since this is
        /// float division.
        /// </summary>
        public float HealthPercentage { get { return health / StartHealth; } }

        /// <summary>
        /// Multiplies each stat by its ability's current grade; call once per fresh clone, as the
        /// grades compound otherwise.
        /// </summary>
        public void ApplyAbilities()
        {
            // Each matching stat is replaced by what ApplyAbility returns for it; an ability of
            // any other type changes nothing.
            foreach (var ability in Abilities)
            {
                switch (ability.AbilityType)
                {
                    case AbilitiesTypes.Speed:
                        MaxMoveSpeed = ability.ApplyAbility(MaxMoveSpeed);
                        break;
                    case AbilitiesTypes.Acceleration:
                        AccelerationSpeed = ability.ApplyAbility(AccelerationSpeed);
                        break;
                    case AbilitiesTypes.Handling:
                        RotationSpeed = ability.ApplyAbility(RotationSpeed);
                        break;
                    case AbilitiesTypes.Damage:
                        ImpactDamage = ability.ApplyAbility(ImpactDamage);
                        break;
                    case AbilitiesTypes.Health:
                        StartHealth = ability.ApplyAbility(StartHealth);
                        break;
                }
            }

            // Resetting health here also raises HealthChanged.
            Health = StartHealth;
        }

        /// <summary>
        /// A fresh car at full health with its own abilities, so upgrades never reach the source.
        /// </summary>
        public CarModel Clone()
        {
            // MemberwiseClone copies fields shallowly, so the clone would share the event
            // delegates and the Abilities array with the source; the next lines replace both.
            var clone = (CarModel)MemberwiseClone();
            clone.Destroyed = delegate { };
            clone.HealthChanged = delegate { };
            clone.Abilities = Abilities.Select(a => a.Clone()).ToArray();
            // Set through the field, not the Health property, so the clone's HealthChanged is not
            // raised.
            clone.health = StartHealth;
            return clone;
        }

        #region IAccelerationModel implementation

        /// <summary>
        /// Explicit implementation: these members can be reached only through an IAccelerationModel
        /// reference.
        /// </summary>
        float IAccelerationModel.CurrentSpeed { get { return CurrentMoveSpeed; } }

        float IAccelerationModel.TurnRate { get { return RotationSpeed; } }

        float IAccelerationModel.MinSpeed { get { return MinMoveSpeed; } }

        float IAccelerationModel.MaxSpeed { get { return MaxMoveSpeed; } }

        #endregion
    }
}
