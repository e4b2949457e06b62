// Stand-in for the Unity engine: Unity UI (graphics, selectables, buttons, navigation, layout) and UnityEvent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    /// <summary>Listeners added at run time; a clone made by Instantiate starts without them.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in m_Calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<int> m_Indices = new List<int>();
        public int currentVertCount => m_Positions.Count;
        internal int TriangleCount => m_Indices.Count / 3;
        public void Clear() { m_Positions.Clear(); m_Indices.Clear(); }
        /// <summary>
        /// Only the position is kept; the colour and uv0 are dropped, which Unity's VertexHelper
        /// stores with each vertex.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => m_Positions.Add(position);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }

    /// <summary>
    /// Something drawn on a canvas. Its depth is its place in the draw order, -1 when it is not drawn;
    /// its mesh is rebuilt from OnPopulateMesh at the end of a frame in which its vertices went dirty.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;
        public Vector4 raycastPadding;
        [NonSerialized] private bool m_VerticesDirty = true;
        [NonSerialized] internal int m_Triangles;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } }
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => (RectTransform)transform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public int depth => ScreenDescription.DepthOf(this);

        public Canvas canvas
        {
            get
            {
                for (Transform walk = transform; walk != null; walk = walk.parent)
                {
                    Canvas found = walk.GetComponent<Canvas>();
                    if (found) return found;
                }
                return null;
            }
        }

        public virtual void SetVerticesDirty() => m_VerticesDirty = true;
        /// <summary>
        /// Marks only the vertices dirty, where Unity also marks layout and material dirty.
        /// </summary>
        public virtual void SetAllDirty() => SetVerticesDirty();
        protected override void OnEnable() => SetAllDirty();

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect area = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(area.xMin, area.yMin), color, Vector2.zero);
            vh.AddVert(new Vector3(area.xMin, area.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(area.xMax, area.yMax), color, Vector2.zero);
            vh.AddVert(new Vector3(area.xMax, area.yMin), color, Vector2.zero);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>Asks every raycast filter on this object and its parents, as Unity does.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (Transform walk = transform; walk != null; walk = walk.parent)
            {
                foreach (Component component in walk.gameObject.m_Components.ToArray())
                {
                    if (component.m_Destroyed || !(component is ICanvasRaycastFilter filter)) continue;
                    if (component is Behaviour behaviour && !behaviour.enabled) continue;
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
            }
            return true;
        }

        internal static void RebuildDirty()
        {
            foreach (Graphic graphic in Engine.Objects.OfType<Graphic>().ToArray())
            {
                if (graphic.m_Destroyed || !graphic.m_VerticesDirty || !graphic.isActiveAndEnabled) continue;
                graphic.m_VerticesDirty = false;
                var vertices = new VertexHelper();
                try
                {
                    graphic.OnPopulateMesh(vertices);
                }
                catch (Exception exception)
                {
                    Engine.Report(exception, graphic, "OnPopulateMesh");
                }
                graphic.m_Triangles = vertices.TriangleCount;
            }
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetVerticesDirty(); } }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { m_Texture = value; SetVerticesDirty(); } }
        public Rect uvRect { get => m_UVRect; set { m_UVRect = value; SetVerticesDirty(); } }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, selectedColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f)
        };
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, selectedSprite;
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string selectedTrigger = "Selected";
        public string disabledTrigger = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint }

        private Navigation m_Navigation = Navigation.defaultNavigation;
        /// <summary>
        /// ColorTint is stored but no code here tints targetGraphic, whereas Unity's Selectable
        /// applies colors to it when the state changes.
        /// </summary>
        private Transition m_Transition = Transition.ColorTint;
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private SpriteState m_SpriteState;
        private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        private Graphic m_TargetGraphic;
        private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public SpriteState spriteState { get => m_SpriteState; set => m_SpriteState = value; }
        public AnimationTriggers animationTriggers { get => m_AnimationTriggers; set => m_AnimationTriggers = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        protected bool isPointerInside { get; set; }

        /// <summary>
        /// Reads only the interactable flag; Unity also returns false when an enclosing CanvasGroup
        /// has interactable off.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        public virtual void Select()
        {
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;
        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;

        public Selectable FindSelectableOnUp() => Find(m_Navigation.selectOnUp, new Vector2(0f, 1f));
        public Selectable FindSelectableOnDown() => Find(m_Navigation.selectOnDown, new Vector2(0f, -1f));
        public Selectable FindSelectableOnLeft() => Find(m_Navigation.selectOnLeft, new Vector2(-1f, 0f));
        public Selectable FindSelectableOnRight() => Find(m_Navigation.selectOnRight, new Vector2(1f, 0f));

        /// <summary>
        /// Unity measures from the point on this rectangle's edge in that direction, this stub from
        /// its centre. Example: from (0,0) going up, a selectable at (0,100) scores 100/10000 =
        /// 0.01 and one at (100,100) scores 100/20000 = 0.005, so the first wins; on equal scores
        /// the earlier object is kept.
        /// </summary>
        private Selectable Find(Selectable explicitTarget, Vector2 direction)
        {
            switch (m_Navigation.mode)
            {
                case Navigation.Mode.Explicit: return explicitTarget;
                case Navigation.Mode.None: return null;
            }
            // Automatic: the nearest usable selectable whose centre lies that way, preferring ones
            // straight ahead.
            Vector2 from = rectTransform.ScreenRect.center;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable other in Engine.Objects.OfType<Selectable>())
            {
                if (other == this || other.m_Destroyed || !other.IsActive() || !other.IsInteractable() ||
                    other.m_Navigation.mode == Navigation.Mode.None) continue;
                Vector2 offset = other.rectTransform.ScreenRect.center - from;
                float along = offset.x * direction.x + offset.y * direction.y;
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = other; }
            }
            return best;
        }

        private RectTransform rectTransform => (RectTransform)transform;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>
        /// A click with any button presses, whereas Unity's Button ignores clicks other than the
        /// left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Press();
        public virtual void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Always false in this stub, where Unity reports whether the field is being edited.
        /// </summary>
        public bool isFocused => false;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        internal abstract void SetLayout();
    }

    /// <summary>Stacks its active children from the top, each as wide as the group.</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing;

        /// <summary>
        /// flexibleHeight, padding and child alignment are never read, and a child with
        /// preferredHeight 30 and minHeight 50 gets 30 here, where Unity gives it at least 50.
        /// </summary>
        internal override void SetLayout()
        {
            var area = ((RectTransform)transform).rect;
            float top = 0f;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform rect) || !child.gameObject.activeSelf) continue;
                LayoutElement element = child.GetComponent<LayoutElement>();
                float height = element && element.preferredHeight >= 0f ? element.preferredHeight :
                    element && element.minHeight >= 0f ? element.minHeight : rect.rect.height;
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.sizeDelta = new Vector2(area.width, height);
                rect.anchoredPosition = new Vector2(area.width * rect.pivot.x, -(top + height * (1f - rect.pivot.y)));
                top += height + spacing;
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1f, preferredHeight = -1f, flexibleHeight = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Lays out only a group on layoutRoot itself, while Unity rebuilds every layout component
        /// in the subtree below it.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            LayoutGroup group = layoutRoot ? layoutRoot.GetComponent<LayoutGroup>() : null;
            if (group && group.isActiveAndEnabled) group.SetLayout();
        }

        internal static void RebuildAll()
        {
            foreach (LayoutGroup group in Engine.Objects.OfType<LayoutGroup>().ToArray())
                if (!group.m_Destroyed && group.isActiveAndEnabled) group.SetLayout();
        }
    }
}
