/*
 * A state with enter and exit hooks and an event it raises once its work is done.
 */
using System;

namespace Common.FSM
{
    public interface IState
    {
        event Action StateComplete;

        void OnEnterState();
        void OnExitState();
    }
}
