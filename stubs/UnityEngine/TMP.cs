// Stand-in for the Unity engine: TextMeshPro text, measured plainly. Every character advances half the
// font size and a line is 1.2 font sizes tall; rich-text tags take no room and <br> breaks the line.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextWrappingModes { Normal = 1 }
    public enum TextOverflowModes { Overflow = 0 }
    public enum TextAlignmentOptions { TopLeft, Top, Center, BottomLeft, Bottom }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private const float Advance = 0.5f, LineHeight = 1.2f;
        private string m_Text = "";
        private float m_FontSize = 36f, m_FontSizeMin = 18f, m_FontSizeMax = 72f;
        private bool m_AutoSizing, m_RichText = true;
        private TMP_FontAsset m_Font;
        private FontStyles m_FontStyle;
        private Material m_SharedMaterial;
        private TextWrappingModes m_Wrapping = TextWrappingModes.Normal;
        private TextOverflowModes m_Overflow;
        private TextAlignmentOptions m_Alignment = TextAlignmentOptions.TopLeft;
        [NonSerialized] private Bounds m_Bounds;
        [NonSerialized] private bool m_Changed = true;

        public virtual string text { get => m_Text; set => Set(ref m_Text, value ?? ""); }
        public float fontSize { get => m_FontSize; set => Set(ref m_FontSize, value); }
        public float fontSizeMin { get => m_FontSizeMin; set => Set(ref m_FontSizeMin, value); }
        public float fontSizeMax { get => m_FontSizeMax; set => Set(ref m_FontSizeMax, value); }
        public bool enableAutoSizing { get => m_AutoSizing; set => Set(ref m_AutoSizing, value); }
        public bool richText { get => m_RichText; set => Set(ref m_RichText, value); }
        public TMP_FontAsset font { get => m_Font; set => Set(ref m_Font, value); }
        public FontStyles fontStyle { get => m_FontStyle; set => Set(ref m_FontStyle, value); }
        public Material fontSharedMaterial { get => m_SharedMaterial; set => Set(ref m_SharedMaterial, value); }
        public TextWrappingModes textWrappingMode { get => m_Wrapping; set => Set(ref m_Wrapping, value); }
        public TextOverflowModes overflowMode { get => m_Overflow; set => Set(ref m_Overflow, value); }
        public TextAlignmentOptions alignment { get => m_Alignment; set => Set(ref m_Alignment, value); }

        /// <summary>True from a property change until the text mesh is generated again.</summary>
        public bool havePropertiesChanged => m_Changed;

        /// <summary>The text's extent inside its rectangle, as of the last mesh generation.</summary>
        public Bounds textBounds => m_Bounds;

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            m_Changed = true;
            SetVerticesDirty();
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            List<string> lines = Lines(text, width);
            return new Vector2(Widest(lines), lines.Count * m_FontSize * LineHeight);
        }

        /// <summary>
        /// Both arguments are ignored and an inactive object is measured too, whereas TextMeshPro
        /// skips inactive objects unless ignoreActiveState is true. No glyph mesh is built, only
        /// textBounds, and enableAutoSizing and fontStyle never change the size.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            Rect area = rectTransform.rect;
            List<string> lines = Lines(m_Text, area.width);
            var size = new Vector2(Widest(lines), lines.Count * m_FontSize * LineHeight);
            if (size.x <= 0f) size = Vector2.zero;
            string align = m_Alignment.ToString();
            float x = align.EndsWith("Left") ? area.xMin + size.x / 2f : area.center.x;
            float y = align.StartsWith("Top") ? area.yMax - size.y / 2f : align.StartsWith("Bottom") ? area.yMin + size.y / 2f : area.center.y;
            m_Bounds = new Bounds(new Vector3(x, y), new Vector3(size.x, size.y));
            m_Changed = false;
        }

        /// <summary>
        /// An empty body in this stub; TextMeshPro recomputes the padding of the text geometry from
        /// its material here.
        /// </summary>
        public void UpdateMeshPadding() { }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            ForceMeshUpdate();
            base.OnPopulateMesh(vh);
        }

        /// <summary>The text as it reads, tags removed and line breaks applied.</summary>
        internal string Displayed
        {
            get
            {
                string shown = m_Text;
                if (m_RichText)
                {
                    shown = Regex.Replace(shown, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
                    shown = Regex.Replace(shown, "<[^<>]*>", "");
                }
                return shown;
            }
        }

        /// <summary>
        /// Wraps by character count, not glyph widths: with fontSize 36 each character advances 18,
        /// so a width of 100 holds 5 characters and a longer word is cut every 5.
        /// </summary>
        private List<string> Lines(string source, float width)
        {
            string saved = m_Text;
            m_Text = source ?? "";
            string shown = Displayed;
            m_Text = saved;
            float advance = m_FontSize * Advance;
            bool wrap = m_Wrapping == TextWrappingModes.Normal && width > 0f && !float.IsInfinity(width);
            int perLine = wrap ? Math.Max(1, (int)Math.Floor(width / advance + 1e-4)) : int.MaxValue;
            var lines = new List<string>();
            if (shown.Length == 0) return lines;
            foreach (string paragraph in shown.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (candidate.Length <= perLine) { line = candidate; continue; }
                    if (line.Length > 0) lines.Add(line);
                    line = word;
                    while (line.Length > perLine)
                    {
                        lines.Add(line.Substring(0, perLine));
                        line = line.Substring(perLine);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private float Widest(List<string> lines)
        {
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return longest * m_FontSize * Advance;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        /// <summary>
        /// Always false in this stub, where TextMeshPro reports whether the field is being edited.
        /// </summary>
        public bool isFocused => false;
    }
}
