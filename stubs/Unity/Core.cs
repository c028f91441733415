// Stand-in for Unity's object model (UnityEngine: Object, GameObject, Component, Transform,
// RectTransform, MonoBehaviour, Time, Resources, coroutines) and the frame that drives it. It keeps
// the hierarchy and runs the script messages by name; it renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId;
        internal static readonly List<Object> live = new List<Object>();
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public Object() { lock (live) live.Add(this); }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => o is Object other ? this == other : o is null && destroyed;
        public override int GetHashCode() => id;

        // Takes effect at the end of the frame.
        public static void Destroy(Object o)
        {
            if (o != null && !Frame.pending.Contains(o)) Frame.pending.Add(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (o == null) return;
            if (o is GameObject go) go.Kill(true);
            else if (o is Component c)
            {
                // Destroying a Transform takes the whole GameObject with it here; Unity refuses
                // that call, logs an error and leaves the object in place.
                if (c is Transform) { c.gameObject.Kill(true); return; }
                c.Kill();
                c.gameObject.components.Remove(c);
            }
            else o.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            lock (live) live.Remove(this);
        }

        /// <summary>
        /// Does nothing here; Unity moves the object to a scene that is kept when other scenes
        /// load.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original, null, false);
            var t = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Cloner.Clone(go, parent, worldPositionStays);
            var c = (Component)(Object)original;
            var copy = Cloner.Clone(c.gameObject, parent, worldPositionStays);
            return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
        }

        /// <summary>
        /// The sort mode is ignored and results keep the order of the live list; GameObjects are
        /// returned whether active or not, where Unity's default leaves inactive ones out.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => Resources.FindObjectsOfTypeAll<T>()
            .Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            lock (Object.live) return Object.live.OfType<T>().Where(o => !o.destroyed).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = types.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        // A RectTransform takes the Transform's place, children and values included.
        void ReplaceTransform()
        {
            var old = transform;
            var rect = new RectTransform { gameObject = this };
            rect.CopyFrom(old);
            components[0] = rect;
            old.MarkDestroyed();
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, found, includeInactive);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now) Activated();
            else if (was && !now) Deactivated();
        }

        // Awake (once) and OnEnable for this object and its children that are now active in the
        // hierarchy.
        internal void Activated()
        {
            foreach (var c in components.ToArray()) if (!c.destroyed) c.Wake();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activated();
        }

        internal void Deactivated()
        {
            foreach (var c in components.ToArray()) if (c is Behaviour b && b.running) b.Disable();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Deactivated();
        }

        internal void Kill(bool detach)
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivated();
            foreach (var child in transform.children.ToArray()) child.gameObject.Kill(false);
            foreach (var c in components.ToArray()) c.Kill();
            if (detach && transform.parent != null) transform.parent.children.Remove(transform);
            MarkDestroyed();
        }

        public static GameObject Find(string name) => Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        // A component's name is its GameObject's.
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void Wake() { }
        internal virtual void Kill() => MarkDestroyed();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awake, running;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value && gameObject.activeInHierarchy) Wake();
                else if (!value && running) Disable();
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;

        internal override void Wake()
        {
            if (!awake)
            {
                awake = true;
                Message("Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (isEnabled && !running)
            {
                running = true;
                Frame.Register(this);
                Message("OnEnable");
            }
        }

        internal void Disable()
        {
            running = false;
            Message("OnDisable");
        }

        internal override void Kill()
        {
            if (destroyed) return;
            if (running) Disable();
            if (awake) Message("OnDestroy");
            base.Kill();
        }

        internal virtual void Message(string name) { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        // Found by name on any access level, in the class or its bases.
        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return methods[(type, name)] = m;
            }
        }

        internal override void Message(string name)
        {
            var m = Method(GetType(), name);
            if (m == null) return;
            // The return value is dropped, so a Start or other message written as an IEnumerator
            // gets its enumerator built and never run; Unity runs an IEnumerator Start as a
            // coroutine.
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Frame.Start(this, routine);
    }

    public static class Debug
    {
        public static void Log(object o) => Console.WriteLine(o);
        public static void LogError(object o) => Console.WriteLine("Error: " + o);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public static class Time
    {
        /// <summary>
        /// These clocks move only when Frame steps, by Step each frame, not with the wall clock as
        /// in Unity, so a WaitForSecondsRealtime counts frames of 0.05 seconds.
        /// </summary>
        public static float time, unscaledTime, realtimeSinceStartup;
        /// <summary>
        /// deltaTime stays at Step whatever timeScale is, while Unity's deltaTime is the frame's
        /// real time multiplied by timeScale and so is zero when paused.
        /// </summary>
        public static float deltaTime = Frame.Step, unscaledDeltaTime = Frame.Step;
        public static float timeScale = 1f;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal bool done;
    }
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    // The host's frame: Time advances by a fixed step, then Start, Update, coroutines, LateUpdate and
    // the destroys of the frame.
    public static class Frame
    {
        public const float Step = 0.05f;
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pending = new List<Object>();
        // Keys pressed for the coming frame.
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        internal static bool IsDown(KeyCode key) => down.Contains(key);

        internal static void Register(Behaviour b) { if (!behaviours.Contains(b)) behaviours.Add(b); }

        public static void Run(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Once();
        }

        static void Once()
        {
            Time.unscaledTime += Step; Time.time += Step * Time.timeScale; Time.realtimeSinceStartup += Step;
            down.Clear(); down.UnionWith(Pressed); Pressed.Clear();
            behaviours.RemoveAll(b => b.destroyed);
            var now = behaviours.ToArray();
            foreach (var b in now)
                if (b is MonoBehaviour m && m.running && !m.started && !m.destroyed) { m.started = true; m.Message("Start"); }
            foreach (var b in now) if (b.running && !b.destroyed) b.Message("Update");
            foreach (var c in coroutines.ToArray()) Advance(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var b in now) if (b.running && !b.destroyed) b.Message("LateUpdate");
            EndOfFrame();
        }

        // The destroys asked for this frame.
        public static void EndOfFrame()
        {
            while (pending.Count > 0)
            {
                var o = pending[0];
                pending.RemoveAt(0);
                Object.DestroyImmediate(o);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.done) return;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            if (c.wait != null && !c.wait()) return;
            c.wait = null;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSecondsRealtime w: { float until = Time.realtimeSinceStartup + w.seconds; c.wait = () => Time.realtimeSinceStartup >= until; return; }
                    case AsyncOperation op: c.wait = () => op.isDone; return;
                    case Coroutine other: c.wait = () => other.done; return;
                    default: return;
                }
            }
            c.done = true;
        }
    }
}
