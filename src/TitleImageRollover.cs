/*
 * Swaps a raw image between a normal and a hover texture while the pointer is over it or it has
 * focus. The normal texture is used when no hover texture is set.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class TitleImageRollover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private RawImage _image;
        private Texture _normal;
        private Texture _hover;
        private bool _pointerInside;
        private bool _focused;

        internal bool Highlighted => _pointerInside || _focused;

        internal void SetFocused(bool focused)
        {
            _focused = focused;
            Apply();
        }

        /// <summary>
        /// The hover texture sits beside the image with _Hover added to its name; for example
        /// Art/Title.jpg gives Title_Hover.png in Art.
        /// </summary>
        internal static string CompanionPath(string imagePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(imagePath) ?? string.Empty,
                Path.GetFileNameWithoutExtension(imagePath) + "_Hover.png");
        }

        internal void Configure(RawImage image, Texture normal, Texture hover)
        {
            _image = image;
            _normal = normal;
            _hover = hover;
            Apply();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _pointerInside = true;
            Apply();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _pointerInside = false;
            Apply();
        }

        /// <summary>
        /// Disabling clears both flags, so the image does not come back highlighted.
        /// </summary>
        private void OnDisable()
        {
            _pointerInside = false;
            _focused = false;
            Apply();
        }

        private void Apply()
        {
            if (_image != null)
            {
                _image.texture = Highlighted && _hover != null ? _hover : _normal;
            }
        }
    }
}
