/*
 * Runs a car at play time by adding acceleration, auto-move, rotate and damage-trigger components
 * to the view's GameObject and starting them from the model's values. Speed flows one way:
 * Accelerate writes the model's speed and restarts the acceleration component, whose SpeedChanged
 * events keep updating the model until AccelerationComplete stops it. Dispose detaches the event
 * handlers and stops movement and rotation, and Revive attaches and restarts them again, so the
 * two are meant to alternate. RemoveObject tears down the view and the impact-damage watch; after
 * it, the methods that check carView do nothing.
 */
using Common.Components;
using Common.DamageSystem;
using Common.GUI;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Units.Cars
{
    public sealed class CarController : IDestroyableController, Common.AccelerationSystem.IAccelerationController, AI.IAITarget, IDisposable
    {
        /// <summary>
        /// Not readonly because RemoveObject sets it to null; every later use either checks for
        /// null or expects the view to still exist.
        /// </summary>
        private CarView carView;
        private readonly CarModel carModel;
        private readonly AccelerationComponent accelerationComponent;
        private readonly MoveComponent moveComponent;
        private readonly RotateComponent rotateComponent;
        private readonly DamageTrigger damageTrigger;
        /// <summary>
        /// True from UseSpecialAbility until the ability's Completed event fires; while set,
        /// Accelerate is ignored.
        /// </summary>
        private bool specialAbilityPlaying;
        /// <summary>
        /// Disposed only in RemoveObject, so Dispose and Revive keep the impact-damage watch
        /// running.
        /// </summary>
        private readonly IDisposable impactDamageDisposable;

        /// <summary>
        /// Seconds of unscaled time. It is used both for the view's revive effect and for the delay
        /// before IsImmortal is cleared.
        /// </summary>
        private const float IMMORTAL_TIME = 3;
        public bool IsImmortal { get; private set; }

        public CarController(CarModel carModel, CarView carView)
        {
            this.carModel = carModel;
            this.carView = carView;

            // Removed in Dispose and added again in Revive; calling Revive without Dispose first
            // would run OnDamageGot twice per change.
            carModel.HealthChanged += OnDamageGot;

            accelerationComponent = carView.gameObject.AddComponent<AccelerationComponent>();
            moveComponent = carView.gameObject.AddComponent<AutoMoveComponent>();
            rotateComponent = carView.gameObject.AddComponent<RotateComponent>();
            damageTrigger = carView.gameObject.AddComponent<DamageTrigger>();
            accelerationComponent.Init(carModel.CurrentMoveSpeed, carModel.MaxMoveSpeed, carModel.AccelerationSpeed);
            moveComponent.Init(carView.GetRigidbody, carModel, Vector2.up);
            rotateComponent.Init(AccelerationModel);
            damageTrigger.Init(carModel.ImpactDamage, false);
            carView.GetDriftComponent().Init(GetTransform(), AccelerationModel);
            accelerationComponent.AccelerationComplete += OnAccelerationCompleted;
            accelerationComponent.SpeedChanged += OnSpeedChanged;
            carView.GetTail().Init(carView.transform, carModel.MaxMoveSpeed);

            Container.ContainerManager.Get<IDisplayer>().Display<IDestroyableModel>(DestroyableModel);

            // Checks the model's ImpactDamage every frame. When it changes, the damage trigger is
            // torn down and started again, because the trigger only takes the damage value through
            // Init.
            impactDamageDisposable = this.ObserveEveryValueChanged(c => c.carModel.ImpactDamage).Subscribe(_ =>
            {
                damageTrigger.Deinit();
                damageTrigger.Init(carModel.ImpactDamage, false);
            });
        }
        
        #region IDestroyableController implementation

        /// <summary>
        /// Destruction effects are looked up by the car's id.
        /// </summary>
        public string DestructionEffectId { get { return carModel.CarId; } }

        public IEnumerable<Abilities.AbilityModel> Abilities { get { return carModel.Abilities; } }

        public IDestroyableModel DestroyableModel { get { return carModel; } }

        public Common.AccelerationSystem.IAccelerationModel AccelerationModel { get { return carModel; } }

        /// <summary>
        /// Health is reset to the model's StartHealth, not its maximum.
        /// </summary>
        public void Revive()
        {
            carModel.Health = carModel.StartHealth;
            carView.OnRevived(IMMORTAL_TIME, carModel.StartHealth);
            // Re-subscribes the handlers Dispose removed.
            carModel.HealthChanged += OnDamageGot;
            accelerationComponent.AccelerationComplete += OnAccelerationCompleted;
            accelerationComponent.SpeedChanged += OnSpeedChanged;
            // Movement and rotation must be started again here because Dispose stopped them. The
            // acceleration component is restarted by the next Accelerate call.
            moveComponent.Init(carView.GetRigidbody, carModel, Vector2.up);
            rotateComponent.Init(AccelerationModel);

            // After 3 unscaled seconds the tail is restored, unless the car was removed, and
            // immortality ends; Dispose sets IsImmortal to true.
            Scheduler.MainThreadIgnoreTimeScale.Schedule(Scheduler.MainThreadIgnoreTimeScale.Now.AddSeconds(IMMORTAL_TIME), _ =>
            {
                if (carView != null)
                {
                    carView.GetTail().Init(carView.transform, carModel.MaxMoveSpeed);
                }
                IsImmortal = false;
            });
        }

        /// <summary>
        /// When an application manager is registered and the player has an active car, the model
        /// takes that car's ability collection by reference, so upgrades owned by the account
        /// apply. The model and the view then apply whichever abilities the model holds.
        /// </summary>
        public void ApplyAbilities()
        {
            if (Container.ContainerManager.Contains<global::Zombies.Application.ApplicationManager>())
            {
                CarModel model = Container.ContainerManager.Get<global::Zombies.Application.ApplicationManager>().PlayerAccount.ActiveCar;
                if(model != null)
                {
                    carModel.Abilities = model.Abilities;
                }
            }

            carModel.ApplyAbilities();
            carView.ApplyAbilities(carModel.Abilities);
        }

        /// <summary>
        /// Returns null once RemoveObject has run.
        /// </summary>
        public Transform GetTransform()
        {
            return carView != null ? carView.transform : null;
        }

        public Transform GetTail()
        {
            return carView != null ? carView.GetTail().transform : null;
        }
        #endregion
        
        #region IAccelerationController implementation

        public void Accelerate(float targetSpeed)
        {
            // The special move holds the car at its top speed until it completes.
            if (specialAbilityPlaying)
            {
                return;
            }

            // Raises the target up to the minimum speed. For example, with MinMoveSpeed 5 a
            // request for 3 becomes 5.
            if (targetSpeed < carModel.MinMoveSpeed)
            {
                targetSpeed = carModel.MinMoveSpeed;
            }

            carModel.CurrentMoveSpeed = targetSpeed;
            // Restarts the component from the new speed. Its SpeedChanged events then overwrite
            // CurrentMoveSpeed until AccelerationComplete stops it.
            accelerationComponent.Init(carModel.CurrentMoveSpeed, carModel.MaxMoveSpeed, carModel.AccelerationSpeed);
        }

        #endregion

        #region SpecialAbility implementation

        public void UseSpecialAbility(Action onComplete)
        {
            CarSpecialAbility specialAbility = new CarSpecialAbility(carModel);
            // Stopping the acceleration component first keeps its SpeedChanged events from
            // overwriting the speed the ability sets. It stays stopped after the ability ends
            // until Accelerate runs.
            accelerationComponent.Deinit();
            specialAbilityPlaying = true;
            specialAbility.Execute();
            specialAbility.Completed += onComplete;
            specialAbility.Completed += () => specialAbilityPlaying = false;
        }

        public void RemoveTail()
        {
            // Starts the tail again with null in place of the car's transform. Revive later starts
            // it with the transform again.
            carView.GetTail().Init(null, carModel.MaxMoveSpeed);
        }

        #endregion
        
        #region Callbacks

        private void OnDamageGot()
        {
            if (carView != null)
            {
                carView.OnHealthChanged(carModel.HealthPercentage);
            }
        }

        private void OnAccelerationCompleted()
        {
            // Stops further speed updates until the next Accelerate call.
            accelerationComponent.Deinit();
        }

        private void OnSpeedChanged(float speedValue)
        {
            carModel.CurrentMoveSpeed = speedValue;
        }

        #endregion

        public void RemoveObject()
        {
            // The null check makes repeated calls do nothing, so the subscription is disposed only
            // once.
            if (carView != null)
            {
                carView.Dispose();
                carView.RemoveObject();
                carView = null;
                impactDamageDisposable.Dispose();
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Leaves the damage trigger and the impact-damage watch in place; RemoveObject handles
        /// those.
        /// </summary>
        public void Dispose()
        {
            IsImmortal = true;
            carModel.HealthChanged -= OnDamageGot;
            accelerationComponent.AccelerationComplete -= OnAccelerationCompleted;
            accelerationComponent.SpeedChanged -= OnSpeedChanged;
            moveComponent.Deinit();
            rotateComponent.Deinit();
        }
        #endregion
    }
}
