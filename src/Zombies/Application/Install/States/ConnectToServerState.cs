/*
 * Requests the server time and completes at once, without waiting for the reply. When the reply
 * arrives, the application manager's server time offset is set from it.
 */
using Common.FSM;
using Container;
using SpilGames.Unity;
using System;

namespace Zombies.Application.Install.States
{
    public sealed class ConnectToServerState : IState
    {
        public event Action StateComplete = delegate { };

        void IState.OnEnterState()
        {
            Spil.Instance.OnServerTimeRequestSuccess += OnServerTimeRequestSuccess;

            Spil.Instance.RequestServerTime();

            StateComplete();
        }

        private void OnServerTimeRequestSuccess(long time)
        {
            // Detaching here means only the first reply after this request is handled.
            Spil.Instance.OnServerTimeRequestSuccess -= OnServerTimeRequestSuccess;

            if(ContainerManager.Contains<ApplicationManager>())
            {
                // The time is read as DateTime ticks. If it falls 90 seconds before the local UTC
                // clock, the offset is 90; a server time ahead of the clock gives a negative
                // value.
                ContainerManager.Get<ApplicationManager>().ServerTimeOffset = 
                    (long)(DateTime.UtcNow - new DateTime(time)).TotalSeconds;
            }
        }
        
        void IState.OnExitState() { }
    }
}
