/*
 * OptionalPng loads a PNG named in configuration into a texture. It reloads only when the resolved
 * path or the file's write time changes, keeps the current texture when a load fails, and destroys
 * textures it replaces. PageButtonFocus is attached beside a Button and rewrites only the button's
 * selected-state colours, sprite and animation trigger. Through them a selected button looks
 * highlighted only while the pointer hovers it, keyboard navigation is in use or a gamepad is
 * active, and otherwise looks normal. It keeps the original settings captured in Configure and
 * puts them back on Restore or destruction.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class OptionalPng
    {
        internal OptionalPng(string label = "Join background") { _label = label; }
        internal Texture2D Texture { get; private set; }

        /// <summary>
        /// Resolves the value like Load and compares it case-insensitively with the loaded file's
        /// path, and it is false when no texture is loaded.
        /// </summary>
        internal bool IsLoadedFrom(string configured)
        {
            if (!Texture || string.IsNullOrWhiteSpace(configured)) return false;
            return string.Equals(Path.GetFullPath(Path.IsPathRooted(configured)
                ? configured
                : Path.Combine(Paths.ConfigPath, configured)), _path, StringComparison.OrdinalIgnoreCase);
        }

        internal Texture2D Load(string configuredPath, bool keepOnMissing = true)
        {
            Texture2D candidate = null;
            try
            {
                string configured = (configuredPath ?? "").Trim();
                if (configured.Length == 0) { Clear(); return null; }
                string path = Path.GetFullPath(Path.IsPathRooted(configured)
                    ? configured
                    : Path.Combine(Paths.ConfigPath, configured));
                // With keepOnMissing set, a vanished file leaves the current texture in place, and
                // otherwise the texture is cleared.
                if (!File.Exists(path)) { if (!keepOnMissing) Clear(); return Texture; }
                DateTime stamp = File.GetLastWriteTimeUtc(path);
                if (Texture && path == _path && stamp == _stamp) return Texture;
                if (!string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("The image must be a PNG.");

                // The 2×2 size is only a starting size, because LoadImage resizes the texture to
                // the PNG's own dimensions.
                candidate = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!ImageConversion.LoadImage(candidate, File.ReadAllBytes(path)))
                    throw new InvalidDataException("The PNG could not be decoded.");

                candidate.wrapMode = TextureWrapMode.Clamp;
                candidate.filterMode = FilterMode.Bilinear;
                // The old texture is cleared only after the new one decodes, so a failed load
                // keeps the previous image.
                Clear();
                Texture = candidate;
                _path = path;
                _stamp = stamp;
                _warning = null;
                return Texture;
            }
            catch (Exception exception)
            {
                // A candidate that failed is destroyed so failed loads do not leave textures
                // behind.
                if (candidate) UnityEngine.Object.Destroy(candidate);
                string warning = _label + " could not load: " + exception.Message;
                if (_warning != warning) { Plugin.Warn(warning); _warning = warning; }
                return Texture;
            }
        }

        internal void Clear()
        {
            if (Texture) UnityEngine.Object.Destroy(Texture);
            Texture = null;
            _path = null;
            _stamp = default(DateTime);
        }

        /// <summary>
        /// Zeroing the stamp makes the next Load see a mismatch and re-read an unchanged file.
        /// </summary>
        internal void Invalidate() { _stamp = default(DateTime); }

        string _path, _warning;
        readonly string _label;
        DateTime _stamp;
    }

    internal sealed class PageButtonFocus : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        internal bool KeyboardActive { get { return _keyboard; } }

        internal void Configure(Button button, bool keyboard = false)
        {
            _button = button;
            _keyboard = keyboard;
            // The original visuals are captured once, so each Refresh derives from them and
            // Restore can put them back.
            _colors = button.colors;
            _sprites = button.spriteState;
            _triggers = button.animationTriggers;
            // isPointerInside is non-public and is read by reflection, and the flag starts false
            // if the getter is missing or returns no bool.
            _pointerInside = PointerInside?.Invoke(button, null) is bool inside && inside;
            _pointer = ZInput.pointerPosition;
            Refresh(true);
        }

        void LateUpdate() { Refresh(false); }

        public void OnPointerEnter(PointerEventData eventData) { _pointerInside = true; Refresh(true); }
        public void OnPointerExit(PointerEventData eventData) { _pointerInside = false; Refresh(true); }
        void OnDisable() { _pointerInside = _keyboard = false; Refresh(true); }

        void Refresh(bool force)
        {
            if (!_button) return;

            if (ZInput.GetKeyDown(KeyCode.Tab, true) || ZInput.GetKeyDown(KeyCode.UpArrow, true)
                || ZInput.GetKeyDown(KeyCode.DownArrow, true) || ZInput.GetKeyDown(KeyCode.LeftArrow, true)
                || ZInput.GetKeyDown(KeyCode.RightArrow, true) || ZInput.GetKeyDown(KeyCode.Return, true))
                _keyboard = true;
            Vector2 pointer = ZInput.pointerPosition;
            // Moving the pointer or clicking ends keyboard mode. For example, after an arrow
            // press, a small mouse nudge hides the selected highlight again.
            if (pointer != _pointer || ZInput.GetMouseButtonDown(0)) _keyboard = false;
            _pointer = pointer;

            bool show = _pointerInside || _keyboard || ZInput.IsGamepadActive();
            // LateUpdate passes false, so the button is rewritten only when the show state
            // changes, while pointer events and Configure force a rewrite.
            if (!force && _configured && show == _showFocus) return;
            _configured = true;
            _showFocus = show;

            ColorBlock colors = _colors;
            // When shown, the selected state copies the highlighted look, and otherwise it copies
            // normal. A button left selected after a mouse click therefore looks unselected.
            colors.selectedColor = show ? _colors.highlightedColor : _colors.normalColor;
            _button.colors = colors;

            SpriteState sprites = _sprites;
            sprites.selectedSprite = show ? _sprites.highlightedSprite : null;
            _button.spriteState = sprites;

            // A fresh AnimationTriggers is built because AnimationTriggers is a class, and editing
            // the saved instance would change the originals that Restore uses.
            _button.animationTriggers = new AnimationTriggers
            {
                normalTrigger = _triggers.normalTrigger,
                highlightedTrigger = _triggers.highlightedTrigger,
                pressedTrigger = _triggers.pressedTrigger,
                disabledTrigger = _triggers.disabledTrigger,
                selectedTrigger = show ? _triggers.highlightedTrigger : _triggers.normalTrigger
            };
        }

        internal void Restore()
        {
            if (!_button) return;
            _button.colors = _colors;
            _button.spriteState = _sprites;
            _button.animationTriggers = _triggers;
            // Nulling the button makes later Refresh and Restore calls do nothing.
            _button = null;
        }

        void OnDestroy() { Restore(); }

        Button _button;
        ColorBlock _colors;
        SpriteState _sprites;
        AnimationTriggers _triggers;
        bool _keyboard, _pointerInside, _showFocus, _configured;
        Vector2 _pointer;
        static readonly MethodInfo PointerInside = AccessTools.PropertyGetter(typeof(Selectable), "isPointerInside");
    }
}
