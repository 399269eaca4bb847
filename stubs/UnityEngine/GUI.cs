// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle): each OnGUI pass records what was
// drawn for the host to print; a button returns true for a click the host queued on its label for this pass.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class GUIStyleState { public Texture2D background; }
    public class GUIStyle
    {
        public Font font;
        public GUIStyleState normal = new GUIStyleState();
    }
    public class GUISkin : ScriptableObject { }

    public static class GUI
    {
        public static int depth;
        internal static readonly List<string> clicks = new List<string>();
        internal static string typed;
        static List<string> current = new List<string>();

        internal static void BeginPass() { current = new List<string>(); }

        /// <summary>A click or typed text lasts for one pass, as an input event does; a click no button took is reported.</summary>
        internal static void EndPass()
        {
            foreach (string click in clicks) Host.Write("host: ", "no button \"" + click + "\" was on screen to take the click");
            clicks.Clear();
            typed = null;
        }

        /// <summary>The last pass, with runs of the same entry folded into one line.</summary>
        internal static IEnumerable<string> Collapsed()
        {
            var src = current;
            for (int i = 0; i < src.Count;)
            {
                int n = 1;
                while (i + n < src.Count && src[i + n] == src[i]) n++;
                yield return n == 1 ? src[i] : src[i] + " x" + n;
                i += n;
            }
        }

        internal static void Reset() { clicks.Clear(); typed = null; current.Clear(); depth = 0; }

        public static void Box(Rect position, string text) { current.Add("box: " + text); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, text); }
        public static void Box(Rect position, Texture image, GUIStyle style) { current.Add("box: [" + (image ? image.name : "texture") + "]"); }
        public static void Label(Rect position, string text) { current.Add("label: " + text); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }

        public static bool Button(Rect position, string text) { return Pressed(text); }
        public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(text); }

        public static string TextField(Rect position, string text) { return TextField(position, text, null); }
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            if (typed != null) { text = typed; typed = null; }
            current.Add("textfield: " + text);
            return text;
        }

        internal static bool Pressed(string text)
        {
            string label = text.Trim();
            current.Add("button: " + label);
            string click = clicks.FirstOrDefault(c => c == label) ?? clicks.FirstOrDefault(c => label.StartsWith(c));
            if (click == null) return false;
            clicks.Remove(click);
            return true;
        }
    }

    public static class GUILayout
    {
        public static bool Button(string text) { return GUI.Pressed(text); }
    }
}
