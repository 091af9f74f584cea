/*
 * Restricts RotateComponent so that steering works only while the left stick has a direction. The
 * right stick's sideways value is multiplied by the left stick's forward value. It listens to the
 * left stick in addition to the base's subscriptions and removes that listener in Deinit before
 * the base removes its own.
 */
using Common.Control;
using UnityEngine;

namespace Common.Components
{
    public sealed class LimitedRotateComponent : RotateComponent
    {
        private Vector2 leftManipulatorDirection = Vector2.zero;

        private void OnDestroy()
        {
            Deinit();
        }

        public override void Init(float speed)
        {
            base.Init(speed);

            if (Container.ContainerManager.Contains<InputManager>())
            {
                // Removing the handler first keeps a repeated Init from adding it twice.
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged -= OnLeftManipulatorDirectionChanged;
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged += OnLeftManipulatorDirectionChanged;
            }
        }

        public override void Deinit()
        {
            if (Container.ContainerManager.Contains<InputManager>())
            {
                Container.ContainerManager.Get<InputManager>().GetStrategy().LeftManipulatorDirectionChanged -= OnLeftManipulatorDirectionChanged;
            }

            base.Deinit();
        }

        protected override void OnRightManipulatorDirectionChanged(Vector2 direction)
        {
            if (leftManipulatorDirection == Vector2.zero)
            {
                return;
            }

            // A negative left y flips the steering side, and a half-pressed stick halves it: right
            // x 1 with left y -0.5 gives x -0.5. The base class's button turns also pass through
            // here, so they are gated the same way.
            direction.x = direction.x * leftManipulatorDirection.y;

            base.OnRightManipulatorDirectionChanged(direction);
        }

        private void OnLeftManipulatorDirectionChanged(Vector2 direction)
        {
            leftManipulatorDirection = direction;
        }
    }
}
