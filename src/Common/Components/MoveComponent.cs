/*
 * Sets the rigidbody's velocity along this object's forward axis whenever the left stick changes.
 * The velocity is the stick's forward value times the acceleration model's current speed. Init
 * stores the body and the model and subscribes to the input strategy if an InputManager is
 * registered. Deinit unsubscribes.
 */
using Common.AccelerationSystem;
using Common.Control;
using UnityEngine;

namespace Common.Components
{
    public class MoveComponent : MonoBehaviour
    {
        [SerializeField]
        protected Rigidbody objectRigidbody;

        protected IAccelerationModel accelerationModel;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(Rigidbody objectRigidbody, IAccelerationModel accelerationModel, Vector2 direction)
        {
            this.objectRigidbody = objectRigidbody;
            this.accelerationModel = accelerationModel;

            if (Container.ContainerManager.Contains<InputManager>())
            {
                // Removing the handler before adding it keeps a second Init from subscribing
                // twice.
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged -= OnLeftManipulatorDirectionChanged;
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged += OnLeftManipulatorDirectionChanged;
            }
        }

        public virtual void Deinit()
        {
            if (Container.ContainerManager.Contains<InputManager>())
            {
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged -= OnLeftManipulatorDirectionChanged;
            }
        }

        protected virtual void OnLeftManipulatorDirectionChanged(Vector2 direction)
        {
            // Velocity is set only on input events and ignores stick x. It holds between events
            // even if the object turns. A stick y of 0.5 at speed 10 gives 5 units per second
            // forward.
            Vector3 velocity = transform.forward * direction.y * accelerationModel.CurrentSpeed;
            objectRigidbody.velocity = velocity;
        }
    }
}
