/*
 * Completes as soon as it is entered; the store and ad availability work runs in the installer's
 * completion handler.
 */
using Common.FSM;
using UniRx;
using System;

namespace Zombies.Application.Install.States
{
    public sealed class AdsInstallState : IState
    {
        public event Action StateComplete = delegate { };

        void IState.OnEnterState()
        {
            StateComplete();
        }

        void IState.OnExitState() { }
    }
}
