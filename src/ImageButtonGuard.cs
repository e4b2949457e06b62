/*
 * Raycast filter for a RawImage button that accepts a hit only over visible artwork and yields to
 * any other active control under the pointer. Configure stores the scope, owner, texture and extra
 * allowance, and IsRaycastLocationValid reads them on every UI raycast.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class ImageButtonGuard : MonoBehaviour, ICanvasRaycastFilter
    {
        private Transform _scope;
        private Selectable _owner;
        private Texture2D _normal;
        private ArtworkHitMask _mask;
        private float _extra;

        internal void Configure(Transform scope, Selectable owner, Texture2D normal = null, float extra = 0f)
        {
            _scope = scope;
            _owner = owner;
            // NaN becomes 0 and other values are clamped to 0..100 units.
            _extra = float.IsNaN(extra) ? 0f : Mathf.Clamp(extra, 0f, 100f);
            if (_extra > 0f && normal)
            {
                // The hit mask is rebuilt only for a new texture; a zero allowance or a missing
                // texture drops it.
                if (normal != _normal || _mask is null) _mask = new ArtworkHitMask(normal);
            }
            else
                _mask = null;
            _normal = normal;
            var image = gameObject.GetComponent<RawImage>();
            // Apply every consumer's independent allowance instead of sharing a
            // generic imagePadding value. Artwork visibility remains a separate mask.
            if (image) image.raycastPadding = new Vector4(-_extra, -_extra, -_extra, -_extra);
        }

        public bool IsRaycastLocationValid(Vector2 point, Camera eventCamera)
        {
            if (_normal && gameObject.transform is RectTransform picture &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(picture, point, eventCamera, out var local))
            {
                var rect = picture.rect;
                // A zero-sized rect is rejected before u and v divide by its width and height.
                if (rect.width <= 0f || rect.height <= 0f || local.x < rect.xMin - _extra || local.x > rect.xMax + _extra ||
                    local.y < rect.yMin - _extra || local.y > rect.yMax + _extra) return false;
                // Inside the margin u or v falls outside 0..1, so only the hit mask can accept
                // such a point.
                float u = (local.x - rect.xMin) / rect.width, v = (local.y - rect.yMin) / rect.height;
                bool visible = false;
                // Samples a 3x3 grid spaced 4 local units apart; for a rect 200 wide, that step is
                // 0.02 in u.
                if (u >= 0f && u <= 1f && v >= 0f && v <= 1f)
                    for (int row = -1; row <= 1 && !visible; row++)
                        for (int column = -1; column <= 1 && !visible; column++)
                            visible = _normal.GetPixelBilinear(Mathf.Clamp01(u + column * 4f / rect.width), Mathf.Clamp01(v + row * 4f / rect.height)).a >= .05f;
                // Radii are in texture coordinates: an allowance of 6 on a rect 200 wide gives
                // (4+6)/200 = 0.05.
                float radius = (4f + _extra) / rect.width, verticalRadius = (4f + _extra) / rect.height;
                if (!visible && _mask is not null) visible = _mask.Contains(u, v, radius, verticalRadius);
                if (!visible) return false;
            }
            // Without a scope or owner, the artwork test alone decides.
            if (!_scope || !_owner) return true;
            // Any other active visible target must win at overlaps, including a
            // configured title text drawn behind its already-active Start button.
            foreach (var graphic in _scope.GetComponentsInChildren<Graphic>(false))
            {
                // Skips disabled, non-target, culled and negative-depth graphics, and any graphic
                // under a guarded image, including this one.
                if (!graphic.enabled || !graphic.raycastTarget || graphic.depth < 0 || graphic.canvasRenderer.cull ||
                    graphic.GetComponentInParent<ImageButtonGuard>() != null) continue;
                var target = graphic.GetComponentInParent<Selectable>();
                if (!target || target == _owner || !target.IsActive()) continue;
                var canvas = graphic.canvas;
                var camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                // Match Graphic.Raycast's normal guard: the Graphic's own forced
                // padding is part of its visible collider.
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, point, camera, graphic.raycastPadding)) continue;
                if (graphic.Raycast(point, camera)) return false;
            }
            return true;
        }
    }
}
