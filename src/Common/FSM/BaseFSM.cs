/*
 * A state machine over TState values with at most one listener per state. Fire checks the pair
 * (current, next) against the TransitionRules; a refused pair only logs a warning and changes
 * nothing, while an allowed one records the new state, then calls OnExitState on the old state's
 * listener and OnEnterState on the new one's. States without a listener are passed silently.
 * Dispose exits the current state's listener and clears every registration.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Common.FSM
{
    /// <summary>
    /// Starts at default(TState) and moves only along the rules. A listener may fire the next
    /// transition from inside its OnEnterState.
    /// </summary>
    public class BaseFSM<TState, TListener> : IFiniteStateMachine<TState, TListener>
        where TListener : IState
    {
        private readonly TransitionRules<TState> rules;
        private readonly Dictionary<TState, TListener> listeners = new Dictionary<TState, TListener>();
        private TState currentState;

        public BaseFSM(TransitionRules<TState> rules)
        {
            this.rules = rules;
        }

        #region IFiniteStateMachine implementation

        public void AddListener(TListener listener, TState state)
        {
            // The indexer replaces any earlier listener registered for the same state instead of
            // throwing.
            listeners[state] = listener;
        }

        public void Fire(TState state)
        {
            if (!rules.IsAllowed(currentState, state))
            {
                Debug.LogWarning(string.Format("FSM: no transition from {0} to {1}", currentState, state));
                return;
            }

            var previousState = currentState;
            // Set first, so a Fire made inside OnEnterState starts from the new state.
            currentState = state;
            Debug.Log(string.Format("FSM: {0} -> {1}", previousState, state));

            TListener listener;
            if (listeners.TryGetValue(previousState, out listener))
            {
                listener.OnExitState();
            }
            if (listeners.TryGetValue(state, out listener))
            {
                // A Fire made from here runs fully before this call returns: Fire(B) while in A,
                // with B firing C, gives A exit, B enter, B exit, C enter.
                listener.OnEnterState();
            }
        }

        public void Dispose()
        {
            TListener listener;
            if (listeners.TryGetValue(currentState, out listener))
            {
                listener.OnExitState();
            }

            listeners.Clear();
        }

        #endregion
    }
}
