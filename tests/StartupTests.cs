/*
 * Drives a full game launch through simulated time and checks that it ends on the main menu with
 * the core services registered and no engine-loop exceptions. It then launches again to show that
 * the second start is faster.
 */
using System.Linq;
using Common.Achievements;
using Common.Advertisement;
using Common.Control;
using Common.DailyBonus;
using Common.Purchases;
using Common.Tutorial;
using Container;
using SpilGames.Unity.Base.Implementations.Tracking;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zombies.Application;
using Zombies.UI;

namespace Game.Tests
{
    public sealed class StartupTests : GameTest
    {
        [Fact]
        public void StartUpInstallsTheServicesAndLoadsTheMainMenu()
        {
            Launch();
            // Bounds when the menu appears: it is still absent after 4 s but must be active by the
            // 13 s total reached on the next step.
            Step(4f);
            Assert.NotEqual("MainMenu", SceneManager.GetActiveScene().name);
            Step(9f);

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(ContainerManager.Contains<ApplicationManager>());
            Assert.True(ContainerManager.Contains<TutorialManager>());
            Assert.True(ContainerManager.Contains<AdvertisementManager>());
            Assert.True(ContainerManager.Contains<IStoreManager>());
            Assert.True(ContainerManager.Contains<AchievementsManager>());
            Assert.True(ContainerManager.Contains<DailyBonusManager>());
            Assert.True(ContainerManager.Contains<InputManager>());
            Assert.Contains(SpilTracking.Tracked, e => e.Name == "PreloaderComplete");
            // A value of 1 is the remembered failed sign-in that the second launch relies on.
            Assert.Equal(1, PlayerPrefs.GetInt("logout"));
            Assert.Empty(EngineLoop.Exceptions);

            // The failed sign-in is remembered: the next start skips Authorization and its 7 s timeout.
            Application.Quit();
            Restart();
            Launch();
            // 5.5 s is less than the 7 s timeout, so reaching MainMenu here means that wait was
            // skipped.
            Step(5.5f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}
