// Stand-in for Unity's immediate-mode GUI: labels drawn in OnGUI are recorded for the text screen; styles only hold
// values. Gizmos draw nothing. No layout, controls or events.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        // Called by the frame loop before OnGUI: labels from the frame before go.
        internal static void BeginFrame() => labels.Clear();

        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
