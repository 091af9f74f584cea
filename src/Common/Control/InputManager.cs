/*
 * Holds the one active control strategy and drives it each frame through a UniRx update
 * subscription created in the constructor. ApplyStrategy disposes the previous strategy, installs
 * the new one and then raises StrategyChanged. The axis and button name constants are read by the
 * strategies. Disposing through the container interface ends both the strategy and the frame
 * subscription.
 */
using System;
using UnityEngine;
using UniRx;
using Container;
using Common.Control.Strategy;

namespace Common.Control
{
    public sealed class InputManager : IContainerItem
    {
        private IControlStrategy strategy;

        private Type itemType;

        public event Action StrategyChanged = delegate { };

        private readonly IDisposable updater;

        public const string RIGHT_HORIZONTAL_AXIS_NAME = "RightHorizontal";
        public const string RIGHT_VERTICAL_AXIS_NAME = "RightVertical";
        public const string LEFT_HORIZONTAL_AXIS_NAME = "LeftHorizontal";
        public const string LEFT_VERTICAL_AXIS_NAME = "LeftVertical";
        public const string LEFT_BUTTON_NAME = "LeftButton";
        public const string RIGHT_BUTTON_NAME = "RightButton";
        public const string ALT_LEFT_BUTTON_NAME = "AltLeftButton";
        public const string ALT_RIGHT_BUTTON_NAME = "AltRightButton";

        public InputManager() => updater = Observable.EveryGameObjectUpdate().Subscribe(_ => DoUpdate());

        public void ApplyStrategy(IControlStrategy strategy)
        {
            // Passing the current instance again disposes it and then reinstalls it.
            this.strategy?.Dispose();

            this.strategy = strategy;

            StrategyChanged();
        }

        public IControlStrategy GetStrategy() => strategy;

        /// <summary>
        /// Does nothing until a strategy is applied.
        /// </summary>
        private void DoUpdate() => strategy?.DoUpdate();

        Type IContainerItem.ItemType => typeof(InputManager);

        void IDisposable.Dispose()
        {
            strategy?.Dispose();
            updater?.Dispose();
        }
    }
}
