/*
 * Builds the input manager with a virtual joystick strategy, registers it and completes. As the
 * last installer state, its completion leads to InstallComplete.
 */
using Common.Control;
using Common.Control.Strategy;
using Common.FSM;
using Container;
using System;

namespace Zombies.Application.Install.States
{
    public sealed class CreateInputStrategyState : IState
    {
        public event Action StateComplete = delegate { };

        void IState.OnEnterState()
        {
            InputManager inputManager = new InputManager();
            VirtualJoystickStrategy strategy = new VirtualJoystickStrategy();
            // The strategy is applied before registration, so anything fetching InputManager from
            // the container gets it already configured.
            inputManager.ApplyStrategy(strategy);
            ContainerManager.Add(inputManager);
            StateComplete();
        }

        void IState.OnExitState() { }
    }
}
