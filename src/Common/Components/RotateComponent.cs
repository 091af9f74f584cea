/*
 * Turns this object about the world up axis toward a heading. The heading comes from the right
 * stick, or from the object's own left or right side when a left or right button, or its
 * alternate, is pressed. Each event turns by at most a limit. Init with a number sets a fixed turn
 * rate, and Init with an acceleration model makes the limit scale with the model's current speed.
 * Both subscribe to the input strategy only when an InputManager is registered, and Deinit removes
 * the same handlers.
 */
using Common.AccelerationSystem;
using Common.Control;
using UnityEngine;

namespace Common.Components
{
    public class RotateComponent : MonoBehaviour
    {
        [SerializeField]
        protected float turnRate;

        private IAccelerationModel accelerationModel;

        /// <summary>
        /// Multiplier on turn rate times frame time: turnRate 2 at 0.02 s gives 2 * 0.02 * 40 = 1.6
        /// degrees per event.
        /// </summary>
        private const float ROTATE_FACTOR = 40f;

        private void OnDestroy()
        {
            Deinit();
        }

        public virtual void Init(float turnRate)
        {
            this.turnRate = turnRate;

            if (Container.ContainerManager.Contains<InputManager>())
            {
                // Each handler is removed before it is added, so calling Init again does not
                // double the turns.
                Container.ContainerManager.Get<InputManager>().GetStrategy().RightManipulatorDirectionChanged -= OnRightManipulatorDirectionChanged;
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftButtonDown -= OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().RightButtonDown -= OnRightButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltLeftButtonDown -= OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltRightButtonDown -= OnRightButtonDown;

                Container.ContainerManager.Get<InputManager>().GetStrategy().RightManipulatorDirectionChanged += OnRightManipulatorDirectionChanged;
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftButtonDown += OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().RightButtonDown += OnRightButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltLeftButtonDown += OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltRightButtonDown += OnRightButtonDown;
            }
        }

        /// <summary>
        /// This overload routes through the number overload, so the subscriptions are the same. The
        /// model stays set afterwards, so later input uses the speed-scaled limit.
        /// </summary>
        public virtual void Init(IAccelerationModel accelerationModel)
        {
            this.accelerationModel = accelerationModel;
            turnRate = accelerationModel.TurnRate;
            Init(turnRate);
        }

        public virtual void Deinit()
        {
            if (Container.ContainerManager.Contains<InputManager>())
            {
                Container.ContainerManager.Get<InputManager>().GetStrategy().RightManipulatorDirectionChanged -= OnRightManipulatorDirectionChanged;
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftButtonDown -= OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().RightButtonDown -= OnRightButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltLeftButtonDown -= OnLeftButtonDown;
                Container.ContainerManager.Get<InputManager>().GetStrategy().AltRightButtonDown -= OnRightButtonDown;
            }
        }

        protected virtual void OnRightManipulatorDirectionChanged(Vector2 direction)
        {
            // A zero vector has no heading, so a stick at rest turns nothing.
            if (direction == Vector2.zero)
            {
                return;
            }

            // Stick x and y map to world x and z, so the stick gives an absolute world heading,
            // not one relative to the object.
            Vector3 vectorToTarget = new Vector3(direction.x, 0f, direction.y);
            float turnThisFrame = turnRate * Time.deltaTime * ROTATE_FACTOR;

            if (accelerationModel != null)
            {
                // A stopped object with speed 0 cannot turn: TurnRate 0.1, speed 20 and 0.02 s
                // give 0.1 * 20 * 0.02 * 40 = 1.6 degrees. The turn is applied once per input
                // event, so the turn per second depends on how often the strategy raises events.
                turnThisFrame = accelerationModel.TurnRate * accelerationModel.CurrentSpeed * Time.deltaTime * ROTATE_FACTOR;
            }

            float angleThisFrame = Vector3.Angle(vectorToTarget, transform.forward);

            if (angleThisFrame > turnThisFrame)
            {
                angleThisFrame = turnThisFrame;
            }

            // A positive cross-product y means the heading lies to the left, so the rotation is
            // reversed.
            if (Vector3.Cross(vectorToTarget, transform.forward).y > 0)
            {
                angleThisFrame *= -1;
            }

            transform.Rotate(Vector3.up * angleThisFrame);
        }

        protected virtual void OnLeftButtonDown()
        {
            // Passes the object's own left side as a world heading. Because that heading is 90
            // degrees away, each press turns by the full per-event limit unless the limit exceeds
            // 90.
            Vector3 vectorToTarget = -transform.right;
            OnRightManipulatorDirectionChanged(new Vector2(vectorToTarget.x, vectorToTarget.z));
        }

        protected virtual void OnRightButtonDown()
        {
            // Mirror of OnLeftButtonDown, using the object's right side.
            Vector3 vectorToTarget = transform.right;
            OnRightManipulatorDirectionChanged(new Vector2(vectorToTarget.x, vectorToTarget.z));
        }
    }
}
