// Stand-in for the Unity engine: the draw order of canvases and a text description of what is visible,
// which serves the example host and the tests as "the screen".
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    internal static class ScreenDescription
    {
        private static int s_Version = -1;
        private static readonly List<Graphic> s_Drawn = new List<Graphic>();
        private static readonly Dictionary<Graphic, int> s_Depth = new Dictionary<Graphic, int>();

        /// <summary>
        /// Drawn graphics back to front: root canvases by sorting order, then each hierarchy parent
        /// first and siblings in order. Inactive objects, disabled and culled graphics are not drawn.
        /// </summary>
        internal static List<Graphic> Drawn()
        {
            if (s_Version == Engine.Version) return s_Drawn;
            s_Version = Engine.Version;
            s_Drawn.Clear();
            s_Depth.Clear();
            var canvases = new List<Canvas>();
            foreach (GameObject root in Engine.Roots)
                if (root.activeSelf) FindCanvases(root.transform, canvases);
            foreach (Canvas canvas in canvases.OrderBy(canvas => canvas.sortingOrder))
                Collect(canvas.transform);
            for (int index = 0; index < s_Drawn.Count; index++) s_Depth[s_Drawn[index]] = index;
            return s_Drawn;
        }

        private static void FindCanvases(Transform node, List<Canvas> into)
        {
            Canvas canvas = node.GetComponent<Canvas>();
            if (canvas && canvas.enabled)
            {
                into.Add(canvas);
                return;
            }
            foreach (Transform child in node.m_Children)
                if (child.gameObject.activeSelf) FindCanvases(child, into);
        }

        private static void Collect(Transform node)
        {
            foreach (Component component in node.gameObject.m_Components)
                if (component is Graphic graphic && !graphic.m_Destroyed && graphic.enabled &&
                    !(graphic.canvasRenderer && graphic.canvasRenderer.cull))
                    s_Drawn.Add(graphic);
            foreach (Transform child in node.m_Children)
                if (child.gameObject.activeSelf) Collect(child);
        }

        internal static int DepthOf(Graphic graphic)
        {
            Drawn();
            return s_Depth.TryGetValue(graphic, out int depth) ? depth : -1;
        }

        private static float Alpha(Graphic graphic)
        {
            float alpha = graphic.color.a;
            for (Transform walk = graphic.transform; walk != null; walk = walk.parent)
            {
                CanvasGroup group = walk.GetComponent<CanvasGroup>();
                if (group && group.enabled) alpha *= group.alpha;
            }
            return alpha;
        }

        internal static string Build()
        {
            var text = new StringBuilder();
            text.Append("Screen ").Append(Screen.width).Append('x').Append(Screen.height)
                .Append(", frame ").Append(Time.frameCount).Append('\n');
            GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            foreach (Graphic graphic in Drawn())
            {
                float alpha = Alpha(graphic);
                if (alpha <= 0.001f) continue;
                string detail;
                switch (graphic)
                {
                    case TMP_Text label:
                        string shown = label.Displayed.Replace("\n", " / ");
                        if (shown.Trim().Length == 0) continue;
                        detail = "Text \"" + shown + "\"";
                        break;
                    case RawImage raw:
                        detail = "RawImage \"" + raw.name + "\"" + Describe(raw.texture);
                        break;
                    case Image image:
                        detail = "Image \"" + image.name + "\"" + (image.sprite ? " sprite " + image.sprite.name : "");
                        break;
                    default:
                        detail = graphic.GetType().Name + " \"" + graphic.name + "\" " + graphic.m_Triangles + " triangles";
                        break;
                }
                Rect area = graphic.rectTransform.ScreenRect;
                text.Append(detail).Append(string.Format(CultureInfo.InvariantCulture, " at ({0:0},{1:0} {2:0}x{3:0})",
                    area.x, area.y, area.width, area.height));
                if (alpha < 0.999f) text.Append(string.Format(CultureInfo.InvariantCulture, " alpha {0:0.00}", alpha));
                Selectable owner = graphic.GetComponentInParent<Selectable>();
                if (owner && !owner.IsInteractable()) text.Append(" [disabled]");
                if (owner && selected && owner.gameObject == selected) text.Append(" [selected]");
                text.Append('\n');
            }
            foreach (AudioSource source in Engine.Objects.OfType<AudioSource>())
                if (!source.m_Destroyed && source.isActiveAndEnabled && source.isPlaying && source.clip)
                    text.Append(string.Format(CultureInfo.InvariantCulture, "Sound \"{0}\" volume {1:0.00} at sample {2}\n",
                        source.clip.name, source.volume, source.timeSamples));
            return text.ToString();
        }

        private static string Describe(Texture texture)
        {
            if (!texture) return "";
            string detail = " texture " + texture.width + "x" + texture.height;
            if (texture is Texture2D picture)
            {
                Color32 centre = picture.GetPixelBilinear(0.5f, 0.5f);
                detail += string.Format(CultureInfo.InvariantCulture, " #{0:X2}{1:X2}{2:X2}{3:X2}", centre.r, centre.g, centre.b, centre.a);
            }
            return detail;
        }
    }
}
