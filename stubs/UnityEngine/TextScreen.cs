// Stand-in for the rendered screen: a text picture of what would be shown and heard. Leaves out layout, camera,
// meshes and everything not listed in Render.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static class TextScreen
    {
        // Names of the clips started since the last Render.
        internal static readonly List<string> sounds = new List<string>();

        // Frame and time; active TextMeshProUGUI texts; GUI labels of the last frame; active Images with fill and alpha;
        // active SpriteRenderers' objects and positions; sounds started since the last call.
        public static string Render()
        {
            var c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(c, "--- frame {0}, time {1:F2} s ---", Time.frameCount, Time.time));
            var texts = new List<string>();
            var images = new List<string>();
            var sprites = new List<string>();
            foreach (var go in Engine.Objects)
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                foreach (var t in go.GetComponents<TMPro.TextMeshProUGUI>())
                    if (t.enabled && !string.IsNullOrEmpty(t.text))
                        texts.Add("text  " + go.name + ": " + t.text.Replace("\n", "\n      "));
                foreach (var i in go.GetComponents<UI.Image>())
                    if (i.enabled)
                        images.Add(string.Format(c, "image {0}: fill {1:F2}, alpha {2:F2}", go.name, i.fillAmount, i.color.a));
                foreach (var s in go.GetComponents<SpriteRenderer>())
                {
                    Vector3 p = go.transform.position;
                    string name = go.transform.parent != null ? go.transform.parent.gameObject.name + "/" + go.name : go.name;
                    sprites.Add(string.Format(c, "sprite {0} at ({1:F1}, {2:F1}, {3:F1})", name, p.x, p.y, p.z));
                }
            }
            foreach (var line in texts)
                sb.AppendLine(line);
            foreach (var label in GUI.labels)
                sb.AppendLine("label " + label.Replace("\n", "\n      "));
            foreach (var line in images)
                sb.AppendLine(line);
            foreach (var line in sprites)
                sb.AppendLine(line);
            if (sounds.Count > 0)
                sb.AppendLine("sound " + string.Join(", ", sounds));
            sounds.Clear();
            return sb.ToString();
        }
    }
}
