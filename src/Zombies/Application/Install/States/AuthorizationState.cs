/*
 * Signs the user in through Google Play Games and records the result in PlayerPrefs. On success,
 * it syncs the player account with the online key-value store before completing. A timeout
 * completes the state regardless, so a sign-in that fails or never answers does not stall
 * installation.
 */
using Common.FSM;
using Common.KeyValueOnlineStorage;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UniRx;
using UnityEngine;
using Zombies.Social;
using System;

namespace Zombies.Application.Install.States
{
    public sealed class AuthorizationState : IState
    {
        public event Action StateComplete = delegate { };

        private IDisposable disposable;
        void IState.OnEnterState()
        {
            const float TIMEOUT = 7f;

            // If nothing has completed the state within 7 seconds, this scheduled action raises
            // StateComplete on the main thread. OnExitState cancels it.
            disposable = Scheduler.Schedule(Scheduler.MainThread, Scheduler.MainThread.Now.AddSeconds(TIMEOUT), StateComplete);

            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();

            UnityEngine.Social.localUser.Authenticate((bool success, string error) =>
            {
                if (success)
                {
                    RemotePlayerAccount account = Container.ContainerManager.Get<ApplicationManager>().RemotePlayerAccount;

                    account.SetPlayerId(UnityEngine.Social.localUser.id);

                    OnUserDataAvailable();

                    // Clearing the flag keeps authorization in the install chain on the next
                    // launch.
                    PlayerPrefs.SetInt(ApplicationConstants.LOG_OUT_KEY, 0);
                }
                else
                {
                    // A failed sign-in does not raise StateComplete here; the timeout does. The
                    // stored 1 makes the installer skip this state on later launches.
                    PlayerPrefs.SetInt(ApplicationConstants.LOG_OUT_KEY, 1);
                }

                if (string.IsNullOrEmpty(error) == false)
                {
                    Debug.LogError(error);
                }
            });
        }

        void OnUserDataAvailable()
        {
            RemotePlayerAccount account = Container.ContainerManager.Get<ApplicationManager>().RemotePlayerAccount;

            // The cloud save is keyed by the Play Games player id. A read that finds no save uploads
            // the local account in its place; a failed read leaves the cloud save as it is.
            KeyValueService.GetValueAsync(account.PlayerId, (bool success, string value) =>
            {
                if (success && !string.IsNullOrEmpty(value))
                {
                    Container.ContainerManager.Get<ApplicationManager>().UpdatePlayerAccount(value);
                }
                else if (success)
                {
                    Container.ContainerManager.Get<ApplicationManager>().SavePlayerAccount();
                }

                // Raised whatever the read returned, so a failed read still lets installation
                // continue.
                StateComplete();
            });
        }

        void IState.OnExitState()
        {
            // Null if the state is exited without having been entered.
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
