/*
 * An input scheme that raises events for four buttons and two direction manipulators. It can be
 * disposed and has a DoUpdate step.
 */
using System;

using UnityEngine;

namespace Common.Control.Strategy
{
    public interface IControlStrategy : IDisposable
    {
        event Action LeftButtonDown;
        event Action RightButtonDown;
        event Action AltLeftButtonDown;
        event Action AltRightButtonDown;
        event Action<Vector2> LeftManipulatorDirectionChanged;
        event Action<Vector2> RightManipulatorDirectionChanged;

        void DoUpdate();
    }
}
