// Stand-in for the game engine (not the engine itself): objects, components, transforms and the
// frame loop that calls the scripts' messages, written from what src/ and example/ use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class Tooltip : Attribute { public Tooltip(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    public enum Space { World, Self }

    public class Object
    {
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        internal bool destroyed;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject clone = Engine.Clone(source, parent);
            return original is GameObject ? clone as T : clone.GetComponent(original.GetType()) as T;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            Engine.Suspend++;
            T clone = Instantiate(original, null);
            GameObject go = clone as GameObject ?? (clone as Component).gameObject;
            go.transform.position = position;
            go.transform.rotation = rotation;
            Engine.Suspend--;
            Engine.Refresh(go);
            return clone;
        }
        public static void Destroy(Object obj) { if (obj is not null) Engine.Destroyed.Add(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component).gameObject;
            // Marks the whole root of a child object as kept; Unity's DontDestroyOnLoad works only
            // on root objects and, for a child, logs a warning and keeps nothing.
            go.transform.root.gameObject.keep = true;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep;
        public Transform transform { get; internal set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy) && !destroyed;
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform) transform.Replace(new RectTransform());
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.Behaviours.Add(mb);
            Engine.Refresh(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> found)
        {
            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Collect(child.gameObject, found);
        }

        /// <summary>
        /// Matches the bare name only; Unity's GameObject.Find also takes a path with '/' and walks
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.All().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled { get => _enabled; set { _enabled = value; Engine.Refresh(gameObject); } }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy && !destroyed;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction { public virtual bool isDone { get; internal set; } }
    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waiting;
        internal float resumeAt;
        internal bool stopped;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            Engine.Coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
        public void StopCoroutine(Coroutine co) { if (co != null) co.stopped = true; }
        public void Invoke(string methodName, float time) => Engine.Invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void Replace(Transform other)
        {
            other.gameObject = gameObject;
            other._parent = _parent; other.children = children;
            other.localPosition = localPosition; other.localRotation = localRotation; other.localScale = localScale;
            foreach (var c in children) c._parent = other;
            if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = other;
            gameObject.components[gameObject.components.IndexOf(this)] = other;
            gameObject.transform = other;
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 pos = position; Quaternion rot = rotation;
                if (_parent != null) _parent.children.Remove(this); else Engine.Roots.Remove(gameObject);
                _parent = value;
                if (value != null) value.children.Add(this); else Engine.Roots.Add(gameObject);
                position = pos; rotation = rot;
                Engine.Refresh(gameObject);
            }
        }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object is left where it is here, while Unity reorders root objects among the
        /// scene's roots.
        /// </summary>
        public void SetSiblingIndex(int index) { var list = _parent?.children; if (list == null) return; list.Remove(this); list.Insert(Math.Min(index, list.Count), this); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set => localPosition = _parent == null ? value : Vector3.Unscale(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), _parent.lossyScale);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }

    /// <summary>The frame loop, the lifecycle calls, invokes, coroutines, destroys and scene loads.</summary>
    public static class Engine
    {
        internal static List<GameObject> Roots = new List<GameObject>();
        internal static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static List<(MonoBehaviour owner, string method, float at)> Invokes = new List<(MonoBehaviour, string, float)>();
        internal static List<Coroutine> Coroutines = new List<Coroutine>();
        internal static List<Object> Destroyed = new List<Object>();
        internal static int Suspend;
        static float fixedAccumulator;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Scene builders by name, in place of the build settings.</summary>
        public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        public static string PendingScene;
        public static string ActiveScene;
        public static bool Quit;

        static Engine()
        {
            // Socket callbacks run on worker threads; the engine logs their exceptions and goes on.
            System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; });
        }

        public static IEnumerable<GameObject> All()
        {
            foreach (var root in Roots.ToList())
                foreach (var go in Walk(root)) yield return go;
        }
        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Walk(child.gameObject)) yield return g;
        }

        /// <summary>Forgets every object, for a fresh start (tests).</summary>
        public static void Reset()
        {
            foreach (var root in Roots.ToList()) DestroyNow(root);
            Roots.Clear(); Behaviours.Clear(); Invokes.Clear(); Coroutines.Clear(); Destroyed.Clear();
            PendingScene = null; Quit = false; fixedAccumulator = 0; Suspend = 0;
            Time.Reset(); Input.Reset();
        }

        /// <summary>Builds a scene by name; lifecycle calls wait until the whole scene exists.</summary>
        public static void BuildScene(string name)
        {
            string key = Scenes.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            ActiveScene = key;
            Suspend++;
            Scenes[key]();
            Suspend--;
            foreach (var root in Roots.ToList()) Refresh(root);
        }

        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out var m))
                {
                    for (Type t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    methods[(type, name)] = m;
                }
                return m;
            }
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            var m = Method(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        /// <summary>Brings every behaviour under go in line with its active state: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject go)
        {
            if (Suspend > 0 || go is null) return;
            foreach (var g in Walk(go).ToList())
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.destroyed) continue;
                    bool active = g.activeInHierarchy;
                    if (active && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
                    bool shouldRun = b.enabled && g.activeInHierarchy && !b.destroyed;
                    if (shouldRun && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable"); }
                    else if (!shouldRun && b.onEnabled)
                    {
                        b.onEnabled = false;
                        // Disabling a behaviour stops its coroutines here; Unity stops them when
                        // the object is deactivated or destroyed but lets them run on when only
                        // enabled is set to false.
                        foreach (var co in Coroutines.Where(c => c.owner == (object)b)) co.stopped = true;
                        Call(b, "OnDisable");
                    }
                }
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            Suspend++;
            GameObject clone = CopyTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && from is not Transform) CopyFields(from, (Component)pair.Value, map);
            if (parent != null) { Roots.Remove(clone); clone.transform._parent = parent; parent.children.Add(clone.transform); }
            Suspend--;
            Refresh(clone);
            return clone;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            if (source.transform is RectTransform rt) { go.AddComponent<RectTransform>(); ((RectTransform)go.transform).sizeDelta = rt.sizeDelta; }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go; map[source.transform] = go.transform;
            foreach (var c in source.components.Where(c => c is not Transform && !c.destroyed))
            {
                var copy = go.AddComponent(c.GetType());
                map[c] = copy;
            }
            foreach (var child in source.transform.children.ToList())
            {
                var childCopy = CopyTree(child.gameObject, map);
                Roots.Remove(childCopy);
                childCopy.transform._parent = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Copies the fields the engine serializes: public or [SerializeField], of plain or engine types.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Other types, such as classes or structs marked [Serializable] outside UnityEngine,
            // are not copied, so clones keep their field defaults, unlike Unity, which serializes
            // them.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine");
        }
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map));
                    return list;
                default: return value;
            }
        }

        /// <summary>Advances a coroutine to its next yield.</summary>
        internal static void Step(Coroutine co)
        {
            if (co.stopped || co.owner.destroyed) { co.stopped = true; return; }
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.stopped = true; return; }
            co.waiting = co.routine.Current;
            if (co.waiting is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
        }

        static void RunStarts()
        {
            foreach (var b in Behaviours.ToList())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
        }

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Call(b, message);
        }

        /// <summary>One frame of 0.02 s unscaled time.</summary>
        public static void Frame()
        {
            const float step = 0.02f;
            RunStarts();
            fixedAccumulator += step * Time.timeScale;
            while (fixedAccumulator >= step - 1e-6f)
            {
                fixedAccumulator -= step;
                Time.deltaTime = step;
                Broadcast("FixedUpdate");
                Physics.Simulate(step);
            }
            RunStarts();
            // Update's deltaTime is always 0.02 times timeScale, whatever real time passed; Unity
            // measures the actual frame time.
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += step;
            Broadcast("Update");
            foreach (var inv in Invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (Invokes.Remove(inv) && !inv.owner.destroyed) Call(inv.owner, inv.method);
            }
            foreach (var co in Coroutines.ToList())
            {
                // A yielded Coroutine falls under the default case and resumes on the next frame;
                // Unity waits until that nested coroutine has finished.
                bool ready = co.waiting switch
                {
                    WaitForSeconds _ => Time.time >= co.resumeAt,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready && !co.stopped) Step(co);
            }
            Coroutines.RemoveAll(c => c.stopped);
            Input.EndFrame();
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            while (Destroyed.Count > 0)
            {
                var list = Destroyed.ToList();
                Destroyed.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (PendingScene != null)
            {
                string scene = PendingScene;
                PendingScene = null;
                foreach (var root in Roots.Where(r => !r.keep).ToList()) DestroyNow(root);
                BuildScene(scene);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var behaviours = Walk(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                foreach (var b in behaviours.Where(b => b.onEnabled)) { b.onEnabled = false; Call(b, "OnDisable"); }
                foreach (var b in behaviours.Where(b => b.awoken)) Call(b, "OnDestroy");
                foreach (var g in Walk(go).ToList())
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform); else Roots.Remove(go);
                Behaviours.RemoveAll(b => b.destroyed);
                Invokes.RemoveAll(i => i.owner.destroyed);
            }
            else if (o is Component c && c is not Transform)
            {
                if (c is MonoBehaviour b && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                if (c is MonoBehaviour b2 && b2.awoken) Call(b2, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Behaviours.RemoveAll(x => x.destroyed);
            }
        }
    }
}
