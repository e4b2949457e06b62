/*
 * Hides the game's modded-game notice on the title screen, refreshes the plugin's title elements,
 * and can show the notice again. Also provides placement helpers that keep anchored elements
 * inside their parent.
 */
using UnityEngine;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class TitleScreenScrubber
    {
        /// <summary>
        /// The notice hidden by Apply, kept so Restore can show it again. Only a notice that was
        /// active is recorded.
        /// </summary>
        private static GameObject _hiddenNotice;

        /// <summary>
        /// Shows the notice this class hid again, for the plugin's unload.
        /// </summary>
        internal static void Restore()
        {
            if (_hiddenNotice) _hiddenNotice.SetActive(true);
            _hiddenNotice = null;
        }

        internal static void Apply(FejdStartup startup)
        {
            if (startup == null)
            {
                return;
            }

            if (startup.m_moddedText != null && startup.m_moddedText.activeSelf)
            {
                _hiddenNotice = startup.m_moddedText;
                startup.m_moddedText.SetActive(false);
            }

            Plugin.RefreshCustomImage(startup, false);
            TitleBranding.Refresh(startup);
            BottomInformation.RefreshTitle(startup);
            ProjectChangelog.Refresh(startup);
        }
    }

    internal static class UiPlacement
    {
        /// <summary>
        /// Maps an anchor to normalized coordinates with (0,0) at the bottom left. BottomRight and
        /// any undefined value give (1,0).
        /// </summary>
        internal static Vector2 Anchor(ScreenAnchor value)
        {
            switch (value)
            {
                case ScreenAnchor.TopLeft: return new Vector2(0f, 1f);
                case ScreenAnchor.TopCenter: return new Vector2(0.5f, 1f);
                case ScreenAnchor.TopRight: return new Vector2(1f, 1f);
                case ScreenAnchor.MiddleLeft: return new Vector2(0f, 0.5f);
                case ScreenAnchor.Center: return new Vector2(0.5f, 0.5f);
                case ScreenAnchor.MiddleRight: return new Vector2(1f, 0.5f);
                case ScreenAnchor.BottomLeft: return new Vector2(0f, 0f);
                case ScreenAnchor.BottomCenter: return new Vector2(0.5f, 0f);
                default: return new Vector2(1f, 0f);
            }
        }

        /// <summary>
        /// Clamps an anchored offset so an element of the given size stays inside the parent, with
        /// a margin of 20 or 5 percent of that side, whichever is smaller. For example: parent 1000
        /// wide, element 200 wide, centre anchor. x is held between 120 and 880 around 500, so an
        /// offset of 450 becomes 380.
        /// </summary>
        internal static Vector2 Bounded(Vector2 parent, Vector2 size, Vector2 anchor, Vector2 offset)
        {
            float margin = Mathf.Min(20f, parent.x * 0.05f);
            float vertical = Mathf.Min(20f, parent.y * 0.05f);
            float x = Mathf.Clamp(parent.x * anchor.x + offset.x,
                margin + size.x * anchor.x,
                Mathf.Max(margin + size.x * anchor.x, parent.x - margin - size.x * (1f - anchor.x)))
                - parent.x * anchor.x;
            float y = Mathf.Clamp(parent.y * anchor.y + offset.y,
                vertical + size.y * anchor.y,
                Mathf.Max(vertical + size.y * anchor.y, parent.y - vertical - size.y * (1f - anchor.y)))
                - parent.y * anchor.y;
            return new Vector2(x, y);
        }
    }
}
