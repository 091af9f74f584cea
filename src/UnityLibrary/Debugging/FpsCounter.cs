/*
 * Displays a frame-rate readout in the top-left corner. Update counts frames and turns the count
 * into a rate each time more than updateInterval seconds of real time pass. OnGUI draws the latest
 * rate, larger and redder as it drops.
 */
using UnityEngine;

namespace UnityLibrary.Debugging
{
    [ExecuteInEditMode]
    public sealed class FpsCounter : MonoBehaviour 
    {
        [SerializeField]
        private float updateInterval = 0.5f;
        
        private float lastInterval;
        private int frames;
        private int currentFps;
        
        private const int fontSize = 80;
        
        private void Start() 
        {
            // Real time since startup is used so the reading ignores Time.timeScale.
            lastInterval = Time.realtimeSinceStartup;
            frames = 0;
        }
        
        private void OnGUI()
        {
            ShowFps(currentFps);
        }

        private void Update()
        {
            ++frames;
            
            var timeNow = Time.realtimeSinceStartup;
            
            if(timeNow > lastInterval + updateInterval)
            {
                // Example: 31 frames over 0.52 seconds is 59.6, floored to 59.
                currentFps = Mathf.FloorToInt(frames / (timeNow - lastInterval));
                frames = 0;
                lastInterval = timeNow;
            }
        }

        private void ShowFps(int fps)
        {
            if(fps < 10)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(fontSize * 2f);
                GUI.color = Color.red;
            }
            else if(fps < 30)
            {
                GUI.skin.label.fontSize = Mathf.RoundToInt(fontSize * 1.5f);
                GUI.color = Color.yellow;
            }
            else
            {
                GUI.skin.label.fontSize = fontSize;
                GUI.color = Color.green;
            }

            // The area is a square twice the font size, so the larger low-rate text still fits.
            GUILayout.BeginArea(new Rect(0f, 0f, GUI.skin.label.fontSize * 2, GUI.skin.label.fontSize * 2));
            GUILayout.Label(fps.ToString());
            GUILayout.EndArea();
        }
    }
}
