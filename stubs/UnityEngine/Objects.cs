// Stand-in for the Unity engine: objects, game objects, components, behaviours and transforms.
// Lifetime follows Unity's rules: a destroyed object compares equal to null, Destroy takes effect at
// the end of the frame, and behaviours get Awake/OnEnable/Start/OnDisable/OnDestroy as Unity sends them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal readonly int m_InstanceId;
        [NonSerialized] private string m_Name = "";
        [NonSerialized] private static int s_NextId;

        public Object()
        {
            m_InstanceId = ++s_NextId;
            Engine.Register(this);
        }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        private static bool IsNull(Object value) => (object)value == null || value.m_Destroyed;

        public static implicit operator bool(Object value) => !IsNull(value);

        public static bool operator ==(Object left, Object right)
        {
            bool leftNull = IsNull(left), rightNull = IsNull(right);
            if (leftNull || rightNull) return leftNull && rightNull;
            return ReferenceEquals(left, right);
        }

        public static bool operator !=(Object left, Object right) => !(left == right);
        public override bool Equals(object other) => other is Object value ? this == value : other == null && IsNull(this);
        public override int GetHashCode() => m_InstanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject owner = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of whatever hierarchy the target is in. Unity applies
            // DontDestroyOnLoad only to root objects or components on them and just warns for
            // others.
            if (owner) owner.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        /// <summary>
        /// worldPositionStays is ignored. Given true, Unity keeps the clone's world position, and
        /// this stub does not.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Engine.Clone(original, parent);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>Components that a component needs on the same object; AddComponent adds them first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            AttachTransform(rect ? new RectTransform() : new Transform());
            Engine.Roots.Add(this);
            foreach (Type type in components)
                if (type != typeof(Transform) && type != typeof(RectTransform))
                    AddComponent(type);
        }

        // Used by Instantiate, which attaches the clone's own transform.
        internal GameObject(Transform transform, string name)
        {
            this.name = name;
            AttachTransform(transform);
        }

        internal void AttachTransform(Transform transform)
        {
            transform.m_GameObject = this;
            m_Components.Insert(0, transform);
        }

        public Transform transform => (Transform)m_Components[0];
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform walk = transform; walk != null; walk = walk.m_Parent)
                    if (!walk.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.Changed();
            if (was != activeInHierarchy) Engine.Propagate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            Engine.Added(component);
            return component;
        }

        private void ReplaceTransform()
        {
            Transform old = transform;
            var rect = new RectTransform { localScale = old.localScale, localRotation = old.localRotation };
            rect.m_GameObject = this;
            rect.m_Parent = old.m_Parent;
            rect.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rect.m_Children) child.m_Parent = rect;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rect;
            m_Components[0] = rect;
            old.m_Destroyed = true;
            Engine.Changed();
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
                if (!component.m_Destroyed && component is T match) return match;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
                if (!component.m_Destroyed && type.IsInstanceOfType(component)) return component;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> found)
        {
            foreach (Component component in node.m_GameObject.m_Components)
                if (!component.m_Destroyed && component is T match) found.Add(match);
            foreach (Transform child in node.m_Children.ToArray())
                if (includeInactive || child.m_GameObject.m_ActiveSelf) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            for (Transform walk = transform; walk != null; walk = walk.m_Parent)
            {
                T match = walk.m_GameObject.GetComponent<T>();
                if (match != null) return match;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Started;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.Changed();
                if (!m_Destroyed && m_Awoken && gameObject.activeInHierarchy)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now; null when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // An inactive object gets null here with no message, whereas Unity also logs an error.
            if (m_Destroyed || !gameObject.activeInHierarchy || routine == null) return null;
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.m_Done = true;
        }

        public void Invoke(string methodName, float time) =>
            Engine.Invokes.Add(new Engine.PendingInvoke { Owner = this, Method = methodName, Due = Time.time + Math.Max(0f, time) });

        public bool IsInvoking(string methodName) =>
            Engine.Invokes.Exists(pending => pending.Owner == this && pending.Method == methodName);

        public void CancelInvoke(string methodName) =>
            Engine.Invokes.RemoveAll(pending => pending.Owner == this && pending.Method == methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        private readonly IEnumerator m_Routine;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        /// <summary>True while what the routine last yielded still holds it back.</summary>
        internal bool Waiting
        {
            get
            {
                // Only a yielded AsyncOperation or Coroutine holds the routine back. Unity also
                // waits on a yielded IEnumerator, a CustomYieldInstruction and its own wait
                // instructions, which this stub treats as already done.
                object current = m_Routine.Current;
                return current is AsyncOperation operation ? !operation.isDone :
                    current is Coroutine inner && !inner.m_Done;
            }
        }

        internal void Advance()
        {
            try
            {
                if (!m_Routine.MoveNext()) m_Done = true;
            }
            catch (Exception exception)
            {
                m_Done = true;
                Engine.Report(exception, m_Owner, "coroutine");
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        // Nothing moves a plain transform, so it stays at its parent's origin.
        public virtual Vector3 localPosition => default(Vector3);

        public Transform parent => m_Parent;

        public Transform root
        {
            get
            {
                Transform walk = this;
                while (walk.m_Parent != null) walk = walk.m_Parent;
                return walk;
            }
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        /// <summary>
        /// Local values are kept as they are; the stand-in does not recompute them to hold the world
        /// position, as the plugin and the stand-in game always pass false.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_Destroyed || parent == m_Parent || (parent != null && parent.IsChildOf(this))) return;
            GameObject owner = gameObject;
            bool was = owner.activeInHierarchy;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else Engine.Roots.Remove(owner);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            else Engine.Roots.Add(owner);
            Engine.Changed();
            if (was != owner.activeInHierarchy) Engine.Propagate(owner, !was);
        }

        public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Engine.Roots.IndexOf(gameObject);

        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here, although Unity lets SetSiblingIndex reorder the
            // roots of a scene too.
            if (m_Parent == null) return;
            List<Transform> siblings = m_Parent.m_Children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
            Engine.Changed();
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public bool IsChildOf(Transform parent)
        {
            for (Transform walk = this; walk != null; walk = walk.m_Parent)
                if (walk == parent) return true;
            return false;
        }

        internal Vector2 LocalToWorld(Vector2 point)
        {
            Vector3 position = localPosition;
            Vector3 scale = LayoutScale;
            var inParent = new Vector2(position.x + scale.x * point.x, position.y + scale.y * point.y);
            return m_Parent != null ? m_Parent.LocalToWorld(inParent) : inParent;
        }

        internal Vector2 WorldToLocal(Vector2 point)
        {
            Vector2 inParent = m_Parent != null ? m_Parent.WorldToLocal(point) : point;
            Vector3 position = localPosition;
            Vector3 scale = LayoutScale;
            return new Vector2((inParent.x - position.x) / scale.x, (inParent.y - position.y) / scale.y);
        }

        internal virtual Vector3 LayoutScale => localScale;
    }

    /// <summary>
    /// Computes its rectangle from the parent's, its anchors, pivot and sizeDelta, as Unity does. A
    /// screen-space-overlay root canvas covers the screen with its centre at the screen's centre, so
    /// world coordinates are screen pixels with the origin at the bottom left.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 anchoredPosition;
        private float m_Z;

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, m_Z);
            set { anchoredPosition = new Vector2(value.x, value.y); m_Z = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        private bool IsScreen
        {
            get
            {
                Canvas canvas = GetComponent<Canvas>();
                return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay && canvas.isRootCanvas;
            }
        }

        private Rect ParentRect => m_Parent is RectTransform parent ? parent.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size;
                if (IsScreen) size = new Vector2(Screen.width, Screen.height);
                else size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsScreen) return new Vector3(Screen.width / 2f, Screen.height / 2f);
                Rect parent = ParentRect;
                return new Vector3(
                    parent.xMin + parent.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) + anchoredPosition.x,
                    parent.yMin + parent.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) + anchoredPosition.y,
                    m_Z);
            }
        }

        /// <summary>
        /// A root overlay canvas gets scale 1 here and, in rect, the full screen size. In Unity its
        /// scale is the canvas's scale factor and its size is the screen divided by that factor.
        /// </summary>
        internal override Vector3 LayoutScale => IsScreen ? Vector3.one : localScale;

        /// <summary>The rectangle's corners in screen pixels (bottom left, top right).</summary>
        internal Rect ScreenRect
        {
            get
            {
                Rect local = rect;
                Vector2 min = LocalToWorld(local.min), max = LocalToWorld(local.max);
                return new Rect(Math.Min(min.x, max.x), Math.Min(min.y, max.y), Math.Abs(max.x - min.x), Math.Abs(max.y - min.y));
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 × 1080, where Unity reports the current window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
