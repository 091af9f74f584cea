// Stand-in for UnityEngine (Unity engine): immediate-mode GUI; nothing is drawn, labels are recorded per step.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public float lineHeight => (fontSize > 0 ? fontSize : 13) * 1.15f;
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin currentSkin;
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get => currentSkin ??= new GUISkin(); set => currentSkin = value; }

        internal static void ResetState()
        {
            currentSkin = null;
            color = Color.white;
            GUILayout.DrawnLabels.Clear();
        }
    }

    public static class GUILayout
    {
        /// <summary>Stand-in: the labels drawn in the current step's OnGUI phase (cleared when it starts).</summary>
        public static readonly List<string> DrawnLabels = new List<string>();

        /// <summary>
        /// Does nothing in this stub, whereas Unity places the following GUILayout controls inside
        /// screenRect until EndArea.
        /// </summary>
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text) => DrawnLabels.Add(text);
    }
}
