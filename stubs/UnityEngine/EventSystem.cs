// Stand-in for the Unity engine: the EventSystem, which turns the host's pointer and keys into
// pointer enter/exit, clicks, selection, navigation and submit, and answers raycasts.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here, while Unity's BaseEventData keeps it for its
        /// own properties.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        [NonSerialized] private GameObject m_Selected;
        [NonSerialized] private List<GameObject> m_Hovered = new List<GameObject>();

        public GameObject currentSelectedGameObject => m_Selected ? m_Selected : null;

        /// <summary>
        /// Only stores the object. Unity also sends OnDeselect to the old selection and OnSelect to
        /// the new one, and this stub never does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_Selected = selected;

        protected override void OnEnable()
        {
            // Unity keeps a list of enabled event systems and makes the first of them current.
            // Here a system enabled while another is current never becomes current, even after
            // that one is disabled.
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

        /// <summary>Every drawn raycast target under the point, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unity gathers hits from every active raycaster and sorts them. This stub instead
            // tests the graphics from ScreenDescription.Drawn directly, starting from the end of
            // that list.
            raycastResults.Clear();
            List<Graphic> drawn = ScreenDescription.Drawn();
            for (int index = drawn.Count - 1; index >= 0; index--)
            {
                Graphic graphic = drawn[index];
                if (!graphic.raycastTarget ||
                    !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, null, graphic.raycastPadding) ||
                    !graphic.Raycast(eventData.position, null)) continue;
                raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }

        internal static void ProcessInput()
        {
            if (current) current.Process();
        }

        private void Process()
        {
            var data = new PointerEventData(this) { position = StandIn.Pointer };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            GameObject top = hits.Count > 0 ? hits[0].gameObject : null;

            // Enter and exit go to the object under the pointer and each of its parents.
            var hovered = new List<GameObject>();
            for (Transform walk = top ? top.transform : null; walk != null; walk = walk.parent) hovered.Add(walk.gameObject);
            foreach (GameObject left in m_Hovered)
                if (left && !hovered.Contains(left)) Execute<IPointerExitHandler>(left, handler => handler.OnPointerExit(data));
            List<GameObject> before = m_Hovered;
            m_Hovered = hovered;
            foreach (GameObject entered in hovered)
                if (!before.Contains(entered)) Execute<IPointerEnterHandler>(entered, handler => handler.OnPointerEnter(data));

            if (StandIn.FrameClick)
            {
                // A press selects the selectable under it (or clears the selection), then clicks.
                Selectable pressed = top ? top.GetComponentInParent<Selectable>() : null;
                SetSelectedGameObject(pressed && pressed.IsInteractable() && pressed.navigation.mode != Navigation.Mode.None
                    ? pressed.gameObject : null);
                GameObject handler = Handler<IPointerClickHandler>(top);
                if (handler) Execute<IPointerClickHandler>(handler, click => click.OnPointerClick(data));
            }

            GameObject selected = currentSelectedGameObject;
            Selectable selectable = selected && selected.activeInHierarchy ? selected.GetComponent<Selectable>() : null;
            if (!selectable) return;
            Selectable next = Input.GetKeyDown(KeyCode.UpArrow) ? selectable.FindSelectableOnUp() :
                Input.GetKeyDown(KeyCode.DownArrow) ? selectable.FindSelectableOnDown() :
                Input.GetKeyDown(KeyCode.LeftArrow) ? selectable.FindSelectableOnLeft() :
                Input.GetKeyDown(KeyCode.RightArrow) ? selectable.FindSelectableOnRight() : null;
            if (next && next.IsActive()) next.Select();
            else if (Input.GetKeyDown(KeyCode.Return)) Execute<ISubmitHandler>(selected, submit => submit.OnSubmit(data));
        }

        private static GameObject Handler<T>(GameObject start)
        {
            for (Transform walk = start ? start.transform : null; walk != null; walk = walk.parent)
                foreach (Component component in walk.gameObject.m_Components)
                    if (component is T && Usable(component)) return walk.gameObject;
            return null;
        }

        private static bool Usable(Component component) =>
            !component.m_Destroyed && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled);

        private static void Execute<T>(GameObject target, Action<T> action)
        {
            foreach (Component component in target.m_Components.ToArray())
            {
                if (!(component is T handler) || !Usable(component)) continue;
                try
                {
                    action(handler);
                }
                catch (Exception exception)
                {
                    Engine.Report(exception, component, typeof(T).Name);
                }
            }
        }
    }
}
