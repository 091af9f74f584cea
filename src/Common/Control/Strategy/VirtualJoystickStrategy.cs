/*
 * Control strategy for on-screen joysticks and buttons, read through CrossPlatformInputManager by
 * the names defined on InputManager. Each DoUpdate reports both stick vectors, then raises the
 * down events for held buttons, then the up events for alt buttons released this frame. GetButton
 * reports holding, so down events repeat every frame while a button is pressed.
 */
using System;
using UnityEngine;
using UniRx;
using UnityStandardAssets.CrossPlatformInput;

namespace Common.Control.Strategy
{
    public sealed class VirtualJoystickStrategy : IControlStrategy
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
            //Get Left joystick horizontal and vertical
            var horizontalAxisL = CrossPlatformInputManager.GetAxis(InputManager.LEFT_HORIZONTAL_AXIS_NAME);
            var verticalAxisL = CrossPlatformInputManager.GetAxis(InputManager.LEFT_VERTICAL_AXIS_NAME);
            // Fired every frame, including when both axes are zero.
            LeftManipulatorDirectionChanged(new Vector2(horizontalAxisL, verticalAxisL));

            //Get Right joystick horizontal and vertical
            var horizontalAxisR = CrossPlatformInputManager.GetAxis(InputManager.RIGHT_HORIZONTAL_AXIS_NAME);
            var verticalAxisR = CrossPlatformInputManager.GetAxis(InputManager.RIGHT_VERTICAL_AXIS_NAME);
            RightManipulatorDirectionChanged(new Vector2(horizontalAxisR, verticalAxisR));

            // These checks are independent, so several events can fire in one frame. The order is
            // left, right, alt-left, alt-right, then the releases.
            if (CrossPlatformInputManager.GetButton(InputManager.LEFT_BUTTON_NAME))
            {
                LeftButtonDown();
            }
            if (CrossPlatformInputManager.GetButton(InputManager.RIGHT_BUTTON_NAME))
            {
                RightButtonDown();
            }
            if (CrossPlatformInputManager.GetButton(InputManager.ALT_LEFT_BUTTON_NAME))
            {
                AltLeftButtonDown();
            }
            if (CrossPlatformInputManager.GetButton(InputManager.ALT_RIGHT_BUTTON_NAME))
            {
                AltRightButtonDown();
            }
            // GetButtonUp is true only in the frame of release, so each up event fires once per
            // release, after that frame's down checks.
            if (CrossPlatformInputManager.GetButtonUp(InputManager.ALT_LEFT_BUTTON_NAME))
            {
                AltLeftButtonUp();
            }
            if (CrossPlatformInputManager.GetButtonUp(InputManager.ALT_RIGHT_BUTTON_NAME))
            {
                AltRightButtonUp();
            }
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
