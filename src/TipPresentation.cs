/*
 * Supports a tip display behind the title menu. TipBackingGeometry computes size, contour points,
 * softness, fade and colour-space values for a soft rounded backing behind tip text. TipInput
 * turns page keys, bumpers and left clicks into a step of -1, 0 or 1. TipNavigation walks a list
 * of messages, with optional opening entries first, either in order or drawn from a shuffled bag
 * with a back and forward history. TipTypography finds a font from a popup button and styles
 * TextMeshPro materials, and TitleBranding hides matching logo images on the main menu canvas
 * until Restore re-enables them.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal static class TipBackingGeometry
    {
        internal const float DefaultSoftness = 48F;
        internal const int CornerSegments = 8;
        /// <summary>
        /// Four corners of CornerSegments + 1 points each, so 4 × 9 = 36.
        /// </summary>
        internal const int ContourPoints = 36;
        internal const int FadeSteps = 12;

        /// <summary>
        /// Padding grows with scale but is clamped, so at scale 1 it is 12 by 8; a 100 by 20 text
        /// with softness 48 gives 100 + 2 × 60 = 220 by 20 + 2 × 56 = 132.
        /// </summary>
        internal static Vector2 Fit(Vector2 textSize, float scale, float softness)
        {
            float ph = Mathf.Clamp(8F * scale, 12F, 32F);
            float pv = Mathf.Clamp(5F * scale, 8F, 20F);
            return new Vector2(
                textSize.x * scale + 2F * (ph + softness),
                textSize.y * scale + 2F * (pv + softness));
        }

        /// <summary>
        /// Zero, negative, infinite and NaN sizes all fail, since NaN comparisons are false.
        /// </summary>
        internal static bool HasContent(Vector2 size)
        {
            return size.x > 0F && size.y > 0F &&
                !float.IsInfinity(size.x) && !float.IsInfinity(size.y);
        }

        /// <summary>
        /// Capped at half the smaller side so the inner rectangle never goes negative: 80 by 60
        /// with 48 configured gives 30.
        /// </summary>
        internal static float Softness(Vector2 size, float configured)
        {
            return Mathf.Clamp(configured, 0F, Mathf.Min(size.x, size.y) * 0.5F);
        }

        /// <summary>
        /// In gamma space darkness is used as opacity directly; in linear space the remaining
        /// brightness is decoded with the sRGB transfer curve, so darkness 0.5 gives pigment 0.5,
        /// linear about 0.214, opacity about 0.786.
        /// </summary>
        internal static float Opacity(float darkness, bool linearColorSpace)
        {
            darkness = Mathf.Clamp(darkness, 0F, 1F);
            double pigment = 1.0 - darkness;
            if (!linearColorSpace)
            {
                return darkness;
            }
            double alpha = pigment <= 0.04045
                ? pigment / 12.92
                : Math.Pow((pigment + 0.055) / 1.055, 2.4);
            return 1F - (float)alpha;
        }

        /// <summary>
        /// Inverse of Opacity, using the sRGB encoding curve: opacity 0.786 gives back darkness
        /// about 0.5.
        /// </summary>
        internal static float Darkness(float opacity, bool linearColorSpace)
        {
            opacity = Mathf.Clamp(opacity, 0F, 1F);
            double pigment = 1.0 - opacity;
            if (!linearColorSpace)
            {
                return opacity;
            }
            double alpha = pigment <= 0.0031308
                ? pigment * 12.92
                : 1.055 * Math.Pow(pigment, 1.0 / 2.4) - 0.055;
            return 1F - (float)alpha;
        }

        /// <summary>
        /// One minus smoothstep over 0 to 1: distance 0 gives 1, 0.5 gives 0.5, 1 and beyond give
        /// 0.
        /// </summary>
        internal static float Alpha(float distance)
        {
            float value = Mathf.Clamp(distance, 0F, 1F);
            return 1F - value * value * (3F - 2F * value);
        }

        /// <summary>
        /// x and y are the inner half extents, the corner radius is capped at 20, and distance
        /// pushes the point outward along the corner normal into the soft band. With 220 by 132 and
        /// softness 48, x is 62, y 18, radius 18, and index 0 lands at (62 + distance, 0). Index
        /// must be 0 to 35 for the table.
        /// </summary>
        internal static Vector2 Point(Vector2 size, float softness, float distance, int index)
        {
            float x = size.x * 0.5F - softness;
            float y = size.y * 0.5F - softness;
            float radius = Mathf.Min(20F, Mathf.Min(x, y));
            int corner = index / (CornerSegments + 1);
            // Corners run 0 (+,+), 1 (-,+), 2 (-,-), 3 (+,-), matching the quarter turns in
            // CornerNormals.
            float horizontal = corner == 0 || corner == 3 ? 1F : -1F;
            float vertical = corner < 2 ? 1F : -1F;
            Vector2 normal = Normals[index];
            return new Vector2(
                horizontal * (x - radius) + normal.x * (radius + distance),
                vertical * (y - radius) + normal.y * (radius + distance));
        }

        /// <summary>
        /// Frame-rate independent easing: at 1/60 s the step is 1 - e^(-0.37), about 0.31 of the
        /// remaining gap; negative time is treated as zero, so nothing moves.
        /// </summary>
        internal static Vector2 Follow(Vector2 current, Vector2 target, float unscaledSeconds)
        {
            const float smoothTime = 0.045F;
            float step = 1F - (float)Math.Exp(-Mathf.Max(0F, unscaledSeconds) / smoothTime);
            return new Vector2(
                Follow(current.x, target.x, step),
                Follow(current.y, target.y, step));
        }

        private static float Follow(float current, float target, float step)
        {
            float value = current + (target - current) * step;
            // Snaps once within 0.1 so the value actually reaches the target instead of
            // approaching it forever.
            return Math.Abs(value - target) < 0.1F ? target : value;
        }

        /// <summary>
        /// Each corner sweeps a quarter turn in 11.25-degree steps; its last point faces the same
        /// way as the next corner's first, so the straight edges join those two points.
        /// </summary>
        private static Vector2[] CornerNormals()
        {
            var values = new Vector2[ContourPoints];
            for (int i = 0; i < values.Length; i++)
            {
                int corner = i / (CornerSegments + 1);
                int segment = i % (CornerSegments + 1);
                double angle = (corner + segment / (double)CornerSegments) * Math.PI * 0.5;
                values[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            }
            return values;
        }

        private static readonly Vector2[] Normals = CornerNormals();
    }

    internal static class TipInput
    {
        /// <summary>
        /// The first hit is the frontmost; a click landing on any Selectable belongs to that
        /// control, not to the tip.
        /// </summary>
        internal static bool NativeControlWins(List<RaycastResult> hits)
        {
            return hits.Count > 0 && hits[0].gameObject &&
                hits[0].gameObject.GetComponentInParent<Selectable>();
        }

        /// <summary>
        /// The caller supplies the hit list so it can be reused; it is cleared before each raycast.
        /// Pressing previous and next together cancels out, and a left click elsewhere advances.
        /// </summary>
        internal static int Direction(List<RaycastResult> hits)
        {
            if (MenuInputs.TextEntryActive())
            {
                return 0;
            }
            bool previous = ZInput.GetKeyDown(KeyCode.PageUp, true) || ZInput.GetButtonDown("JoyLBumper");
            bool next = ZInput.GetKeyDown(KeyCode.PageDown, true) || ZInput.GetButtonDown("JoyRBumper");
            if (previous || next)
            {
                return previous == next ? 0 : next ? 1 : -1;
            }
            var eventSystem = EventSystem.current;
            if (!ZInput.GetMouseButtonDown(0) || !eventSystem)
            {
                return 0;
            }
            hits.Clear();
            eventSystem.RaycastAll(new PointerEventData(eventSystem)
            {
                position = ZInput.pointerPosition
            }, hits);
            return NativeControlWins(hits) ? 0 : 1;
        }
    }

    /// <summary>
    /// Opening entries fill the start of _messages and are shown in sequence; the bag holds only
    /// the indices after them.
    /// </summary>
    internal sealed class TipNavigation
    {
        private static readonly System.Random RandomSource = new System.Random();
        private readonly string[] _messages;
        private readonly TipOrder _order;
        private readonly System.Random _random;
        /// <summary>
        /// Indices before _bagPosition have been drawn; _bagPosition equal to the length means
        /// empty, so the next Draw reshuffles.
        /// </summary>
        private readonly int[] _bag;
        private readonly int _openingCount;
        private int _index;
        private int _bagPosition;
        /// <summary>
        /// Indices shown so far, with _historyPosition as the cursor; going back moves the cursor
        /// and going forward replays before drawing anew.
        /// </summary>
        private readonly List<int> _history = new List<int>();
        private int _historyPosition;
        // The constructor's draw until it is replaced or moved on from; Select puts it back in the
        // bag, so a choice made at once does not leave it unshown until the next bag.
        private bool _drawnUnseen;

        /// <summary>
        /// messages must not be null. Starting with an empty bag makes the first draw shuffle;
        /// random order with no opening draws at once, otherwise the first entry is index 0.
        /// </summary>
        internal TipNavigation(string[] messages, TipOrder order, System.Random random = null, string[] opening = null)
        {
            _openingCount = opening == null ? 0 : opening.Length;
            _messages = new string[_openingCount + messages.Length];
            if (_openingCount > 0)
            {
                Array.Copy(opening, _messages, _openingCount);
            }
            Array.Copy(messages, 0, _messages, _openingCount, messages.Length);
            _order = order;
            _random = random ?? RandomSource;
            _bag = new int[messages.Length];
            _bagPosition = _bag.Length;
            if (_openingCount == 0 && _order == TipOrder.Random && messages.Length != 0)
            {
                _index = Draw(-1);
                _drawnUnseen = true;
            }
            _history.Add(_index);
        }

        internal string Current
        {
            // Empty string when there is nothing to show.
            get { return _messages.Length == 0 ? "" : _messages[_index]; }
        }

        /// <summary>
        /// With opening entries a reopen restarts at the first one; random order without them moves
        /// on, and plain in-order keeps the current tip.
        /// </summary>
        internal void OpenAgain()
        {
            if (_openingCount > 0)
            {
                Select(0);
            }
            else if (_order == TipOrder.Random)
            {
                Move(1);
            }
        }

        /// <summary>
        /// Out-of-range indices are ignored. A still-undrawn chosen tip is swapped to _bagPosition
        /// and counted as drawn: bag [5,3,4,2] at position 1, selecting 4 gives [5,4,3,2] at
        /// position 2.
        /// </summary>
        internal void Select(int index)
        {
            if (index < 0 || index >= _messages.Length)
            {
                return;
            }
            if (_drawnUnseen) _bagPosition--;
            _drawnUnseen = false;
            _index = index;
            _history.Clear();
            _history.Add(index);
            _historyPosition = 0;
            if (_order == TipOrder.Random && index >= _openingCount && _bagPosition < _bag.Length)
            {
                int position = Array.IndexOf(_bag, index, _bagPosition);
                if (position >= 0)
                {
                    _bag[position] = _bag[_bagPosition];
                    _bag[_bagPosition] = index;
                    _bagPosition++;
                }
            }
        }

        /// <summary>
        /// True only when order, opening entries and every message match ordinally, so a navigator
        /// built from the same inputs is recognized.
        /// </summary>
        internal bool Matches(string[] messages, TipOrder order, string[] opening = null)
        {
            if (_order != order || _openingCount != (opening == null ? 0 : opening.Length) ||
                _messages.Length != _openingCount + messages.Length)
            {
                return false;
            }
            for (int i = 0; i < _openingCount; i++)
            {
                if (!string.Equals(_messages[i], opening[i], StringComparison.Ordinal))
                {
                    return false;
                }
            }
            for (int i = 0; i < messages.Length; i++)
            {
                if (!string.Equals(_messages[_openingCount + i], messages[i], StringComparison.Ordinal))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fewer than two messages or direction 0 leaves the tip unchanged. In-order mode without
        /// opening entries wraps and skips history; otherwise back stops at the oldest entry, and
        /// forward replays history before stepping through openings and then drawing or wrapping.
        /// </summary>
        internal string Move(int direction)
        {
            if (_messages.Length < 2 || direction == 0)
            {
                return Current;
            }
            _drawnUnseen = false;
            if (_openingCount == 0 && _order == TipOrder.InOrder)
            {
                _index = Index(_index, _messages.Length, direction < 0 ? -1 : 1);
            }
            else if (direction < 0)
            {
                if (_historyPosition > 0)
                {
                    _index = _history[--_historyPosition];
                }
            }
            else if (_historyPosition + 1 < _history.Count)
            {
                _index = _history[++_historyPosition];
            }
            else
            {
                if (_index < _openingCount - 1)
                {
                    _index++;
                }
                else if (_bag.Length == 0)
                {
                    // Only opening entries exist, so the last one stays.
                    return Current;
                }
                else if (_order == TipOrder.Random)
                {
                    _index = Draw(_index);
                }
                else
                {
                    // After the last opening entry, Index(-1, count, 1) gives 0, so the first
                    // normal message follows.
                    _index = _openingCount + Index(_index - _openingCount, _bag.Length, 1);
                }
                _history.Add(_index);
                _historyPosition++;
                // History is capped at the larger of 64 and the message count, dropping the oldest
                // and shifting the cursor.
                if (_history.Count > Math.Max(64, _messages.Length))
                {
                    _history.RemoveAt(0);
                    _historyPosition--;
                }
            }
            return Current;
        }

        /// <summary>
        /// Fisher–Yates shuffle of every non-opening index when the bag runs out; a first draw
        /// equal to previous is swapped later so a tip does not repeat across bags, which cannot be
        /// avoided with one message.
        /// </summary>
        private int Draw(int previous)
        {
            if (_bagPosition == _bag.Length)
            {
                for (int i = 0; i < _bag.Length; i++)
                {
                    _bag[i] = _openingCount + i;
                }
                for (int i = _bag.Length - 1; i > 0; i--)
                {
                    int other = _random.Next(i + 1);
                    int value = _bag[i];
                    _bag[i] = _bag[other];
                    _bag[other] = value;
                }
                if (_bag.Length > 1 && _bag[0] == previous)
                {
                    int other = _random.Next(1, _bag.Length);
                    int value = _bag[0];
                    _bag[0] = _bag[other];
                    _bag[other] = value;
                }
                _bagPosition = 0;
            }
            return _bag[_bagPosition++];
        }

        internal static int Index(int current, int count, int direction)
        {
            // The double modulo keeps negatives in range: Index(0, 5, -1) gives 4.
            return count < 2 ? 0 : ((current + direction) % count + count) % count;
        }
    }

    internal static class TipTypography
    {
        internal const float BaseSize = 24F;
        private static readonly FieldInfo Instance = AccessTools.Field(typeof(UnifiedPopup), "instance");
        private static readonly FieldInfo BackButton = AccessTools.Field(typeof(UnifiedPopup), "buttonLeft");
        private static TMP_FontAsset _font;

        /// <summary>
        /// Cached; looks at the singleton's left button label, then any loaded popup including
        /// inactive ones. A null result is not cached, so the next call searches again.
        /// </summary>
        internal static TMP_FontAsset Font()
        {
            if (_font)
            {
                return _font;
            }
            _font = ButtonFont(Instance?.GetValue(null) as UnifiedPopup);
            if (_font)
            {
                return _font;
            }
            foreach (var popup in Resources.FindObjectsOfTypeAll<UnifiedPopup>())
            {
                _font = ButtonFont(popup);
                if (_font)
                {
                    return _font;
                }
            }
            return null;
        }

        private static TMP_FontAsset ButtonFont(UnifiedPopup popup)
        {
            if (!popup)
            {
                return null;
            }
            var button = BackButton?.GetValue(popup) as Button;
            var text = button ? button.GetComponentInChildren<TMP_Text>(true) : null;
            return text ? text.font : null;
        }

        /// <summary>
        /// Each property is checked because the shader may lack it. The result is a white face,
        /// extra dilation for bold, a thin black outline and a 65 percent black offset shadow, with
        /// glow and bevel off.
        /// </summary>
        internal static void Style(Material material, bool bold)
        {
            if (!material)
            {
                return;
            }
            if (material.HasProperty("_FaceColor"))
            {
                material.SetColor("_FaceColor", Color.white);
            }
            if (material.HasProperty("_FaceDilate"))
            {
                material.SetFloat("_FaceDilate", bold ? 0.10F : 0.0F);
            }
            if (material.HasProperty("_OutlineSoftness"))
            {
                material.SetFloat("_OutlineSoftness", 0.0F);
            }
            material.DisableKeyword("UNDERLAY_ON");
            material.DisableKeyword("UNDERLAY_INNER");
            material.DisableKeyword("GLOW_ON");
            material.DisableKeyword("BEVEL_ON");
            if (material.HasProperty("_OutlineWidth"))
            {
                material.EnableKeyword("OUTLINE_ON");
                material.SetFloat("_OutlineWidth", 0.10F);
                if (material.HasProperty("_OutlineColor"))
                {
                    material.SetColor("_OutlineColor", new Color(0F, 0F, 0F, 1F));
                }
            }
            if (material.HasProperty("_UnderlayColor"))
            {
                material.EnableKeyword("UNDERLAY_ON");
                material.SetColor("_UnderlayColor", new Color(0F, 0F, 0F, 0.65F));
                if (material.HasProperty("_UnderlayOffsetX"))
                {
                    material.SetFloat("_UnderlayOffsetX", 0.35F);
                }
                if (material.HasProperty("_UnderlayOffsetY"))
                {
                    material.SetFloat("_UnderlayOffsetY", -0.35F);
                }
                if (material.HasProperty("_UnderlayDilate"))
                {
                    material.SetFloat("_UnderlayDilate", 0.0F);
                }
                if (material.HasProperty("_UnderlaySoftness"))
                {
                    material.SetFloat("_UnderlaySoftness", 0.0F);
                }
            }
        }

        /// <summary>
        /// Clearing the cache makes the next Font call search again.
        /// </summary>
        internal static void Dispose()
        {
            _font = null;
        }
    }

    internal static class TitleBranding
    {
        /// <summary>
        /// Each hidden graphic mapped to its enabled state before hiding.
        /// </summary>
        private static readonly Dictionary<Graphic, bool> Original = new Dictionary<Graphic, bool>();

        internal static void Refresh(FejdStartup startup)
        {
            // Restoring first keeps originals from being recorded as already disabled on repeat
            // calls; with the setting off, everything stays visible.
            Restore();
            if (!startup || !PresentationSettings.HideValheim.Value)
            {
                return;
            }
            var canvas = startup.m_mainMenu ? startup.m_mainMenu.GetComponentInParent<Canvas>() : null;
            if (!canvas)
            {
                return;
            }
            foreach (var graphic in canvas.GetComponentsInChildren<Graphic>(true))
            {
                // Skips this code's own objects, every graphic that is not an image, and anything
                // under the loading screen.
                if (graphic.name.StartsWith("ScrubbedTitleScreen_", StringComparison.Ordinal) ||
                    (!(graphic is Image) && !(graphic is RawImage)))
                {
                    continue;
                }
                if (startup.m_loading && graphic.transform.IsChildOf(startup.m_loading.transform))
                {
                    continue;
                }
                var image = graphic as Image;
                var rawImage = graphic as RawImage;
                string sprite = image && image.sprite ? image.sprite.name : rawImage && rawImage.texture ? rawImage.texture.name : "";
                if (PresentationMath.IsNativeLogo(graphic.name, sprite))
                {
                    Original[graphic] = graphic.enabled;
                    graphic.enabled = false;
                }
            }
        }

        internal static void Restore()
        {
            foreach (var item in Original)
            {
                // Destroyed graphics test false and are skipped.
                if (item.Key)
                {
                    item.Key.enabled = item.Value;
                }
            }
            Original.Clear();
        }
    }
}
