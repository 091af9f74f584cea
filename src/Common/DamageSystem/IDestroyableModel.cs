using System;

namespace Common.DamageSystem
{
    public interface IDestroyableModel
    {
        /// <summary>
        /// Raised inside TakeDamage when the health runs out.
        /// </summary>
        event Action Destroyed;
        event Action HealthChanged;

        bool Enemy { get; }
        float Health { get; }

        void TakeDamage(float damage);
    }
}
