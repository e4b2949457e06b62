// Stand-in for the Unity engine: the player loop, object registry, cloning and destruction.
// Nothing here renders; StandIn (the host's API) steps frames and feeds input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class PendingInvoke
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal float Due;
        }

        internal static readonly List<Object> Objects = new List<Object>();
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int Version;
        internal static string PendingScene;

        internal static void Register(Object value) => Objects.Add(value);
        internal static void Changed() => Version++;

        internal static void Report(Exception exception, Object context, string where)
        {
            if (exception is TargetInvocationException invocation && invocation.InnerException != null)
                exception = invocation.InnerException;
            StandIn.Exceptions.Add(exception);
            Console.Error.WriteLine("[Unity] Exception in " + where + " of " + context + ": " + exception);
        }

        /// <summary>Calls a message method (Awake, Update, ...) declared anywhere in the type's hierarchy.</summary>
        internal static void Send(Behaviour target, string message)
        {
            MethodInfo method = target.m_Destroyed ? null : FindMessage(target.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (Exception exception)
            {
                Report(exception, target, message);
            }
        }

        internal static bool Has(Behaviour target, string message) => FindMessage(target.GetType(), message) != null;

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out MethodInfo method)) return method;
            for (Type walk = type; walk != null && method == null; walk = walk.BaseType)
                method = walk.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Messages[(type, message)] = method;
        }

        internal static void Added(Component component)
        {
            Changed();
            if (component is Behaviour behaviour && component.gameObject.activeInHierarchy)
            {
                behaviour.m_Awoken = true;
                Send(behaviour, "Awake");
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) Send(behaviour, "OnEnable");
            }
        }

        /// <summary>Sends the messages for a subtree whose active-in-hierarchy state just changed.</summary>
        internal static void Propagate(GameObject root, bool active)
        {
            var objects = new List<GameObject>();
            Collect(root.transform, objects);
            foreach (GameObject owner in objects)
            {
                if (owner.m_Destroyed || owner.activeInHierarchy != active) continue;
                foreach (Component component in owner.m_Components.ToArray())
                {
                    if (!(component is Behaviour behaviour) || behaviour.m_Destroyed) continue;
                    if (active)
                    {
                        if (!behaviour.m_Awoken)
                        {
                            behaviour.m_Awoken = true;
                            Send(behaviour, "Awake");
                        }
                        if (behaviour.enabled && owner.activeInHierarchy) Send(behaviour, "OnEnable");
                    }
                    else
                    {
                        if (behaviour.enabled && behaviour.m_Awoken) Send(behaviour, "OnDisable");
                        // Deactivating an object stops its coroutines, as in Unity.
                        foreach (Coroutine coroutine in Coroutines)
                            if (coroutine.m_Owner == behaviour) coroutine.m_Done = true;
                    }
                }
            }
        }

        private static void Collect(Transform node, List<GameObject> into)
        {
            into.Add(node.gameObject);
            foreach (Transform child in node.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Collect(child, into);
        }

        internal static void Destroy(Object value)
        {
            if (value && !PendingDestroy.Contains(value)) PendingDestroy.Add(value);
        }

        internal static void DestroyNow(Object value)
        {
            // Taken off the list even when already gone, as a scene change may destroy what was queued.
            PendingDestroy.Remove(value);
            if (!value) return;
            if (value is GameObject owner)
            {
                // Cleared first, so the subtree counts as inactive and gets OnDisable before OnDestroy.
                if (owner.activeInHierarchy)
                {
                    owner.m_ActiveSelf = false;
                    Propagate(owner, false);
                }
                var all = new List<GameObject>();
                CollectAll(owner.transform, all);
                foreach (GameObject item in all)
                    foreach (Component component in item.m_Components.ToArray())
                        if (component is Behaviour behaviour && behaviour.m_Awoken) Send(behaviour, "OnDestroy");
                Transform transform = owner.transform;
                if (transform.m_Parent != null) transform.m_Parent.m_Children.Remove(transform);
                else Roots.Remove(owner);
                transform.m_Parent = null;
                foreach (GameObject item in all)
                {
                    foreach (Component component in item.m_Components) MarkDestroyed(component);
                    MarkDestroyed(item);
                }
            }
            else if (value is Component component && !(component is Transform))
            {
                if (component is Behaviour behaviour && behaviour.m_Awoken)
                {
                    if (behaviour.isActiveAndEnabled) Send(behaviour, "OnDisable");
                    Send(behaviour, "OnDestroy");
                }
                component.gameObject.m_Components.Remove(component);
                MarkDestroyed(component);
            }
            else if (!(value is Component))
                MarkDestroyed(value);
            // A Transform passed on its own matches no branch and is left as it was, whereas Unity
            // logs an error instead of destroying it.
            Changed();
        }

        private static void CollectAll(Transform node, List<GameObject> into)
        {
            into.Add(node.gameObject);
            foreach (Transform child in node.m_Children.ToArray()) CollectAll(child, into);
        }

        private static void MarkDestroyed(Object value)
        {
            value.m_Destroyed = true;
            if (value is MonoBehaviour behaviour)
            {
                foreach (Coroutine coroutine in Coroutines)
                    if (coroutine.m_Owner == behaviour) coroutine.m_Done = true;
                Invokes.RemoveAll(pending => pending.Owner == behaviour);
            }
        }

        // ---- Instantiate ----

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (!source) throw new ArgumentException("The Object you want to instantiate is null or not a game object or component.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneStructure(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component component) CopyFields(component, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.m_Parent = parent;
                parent.m_Children.Add(copy.transform);
            }
            else Roots.Add(copy);
            Changed();
            if (copy.activeInHierarchy) Propagate(copy, true);
            return (T)map[original];
        }

        private static GameObject CloneStructure(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            var copy = new GameObject(transform, source.name) { layer = source.layer, m_ActiveSelf = source.m_ActiveSelf };
            map[source] = copy;
            map[source.transform] = transform;
            foreach (Component component in source.m_Components)
            {
                if (component is Transform || component.m_Destroyed) continue;
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.m_GameObject = copy;
                copy.m_Components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneStructure(child.gameObject, map);
                childCopy.transform.m_Parent = transform;
                transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(field)) field.SetValue(target, Remap(field.GetValue(source), map));
        }

        // Engine types keep all their state; other types follow Unity's rule: public or [SerializeField].
        private static bool Serialized(FieldInfo field) =>
            !field.IsNotSerialized && !field.IsInitOnly && !field.IsLiteral &&
            (field.DeclaringType.Assembly == typeof(Object).Assembly || field.IsPublic ||
             field.IsDefined(typeof(SerializeField), false));

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object reference: return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
                // Listeners added at run time are not serialized, so a clone's event starts empty.
                case Events.UnityEventBase unityEvent: return Activator.CreateInstance(unityEvent.GetType(), true);
                case Array array when typeof(Object).IsAssignableFrom(array.GetType().GetElementType()):
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int index = 0; index < array.Length; index++) copy.SetValue(Remap(array.GetValue(index), map), index);
                    return copy;
                case IList list when value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]):
                    var items = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) items.Add(Remap(item, map));
                    return items;
            }
            Type type = value.GetType();
            if (type.Assembly == typeof(Object).Assembly && !type.IsEnum && !type.IsPrimitive &&
                (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false)))
            {
                object copy = MemberwiseCloneMethod.Invoke(value, null);
                CopyFields(value, copy, map);
                return copy;
            }
            // Arrays and lists of non-Object elements, and serializable classes from outside the
            // engine's assembly, end here and are returned as the same instance, so a clone shares
            // them with its original, whereas Unity's serializer gives the clone its own copies.
            return value;
        }

        // ---- The frame ----

        internal static void RunFrame()
        {
            Time.frameCount++;
            // The clock moves by the host's fixed StandIn.FrameTime each frame, whereas Unity
            // measures the real time since the previous frame.
            Time.unscaledDeltaTime = StandIn.FrameTime;
            Time.time += StandIn.FrameTime;
            StandIn.BeginFrameInput();
            StartPending();
            EventSystems.EventSystem.ProcessInput();
            Phase("Update");
            RunInvokes();
            foreach (Coroutine coroutine in Coroutines.ToArray())
                if (!coroutine.m_Done && !coroutine.Waiting) coroutine.Advance();
            Coroutines.RemoveAll(coroutine => coroutine.m_Done);
            Phase("LateUpdate");
            UI.LayoutRebuilder.RebuildAll();
            UI.Graphic.RebuildDirty();
            EndOfFrame();
            StandIn.EndFrameInput();
        }

        private static void StartPending()
        {
            bool started;
            do
            {
                started = false;
                foreach (Behaviour behaviour in Behaviours())
                {
                    if (behaviour.m_Started || !behaviour.isActiveAndEnabled) continue;
                    behaviour.m_Started = started = true;
                    // Start is invoked like any other message, so a Start declared as IEnumerator
                    // returns its iterator without running it, whereas Unity runs it as a
                    // coroutine.
                    Send(behaviour, "Start");
                }
            } while (started);
        }

        private static IEnumerable<Behaviour> Behaviours() => Objects.OfType<Behaviour>().Where(item => !item.m_Destroyed).ToArray();

        private static void Phase(string message)
        {
            foreach (Behaviour behaviour in Behaviours())
                if (behaviour.m_Started && behaviour.isActiveAndEnabled && Has(behaviour, message)) Send(behaviour, message);
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke pending in Invokes.Where(item => item.Due <= Time.time + 1e-4f).ToArray())
            {
                if (!Invokes.Remove(pending) || !pending.Owner) continue;
                MethodInfo method = FindMessage(pending.Owner.GetType(), pending.Method);
                try
                {
                    method?.Invoke(pending.Owner, null);
                }
                catch (Exception exception)
                {
                    Report(exception, pending.Owner, pending.Method);
                }
            }
        }

        internal static void EndOfFrame()
        {
            while (PendingDestroy.Count > 0) DestroyNow(PendingDestroy[0]);
            if (PendingScene != null)
            {
                string scene = PendingScene;
                PendingScene = null;
                foreach (GameObject root in Roots.ToArray())
                    if (!root.m_DontDestroyOnLoad) DestroyNow(root);
                StandIn.SceneBuilder?.Invoke(scene);
            }
            Objects.RemoveAll(item => item.m_Destroyed);
        }

        internal static void Reset()
        {
            foreach (Object item in Objects) item.m_Destroyed = true;
            Objects.Clear();
            Roots.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroy.Clear();
            PendingScene = null;
            Changed();
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, active or not, assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.Objects.OfType<T>().Where(item => !item.m_Destroyed).ToArray();
    }

    /// <summary>
    /// Only Linear is declared, while Unity's enum also has Gamma and Uninitialized.
    /// </summary>
    public enum ColorSpace { Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// Reports whatever the host sets in StandIn.ColorSpace rather than the project's player
        /// settings.
        /// </summary>
        public static ColorSpace activeColorSpace => StandIn.ColorSpace;
    }

    namespace SceneManagement
    {
        /// <summary>
        /// Scenes are built in code: loading one destroys the current scene's root objects (except those
        /// kept by DontDestroyOnLoad) at the end of the frame, then runs the host's scene builder.
        /// </summary>
        public static class SceneManager
        {
            /// <summary>
            /// Any name is accepted and passed to the host's scene builder, whereas Unity reports
            /// an error for a scene missing from the build settings.
            /// </summary>
            public static void LoadScene(string sceneName) => Engine.PendingScene = sceneName;
        }
    }
}
