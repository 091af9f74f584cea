/*
 * Drives one spawned zombie. The constructor subscribes to the model's Destroyed event and adds a
 * DamageTrigger carrying the model's Damage, then a ComplexFollowComponent. It registers with the
 * AIManager only when the container holds one. The AI calls UpdateTarget, which aims the follow
 * component with the model's Speed and TurnRate. On destruction PreRemoved is raised first, so
 * handlers see the zombie at 0 health, and only then is the model restored to StartHealth, which
 * lets the same controller and object be reused.
 */
using System;
using AI;
using Common.Components;
using Common.DamageSystem;
using Container;
using Units.Cars;
using UnityEngine;

namespace Units.Zombies
{
    /// <summary>
    /// A zombie on the road: chases the AI target, hurts the car on contact and, once killed,
    /// raises PreRemoved and comes back whole for its next spawn.
    /// </summary>
    public sealed class ZombieController : IDestroyableController, IAIStrategyContext
    {
        public event Action<ZombieController> PreRemoved = delegate { };

        private readonly ZombieModel zombieModel;
        private readonly GameObject zombieObject;
        private readonly ComplexFollowComponent followComponent;

        public ZombieController(ZombieModel zombieModel, GameObject zombieObject)
        {
            this.zombieModel = zombieModel;
            this.zombieObject = zombieObject;

            zombieModel.Destroyed += OnDestroyed;
            zombieObject.AddComponent<DamageTrigger>().Init(zombieModel.Damage, true);
            followComponent = zombieObject.AddComponent<ComplexFollowComponent>();

            if (ContainerManager.Contains<AIManager>())
            {
                ContainerManager.Get<AIManager>().RegisterAI(this);
            }
        }

        public string Name { get { return zombieModel.ZombieName; } }

        public int Points { get { return zombieModel.Points; } }

        public string DestructionEffectId { get { return zombieModel.ZombieName; } }

        #region IDestroyableController implementation

        public bool IsImmortal { get { return false; } }

        public IDestroyableModel DestroyableModel { get { return zombieModel; } }

        #endregion

        #region IAIStrategyContext implementation

        public Transform GetTransform()
        {
            return zombieObject.transform;
        }

        public void UpdateTarget(IAITarget target)
        {
            var car = target as CarController;
            // A target that is not a CarController, or a null target, passes a null transform to
            // the follow component; the Rigidbody is read from the zombie object on every call.
            followComponent.Init(car != null ? car.GetTransform() : null, zombieObject.GetComponent<Rigidbody>(), zombieModel.Speed, zombieModel.TurnRate);
        }

        #endregion

        private void OnDestroyed()
        {
            PreRemoved(this);
            zombieModel.Restore();
        }
    }
}
