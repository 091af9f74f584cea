/*
 * Creates the core services, registers them in the container and completes synchronously. It runs
 * first in the install chain, so later steps can fetch ApplicationManager, AdvertisementManager
 * and the store from the container.
 */
using Common.Achievements;
using Common.Advertisement;
using Common.FSM;
using Common.Purchases;
using Common.Tutorial;
using Container;
using System;

namespace Zombies.Application.Install.States
{
    public sealed class ApplicationManagerInstallState : IState
    {
        public event Action StateComplete = delegate { };

        void IState.OnEnterState()
        {
            ApplicationManager applicationManager = new ApplicationManager();

            ContainerManager.Add(applicationManager);

            TutorialManager tutorialHandler = new TutorialManager();

            ContainerManager.Add(tutorialHandler);

            AdvertisementManager advertisement = new AdvertisementManager();

            ContainerManager.Add(advertisement);

            UnityPurchases purchases = new UnityPurchases();

            // Registered under the IStoreManager interface, the key the installer's ads step looks
            // up with Contains and Get.
            ContainerManager.Add<IStoreManager>(purchases);

            AchievementsManager achievements = new AchievementsManager();

            ContainerManager.Add(achievements);

            Common.DailyBonus.DailyBonusManager dailyBonusService = new Common.DailyBonus.DailyBonusManager();

            ContainerManager.Add(dailyBonusService);

            StateComplete();
        }

        void IState.OnExitState() { }
    }
}
