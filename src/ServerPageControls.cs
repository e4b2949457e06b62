/*
 * Turns the game's popup into a server page and puts it back afterwards. ServerPageControls.Apply
 * reads the popup's private controls, saves each value it changes, then relabels, hides, moves or
 * scales them. It can also attach PNG artwork that stands in for the join button. Restore undoes
 * those changes from the saved fields and RectState snapshots, and Apply calls it first so
 * repeated calls never stack changes. The other types support the page: address parsing, a soft
 * dark backing mesh, numbered image pages with wrap-around indices, and input and timer driven
 * cycling of tips and pages.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    /// <summary>
    /// All state is static, so only one popup is altered at a time; every field written by Apply
    /// has a matching step in Restore.
    /// </summary>
    internal static class ServerPageControls
    {
        /// <summary>
        /// Loaders for the normal and hover join artwork, shared across Apply calls; Dispose clears
        /// them.
        /// </summary>
        static readonly OptionalPng Normal = new OptionalPng("Join image");
        static readonly OptionalPng Hover = new OptionalPng("Join hover image");
        /// <summary>
        /// Each graphic that Apply disabled, mapped to its enabled flag before that; Restore writes
        /// those flags back and then empties the map.
        /// </summary>
        static readonly Dictionary<Graphic, bool> Graphics = new Dictionary<Graphic, bool>();
        static Button _join;
        static TMPro.TMP_Text _backLabel, _joinLabel, _body, _header;
        static string _backText, _joinText;
        static bool _interactable, _joinActive, _bodyActive, _headerActive;
        static bool _imageButton;
        static Graphic _target;
        static Selectable.Transition _transition;
        /// <summary>
        /// Layout snapshots taken before an element is moved or scaled; null means that element was
        /// left in place.
        /// </summary>
        static RectState _panel, _button, _backButton;
        static GameObject _image;
        static GameObject _hiddenPanel;
        static PageButtonFocus _joinFocus, _backFocus;

        internal static void Apply(UnifiedPopup popup, GameObject cover, bool forceReloadAudio = false)
        {
            // The current selection and keyboard mode are read before Restore destroys the old
            // focus components, so the new ones can carry them over; both are only read when a
            // previous Apply left _join set.
            var selection = (_join && UnityEngine.EventSystems.EventSystem.current) ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject : null;
            var keyboard = (_joinFocus && _joinFocus.KeyboardActive) ||
                (_backFocus && _backFocus.KeyboardActive);
            // Undoes the previous Apply but keeps the artwork object for reuse; if it sat inside
            // the join button, it is first lifted out.
            Restore(keepArtwork: true);
            var join = Read<Button>(popup, "buttonRight");
            var back = Read<Button>(popup, "buttonLeft");
            var body = Read<TMPro.TMP_Text>(popup, "bodyText");
            var header = Read<TMPro.TMP_Text>(popup, "headerText");
            // If any control cannot be read, the artwork is dropped and the popup keeps the game's
            // own layout.
            if (!join || !back || !body || !header) { ClearArtwork(); return; }
            _join = join; _body = body; _header = header;
            _backLabel = back.GetComponentInChildren<TMPro.TMP_Text>(true);
            _joinLabel = _join.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (_backLabel)
            {
                _backText = _backLabel.text;
                _backLabel.text = ServerPage.ReturnToSplash ? "Back to page" : "Back";
            }
            if (_joinLabel)
            {
                _joinText = _joinLabel.text;
                _joinLabel.text = ServerPage.ContinueLabel;
            }
            // Original interactable and active states are saved before being overwritten, for
            // Restore.
            _interactable = _join.interactable; _joinActive = _join.gameObject.activeSelf;
            _join.interactable = ServerPage.CanJoin;
            _join.gameObject.SetActive(ServerPage.HasServer);
            // Fresh focus components are added on every Apply; Restore destroys them again.
            _joinFocus = join.gameObject.AddComponent<PageButtonFocus>();
            _backFocus = back.gameObject.AddComponent<PageButtonFocus>();
            _joinFocus.Configure(join, keyboard);
            _backFocus.Configure(back, keyboard);
            // Back gets focus if it had it before or if join cannot be clicked; for example, with
            // CanJoin false the join button is non-interactable, so back is selected.
            if (selection == back.gameObject || !_join.interactable) back.Select();
            else _join.Select();
            _bodyActive = _body.gameObject.activeSelf;
            _headerActive = _header.gameObject.activeSelf;
            // On the splash stage both texts are hidden. Otherwise the body follows the
            // ShowMessage setting and the header keeps its earlier state.
            var splash = ServerPage.Stage == ServerPageStage.Splash;
            _body.gameObject.SetActive(!splash && PresentationSettings.ShowMessage.Value);
            _header.gameObject.SetActive(!splash && _headerActive);
            // Walks up from the header to the first ancestor that contains the body and both
            // buttons, and hides that panel's other graphics.
            if (splash && cover)
            {
                for (var walk = header.transform.parent; walk; walk = walk.parent)
                    if (walk is RectTransform panel &&
                        body.transform.IsChildOf(panel) &&
                        back.transform.IsChildOf(panel) &&
                        join.transform.IsChildOf(panel))
                    {
                        _hiddenPanel = panel.gameObject;
                        HideCenterGraphics(panel, cover.transform,
                            back.transform, join.transform);
                        break;
                    }
                // Snapshots are taken before PlaceFooter reparents the buttons: back goes
                // bottom-left at x 40, join bottom-right at x -40.
                _backButton = new RectState(back.transform as RectTransform);
                _button = new RectState(_join.transform as RectTransform);
                PlaceFooter(back.transform as RectTransform, cover.transform.parent,
                    ScreenAnchor.BottomLeft, 40f);
                PlaceFooter(_join.transform as RectTransform, cover.transform.parent,
                    ScreenAnchor.BottomRight, -40f);
            }
            RectTransform panelRect = null;
            // Outside splash the same ancestor search runs (on splash it starts at null and is
            // skipped). It stops without moving anything if that ancestor is or contains the
            // cover, so the cover is never scaled with the controls.
            for (var walk = splash ? null : header.transform.parent; walk; walk = walk.parent)
            {
                if (!(walk is RectTransform rect) || !_body.transform.IsChildOf(rect) ||
                    !back.transform.IsChildOf(rect) || !_join.transform.IsChildOf(rect)) continue;
                if (cover && (cover.transform == walk || cover.transform.IsChildOf(walk))) break;
                _panel = new RectState(rect);
                panelRect = rect;
                PlacePanel(rect);
                break;
            }
            // Artwork needs image appearance, a joinable server and a cover; otherwise any earlier
            // artwork is removed.
            if (PresentationSettings.ButtonAppearance.Value == JoinButtonAppearance.Text ||
                !ServerPage.CanJoin || !cover) { ClearArtwork(); return; }
            var path = PresentationSettings.ButtonAppearance.Value == JoinButtonAppearance.TitleImage ?
                Plugin.ImageFile : PresentationSettings.JoinButtonFile.Value;
            // Without the normal image there is no artwork, so a missing file drops the one loaded
            // before. The hover image is optional and is looked up from a path derived from the
            // same file.
            var image = Normal.Load(path, false);
            if (!image) { ClearArtwork(); return; }
            var hover = Hover.Load(TitleImageRollover.CompanionPath(path), false);
            var rectTransform = _join.transform as RectTransform;
            if (!rectTransform) { ClearArtwork(); return; }
            // Created once and reused. It starts inactive, so its components are configured before
            // it first becomes active at the end of Apply.
            if (!_image)
            {
                _image = new GameObject("ScrubbedTitleScreen_JoinButtonImage",
                    typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage));
                _image.SetActive(false);
                _image.layer = _join.gameObject.layer;
                _image.AddComponent<TitleImageRollover>();
                _image.AddComponent<ImageButtonGuard>();
                _image.AddComponent<JoinButtonImageLayout>();
                _image.AddComponent<TitleHoverSound>();
                _image.AddComponent<ArtworkFeedback>();
            }
            var imageRect = (RectTransform)_image.transform;
            var raw = _image.GetComponent<RawImage>();
            raw.raycastTarget = true;
            // On splash the join button itself becomes the artwork: its own graphics are disabled
            // and recorded, it moves above the cover, the image fills it, and the raw image
            // becomes its target graphic with no transition.
            if (splash)
            {
                // The footer step may already have taken this snapshot; keeping that one preserves
                // the layout from before any move.
                if (_button == null) _button = new RectState(rectTransform);
                _imageButton = true;
                _target = _join.targetGraphic; _transition = _join.transition;
                foreach (var graphic in _join.GetComponentsInChildren<Graphic>(true))
                {
                    Graphics[graphic] = graphic.enabled;
                    graphic.enabled = false;
                }
                rectTransform.SetParent(cover.transform.parent, false);
                rectTransform.SetAsLastSibling();
                rectTransform.localScale = Vector3.one;
                _image.transform.SetParent(rectTransform, false);
                imageRect.anchorMin = Vector2.zero;
                imageRect.anchorMax = Vector2.one;
                imageRect.offsetMin = imageRect.offsetMax = Vector2.zero;
                _join.targetGraphic = raw; _join.transition = Selectable.Transition.None;
            }
            else
            {
                // Outside splash the image sits just above the cover as a sibling, and the
                // controls panel is moved last so it draws over the image.
                _image.transform.SetParent(cover.transform.parent, false);
                _image.transform.SetSiblingIndex(cover.transform.GetSiblingIndex() + 1);
                imageRect.localScale = Vector3.one;
                panelRect?.SetAsLastSibling();
            }
            _image.GetComponent<TitleImageRollover>().Configure(raw, image, hover);
            _image.GetComponent<ImageButtonGuard>().Configure(popup.transform, _join,
                image, 0f);
            _image.GetComponent<ArtworkFeedback>().Configure(_join,
                _image.GetComponent<TitleImageRollover>(), false);
            // Layout sizes the join button on splash and the image itself otherwise.
            _image.GetComponent<JoinButtonImageLayout>().Configure(
                splash ? rectTransform : imageRect, image);
            _image.GetComponent<TitleHoverSound>().Configure(forceReloadAudio, true);
            _image.SetActive(true);
        }

        /// <summary>
        /// Skips graphics whose names carry this code's prefix, such as the join artwork, and
        /// anything under the cover or either button.
        /// </summary>
        static void HideCenterGraphics(Transform panel, Transform cover, Transform back, Transform join)
        {
            foreach (var graphic in panel.GetComponentsInChildren<Graphic>(true))
            {
                if (graphic.name.StartsWith("ScrubbedTitleScreen_") ||
                    graphic.transform.IsChildOf(cover) || graphic.transform.IsChildOf(back) ||
                    graphic.transform.IsChildOf(join)) continue;
                Graphics[graphic] = graphic.enabled;
                graphic.enabled = false;
            }
        }

        /// <summary>
        /// Falls back to 220 by 40 when the rect has no size yet. Anchor, pivot and min/max all sit
        /// at one corner, so the offset (x, 40) is measured from that corner of the parent.
        /// </summary>
        static void PlaceFooter(RectTransform rect, Transform parent, ScreenAnchor placement, float x)
        {
            var size = rect.rect.size;
            if (size.x <= 0f) size.x = 220f;
            if (size.y <= 0f) size.y = 40f;
            rect.SetParent(parent, false);
            rect.SetAsLastSibling();
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;
            var anchor = UiPlacement.Anchor(placement);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            rect.sizeDelta = size;
            if (parent is RectTransform bounds)
                rect.anchoredPosition = UiPlacement.Bounded(bounds.rect.size, size, anchor,
                    new Vector2(x, 40f));
        }

        /// <summary>
        /// Scale multiplies the current local scale; Restore resets the panel from its snapshot
        /// first, so a second Apply does not compound it. With Center anchor and zero offsets the
        /// game's position is kept and only scaled.
        /// </summary>
        static void PlacePanel(RectTransform rect)
        {
            var scale = PresentationSettings.ControlsScale.Value;
            rect.localScale *= scale;
            if (PresentationSettings.ControlsAnchor.Value == ScreenAnchor.Center &&
                PresentationSettings.ControlsX.Value == 0f &&
                PresentationSettings.ControlsY.Value == 0f) return;
            if (!(rect.parent is RectTransform bounds)) return;
            var size = rect.rect.size;
            var anchor = UiPlacement.Anchor(PresentationSettings.ControlsAnchor.Value);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            rect.sizeDelta = size;
            // sizeDelta stays unscaled, but the visible size is size times scale, so the scaled
            // size is passed for placement.
            rect.anchoredPosition = UiPlacement.Bounded(bounds.rect.size, size * scale, anchor,
                new Vector2(PresentationSettings.ControlsX.Value, PresentationSettings.ControlsY.Value));
        }

        /// <summary>
        /// Each step checks its field first, so Restore can run when Apply never did. The artwork
        /// is lifted out of the join button before the button snapshot is restored; otherwise it
        /// would travel back into the popup with the button.
        /// </summary>
        internal static void Restore(bool keepArtwork = false)
        {
            if (_joinFocus)
            {
                _joinFocus.Restore();
                UnityEngine.Object.Destroy(_joinFocus);
            }
            if (_backFocus)
            {
                _backFocus.Restore();
                UnityEngine.Object.Destroy(_backFocus);
            }
            _backFocus = null;
            _joinFocus = null;
            if (keepArtwork && _image && _join && _image.transform.IsChildOf(_join.transform))
            {
                _image.transform.SetParent(_join.transform.parent, false);
                // Sends a pointer exit so the button drops any hover state it held while it was
                // the artwork.
                _join.OnPointerExit(null);
            }
            if (!keepArtwork) ClearArtwork();
            // Captured before the flag is cleared, because the join block below needs it.
            var wasImage = _imageButton;
            _imageButton = false;
            _button?.Restore(); _backButton?.Restore();
            _button = null;
            _backButton = null;
            foreach (var graphic in Graphics)
                if (graphic.Key) graphic.Key.enabled = graphic.Value;
            Graphics.Clear();
            if (_join)
            {
                _join.interactable = _interactable;
                _join.gameObject.SetActive(_joinActive);
                if (wasImage)
                {
                    _join.targetGraphic = _target;
                    _join.transition = _transition;
                }
            }
            if (_backLabel) _backLabel.text = _backText;
            if (_joinLabel) _joinLabel.text = _joinText;
            if (_body) _body.gameObject.SetActive(_bodyActive);
            if (_header) _header.gameObject.SetActive(_headerActive);
            _hiddenPanel = null;
            // The panel is restored after the controls inside it, undoing its scale and placement.
            _panel?.Restore(); _panel = null;
            _join = null;
            _backLabel = null; _joinLabel = null; _header = null; _body = null; _target = null;
        }

        static void ClearArtwork()
        {
            // Destroy takes effect at the end of the frame, so deactivating first hides the
            // artwork at once.
            if (_image) { _image.SetActive(false); UnityEngine.Object.Destroy(_image); }
            _image = null;
        }

        /// <summary>
        /// Full teardown: undoes Apply, drops the artwork and clears both image loaders.
        /// </summary>
        internal static void Dispose()
        {
            Restore();
            Normal.Clear();
            Hover.Clear();
        }

        // The popup's controls are private fields of the game's popup, read by name.
        static T Read<T>(UnifiedPopup popup, string field) where T : class =>
            HarmonyLib.AccessTools.Field(typeof(UnifiedPopup), field)?.GetValue(popup) as T;

        internal static void ResetImages()
        {
            Normal.Invalidate(); Hover.Invalidate();
        }

        /// <summary>
        /// Only reconfigures the hover sound on existing artwork; with no artwork it does nothing.
        /// </summary>
        internal static void RefreshAudio(bool forceReload = false)
        {
            if (_image)
                _image.GetComponent<TitleHoverSound>().Configure(forceReload, true);
        }
    }

    /// <summary>
    /// Snapshot of a RectTransform's parent, sibling index, anchors, pivot, sizeDelta, 3D anchored
    /// position, scale and rotation. Restore sets the parent first, without keeping the world
    /// position, so the local values and sibling index written after it apply within that parent. A
    /// destroyed rect makes Restore do nothing.
    /// </summary>
    internal sealed class RectState
    {
        readonly RectTransform _rect;
        readonly Transform _parent;
        readonly int _sibling;
        readonly Vector2 _min, _max, _pivot, _size;
        readonly Vector3 _position, _scale;
        readonly Quaternion _rotation;
        internal RectState(RectTransform rect)
        {
            _rect = rect; _parent = rect.parent; _sibling = rect.GetSiblingIndex();
            _min = rect.anchorMin; _max = rect.anchorMax; _pivot = rect.pivot;
            _size = rect.sizeDelta; _position = rect.anchoredPosition3D;
            _scale = rect.localScale; _rotation = rect.localRotation;
        }
        internal void Restore()
        {
            if (!_rect) return;
            _rect.SetParent(_parent, false); _rect.SetSiblingIndex(_sibling);
            _rect.anchorMin = _min; _rect.anchorMax = _max; _rect.pivot = _pivot;
            _rect.sizeDelta = _size; _rect.anchoredPosition3D = _position;
            _rect.localScale = _scale; _rect.localRotation = _rotation;
        }
    }
    /// <summary>
    /// Reapplies anchor, size and position from the settings on every LateUpdate, so setting
    /// changes and parent resizes show at once. Configure runs it once immediately, so the first
    /// frame is already laid out. Size is the texture's pixel size times the scale FitScale
    /// returns: a 400 by 100 texture at scale 0.5 becomes 200 by 50.
    /// </summary>
    internal sealed class JoinButtonImageLayout : MonoBehaviour
    {
        RectTransform _button;
        Texture _texture;

        internal void Configure(RectTransform button, Texture texture)
        {
            _button = button; _texture = texture;
            LateUpdate();
        }

        void LateUpdate()
        {
            if (!_button || !_texture || !(_button.parent is RectTransform bounds)) return;
            var anchor = UiPlacement.Anchor(PresentationSettings.ImageAnchor.Value);
            _button.anchorMin = _button.anchorMax = _button.pivot = anchor;
            var scale = PresentationSettings.ImageScale.Value;
            scale = ArtworkFeedback.FitScale(scale, bounds.rect.size,
                new Vector2(_texture.width, _texture.height));
            _button.sizeDelta = new Vector2(_texture.width * scale, _texture.height * scale);
            _button.anchoredPosition = new Vector2(PresentationSettings.ImageX.Value, PresentationSettings.ImageY.Value);
        }
    }
    internal sealed class ServerTarget
    {
        internal string Name { get; }
        internal string Host { get; }
        internal ushort Port { get; }
        internal string Password { get; }
        /// <summary>
        /// Hosts containing a colon are bracketed so the port separator stays unambiguous: host ::1
        /// on port 2456 gives [::1]:2456.
        /// </summary>
        internal string Endpoint => (Host.Contains(":") ? "[" + Host + "]" : Host) + ":" + Port;

        ServerTarget(string name, string host, ushort port, string password)
        {
            // A blank name falls back to the host.
            Name = string.IsNullOrWhiteSpace(name) ? host : name.Trim();
            Host = host; Port = port; Password = password ?? "";
        }

        /// <summary>
        /// Rejects empty input, path, user, query and fragment characters, whitespace and control
        /// characters. It then parses the value as a tcp URI and rejects port 0, any path, unknown
        /// host types and a trailing colon, which the URI parser would otherwise accept as no port.
        /// </summary>
        internal static bool TryCreate(string name, string address, string password, out ServerTarget target)
        {
            target = null;
            var value = (address ?? "").Trim();
            if (value.Length == 0 || value.IndexOfAny(new[] { '/', '\\', '@', '?', '#' }) >= 0)
                return false;
            foreach (var character in value)
                if (char.IsWhiteSpace(character) || char.IsControl(character)) return false;
            if (!Uri.TryCreate("tcp://" + value, UriKind.Absolute, out var uri) ||
                uri.Port == 0 || uri.Port > 65535 || uri.AbsolutePath != "/" ||
                uri.HostNameType == UriHostNameType.Unknown || value.EndsWith(":")) return false;
            // Brackets are stripped from IPv6 hosts, and IP literals are rewritten in IPAddress's
            // text form.
            var host = uri.Host.Trim('[', ']');
            if (System.Net.IPAddress.TryParse(host, out var ip)) host = ip.ToString();
            // The tcp scheme has no default port, so Uri reports -1 when none is given; that case
            // becomes 2456. So host:2457 keeps 2457, and host alone gets 2456.
            var port = uri.Port < 0 ? (ushort)2456 : (ushort)uri.Port;
            target = new ServerTarget(name, host, port, password);
            return true;
        }
    }
    /// <summary>
    /// A black shape whose alpha comes from the darkness setting, with an optional faded edge built
    /// as rings.
    /// </summary>
    internal sealed class SoftTipBacking : MaskableGraphic
    {
        float _softness;

        internal void Configure(float softness, float darkness)
        {
            // Only a change in softness rebuilds the mesh here; assigning the color dirties the
            // graphic itself when the color changes.
            if (_softness != softness) { _softness = softness; SetVerticesDirty(); }
            color = new Color(0f, 0f, 0f, TipBackingGeometry.Opacity(darkness, PresentationSettings.LinearColorSpace));
        }

        /// <summary>
        /// Vertex 0 is the center, and ring r occupies vertices 1 + r*segments onward. Ring 0 is a
        /// fan from the center, and each later ring joins the one before with two triangles per
        /// segment. With no fade only ring 0 is built, giving a hard edge. For example, 2 fade
        /// steps give 1 + 3*segments vertices.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vertices)
        {
            vertices.Clear();
            var rect = rectTransform.rect;
            if (!TipBackingGeometry.HasContent(rect.size) || color.a <= 0f) return;
            var fade = TipBackingGeometry.Softness(rect.size, _softness);
            const int segments = TipBackingGeometry.ContourPoints;
            var rings = fade > 0f ? TipBackingGeometry.FadeSteps : 0;
            vertices.AddVert(new Vector3(rect.center.x, rect.center.y), color, Vector2.zero);
            for (var ring = 0; ring <= rings; ring++)
            {
                // Runs from 0 at the first ring to 1 at the outermost, driving both that ring's
                // alpha and its inset, which grows up to the full fade width.
                var normalized = rings == 0 ? 0f : (float)ring / rings;
                var edge = new Color(color.r, color.g, color.b,
                    color.a * TipBackingGeometry.Alpha(normalized));
                var start = 1 + ring * segments;
                for (var i = 0; i < segments; i++)
                {
                    var point = TipBackingGeometry.Point(rect.size, fade,
                        fade * normalized, i);
                    vertices.AddVert(new Vector3(rect.center.x + point.x,
                        rect.center.y + point.y), edge, Vector2.zero);
                    var next = (i + 1) % segments;
                    if (ring == 0) vertices.AddTriangle(0, start + next, start + i);
                    else
                    {
                        var previous = start - segments;
                        vertices.AddTriangle(previous + i, previous + next, start + i);
                        vertices.AddTriangle(previous + next, start + next, start + i);
                    }
                }
            }
        }
    }

    internal static class SplashPages
    {
        static string _warning;
        /// <summary>
        /// Resolves the folder against the BepInEx config path when relative. It returns .png
        /// files, matched case-insensitively, whose names are non-negative integers, excluding the
        /// opening image. Files are sorted by number, with ordinal path order breaking ties: 1.png,
        /// 01.png, 10.png and 2.png come out as 01, 1, 2, 10.
        /// </summary>
        internal static string[] PathsIn(string configured, string opening)
        {
            if (string.IsNullOrWhiteSpace(configured)) return Array.Empty<string>();
            try
            {
                configured = Resolve(configured);
                if (!Directory.Exists(configured)) return Array.Empty<string>();
                var first = string.IsNullOrWhiteSpace(opening) ? "" : Resolve(opening);
                var paths = Directory.GetFiles(configured)
                    .Where(path => string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase) &&
                        int.TryParse(Path.GetFileNameWithoutExtension(path), out var number) && number >= 0 &&
                        !string.Equals(path, first, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(path => int.Parse(Path.GetFileNameWithoutExtension(path)))
                    .ThenBy(path => path, StringComparer.Ordinal).ToArray();
                _warning = null;
                return paths;
            }
            catch (Exception exception)
            {
                var message = "Image pages folder could not load: " + exception.Message;
                // Each distinct error is logged once; a later success clears the memory, so the
                // same error is logged again if it comes back.
                if (message != _warning) { Plugin.Warn(message); _warning = message; }
                return Array.Empty<string>();
            }
        }

        static string Resolve(string path) => Path.GetFullPath(Path.IsPathRooted(path.Trim()) ?
            path.Trim() : Path.Combine(Paths.ConfigPath, path.Trim()));

        /// <summary>
        /// Steps one place with wrap-around; a direction of 0 counts as forward, and an empty list
        /// gives 0. For example, index 0, count 3, direction -1 gives ((-1 % 3) + 3) % 3 = 2.
        /// </summary>
        internal static int Move(int index, int count, int direction)
        {
            return count <= 0 ? 0 : ((index + (direction < 0 ? -1 : 1)) % count + count) % count;
        }
    }

    /// <summary>
    /// Cycles tips and image pages while the server page is being browsed.
    /// </summary>
    internal sealed class JoinPageNavigation : MonoBehaviour
    {
        readonly List<UnityEngine.EventSystems.RaycastResult> _hits = new List<UnityEngine.EventSystems.RaycastResult>();
        readonly CycleTimer _tipTimer = new CycleTimer();
        readonly CycleTimer _imageTimer = new CycleTimer();
        int _createdFrame;
        internal void Configure() { _createdFrame = Time.frameCount; }
        void LateUpdate()
        {
            // Skips the frame the component was set up on and any frame with text entry active, so
            // input aimed elsewhere does not move tips or pages.
            if (!ServerPage.Browsing || Time.frameCount == _createdFrame || MenuInputs.TextEntryActive())
                return;
            // The hit list is reused each frame and filled by TipInput while it finds the
            // direction.
            var direction = TipInput.Direction(_hits);
            var allowTips = direction != 0 && PresentationSettings.ClickCyclesTips.Value;
            var allowImages = direction != 0 && PresentationSettings.ClickCyclesImages.Value;
            if (allowTips) ConfirmationPresentation.MoveTip(direction);
            if (allowImages) ConfirmationPresentation.MovePage(direction);
            // Each timer also receives whether a manual move happened this frame. The tip interval
            // depends on whether the page was opened from the pause menu.
            if (_tipTimer.Tick(Time.unscaledDeltaTime,
                    PresentationSettings.PageTips(ServerPage.FromPauseMenu).Interval.Value, true, allowTips))
                ConfirmationPresentation.MoveTip(1);
            if (_imageTimer.Tick(Time.unscaledDeltaTime,
                    PresentationSettings.ImageInterval.Value, true, allowImages))
                ConfirmationPresentation.MovePage(1);
        }
    }
}
