/*
 * Loads the scene chosen in the inspector when clicked; the serialized flag is passed through to
 * choose asynchronous loading.
 */
using Zombies.Application;
using Zombies.Application.Services;
using UnityEngine;

namespace Zombies.UI
{
    public sealed class SceneLauncherButton : MonoBehaviour
    {
        [SerializeField]
        private ApplicationScenes targetScene;
        [SerializeField]
        private bool ascyncLoad;

        public void OnButtonClicked()
        {
            ScenesLoader.LoadScene(targetScene, ascyncLoad);
        }
    }
}
