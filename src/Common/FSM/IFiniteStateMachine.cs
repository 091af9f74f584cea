/*
 * A state machine that binds a listener to each state and moves to a state with Fire. It can be
 * disposed.
 */
using System;

namespace Common.FSM
{
    public interface IFiniteStateMachine<TState, TListener> : IDisposable
    {
        void AddListener(TListener listener, TState state);
        void Fire(TState state);
    }
}
