/*
 * An install state with no work of its own: the settings passed in are ignored, and entering the
 * state reports completion at once.
 */
using System;
using Common.FSM;
using Container;
using Data.Records;
using ValviLix.UnityDatabase;
using UniRx;

namespace Level.Install.States
{
    public sealed class PoolInstallState : IState
    {
        public PoolInstallState(LevelSettings levelSettings)
        {

        }

        public event Action StateComplete = delegate { };
        
        public void OnEnterState()
        {
            StateComplete();
        }

        public void OnExitState()
        {
            
        }
    }
}
