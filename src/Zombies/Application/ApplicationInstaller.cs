/*
 * Runs the application's startup as a chain of states driven by a finite state machine: service
 * setup, server connection, optional sign-in, ads and store setup, database update and input
 * setup. Install creates the states, hooks their StateComplete events, declares which transitions
 * are allowed and fires the first state. From then on, each completion handler fires the next
 * state. After ConnectToServer the chain branches on a PlayerPrefs flag and rejoins at AdsInstall.
 * InstallComplete is raised when the input strategy state finishes.
 */
using Common.Advertisement;
using Common.Achievements;
using Common.KeyValueOnlineStorage;
using Common.Purchases;
using Common.Control;
using Common.Control.Strategy;
using Common.FSM;
using Common.DailyBonus;
using Common.Tutorial;
using Container;
using Zombies.Application.Install.States;
using Zombies.Social;
using System;
using System.Collections.Generic;

namespace Zombies.Application
{
    public sealed class ApplicationInstaller : IDisposable
    {
        /// <summary>
        /// Raised after the last state, input strategy creation, completes. The empty default
        /// delegate lets it be invoked with no subscribers.
        /// </summary>
        public event Action InstallComplete = delegate { };

        private IFiniteStateMachine<ApplicationInstallerStates, IState> installerFSM;

        private IState applicationManagerInstallState;
        private IState connectToServerState;
        private IState adsInstallState;
        private IState authorizationState;
        private IState updateDatabaseState;
        private IState createInputStrategyState;

        public void Install()
        {
            applicationManagerInstallState = new ApplicationManagerInstallState();
            connectToServerState = new ConnectToServerState();
            adsInstallState = new AdsInstallState();
            authorizationState = new AuthorizationState();
            updateDatabaseState = new UpdateFirebaseDatabaseState();
            createInputStrategyState = new CreateInputStrategyState();

            // Handlers are attached before the first Fire because several states raise
            // StateComplete synchronously inside OnEnterState. The next Fire therefore runs while
            // the previous one is still on the stack.
            applicationManagerInstallState.StateComplete += OnApplicationManagerInstall;
            connectToServerState.StateComplete += OnServerConnectionInstall;
            adsInstallState.StateComplete += OnAdsInstall;
            authorizationState.StateComplete += OnAuthorized;
            updateDatabaseState.StateComplete += OnDatabaseInstall;
            createInputStrategyState.StateComplete += OnInputStrategyInstall;

            // Each rule allows one transition. ConnectToServer has two outgoing rules because
            // OnServerConnectionInstall picks either Authorization or AdsInstall, and
            // Authorization also leads to AdsInstall, so both routes rejoin there.
            var rules = new List<FSMRule<ApplicationInstallerStates>>
            {
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.None,
                    ApplicationInstallerStates.ApplicationManagerInstall),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.ApplicationManagerInstall,
                    ApplicationInstallerStates.ConnectToServer),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.ConnectToServer,
                    ApplicationInstallerStates.Authorization),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.ConnectToServer,
                    ApplicationInstallerStates.AdsInstall),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.Authorization,
                    ApplicationInstallerStates.AdsInstall),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.AdsInstall,
                    ApplicationInstallerStates.UpdateDatabase),
                new FSMRule<ApplicationInstallerStates>(ApplicationInstallerStates.UpdateDatabase,
                    ApplicationInstallerStates.CreateInputStrategy)
            };

            installerFSM = new BaseFSM<ApplicationInstallerStates, IState>(new TransitionRules<ApplicationInstallerStates>(rules));

            // Binds each state object to its enum value, so firing that value enters the matching
            // state.
            installerFSM.AddListener(applicationManagerInstallState, ApplicationInstallerStates.ApplicationManagerInstall);
            installerFSM.AddListener(connectToServerState, ApplicationInstallerStates.ConnectToServer);
            installerFSM.AddListener(adsInstallState, ApplicationInstallerStates.AdsInstall);
            installerFSM.AddListener(authorizationState, ApplicationInstallerStates.Authorization);
            installerFSM.AddListener(updateDatabaseState, ApplicationInstallerStates.UpdateDatabase);
            installerFSM.AddListener(createInputStrategyState, ApplicationInstallerStates.CreateInputStrategy);

            // Starts the chain from None; each later step is fired from the previous state's
            // completion handler.
            installerFSM.Fire(ApplicationInstallerStates.ApplicationManagerInstall);
        }

        private void OnApplicationManagerInstall()
        {
            // Each handler detaches itself first, so a state that raises StateComplete again does
            // not fire the next transition a second time. AuthorizationState can do this through
            // its timeout.
            applicationManagerInstallState.StateComplete -= OnApplicationManagerInstall;

            installerFSM.Fire(ApplicationInstallerStates.ConnectToServer);
        }

        private void OnServerConnectionInstall()
        {
            connectToServerState.StateComplete -= OnServerConnectionInstall;

            // A stored 0, or no stored value, sends the chain to authorization. AuthorizationState
            // writes 1 after a failed sign-in, which makes later launches go straight to
            // AdsInstall.
            if (UnityEngine.PlayerPrefs.GetInt(ApplicationConstants.LOG_OUT_KEY, 0) == 0)
            {
                installerFSM.Fire(ApplicationInstallerStates.Authorization);
            }
            else
            {
                installerFSM.Fire(ApplicationInstallerStates.AdsInstall);
            }
        }

        private void OnAdsInstall()
        {
            adsInstallState.StateComplete -= OnAdsInstall;

            // Ads are switched off until the store finishes initializing, then enabled only if the
            // purchase check for the product id returns false. The transition to UpdateDatabase
            // below does not wait for that callback.
            if (ContainerManager.Contains<IStoreManager>())
            {
                ContainerManager.Get<AdvertisementManager>().IsAvailable = false;

                ContainerManager.Get<IStoreManager>().Initialized += () =>
                {
                    ContainerManager.Get<AdvertisementManager>().IsAvailable =
                    !ContainerManager.Get<IStoreManager>().CheckPurchased("com.sylenix.zombieroad.noads");
                };

                ContainerManager.Get<IStoreManager>().Init();
            }

            installerFSM.Fire(ApplicationInstallerStates.UpdateDatabase);
        }
        private void OnAuthorized()
        {
            authorizationState.StateComplete -= OnAuthorized;
            installerFSM.Fire(ApplicationInstallerStates.AdsInstall);
        }
        private void OnDatabaseInstall()
        {
            updateDatabaseState.StateComplete -= OnDatabaseInstall;
            installerFSM.Fire(ApplicationInstallerStates.CreateInputStrategy);
        }
        private void OnInputStrategyInstall()
        {
            createInputStrategyState.StateComplete -= OnInputStrategyInstall;
            // Final step: nothing more is fired, and the installer only reports completion.
            InstallComplete();
        }

        public void Dispose()
        {
            // Null when Install was never called.
            if(installerFSM != null)
            {
                installerFSM.Dispose();
            }
        }
    }
}
