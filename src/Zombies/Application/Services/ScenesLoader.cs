/*
 * Static helpers for loading scenes through Unity's SceneManager. An async load by enum name is
 * gated by a flag that is set when the load is requested and cleared by a one-shot sceneLoaded
 * handler. Any registered SceneLoadingView is handed the operation so it can display it.
 */
using Container;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zombies.UI;

namespace Zombies.Application.Services
{
    public static class ScenesLoader
    {
        /// <summary>
        /// True from an async load request by enum name until the next sceneLoaded event; only the
        /// enum overload reads or sets it.
        /// </summary>
        private static bool isLoading;

        public static string CurrentSceneName()
        {
            return SceneManager.GetActiveScene().name;
        }

        public static void LoadScene(ApplicationScenes sceneName, bool loadAsync)
        {
            if (!loadAsync)
            {
                // The enum value's name is used as the scene name, so each value has to match a
                // scene name in the build.
                SceneManager.LoadScene(sceneName.ToString());
            }
            else
            {
                if (isLoading)
                {
                    return;
                }

                isLoading = true;

                // Subscribed before the load starts so the event for this scene cannot be missed;
                // the handler removes itself, so each request adds exactly one subscription.
                SceneManager.sceneLoaded += OnLevelFinishedLoading;

                AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(sceneName.ToString());

                if (ContainerManager.Contains<SceneLoadingView>())
                {
                    ContainerManager.Get<SceneLoadingView>().Show(loadingOperation);
                }
            }
        }

        public static void LoadScene(int sceneIndex, bool loadAsync)
        {
            if (!loadAsync)
            {
                SceneManager.LoadScene(sceneIndex);
            }
            else
            {
                AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(sceneIndex);

                if (ContainerManager.Contains<SceneLoadingView>())
                {
                    ContainerManager.Get<SceneLoadingView>().Show(loadingOperation);
                }
            }
        }

        private static void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            isLoading = false;

            // Unsubscribing here leaves no handler behind once the load finishes, so the next
            // enum-based async load can subscribe afresh.
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        }
    }
}
