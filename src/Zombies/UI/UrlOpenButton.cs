/*
 * Opens the URL set in the inspector with the platform's handler; a null or empty URL does
 * nothing.
 */
using UnityEngine;

namespace Zombies.UI
{
    public sealed class UrlOpenButton : MonoBehaviour
    {
        [SerializeField]
        private string url;

        public void Open()
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            UnityEngine.Application.OpenURL(url);
        }
    }
}
