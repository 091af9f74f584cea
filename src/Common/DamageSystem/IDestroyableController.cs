/*
 * Gives access to a damageable unit's health model and says whether the unit is immortal.
 */
namespace Common.DamageSystem
{
    public interface IDestroyableController
    {
        bool IsImmortal { get; }
        IDestroyableModel DestroyableModel { get; }
    }
}
