// Stand-in for the Unity engine's object model: plain, just what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the bare name, while Unity's ToString appends the type in parentheses, as "name
        /// (TypeName)".
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate(original, parent, null, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate(original, null, position, rotation, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate(original, parent, position, rotation, false);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj)
            {
                return;
            }
            if (t > 0f)
            {
                World.DestroyLater(obj, t);
            }
            else
            {
                // A zero delay destroys at once here, so the object is already gone when Destroy
                // returns, while Unity puts off a plain Destroy until the end of the current
                // frame.
                DestroyNow(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                DestroyNow(obj);
            }
        }

        /// <summary>
        /// Does nothing in this stub, while Unity moves the object out of its scene so that it
        /// survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    go.DestroyTree();
                    break;
                // Destroying a Transform is silently ignored here, while Unity refuses it and logs
                // an error.
                case Transform _:
                    break;
                case Component c:
                    c.gameObject.RemoveComponent(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        /// <summary>Copy of a non-hierarchy asset (material, scriptable object).</summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }

        /// <summary>PrefabAPI-style clone: the copy is an asset root, so none of its components run.</summary>
        internal static GameObject InstantiateAsset(GameObject original, string name)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, map, true);
            CopyFields(map);
            copy.name = name;
            return copy;
        }

        static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool keepLocal)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                return original.CloneAsset();
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map, false);
            CopyFields(map);
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (!(parent is null))
            {
                t.SetParent(parent, !keepLocal);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            World.Wake(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool asset)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new RectTransform() : new Transform(), asset);
            go.layer = source.layer;
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map, false);
                childCopy.transform.AttachTo(go.transform);
            }
            return go;
        }

        static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyMembers(pair.Key, pair.Value, typeof(Component), map);
                }
            }
        }

        static void CopyMembers(object source, object target, Type stopAt, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        continue;
                    }
                    if (TryCopy(f.FieldType, f.GetValue(source), map, out object value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool TryCopy(Type type, object value, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object copy))
                {
                    result = copy;
                }
                return true;
            }
            if (value == null || type.IsPrimitive || type.IsEnum || value is string)
            {
                return true;
            }
            if (value is Array array)
            {
                Type element = array.GetType().GetElementType();
                Array newArray = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopy(element, array.GetValue(i), map, out object item);
                    newArray.SetValue(item, i);
                }
                result = newArray;
                return true;
            }
            Type valueType = value.GetType();
            if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = valueType.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(valueType);
                foreach (object item in (IList)value)
                {
                    TryCopy(element, item, map, out object itemCopy);
                    list.Add(itemCopy);
                }
                result = list;
                return true;
            }
            if (valueType.IsValueType)
            {
                // The boxed value is already a copy; only references inside it need mapping.
                foreach (FieldInfo f in valueType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    object inner = f.GetValue(value);
                    if (inner != null && !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && TryCopy(f.FieldType, inner, map, out object innerCopy))
                    {
                        f.SetValue(value, innerCopy);
                    }
                }
                return true;
            }
            if (valueType.IsSerializable && valueType.Assembly != typeof(object).Assembly && !(value is Delegate))
            {
                object copy = Activator.CreateInstance(valueType, true);
                CopyMembers(value, copy, typeof(object), map);
                result = copy;
                return true;
            }
            return false;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isAsset;
        internal bool registered;
        bool active = true;
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform(), false)
        {
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, Transform transform, bool asset)
        {
            this.name = name;
            isAsset = asset;
            Attach(transform);
            if (!asset)
            {
                World.Register(this);
            }
        }

        /// <summary>An asset root (a prefab): nothing on it or under it ever runs.</summary>
        internal static GameObject NewAsset(string name) => new GameObject(name, new Transform(), true);

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Stand-in: true when the object is in the running world, not part of an asset.</summary>
        public bool isLive => !destroyed && !transform.root.gameObject.isAsset;

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            if (value)
            {
                World.Wake(this);
            }
            else
            {
                World.Sleep(this);
            }
        }

        internal void SetActiveSilently(bool value) => active = value;

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && isLive && activeInHierarchy)
            {
                World.Activate(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal void RemoveComponent(Component c)
        {
            if (!components.Contains(c))
            {
                return;
            }
            if (c is Behaviour b && isLive)
            {
                World.Deactivate(b);
                World.SendIfAwake(b, "OnDestroy");
            }
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyTree()
        {
            if (destroyed)
            {
                return;
            }
            bool live = isLive;
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in components.ToList())
            {
                if (live && c is Behaviour b)
                {
                    World.Deactivate(b);
                    World.SendIfAwake(b, "OnDestroy");
                }
                c.destroyed = true;
            }
            transform.Detach();
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (gameObject is null || !gameObject.isLive || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    World.Activate(this);
                }
                else
                {
                    World.Deactivate(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPositionValue : parentTransform.TransformPoint(localPositionValue);
            set => localPositionValue = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(up, value) * rotation;
        }

        public Vector3 right => rotation * Vector3.right;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform is null ? this : parentTransform.root;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only a direct child by its exact name, while Unity's Find also takes a
        /// slash-separated path to reach deeper descendants.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        /// <summary>
        /// A root object always reports 0 here, while Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parentTransform is null ? 0 : parentTransform.children.IndexOf(this);

        public void SetAsFirstSibling()
        {
            if (!(parentTransform is null))
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(0, this);
            }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasRunning = gameObject.isLive && gameObject.activeInHierarchy;
            Detach();
            if (!(p is null))
            {
                AttachTo(p);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = p is null ? worldScale : Divide(worldScale, p.lossyScale);
            }
            bool running = gameObject.isLive && gameObject.activeInHierarchy;
            if (running && !wasRunning)
            {
                World.Wake(gameObject);
            }
            else if (wasRunning && !running)
            {
                World.Sleep(gameObject);
            }
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(rotation) * (p - position), lossyScale);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void AttachTo(Transform p)
        {
            parentTransform = p;
            p.children.Add(this);
        }

        internal void Detach()
        {
            parentTransform?.children.Remove(this);
            parentTransform = null;
        }

        internal void CopyLocal(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, while Unity's CreateInstance also sends Awake and OnEnable
        /// to the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources
    {
        /// <summary>
        /// Looks only at components on objects in the running world, active or not, so asset roots,
        /// GameObjects themselves and ScriptableObjects never come back, while Unity's version also
        /// returns loaded assets and objects that are not components.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return World.Live.SelectMany(g => g.GetComponents<T>()).ToArray();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Both values are fixed at 0.02 and cannot be set here, while in Unity fixedDeltaTime can
        /// be set and deltaTime is the measured length of the last frame.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float deltaTime => 0.02f;
        /// <summary>
        /// Moves only when World.Step runs, by 0.02 a step, while Unity's time advances on its own
        /// every frame.
        /// </summary>
        public static float time { get; internal set; }
    }

    /// <summary>
    /// Stand-in only: the running world. Step advances it by fixed steps (timed destroys, Start, FixedUpdate,
    /// physics triggers, Update); Clear destroys every live object.
    /// </summary>
    public static class World
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static IEnumerable<GameObject> Live => objects.Where(g => g.isLive).ToList();

        public static void Step(int steps = 1)
        {
            for (int i = 0; i < steps; i++)
            {
                StepOnce();
            }
        }

        public static void Clear()
        {
            foreach (GameObject g in objects.ToList())
            {
                if (g.isLive && g.transform.parent is null)
                {
                    g.DestroyTree();
                }
            }
            objects.RemoveAll(g => g.destroyed);
            timedDestroys.Clear();
        }

        static void StepOnce()
        {
            Time.time += Time.fixedDeltaTime;
            foreach (var due in timedDestroys.Where(d => d.Value <= Time.time).ToList())
            {
                timedDestroys.Remove(due);
                Object.DestroyImmediate(due.Key);
            }
            foreach (Behaviour b in Running())
            {
                StartIfNeeded(b);
            }
            foreach (Behaviour b in Running())
            {
                if (IsRunning(b))
                {
                    StartIfNeeded(b);
                    Send(b, "FixedUpdate");
                }
            }
            Physics.Simulate();
            foreach (Behaviour b in Running())
            {
                if (IsRunning(b))
                {
                    StartIfNeeded(b);
                    Send(b, "Update");
                }
            }
            objects.RemoveAll(g => g.destroyed);
        }

        static List<Behaviour> Running()
        {
            return objects.Where(g => g.isLive && g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).Where(IsRunning).ToList();
        }

        static bool IsRunning(Behaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.isLive && b.gameObject.activeInHierarchy;

        static void StartIfNeeded(Behaviour b)
        {
            if (!b.started && IsRunning(b))
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        internal static void Register(GameObject go)
        {
            if (!go.registered)
            {
                go.registered = true;
                objects.Add(go);
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>Awake and OnEnable for everything that now runs in and under this object.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.isLive || !go.activeInHierarchy)
            {
                return;
            }
            Register(go);
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                Activate(b);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Wake(child.gameObject);
            }
        }

        internal static void Sleep(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                Deactivate(b);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Sleep(child.gameObject);
            }
        }

        internal static void Activate(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        internal static void SendIfAwake(Behaviour b, string message)
        {
            if (b.awoken)
            {
                Send(b, message);
            }
        }

        /// <summary>Calls the named message method (public or private, the most derived one) if the component has it.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            var key = (type, message, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                methods[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
