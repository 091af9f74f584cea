/*
 * Keyboard and mouse control strategy. Each DoUpdate builds a direction from WASD and reports it
 * on the left event, then reports the mouse screen position on the right event. Both events fire
 * every frame, even with no key pressed.
 */
using System;
using UnityEngine;
using UniRx;

namespace Common.Control.Strategy
{
    public sealed class KeyboardStrategy : IControlStrategy
    {
        public event Action LeftButtonDown = delegate { };
        public event Action RightButtonDown = delegate { };
        public event Action AltLeftButtonDown = delegate { };
        public event Action AltLeftButtonUp = delegate { };
        public event Action AltRightButtonDown = delegate { };
        public event Action AltRightButtonUp = delegate { };
        public event Action<Vector2> LeftManipulatorDirectionChanged = delegate { };
        public event Action<Vector2> RightManipulatorDirectionChanged = delegate { };

        void IControlStrategy.DoUpdate()
        {
            // Opposite keys cancel, so A with D gives zero x. D with W gives (1,1), not
            // normalized, a length of about 1.41.
            var leftDirection = Vector2.zero;

            if (Input.GetKey(KeyCode.D))
            {
                leftDirection += Vector2.right;
            }
            if (Input.GetKey(KeyCode.A))
            {
                leftDirection -= Vector2.right;
            }
            if (Input.GetKey(KeyCode.W))
            {
                leftDirection += Vector2.up;
            }
            if (Input.GetKey(KeyCode.S))
            {
                leftDirection -= Vector2.up;
            }
            LeftManipulatorDirectionChanged(leftDirection);
            // Pixel coordinates with z dropped, not a unit direction like the left value.
            RightManipulatorDirectionChanged(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
