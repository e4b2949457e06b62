// Stand-in for the Unity engine: canvases, canvas groups and the screen-point helpers.
namespace UnityEngine
{
    /// <summary>
    /// Only the overlay mode exists here, while Unity also has ScreenSpaceCamera and WorldSpace.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Camera : Behaviour { }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform walk = transform.parent; walk != null; walk = walk.parent)
                {
                    Canvas canvas = walk.GetComponent<Canvas>();
                    if (canvas) root = canvas;
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Alpha multiplies into what is drawn below it; raycasts pass only when it blocks them.</summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cull;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the point is mapped straight into the rectangle's space, which
        /// Unity does only for overlay canvases with no camera.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.WorldToLocal(screenPoint);
            return !float.IsNaN(localPoint.x) && !float.IsInfinity(localPoint.x) &&
                   !float.IsNaN(localPoint.y) && !float.IsInfinity(localPoint.y);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            RectangleContainsScreenPoint(rect, screenPoint, cam, Vector4.zero);

        /// <summary>The padding is left, bottom, right, top; positive values shrink the rectangle.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 offset)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            Rect area = rect.rect;
            return local.x >= area.xMin + offset.x && local.y >= area.yMin + offset.y &&
                   local.x <= area.xMax - offset.z && local.y <= area.yMax - offset.w;
        }
    }
}
