/*
 * Install first replaces the level-scoped managers in the container, because CreateCar fetches
 * them from there to register the car. It then builds the LevelManager with the car and registers
 * it. Two install states follow, driven by a state machine whose rules allow only None to Pool to
 * Zombies. Each state's completion handler unsubscribes itself and fires the next step, and the
 * last one raises InstallComplete. When each state completes is up to the state, so
 * InstallComplete may be raised during Install or later. Dispose releases only the state machine.
 */
using System;
using System.Collections.Generic;
using AI;
using Common.AccelerationSystem;
using Common.Components;
using Common.DamageSystem;
using Common.Extensions;
using Common.FSM;
using Common.GUI;
using Container;
using Level.Install.States;
using Units.Cars;
using UnityEngine;
using Zombies.Application;
using Object = UnityEngine.Object;

namespace Level.Install
{
    /// <summary>
    /// Sets up a level: the level's managers, the player's car and the LevelManager, then runs the
    /// install states in turn and raises InstallComplete.
    /// </summary>
    public sealed class LevelInstaller : IDisposable
    {
        /// <summary>
        /// None is the starting state and has no listener; Pool may follow only None, and Zombies
        /// only Pool.
        /// </summary>
        private enum InstallStates
        {
            None,
            Pool,
            Zombies
        }

        public event Action InstallComplete = delegate { };

        private const string CAR_PREFAB_PATH = "Prefabs/Car";

        private IFiniteStateMachine<InstallStates, IState> installerFSM;
        private IState poolInstallState;
        private IState zombiesInstallState;

        public void Install(LevelSettings levelSettings)
        {
            // Level-scoped items replace those a previous level left in the container.
            ContainerManager.AddOrReplace(new DestroyableManager());
            ContainerManager.AddOrReplace(new AccelerationManager());
            ContainerManager.AddOrReplace(new AIManager());

            // This must come after the three managers are added, and it also needs
            // ApplicationManager and IDisplayer to be in the container already.
            var carController = CreateCar(levelSettings);

            var levelManager = new LevelManager(levelSettings);
            levelManager.ApplyCar(carController);
            ContainerManager.AddOrReplace(levelManager);

            poolInstallState = new PoolInstallState(levelSettings);
            zombiesInstallState = new ZombiesInstallState(levelSettings);
            // The handlers are attached before the first Fire, so a state that completes during
            // that call still reaches them.
            poolInstallState.StateComplete += OnPoolInstall;
            zombiesInstallState.StateComplete += OnZombiesInstall;

            var rules = new List<FSMRule<InstallStates>>
            {
                new FSMRule<InstallStates>(InstallStates.None, InstallStates.Pool),
                new FSMRule<InstallStates>(InstallStates.Pool, InstallStates.Zombies)
            };

            installerFSM = new BaseFSM<InstallStates, IState>(new TransitionRules<InstallStates>(rules));
            installerFSM.AddListener(poolInstallState, InstallStates.Pool);
            installerFSM.AddListener(zombiesInstallState, InstallStates.Zombies);
            installerFSM.Fire(InstallStates.Pool);
        }

        private static CarController CreateCar(LevelSettings levelSettings)
        {
            // A clone, so upgrades applied and damage taken in the level stay off the account's
            // active car.
            var carModel = ContainerManager.Get<ApplicationManager>().PlayerAccount.ActiveCar.Clone();
            // Resources.Load returns null for a missing prefab, and Instantiate then throws.
            var carView = Object.Instantiate(Resources.Load<GameObject>(CAR_PREFAB_PATH)).GetComponent<CarView>();
            var carController = new CarController(carModel, carView);
            var carTransform = carController.GetTransform();

            ContainerManager.Get<DestroyableManager>().RegisterDestroyable(carController, carTransform);
            ContainerManager.Get<AccelerationManager>().RegisterAccelerationController(carController, carTransform);
            ContainerManager.Get<AIManager>().RegisterTarget(carController);

            carController.ApplyAbilities();
            // Restarts the acceleration toward the upgraded top speed.
            carController.Accelerate(carModel.CurrentMoveSpeed);

            var gasTank = carView.gameObject.AddComponent<GasTankComponent>();
            gasTank.Init(levelSettings.LevelParameters.LevelFuelCapacity);
            ContainerManager.Get<IDisplayer>().Display(gasTank);

            // Parenting the rig to the car makes the camera follow it.
            levelSettings.CameraRig.transform.SetParent(carTransform);
            levelSettings.CameraRig.transform.ResetLocal();

            return carController;
        }

        private void OnPoolInstall()
        {
            // Unsubscribing keeps a repeated completion from firing Zombies again; the rules allow
            // Zombies only after Pool.
            poolInstallState.StateComplete -= OnPoolInstall;
            installerFSM.Fire(InstallStates.Zombies);
        }

        private void OnZombiesInstall()
        {
            zombiesInstallState.StateComplete -= OnZombiesInstall;
            InstallComplete();
        }

        #region IDisposable implementation

        public void Dispose()
        {
            // Install must run first, because installerFSM is null until then.
            installerFSM.Dispose();
        }

        #endregion
    }
}
