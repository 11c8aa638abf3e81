// Stand-in for the game engine (Unity's UnityEngine): objects, components, transforms, the MonoBehaviour lifecycle, scenes and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Photon")]

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object other ? this == other : ReferenceEquals(o, null) && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static void Destroy(Object o) { if (!ReferenceEquals(o, null)) Engine.toDestroy.Add(o); }

        /// <summary>
        /// Here a child object keeps its topmost parent, and with it the whole tree. Unity only
        /// warns for an object that is not at the root and keeps nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            Transform t = (o as GameObject ?? ((Component)o).gameObject).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        /// <summary>
        /// A GameObject made without a name is called "GameObject" in this stub. Unity names it
        /// "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.Activated(this, !was);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.Added(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            // The object's own components are searched even when the object is inactive. Unity's
            // GetComponentInChildren by default returns only components found on active objects.
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                if (transform.GetChild(i).gameObject.activeSelf) found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        // Calls the method of that name (with no parameter, or with value) on every MonoBehaviour of this object.
        public void SendMessage(string methodName, object value = null)
        {
            // A method name that no script defines is skipped silently here. Unity's SendMessage
            // logs an error by default when nothing receives the message.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value);
        }

        public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }
        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Transform : Component
    {
        Transform parentT;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        internal List<Transform> Children { get { return children; } }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy) b.Call(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class Coroutine { }
    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal bool Live { get { return !destroyed && awoken && enabled && gameObject.activeInHierarchy; } }

        // Finds a method of this name, public or not, on the class or a base class, taking no parameter or one.
        internal MethodInfo Find(string name)
        {
            string key = GetType().FullName + "." + name;
            MethodInfo m;
            if (!methods.TryGetValue(key, out m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[key] = m;
            }
            return m;
        }

        internal object Call(string name, object value = null)
        {
            MethodInfo m = Find(name);
            if (m == null) return null;
            return Engine.Guard(this, name, () => m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even on an inactive object here. Unity logs an error and does
            // not start it.
            Engine.Routine r = new Engine.Routine { owner = this, body = routine };
            Engine.Step(r);
            return new Coroutine();
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
    }

    // The host's side of the engine: scenes it registers, building objects as a scene load does, and running one frame.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<MonoBehaviour> waking = new List<MonoBehaviour>();
        static readonly Dictionary<string, int> sceneIndex = new Dictionary<string, int>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static int building;
        static int? pendingLevel;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }
        internal class Routine { public MonoBehaviour owner; public IEnumerator body; public float until; public int frame; public bool endOfFrame; }

        // Exceptions thrown by scripts, logged and kept, as the engine goes on with the next script.
        public static readonly List<string> Errors = new List<string>();
        // Runs at each frame after the new scripts' Start and before Update (the room client's message handling).
        public static event Action BeforeUpdate;
        public static IEnumerable<GameObject> Objects { get { return objects.ToArray(); } }
        public static bool LevelPending { get { return pendingLevel.HasValue; } }
        public static int loadedLevel { get; private set; }

        public static void AddScene(int index, string name, Action build)
        {
            scenes[index] = build;
            sceneIndex[name] = index;
        }

        internal static void RequestLevel(int index) { pendingLevel = index; }
        internal static void RequestLevel(string name) { pendingLevel = sceneIndex[name]; }

        // Unloads every object not kept by DontDestroyOnLoad, then builds the scene and wakes its objects.
        public static void LoadLevel(int index)
        {
            pendingLevel = null;
            foreach (GameObject o in objects.ToList()) if (o.transform.parent == null && !o.keep) DestroyNow(o);
            loadedLevel = index;
            Build(() => { scenes[index](); return 0; });
        }

        // Runs build with Awake and OnEnable held back, as a scene or prefab is loaded whole before it wakes.
        public static T Build<T>(Func<T> build)
        {
            building++;
            T result;
            try { result = build(); }
            finally { building--; }
            if (building == 0)
            {
                List<MonoBehaviour> list = waking.ToList();
                waking.Clear();
                foreach (MonoBehaviour b in list) Wake(b);
            }
            return result;
        }

        internal static void Added(MonoBehaviour b)
        {
            behaviours.Add(b);
            if (building > 0) waking.Add(b);
            else Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                b.Call("Awake");
            }
            if (b.enabled) b.Call("OnEnable");
        }

        internal static void Activated(GameObject o, bool on)
        {
            foreach (MonoBehaviour b in Subtree(o).SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList())
            {
                if (on) Wake(b);
                else if (b.awoken && b.enabled) b.Call("OnDisable");
            }
            if (!on) routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
        }

        static IEnumerable<GameObject> Subtree(GameObject o)
        {
            yield return o;
            foreach (Transform c in o.transform.Children.ToList())
                if (c.gameObject.active) foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            if (go == null)
            {
                // A component leaves its object; an asset such as a texture is only marked.
                Component c = o as Component;
                // A destroyed MonoBehaviour gets only OnDisable here. Unity also calls its
                // OnDestroy.
                if (c is MonoBehaviour mb && mb.Live) mb.Call("OnDisable");
                o.destroyed = true;
                if (c != null) c.gameObject.components.Remove(c);
                return;
            }
            foreach (Transform child in go.transform.Children.ToList()) DestroyNow(child.gameObject);
            bool wasActive = go.activeInHierarchy;
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (wasActive && b.enabled) b.Call("OnDisable");
                    b.Call("OnDestroy");
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            if (go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
            objects.Remove(go);
            behaviours.RemoveAll(b => b.gameObject == go);
            routines.RemoveAll(r => r.owner.gameObject == go);
            invokes.RemoveAll(i => i.owner.gameObject == go);
        }

        internal static object Guard(MonoBehaviour b, string what, Func<object> call)
        {
            try { return call(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                string text = b.GetType().Name + "." + what + ": " + inner;
                Errors.Add(text);
                Debug.Log("Exception in " + text);
                return null;
            }
        }

        // Resumes a coroutine up to its next yield, and keeps it while it waits.
        internal static void Step(Routine r)
        {
            object moved = Guard(r.owner, "coroutine", () => r.body.MoveNext());
            routines.Remove(r);
            if (!(moved is bool) || !(bool)moved) return;
            object y = r.body.Current;
            r.endOfFrame = y is WaitForEndOfFrame;
            r.until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.frame = Time.frameCount;
            routines.Add(r);
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
                if (r.endOfFrame == endOfFrame && (endOfFrame || r.frame < Time.frameCount) && r.until <= Time.time && !r.owner.destroyed) Step(r);
        }

        static void ForLive(string method)
        {
            foreach (MonoBehaviour b in behaviours.ToList()) if (b.Live && b.started) b.Call(method);
        }

        // One frame of dt seconds: Start of new scripts, room messages, Update, invokes and coroutines, OnGUI, end of frame, destroys, then a requested scene load.
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            Input.NextFrame();
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (!b.Live || b.started) continue;
                b.started = true;
                if (b.Call("Start") is IEnumerator e) b.StartCoroutine(e);
            }
            BeforeUpdate?.Invoke();
            // FixedUpdate and LateUpdate are never called in this loop. Unity runs FixedUpdate
            // before Update and LateUpdate after the coroutines that yield null.
            ForLive("Update");
            foreach (Invocation i in invokes.Where(x => x.at <= Time.time).ToList())
            {
                if (i.repeat < 0) invokes.Remove(i);
                else i.at += i.repeat;
                if (!i.owner.destroyed && i.owner.gameObject.activeInHierarchy) i.owner.Call(i.method);
            }
            RunRoutines(false);
            GUI.Labels.Clear();
            // OnGUI runs once per frame here. Unity calls it several times per frame, once for
            // each GUI event such as layout and repaint.
            ForLive("OnGUI");
            RunRoutines(true);
            foreach (Object o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
            if (pendingLevel.HasValue) LoadLevel(pendingLevel.Value);
        }
    }
}
