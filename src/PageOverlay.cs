using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlbeRel.ScrubbedTitleScreen
{
    /// <summary>
    /// Owns the backdrop, image page and dimming layers added to the join cover, and the enabled
    /// state of the cover's own graphics while they are hidden.
    /// </summary>
    internal static class ConfirmationPresentation
    {
        private static readonly OptionalPng Background = new OptionalPng("Join background");
        private static readonly OptionalPng Page = new OptionalPng("Image page");
        private static readonly OptionalPng Preview = new OptionalPng("First image page");
        /// <summary>
        /// Maps each vanilla cover graphic to its enabled state at Apply time, so Clear can restore
        /// it exactly.
        /// </summary>
        private static readonly Dictionary<Graphic, bool> Original = new Dictionary<Graphic, bool>();
        private static GameObject _root;
        private static BottomInformation _information;
        private static RawImage _image;
        private static Image _surface;
        private static Image _dimming;
        private static JoinPageNavigation _navigation;
        private static string[] _pages = Array.Empty<string>();
        private static string[] _knownPages = Array.Empty<string>();
        private static string _knownFolder;
        private static int _index;
        private static bool _hasOpening;
        private static TipNavigation _sequence;
        private static string[] _imageKeys = Array.Empty<string>();
        internal static bool HasPages => _pages.Length != 0;
        /// <summary>
        /// With a backdrop, index 0 is the opening page. Without one, the opening page is shown
        /// only when there are no pages at all.
        /// </summary>
        internal static bool OpeningPage => _hasOpening ? _index == 0 : !HasPages;

        internal static bool HasContent()
        {
            // Keep the title screen and the matching read-only membership preview
            // consistent. A failed or cleared optional art source falls back to the
            // ordinary background instead of leaving an unexpected blank layer.
            if (Background.Load(PresentationSettings.BackgroundFile?.Value, false))
            {
                return true;
            }

            // Reached only when no backdrop loaded, so the answer rests on the image folder alone.
            string folder = PresentationSettings.ImagePagesFolder?.Value;
            if (string.IsNullOrWhiteSpace(folder))
            {
                Preview.Clear();
                return false;
            }

            // A page already on screen counts as content, without reading the folder again.
            if (_root && HasPages && _image && _image.texture)
            {
                return true;
            }

            // True once any listed page loads. Otherwise a preview texture kept from an earlier
            // load still counts.
            return ReadPages(folder).Any(path => Preview.Load(path, true)) || Preview.Texture;
        }

        internal static void Apply(GameObject cover)
        {
            // Removes any earlier overlay and restores the cover first, so Original never records
            // this mod's own layers as vanilla.
            Clear();
            // Record only vanilla surfaces so they can be restored later.
            foreach (var graphic in cover.GetComponentsInChildren<Graphic>(true))
                if (!graphic.name.StartsWith("ScrubbedTitleScreen_")) Original[graphic] = graphic.enabled;

            // The backdrop blocks raycasts, so clicks do not reach the vanilla cover beneath it.
            _root = Panel("ScrubbedTitleScreen_Backdrop", cover.transform, Color.clear, true);
            _surface = _root.GetComponent<Image>();
            var imageObject = new GameObject("ScrubbedTitleScreen_JoinImage", typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage))
            { layer = cover.layer };
            imageObject.transform.SetParent(_root.transform, false);
            _image = imageObject.GetComponent<RawImage>();
            _image.raycastTarget = false;
            imageObject.AddComponent<ConfirmationImageLayout>().Configure(_image);
            // Keep legibility below the vanilla cover labels. A covering
            // overlay here would replace the confirmation UI with its
            // configured translucent tint, even while the backdrop is hidden.
            _dimming = Panel("ScrubbedTitleScreen_Readability", _root.transform, Color.clear, false).GetComponent<Image>();
            var navigation = new GameObject("ScrubbedTitleScreen_PageNavigation");
            navigation.transform.SetParent(cover.transform, false);
            _navigation = navigation.AddComponent<JoinPageNavigation>();
            _navigation.Configure();
            // Builds the content and the tips together on first show.
            Refresh(cover, true, true);
        }

        internal static void Refresh(GameObject cover, bool refreshContent, bool refreshTips)
        {
            if (!_root) return;

            if (refreshContent)
            {
                // Captured before the page list changes, so the same picture can be found again at
                // its new position.
                string previousPage = CurrentPagePath();
                bool wasOpening = OpeningPage;
                // Paths may have been redirected since the previous invalidation.
                Background.Load(PresentationSettings.BackgroundFile.Value, false);
                string folder = PresentationSettings.ImagePagesFolder.Value;
                // A transient read/decode failure keeps the previous membership
                // and image path so the cycle neither freezes nor changes order.
                var scanned = ReadPages(folder);
                // An empty folder setting clears pages on purpose. A scan that finds nothing keeps
                // the old list of the same folder instead (ReadPages).
                if (string.IsNullOrWhiteSpace(folder))
                {
                    _pages = Array.Empty<string>();
                    Page.Clear();
                    Preview.Clear();
                }
                else
                    _pages = scanned;
                _hasOpening = Background.Texture;

                // The cycle's shuffled order is stored in a parallel membership key
                // sequence. Position 0 is the backdrop when there is one and has no path.
                int pageNumber = Array.IndexOf(_pages, previousPage);
                // Example: with a backdrop, the page at array slot 2 sits at index 3. An unknown
                // page keeps the opening page or clamps the old index into range.
                _index = pageNumber < 0 ? (wasOpening ? 0 : Mathf.Clamp(_index, 0, PageCount - 1)) : pageNumber + (_hasOpening ? 1 : 0);
                // Manual-only art still needs a reading: prefer the first actual
                // page image over the blank opening panel only when no picture path
                // was confirmed. Any explicit path remains strict.
                if (!_hasOpening && HasPages && previousPage is null)
                {
                    // Picks the first page that loads from exactly its own path.
                    for (int knownIndex = 0; knownIndex < _pages.Length; knownIndex++)
                        if (Page.Load(_pages[knownIndex], true) && Page.IsLoadedFrom(_pages[knownIndex]))
                        {
                            _index = knownIndex;
                            break;
                        }
                }
                // Keys run parallel to display indices. Slot 0 is "" and is overwritten by the
                // first page when there is no backdrop. PageCount is at least 1, so keys[0] always
                // exists.
                var keys = new string[PageCount];
                keys[0] = "";
                Array.Copy(_pages, 0, keys, _hasOpening ? 1 : 0, _pages.Length);
                // The sequence is rebuilt only when its keys or the order setting change, which
                // keeps the shuffled position between repaints.
                if (_sequence is null || !_sequence.Matches(keys, PresentationSettings.ImageOrder.Value))
                {
                    bool hadSequence = _sequence is not null;
                    _sequence = new TipNavigation(keys, PresentationSettings.ImageOrder.Value);
                    // Bind independently shuffled backdrop and page batches to a
                    // deterministic starting entry so the visible picture and its
                    // membership key mean the same thing from the first repaint.
                    int selected = previousPage is not null ? _index :
                        hadSequence && wasOpening && _hasOpening ? 0 :
                        !_hasOpening && PresentationSettings.ImageOrder.Value == TipOrder.InOrder ? _index : -1;
                    if (selected >= 0) _sequence.Select(selected);
                }
                _imageKeys = keys;
                // Index follows the sequence's current key. A missing key falls back to 0.
                _index = Math.Max(0, Array.IndexOf(_imageKeys, _sequence.Current));
            }
            // A page that fails to load shows the preview texture. No pages and no opening page
            // shows nothing.
            ShowBackground(OpeningPage ? Background.Texture : HasPages ? Page.Load(CurrentPagePath(), true) ?? Preview.Texture : null);

            if (refreshTips)
            {
                // The old tips are deactivated before Destroy, because Destroy only takes effect
                // at the end of the frame.
                if (_information) { _information.gameObject.SetActive(false); UnityEngine.Object.Destroy(_information.gameObject); }
                _information = BottomInformation.Create(cover.transform, true);
            }
            if (_information) _information.SetPageVisible(true);
        }

        /// <summary>
        /// Never less than 1, so the index clamp in Refresh has a valid upper bound.
        /// </summary>
        private static int PageCount => Mathf.Max(1, _pages.Length + (_hasOpening ? 1 : 0));
        private static string[] ReadPages(string folder)
        {
            // Clearing the folder also forgets the cached list.
            if (string.IsNullOrWhiteSpace(folder)) return _knownPages = Array.Empty<string>();
            string background = PresentationSettings.BackgroundFile?.Value;
            // Preserve the previous membership when one repaint observes a
            // transient read/decode failure; avoid rescanning between repaints.
            var pages = SplashPages.PathsIn(folder, background);
            // An empty scan returns the last good list of the same folder.
            if (pages.Length != 0 || folder != _knownFolder)
            {
                _knownPages = pages;
                _knownFolder = folder;
            }
            return _knownPages;
        }
        private static string CurrentPagePath()
        {
            // Returns null for the opening page or an index out of range.
            int pageOffset = _index - (_hasOpening ? 1 : 0);
            return pageOffset < 0 || pageOffset >= _pages.Length ? null : _pages[pageOffset];
        }
        internal static void MovePage(int direction)
        {
            if (!ServerPage.Browsing || !HasPages || !_image) return;
            if (_sequence is null || direction == 0) return;
            // Becomes -1 if the returned key is not among the image keys. CurrentPagePath then
            // yields null and nothing is shown.
            _index = Array.IndexOf(_imageKeys, _sequence.Move(direction));
            ShowBackground(OpeningPage ? Background.Texture : Page.Load(CurrentPagePath(), true));
            if (_information) _information.SetPageVisible(true);
        }
        internal static void MoveTip(int direction) { if (ServerPage.Browsing && _information) _information.Advance(direction); }
        private static void ShowBackground(Texture2D texture)
        {
            // The vanilla cover shows through only when there is no picture and the environment
            // backdrop is enabled. Otherwise the surface turns opaque dark grey.
            bool opaque = !texture && PresentationSettings.EnvironmentBackdrop.Value;
            // Graphics that were disabled originally stay disabled.
            foreach (var pair in Original) if (pair.Key) pair.Key.enabled = opaque && pair.Value;
            _surface.color = new Color(.045f, .045f, .05f, opaque ? 0f : 1f);
            _dimming.color = new Color(0f, 0f, 0f, PresentationSettings.Dimming.Value);
            _dimming.enabled = texture;
            _image.texture = texture;
            _image.enabled = texture;
        }
        private static GameObject Panel(string name, Transform parent, Color color, bool blocksInput)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            var rect = go.GetComponent<RectTransform>();
            // Stretches to fill the parent with zero margins.
            rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            var image = go.GetComponent<Image>();
            image.color = color; image.raycastTarget = blocksInput;
            return go;
        }
        internal static void Clear()
        {
            if (_root) { _root.SetActive(false); UnityEngine.Object.Destroy(_root); }
            if (_information) { _information.gameObject.SetActive(false); UnityEngine.Object.Destroy(_information.gameObject); }
            if (_navigation) { _navigation.gameObject.SetActive(false); UnityEngine.Object.Destroy(_navigation.gameObject); }
            _root = null; _information = null; _image = null; _dimming = null; _surface = null; _navigation = null;
            _pages = Array.Empty<string>(); _index = 0; _hasOpening = false; _sequence = null;
            _imageKeys = Array.Empty<string>();
            // Entries whose graphics were destroyed meanwhile are skipped.
            foreach (var pair in Original) if (pair.Key) pair.Key.enabled = pair.Value;
            Original.Clear();
        }
        /// <summary>
        /// Clear keeps the scan cache and loaded textures; Dispose drops them as well.
        /// </summary>
        internal static void Dispose() { Clear(); _knownPages = Array.Empty<string>(); Background.Clear(); Page.Clear(); Preview.Clear(); }
        /// <summary>
        /// Marks the images to be reloaded on their next load, and forgets the last pages found,
        /// so pages deleted since are not kept as if the scan had failed.
        /// </summary>
        internal static void ResetImages() { Background.Invalidate(); Page.Invalidate(); Preview.Invalidate(); _knownPages = Array.Empty<string>(); }
    }

    // Fits the configured PNG inside the existing artwork panel.
    internal sealed class ConfirmationImageLayout : MonoBehaviour
    {
        private RawImage _image;
        internal void Configure(RawImage image) { _image = image; LateUpdate(); }
        private void LateUpdate()
        {
            // Runs every frame, so it follows container resizes and texture swaps.
            if (!_image || !_image.texture || transform.parent is not RectTransform container) return;
            var (width, height, u, v, uWidth, uHeight) = PresentationMath.Fit(container.rect.width, container.rect.height, _image.texture.width, _image.texture.height, PresentationSettings.Fit.Value);
            var rect = (RectTransform)transform;
            // Centred anchors let sizeDelta be the absolute size.
            rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(.5f, .5f);
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = new Vector2(width, height);
            _image.uvRect = new Rect(u, v, uWidth, uHeight);
        }
    }
}
