/*
 * Draws a version label in debug builds only. Awake builds the text once, from up to 100
 * characters of an assigned file or else defaultVersion, inserted into versionTemplate. OnGUI sets
 * the label style each frame and draws an optional offset shadow before the text itself. DrawLabel
 * places the label by its anchor, inset by shift.
 */
using UnityEngine;

namespace UnityLibrary.Debugging
{
	[ExecuteInEditMode]
	public sealed class VersionIndicator : MonoBehaviour 
	{
		[SerializeField]
		private string defaultVersion = "---";

		[SerializeField]
		private string versionTemplate = "Version {0}";

		[SerializeField]
		private int fontSize = 13;

		[SerializeField]
		private Color textColor = Color.white;

		[SerializeField]
		private FontStyle fontStyle = FontStyle.Bold;

		[SerializeField]
		private TextAnchor anchor = TextAnchor.LowerRight;

		[SerializeField]
		private TextAsset file;

		[SerializeField]
		private Font font;

		[SerializeField]
		private Vector2 shift = new Vector2(4f, 16f);

		[SerializeField]
		private bool shadow = true;

		[SerializeField]
		private Color shadowColor = new Color(0f, 0f, 0, 0.65f);

		[SerializeField]
		private Vector2 shadowDistance = new Vector2(0f, 2f);

		private string version = string.Empty;
        private const int maxLength = 100;

		private void Awake() 
		{
			// In a release build the component disables itself, so OnGUI is no longer called.
			if(!Debug.isDebugBuild)
			{
				enabled = false;
				return;
			}
			
            // Clamped so the font is at least 1 and the inset is never negative.
            fontSize = Mathf.Max(1, fontSize);
            shift.x = Mathf.Max(0f, shift.x);
            shift.y = Mathf.Max(0f, shift.y);
            
			var rawVersion = defaultVersion;
			
            if(file != null)
            {
                var content = file.text;
                if(content.Length > 0)
                {
                    rawVersion = content.Substring(0, Mathf.Min(content.Length, maxLength));
                }
                else
                {
                    Debug.LogWarning(string.Format("VersionIndicator failed to read '{0}' version file due to file is empty", file.name));
                }
            }
            
            // With an empty template the raw text is shown as is. Otherwise the default template
            // and text 1.2 give Version 1.2.
            version = !string.IsNullOrEmpty(versionTemplate) ? string.Format(versionTemplate, rawVersion) : rawVersion;
		}

		private void OnGUI()
		{
			if(!Debug.isDebugBuild)
				return;
			
			GUI.skin.label.alignment = anchor;
			GUI.skin.label.fontSize = fontSize;
			GUI.skin.label.fontStyle = fontStyle;

			if(font != null)
				GUI.skin.label.font = font;
			
			if(shadow)
				DrawLabel(version, shadowColor, shadowDistance);
			
			DrawLabel(version, textColor, Vector2.zero);
		}

		private void DrawLabel(string text, Color color, Vector2 displacement)
		{
			var y = shift.y;

			// Middle anchors sit one line above the screen centre. Lower anchors sit shift.y plus
			// one and a half lines above the bottom. Upper anchors keep shift.y below the top.
			if(anchor == TextAnchor.MiddleLeft || anchor == TextAnchor.MiddleRight || anchor == TextAnchor.MiddleCenter)
				y = Screen.height / 2 - GUI.skin.label.lineHeight;
			else if(anchor == TextAnchor.LowerLeft || anchor == TextAnchor.LowerRight || anchor == TextAnchor.LowerCenter)
				y = Screen.height - shift.y - (GUI.skin.label.lineHeight * 1.5f);

			GUI.color = color;

			// Right anchors use an area from minus the screen width to shift.x short of the right
			// edge. With width 1000 and shift.x 4 it spans -1000 to 996, so right-aligned text
			// ends 4 pixels from the edge.
			if(anchor == TextAnchor.MiddleLeft || anchor == TextAnchor.LowerLeft || anchor == TextAnchor.UpperLeft)
				GUILayout.BeginArea(new Rect(shift.x + displacement.x, y + displacement.y, Screen.width, Screen.height));
			else if(anchor == TextAnchor.MiddleRight || anchor == TextAnchor.LowerRight || anchor == TextAnchor.UpperRight)
				GUILayout.BeginArea(new Rect(-Screen.width + displacement.x, y + displacement.y, Screen.width * 2 - shift.x, Screen.height));
			else
				GUILayout.BeginArea(new Rect(displacement.x, y + displacement.y, Screen.width, Screen.height));

			GUILayout.Label(text);

			GUILayout.EndArea();
		}
	}
}
