/*
 * Builds pieces of the menu presentation: a keyboard or gamepad focus outline for an artwork
 * button, an alpha-based hit mask for artwork, a tip panel that cycles messages by timer and click
 * behind a soft backing, and moving settings into numbered config sections. ArtworkFeedback
 * decides visibility and focus again every LateUpdate and drives its outline and the rollover from
 * that. BottomInformation instances are built through Create or RefreshTitle, while per-context
 * navigation is held in static fields so a matching cursor outlives each rebuilt panel.
 * ConfigMigration caches the config text as it was when first asked for, so Bind can tell where a
 * value was saved before binding rewrites the file.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.IO;

namespace AlbeRel.ScrubbedTitleScreen {
    internal sealed class ArtworkFeedback : MonoBehaviour {
        private Button _button;
        private TitleImageRollover _rollover;
        private bool _title;
        private bool _keyboard;
        private Vector2 _pointer;
        private ArtworkFocusFrame _frame;

        /// <summary>
        /// Must run before LateUpdate does anything, since LateUpdate returns early without a
        /// button and rollover. The pointer position is stored so the first frame does not count an
        /// unmoved pointer as movement. The outline child is created only once, so later calls only
        /// rebind the button, the rollover and the mode.
        /// </summary>
        internal void Configure(Button button, TitleImageRollover rollover, bool title) {
            _button = button;
            _rollover = rollover;
            _title = title;
            _pointer = ZInput.pointerPosition;
            if (!_frame) {
                // The child stretches over the whole parent rectangle so the outline traces the
                // button's edges, and raycastTarget is off so it never swallows clicks.
                var child = new GameObject("ScrubbedTitleScreen_ArtworkFocus", typeof(RectTransform), typeof(CanvasRenderer), typeof(ArtworkFocusFrame));
                child.layer = gameObject.layer;
                child.transform.SetParent(transform, false);
                var rect = (RectTransform)child.transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = rect.offsetMax = Vector2.zero;
                _frame = child.GetComponent<ArtworkFocusFrame>();
                _frame.raycastTarget = false;
                _frame.color = new Color(1f, .8f, .38f, .9f);
                _frame.enabled = false;
            }
        }

        private void LateUpdate() {
            if (!_button || !_rollover) return;
            // In title mode visibility follows the title screen; otherwise the button counts as
            // visible only while the server page is open at its Splash stage.
            bool visible = _title ? MenuInputs.TitleVisible(FejdStartup.instance) : ServerPage.Active && ServerPage.Stage == ServerPageStage.Splash;
            if (_title) Plugin.SetTitleImageVisible(MenuInputs.TitleArtworkVisible(FejdStartup.instance), visible);
            bool interactable = _button.IsInteractable() && visible;
            // Keyboard mode is a latch: any navigation key sets it, and the pointer check below
            // clears it, so a pointer move in the same frame as a key press wins.
            if (ZInput.GetKeyDown(KeyCode.Tab, true) || ZInput.GetKeyDown(KeyCode.UpArrow, true) || ZInput.GetKeyDown(KeyCode.DownArrow, true) || ZInput.GetKeyDown(KeyCode.LeftArrow, true) || ZInput.GetKeyDown(KeyCode.RightArrow, true) || ZInput.GetKeyDown(KeyCode.Return, true)) _keyboard = true;
            var pointer = ZInput.pointerPosition;
            if (_pointer != pointer || ZInput.GetMouseButtonDown(0)) _keyboard = false;
            _pointer = pointer;
            // Mouse hover alone never shows the outline: the button must be interactable, input
            // must be keyboard or gamepad, and the event system's current selection must be this
            // exact button.
            bool focused = interactable && (_keyboard || ZInput.IsGamepadActive()) && EventSystem.current && EventSystem.current.currentSelectedGameObject == _button.gameObject;
            if (_frame) _frame.enabled = focused;
            _rollover.SetFocused(focused);
        }

        /// <summary>
        /// Clears both the rollover focus and the outline so neither stays lit while the component
        /// is off.
        /// </summary>
        private void OnDisable() {
            if (_rollover) _rollover.SetFocused(false);
            if (_frame) _frame.enabled = false;
        }

        /// <summary>
        /// Shrinks a requested scale so the image fits inside the available area less a 40-unit
        /// margin, and never enlarges it; Max(1) keeps the area positive. Example: scale 1, area
        /// 800x600, image 1000x400 gives min(760/1000, 560/400) = 0.76.
        /// </summary>
        internal static float FitScale(float scale, Vector2 available, Vector2 image) => Mathf.Min(scale, Mathf.Min(Mathf.Max(1f, available.x - 40f) / image.x, Mathf.Max(1f, available.y - 40f) / image.y));
    }

    /// <summary>
    /// Draws a 2-unit outline as four quads. The top and bottom bars span the full width, while the
    /// side bars stop 2 units short at each end, so each corner is covered by only one quad.
    /// </summary>
    internal sealed class ArtworkFocusFrame : MaskableGraphic {
        protected override void OnPopulateMesh(VertexHelper mesh) {
            mesh.Clear();
            var rect = rectTransform.rect;
            Add(mesh, rect.xMin, rect.yMin, rect.xMax, rect.yMin + 2f);
            Add(mesh, rect.xMin, rect.yMax - 2f, rect.xMax, rect.yMax);
            Add(mesh, rect.xMin, rect.yMin + 2f, rect.xMin + 2f, rect.yMax - 2f);
            Add(mesh, rect.xMax - 2f, rect.yMin + 2f, rect.xMax, rect.yMax - 2f);
        }

        /// <summary>
        /// Each quad is two triangles sharing its first vertex; indices start at currentVertCount
        /// so each quad refers only to its own four vertices.
        /// </summary>
        private void Add(VertexHelper mesh, float x0, float y0, float x1, float y1) {
            int index = mesh.currentVertCount;
            mesh.AddVert(new Vector3(x0, y0), color, Vector2.zero);
            mesh.AddVert(new Vector3(x0, y1), color, Vector2.zero);
            mesh.AddVert(new Vector3(x1, y1), color, Vector2.zero);
            mesh.AddVert(new Vector3(x1, y0), color, Vector2.zero);
            mesh.AddTriangle(index, index + 1, index + 2);
            mesh.AddTriangle(index, index + 2, index + 3);
        }
    }

    /// <summary>
    /// A summed-area table counting pixels with alpha of at least 13. It is one row and one column
    /// larger than the texture, with the first row and column left at zero, so rectangle sums need
    /// no edge checks; checked makes an oversized texture throw instead of wrapping.
    /// </summary>
    internal sealed class ArtworkHitMask {
        private readonly int _width;
        private readonly int _height;
        private readonly int _stride;
        private readonly int[] _counts;

        internal ArtworkHitMask(Texture2D texture) {
            _width = texture.width;
            _height = texture.height;
            _stride = _width + 1;
            _counts = new int[checked(_stride * (_height + 1))];
            var pixels = texture.GetPixels32();
            for (int y = 0; y < _height; y++) {
                int rowCount = 0;
                for (int x = 0; x < _width; x++) {
                    if (pixels[(y * _width) + x].a >= 13) rowCount++;
                    // Each cell is the cell above plus this row's running count. Example for a
                    // fully opaque 2x2 texture: the last cell is 2 from the row above plus 2 from
                    // this row, giving 4.
                    _counts[((y + 1) * _stride) + x + 1] = _counts[(y * _stride) + x + 1] + rowCount;
                }
            }
        }

        /// <summary>
        /// u and v are normalised texture coordinates and the radii are fractions of the size; the
        /// box is clamped to the texture and returns false when it lies wholly outside. Example:
        /// width 100, u 0.5 and radiusU 0.02 give columns 48 to 52.
        /// </summary>
        internal bool Contains(float u, float v, float radiusU, float radiusV) {
            int minX = Mathf.Max(0, Mathf.FloorToInt((u - radiusU) * _width));
            int maxX = Mathf.Min(_width - 1, Mathf.FloorToInt((u + radiusU) * _width));
            int minY = Mathf.Max(0, Mathf.FloorToInt((v - radiusV) * _height));
            int maxY = Mathf.Min(_height - 1, Mathf.FloorToInt((v + radiusV) * _height));
            if (minX > maxX || minY > maxY) return false;
            // Inclusion-exclusion over four table corners gives the opaque count inside the box in
            // constant time.
            int count = _counts[((maxY + 1) * _stride) + maxX + 1] - _counts[(minY * _stride) + maxX + 1] - _counts[((maxY + 1) * _stride) + minX] + _counts[(minY * _stride) + minX];
            return count > 0;
        }
    }

    /// <summary>Cycles short texts on a timer and by clicks.</summary>
    internal sealed class BottomInformation : MonoBehaviour {
        /// <summary>
        /// Only one title panel exists at a time; the owner records which startup menu built it.
        /// </summary>
        private static BottomInformation _title;
        private static FejdStartup _titleOwner;
        private TMP_Text _text;
        private Material _material;
        private TipNavigation _navigation;
        private int _messageCount;
        private int _createdFrame;
        private FejdStartup _startup;
        private bool _confirmation;
        private TipSettings _settings;
        private SoftTipBacking _backing;
        private Vector2 _parentSize;
        private Vector2 _targetSize;
        private Vector2 _targetCenter;
        private bool _measureBacking = true;
        private bool _laidOut;
        private bool _hasBacking;
        private readonly List<RaycastResult> _hits = new List<RaycastResult>();
        private readonly CycleTimer _timer = new CycleTimer();
        /// <summary>
        /// Cursors kept per context (join, pause, title) so the position carries over when panels
        /// are destroyed and rebuilt.
        /// </summary>
        private static TipNavigation _joinNavigation;
        private static TipNavigation _pauseNavigation;
        private static TipNavigation _titleNavigation;
        /// <summary>
        /// One-shot flag, consumed by the next confirmation panel that Create builds.
        /// </summary>
        private static bool _newJoinOpening;
        internal static void NewJoinOpening() => _newJoinOpening = true;

        /// <summary>
        /// Always tears down the current panel first, so a missing main menu leaves no title panel
        /// at all.
        /// </summary>
        internal static void RefreshTitle(FejdStartup startup) {
            DestroyTitle();
            if (!startup || !startup.m_mainMenu) return;
            // A runtime restart builds a new startup menu; the old title's cursor belongs with the old instance.
            if (_titleOwner != startup) _titleNavigation?.OpenAgain();
            _titleOwner = startup;
            _title = Create(startup.m_mainMenu.transform, false);
            if (_title) _title._startup = startup;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so deactivating first stops the old panel
        /// rendering and updating in the meantime.
        /// </summary>
        internal static void DestroyTitle() {
            if (_title) {
                _title.gameObject.SetActive(false);
                Destroy(_title.gameObject);
            }
            _title = null;
        }
        /// <summary>
        /// Returns null when the tips are disabled, have no messages or have no font. The title
        /// panel may take its texts from the join tips while keeping its own styling, size and
        /// order settings.
        /// </summary>
        internal static BottomInformation Create(Transform parent, bool confirmation) {
            var settings = confirmation ? PresentationSettings.PageTips(ServerPage.FromPauseMenu) : PresentationSettings.TitleTips;
            if (!settings.Enabled.Value) return null;
            var source = !confirmation && PresentationSettings.ReuseJoinTips.Value ? PresentationSettings.JoinTips : settings;
            string[] messages = source.Messages();
            string[] openings = source.OpeningMessages();
            if (messages.Length + openings.Length == 0) return null;
            var font = TipTypography.Font();
            if (!font) return null;

            var root = new GameObject("ScrubbedTitleScreen_Information", typeof(RectTransform));
            // The root stays inactive while it is built, so nothing renders before the text,
            // layout and backing are set up.
            root.SetActive(false);
            root.layer = parent.gameObject.layer;
            root.transform.SetParent(parent, false);
            var information = root.AddComponent<BottomInformation>();
            information._settings = settings;
            information._confirmation = confirmation;
            information._createdFrame = Time.frameCount;
            var backing = new GameObject("ScrubbedTitleScreen_TipBacking", typeof(RectTransform), typeof(CanvasRenderer), typeof(SoftTipBacking));
            backing.layer = root.layer;
            backing.transform.SetParent(root.transform, false);
            information._backing = backing.GetComponent<SoftTipBacking>();
            information._backing.raycastTarget = false;
            information._backing.enabled = false;
            var backingRect = information._backing.rectTransform;
            backingRect.pivot = backingRect.anchorMin = backingRect.anchorMax = new Vector2(.5f, .5f);
            var child = new GameObject("ScrubbedTitleScreen_TipText", typeof(RectTransform), typeof(CanvasRenderer));
            child.layer = root.layer;
            child.transform.SetParent(root.transform, false);
            var textRect = child.GetComponent<RectTransform>();
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = textRect.offsetMax = Vector2.zero;

            TipNavigation navigation = confirmation ? (ServerPage.FromPauseMenu ? _pauseNavigation : _joinNavigation) : _titleNavigation;
            // An existing cursor is reused only when it matches the same messages, order and
            // openings; a reused join or pause cursor is reopened after NewJoinOpening.
            if (navigation == null || !navigation.Matches(messages, settings.Order.Value, openings))
                navigation = new TipNavigation(messages, settings.Order.Value, null, openings);
            else if (confirmation && _newJoinOpening) navigation.OpenAgain();
            // The flag is cleared by every confirmation build, even when a new cursor was created.
            if (confirmation) _newJoinOpening = false;
            if (!confirmation) _titleNavigation = navigation;
            else if (ServerPage.FromPauseMenu) _pauseNavigation = navigation;
            else _joinNavigation = navigation;
            information._navigation = navigation;
            information._messageCount = messages.Length + openings.Length;
            information._text = child.AddComponent<TextMeshProUGUI>();
            information._text.font = font;
            information._text.fontStyle = settings.Bold.Value ? FontStyles.Bold : FontStyles.Normal;
            information._text.fontSharedMaterial = font.material;
            if (information._text.fontSharedMaterial) {
                // A private copy of the font material, so styling never changes the shared
                // material; OnDestroy frees it.
                information._material = new Material(information._text.fontSharedMaterial);
                TipTypography.Style(information._material, settings.Bold.Value);
                information._text.fontSharedMaterial = information._material;
                information._text.UpdateMeshPadding();
            }
            information._text.richText = true;
            information._text.raycastTarget = false;
            information._text.textWrappingMode = TextWrappingModes.Normal;
            information._text.overflowMode = TextOverflowModes.Overflow;
            information._text.text = navigation.Current;
            information.Layout();
            root.SetActive(true);
            // Uses the text's real active state, so the backing stays off when an ancestor is
            // inactive.
            information.UpdateBacking(information._text.isActiveAndEnabled);
            return information;
        }

        /// <summary>
        /// Layout returns early unless the parent size changed. Confirmation panels stop after the
        /// backing step, so they only move when Advance is called on them.
        /// </summary>
        private void LateUpdate() {
            bool visible = _confirmation ? ServerPage.Active : MenuInputs.TitleVisible(_startup);
            _text.enabled = visible;
            Layout();
            UpdateBacking(visible);
            if (_confirmation) return;
            // Input is ignored on the creation frame and on the frame the server page closed, so
            // the click that opened the menu or closed the page does not also advance the tip.
            // With fewer than two messages there is nothing to cycle.
            if (!visible || Time.frameCount == _createdFrame || Time.frameCount == ServerPage.ClosedFrame || _messageCount < 2 || MenuInputs.TextEntryActive()) return;
            int direction = TipInput.Direction(_hits);
            // When a left click happened this frame, a direction is kept only if the pointer lies
            // inside the text rectangle; the camera is null for overlay canvases.
            if (direction != 0 && !_confirmation && ZInput.GetMouseButtonDown(0)) {
                var canvas = _text.canvas ? _text.canvas.rootCanvas : null;
                var camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                if (!RectTransformUtility.RectangleContainsScreenPoint(_text.rectTransform, ZInput.pointerPosition, camera)) direction = 0;
            }
            if (direction != 0) Advance(direction);
            // Unscaled time keeps tips cycling while game time is paused; the timer is also told
            // whether a manual move happened this frame.
            if (_timer.Tick(Time.unscaledDeltaTime, _settings.Interval.Value, true, direction != 0)) Advance(1);
        }

        internal void SetPageVisible(bool visible) {
            _text.enabled = visible;
            UpdateBacking(visible);
        }

        /// <summary>
        /// Returns whether the shown text changed, so two identical neighbouring messages report
        /// false.
        /// </summary>
        internal bool Advance(int direction) {
            if (_messageCount < 2 || direction == 0) return false;
            string before = _text.text;
            NextMessage(direction);
            return before != _text.text;
        }

        /// <summary>
        /// Box size is the configured size clamped to the parent less a 40-unit margin. The text
        /// child is scaled and sized at width divided by scale, so its on-screen footprint matches
        /// the box: width 600 at scale 1.5 gives a 400-wide rect.
        /// </summary>
        private void Layout() {
            if (!_text || !(transform.parent is RectTransform parent)) return;
            if (_laidOut && _parentSize == parent.rect.size) return;
            _parentSize = parent.rect.size;
            _laidOut = true;
            _measureBacking = true;
            var rect = (RectTransform)transform;
            float scale = _settings.Scale.Value;
            const float baseSize = TipTypography.BaseSize;
            float width = Mathf.Min(_settings.Width.Value, Mathf.Max(1f, parent.rect.width - 40f));
            float height = Mathf.Min(_settings.Height.Value, Mathf.Max(1f, parent.rect.height - 40f));
            var anchor = UiPlacement.Anchor(_settings.Anchor.Value);
            rect.pivot = rect.anchorMin = rect.anchorMax = anchor;
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = UiPlacement.Bounded(parent.rect.size, rect.sizeDelta, anchor, new Vector2(_settings.X.Value, _settings.Y.Value));
            var text = _text.rectTransform;
            text.pivot = text.anchorMin = text.anchorMax = new Vector2(.5f, .5f);
            text.localScale = Vector3.one * scale;
            text.sizeDelta = new Vector2(width / scale, height / scale);
            text.anchoredPosition = Vector2.zero;
            // Vertical alignment follows the anchor, so text anchored to the bottom sits on the
            // bottom edge.
            _text.alignment = anchor.y == 0 ? TextAlignmentOptions.Bottom : anchor.y == 1 ? TextAlignmentOptions.Top : TextAlignmentOptions.Center;
            // Fit against the final scaled geometry, including a wide localised long line.
            _text.fontSize = baseSize;
            _text.enableAutoSizing = false;
            _text.fontSizeMin = baseSize;
            _text.fontSizeMax = baseSize;
            _text.color = _settings.Color.Value;
            // The fitter measures the text's preferred size wrapped at width divided by each
            // candidate scale; the chosen scale is then reapplied to the rect.
            scale = PresentationMath.FitTipScale(scale, width, height, candidate => { var preferred = _text.GetPreferredValues(_text.text, width / candidate, float.PositiveInfinity); return (preferred.x, preferred.y); });
            text.localScale = Vector3.one * scale;
            text.sizeDelta = new Vector2(width / scale, height / scale);
        }

        /// <summary>
        /// Forces a mesh update so textBounds match the current text, then converts size and centre
        /// into root space by the text scale; this works because the text rect is centred with zero
        /// offset.
        /// </summary>
        private void MeasureBacking() {
            _text.ForceMeshUpdate();
            var bounds = _text.textBounds;
            var measured = new Vector2(bounds.size.x, bounds.size.y);
            _hasBacking = TipBackingGeometry.HasContent(measured);
            if (_hasBacking) {
                float scale = _text.rectTransform.localScale.x;
                _targetSize = TipBackingGeometry.Fit(measured, scale, _settings.EdgeSoftness.Value);
                _targetCenter = new Vector2(bounds.center.x * scale, bounds.center.y * scale);
            }
            _measureBacking = false;
        }

        /// <summary>
        /// The backing is off when hidden, when opacity is zero or below, or when the text has no
        /// content. On its first shown frame it snaps to the target; after that it eases toward it,
        /// and the rect is written only when a value changed.
        /// </summary>
        private void UpdateBacking(bool visible) {
            if (!visible || _settings.Backing.Value <= 0f) {
                _backing.enabled = false;
                return;
            }
            if (_measureBacking || _text.havePropertiesChanged) MeasureBacking();
            if (!_hasBacking) {
                _backing.enabled = false;
                return;
            }
            var rect = _backing.rectTransform;
            var size = _backing.enabled ? TipBackingGeometry.Follow(rect.sizeDelta, _targetSize, Time.unscaledDeltaTime) : _targetSize;
            var center = _backing.enabled ? TipBackingGeometry.Follow(rect.anchoredPosition, _targetCenter, Time.unscaledDeltaTime) : _targetCenter;
            if (rect.sizeDelta != size) rect.sizeDelta = size;
            if (rect.anchoredPosition != center) rect.anchoredPosition = center;
            _backing.Configure(_settings.EdgeSoftness.Value, _settings.Backing.Value);
            _backing.enabled = true;
        }

        /// <summary>
        /// Clearing _laidOut forces a new fit, since the new text may need a smaller scale.
        /// Measuring happens at once only while the backing shows; otherwise the flag defers it to
        /// the next UpdateBacking.
        /// </summary>
        private void NextMessage(int direction) {
            _text.text = _navigation.Move(direction);
            _laidOut = false;
            Layout();
            _measureBacking = true;
            if (_backing.enabled) MeasureBacking();
        }

        private void OnDestroy() {
            if (_material) Destroy(_material);
        }
    }

    /// <summary>Moves settings from their old section names into the numbered sections, keeping saved values.</summary>
    internal static class ConfigMigration {
        /// <summary>
        /// Target section names; their numbers set the order of the sections.
        /// </summary>
        internal const string Server = "1. Server";
        internal const string TitleImage = "2. Title Image";
        internal const string Branding = "3. Title Branding";
        internal const string Page = "4. Join Page";
        internal const string Button = "5. Join Page Button";
        internal const string JoinTips = "6. Join Page Tips";
        internal const string TitleTips = "7. Title Screen Tips";
        internal const string Changelog = "8. Project Changelog";
        internal const string PauseTips = "9. In-game Page Tips";
        /// <summary>
        /// Config text as it was first read for this ConfigFile, cached so later binds cannot hide
        /// where values were saved; Clear drops it.
        /// </summary>
        private static ConfigFile _config;
        private static string _previous;

        /// <summary>
        /// Reads the file only when a different ConfigFile is passed; a missing file yields an
        /// empty string, so no setting counts as present.
        /// </summary>
        internal static string Previous(ConfigFile config) {
            if (config != _config) {
                _config = config;
                _previous = File.Exists(config.ConfigFilePath) ? File.ReadAllText(config.ConfigFilePath) : "";
            }
            return _previous;
        }

        /// <summary>
        /// Maps old section names to numbered ones; any other name, including an already numbered
        /// one, maps to itself.
        /// </summary>
        internal static string Section(string section) => section switch {
            "Server" => Server,
            "Custom title image" => TitleImage,
            "Title branding" => Branding,
            "Join Page" => Page,
            "Join Page Button" => Button,
            "Join Page Tips" => JoinTips,
            "Title Screen Tips" => TitleTips,
            "Project changelog" => Changelog,
            "In-game Page Tips" => PauseTips,
            _ => section,
        };
        internal static bool HasCurrentSetting(string content, string section, string key) => HasSetting(content, Section(section), key) || HasSetting(content, section, key);

        /// <summary>
        /// Unmapped sections bind normally. Otherwise a value saved under the old section is read
        /// through a temporary binding, which is then removed so it is not kept under the old name.
        /// It is copied over only when the new section lacks the key. Example: [Server] Port=5
        /// without [1. Server] Port carries 5 across.
        /// </summary>
        internal static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T value, ConfigDescription description) {
            string previous = Previous(config);
            string destination = Section(section);
            if (destination == section) return config.Bind(section, key, value, description);
            bool wasElsewhere = HasSetting(previous, section, key);
            T retained = value;
            if (wasElsewhere) retained = config.Bind(new ConfigDefinition(section, key), value, null).Value;
            config.Remove(new ConfigDefinition(section, key));
            var entry = config.Bind(destination, key, value, description);
            if (wasElsewhere && !HasSetting(previous, destination, key)) entry.Value = retained;
            return entry;
        }

        internal static void Clear() { _config = null; _previous = null; }

        /// <summary>
        /// Scans the text line by line: blank lines and lines starting with '#' are skipped, a
        /// header must match "[section]" exactly after trimming, and the key is the trimmed text
        /// before the first '='. Null content is treated as empty.
        /// </summary>
        internal static bool HasSetting(string content, string section, string key) {
            bool inSection = false;
            foreach (string raw in (content ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                string line = raw.Trim();
                if (line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal)) inSection = string.Equals(line, "[" + section + "]", StringComparison.Ordinal);
                else if (inSection) {
                    int equals = line.IndexOf('=');
                    if (equals >= 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.Ordinal)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for an exact trimmed "[section]" header line.
        /// </summary>
        internal static bool HasSection(string content, string section) {
            foreach (string raw in (content ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                if (string.Equals(raw.Trim(), "[" + section + "]", StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
