// Does Unity's part for a start: builds the start-up object as the first scene holds it and steps the engine
// until the MainMenu scene is active.
using System.Linq;
using System.Reflection;
using Common.Achievements;
using Common.Advertisement;
using Common.Control;
using Common.DailyBonus;
using Common.Purchases;
using Common.Tutorial;
using Container;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zombies.Application;
using Zombies.UI;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Returns 0 as soon as the MainMenu scene is active and 1 if it never becomes active. The
        /// loop runs at most 1800 steps (30 per second for 60 seconds) and stops early if the
        /// application starts quitting.
        /// </summary>
        public static int Main()
        {
            var launcherObject = new GameObject("ApplicationLauncher");
            // The object is kept inactive while the component is added, so the launcher's Awake
            // cannot run before the private sceneLoadingView field is set; activating it
            // afterwards starts the launcher with the view in place.
            launcherObject.SetActive(false);
            var launcher = launcherObject.AddComponent<ApplicationLauncher>();
            var loadingView = new GameObject("SceneLoadingView").AddComponent<SceneLoadingView>();
            // GetField returns null if the field is renamed, and SetValue then throws, so this
            // name must match the launcher's field.
            typeof(ApplicationLauncher).GetField("sceneLoadingView", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(launcher, loadingView);
            launcherObject.SetActive(true);

            for (int frame = 0; frame < 30 * 60 && !Application.IsQuitting; frame++)
            {
                EngineLoop.Step(1f / 30f);
                // Frames at their real pace, so network answers arrive within the game's timeouts.
                System.Threading.Thread.Sleep(33);
                if (SceneManager.GetActiveScene().name == ApplicationScenes.MainMenu.ToString())
                {
                    // Logs which of these service types the container reports holding once the
                    // menu is reached.
                    var services = new[] { typeof(ApplicationManager), typeof(TutorialManager), typeof(AdvertisementManager),
                        typeof(IStoreManager), typeof(AchievementsManager), typeof(DailyBonusManager), typeof(InputManager) };
                    Debug.Log("In the container: " + string.Join(", ", services.Where(ContainerManager.Contains).Select(t => t.Name)));
                    Debug.Log("MainMenu scene active after " + Time.time.ToString("0.0") + " s; server time offset "
                        + ContainerManager.Get<ApplicationManager>().ServerTimeOffset + " s");
                    Application.Quit();
                    return 0;
                }
            }

            Debug.LogError("MainMenu scene was not reached");
            return 1;
        }
    }
}
