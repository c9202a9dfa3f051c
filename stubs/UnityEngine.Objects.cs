// Stand-in for the Unity engine (UnityEngine): objects, the scene hierarchy, components, scripts,
// coroutines and the player loop. Nothing is drawn; the example host calls Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum Space { World, Self }

    public class UnityException : Exception { public UnityException(string m) : base(m) { } }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public Object() { Engine.all.Add(this); }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        /// <summary>
        /// Gives only the name; Unity's ToString adds the type in parentheses after the name.
        /// </summary>
        public override string ToString() { return name; }

        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static void Destroy(Object o) { if (!Dead(o)) Engine.toDestroy.Add(o); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject original is copied here. Unity also accepts a component, clones
            // its GameObject and returns the matching component of the copy.
            return (T)(Object)Engine.Clone(original as GameObject, position, rotation);
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.all.OfType<T>().Where(o => !o.destroyed && (!(o is Component c) || c.gameObject.activeInHierarchy)).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.all.OfType<T>().Where(o => !o.destroyed).ToArray(); }
    }

    public class Sprite : Object { }

    public static class LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[3] = "Player"; names[8] = "Room"; names[9] = "InteractableObject";
            names[11] = "Colliders"; names[19] = "Enemies"; names[22] = "ScanNode";
        }
        public static int NameToLayer(string n) { return Array.IndexOf(names, n); }
    }

    public class GameObject : Object
    {
        static readonly string[] tags = { "Untagged", "Player", "MainCamera", "InteractTrigger", "Enemy", "AINode", "OutsideAINode" };
        internal readonly List<Component> components = new List<Component>();
        string tagName = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }
        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public string tag
        {
            get { return tagName; }
            set { if (Array.IndexOf(tags, value) < 0) throw new UnityException("Tag: " + value + " is not defined."); tagName = value; }
        }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only sets the flag. Unity also sends OnEnable or OnDisable, and runs Awake on components
        /// of an object that was inactive when they were added; here such components are never
        /// awoken.
        /// </summary>
        public void SetActive(bool on) { activeSelf = on; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type t, bool awake = true)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            if (awake && activeInHierarchy) Engine.Awake(c);
            return c;
        }
        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, List<T> list, bool inactive)
        {
            if (!inactive && !t.gameObject.activeSelf) return;
            list.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform ch in t) Collect(ch, list, inactive);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        // Per-frame work of the engine's own components (agents, animation, audio).
        internal virtual void EngineTick(float dt) { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Behaviour { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float s) { seconds = s; }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner; internal IEnumerator routine; internal float resumeAt;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            if (Engine.Step(co)) Engine.coroutines.Add(co);
            return co;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return parentT; } }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        public int childCount { get { return children.Count; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? local : parentT.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var p = parentT == null ? w : parentT.InverseTransformPoint(w);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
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
        public Vector3 lossyScale
        {
            get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public void Rotate(float x, float y, float z, Space space)
        {
            var q = Quaternion.Euler(x, y, z);
            rotation = space == Space.World ? q * rotation : rotation * q;
        }
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT) if (t == p) return true;
            return false;
        }
    }

    /// <summary>
    /// The player loop: a fixed 60 frames a second. Each frame runs Start for new scripts, Update,
    /// the engine's own components, coroutines and LateUpdate, then destroys what was destroyed.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static List<Object> all = new List<Object>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Empties the world, e.g. between two rounds of the example host.</summary>
        public static void Reset()
        {
            all = new List<Object>(); toDestroy.Clear(); coroutines.Clear();
            Time.time = 0f; Time.deltaTime = 0f; Time.frameCount = 0;
            Random.InitState(1);
        }

        static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var b = t; b != null && m == null; b = b.BaseType)
                m = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(t, name)] = m;
        }
        static void Call(Object o, string name)
        {
            var m = Method(o.GetType(), name);
            if (m == null) return;
            try { m.Invoke(o, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[Error  :     Unity] " + e.InnerException); }
        }
        /// <summary>
        /// Only Awake, Start, Update and LateUpdate are ever sent to scripts here. Unity also sends
        /// OnEnable, OnDisable, OnDestroy and FixedUpdate, which never run in this stub.
        /// </summary>
        internal static void Awake(Component c) { if (c is MonoBehaviour) Call(c, "Awake"); }

        static bool Live(Behaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        public static void Frame()
        {
            Time.frameCount++;
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            var scripts = all.OfType<MonoBehaviour>().Where(Live).ToList();
            foreach (var s in scripts) if (!s.started && Live(s)) { s.started = true; Call(s, "Start"); }
            foreach (var s in scripts) if (Live(s)) Call(s, "Update");
            foreach (var c in all.OfType<Component>().ToList())
                if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) c.EngineTick(FrameTime);
            foreach (var co in coroutines.ToList())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (Time.time >= co.resumeAt && !Step(co)) coroutines.Remove(co);
            }
            foreach (var s in scripts) if (Live(s)) Call(s, "LateUpdate");
            if (toDestroy.Count == 0) return;
            foreach (var o in toDestroy.ToList()) Kill(o);
            toDestroy.Clear();
            all.RemoveAll(o => o.destroyed);
        }

        internal static bool Step(Coroutine co)
        {
            try
            {
                if (!co.routine.MoveNext()) return false;
                // Any yielded value other than WaitForSeconds, a nested IEnumerator included,
                // resumes on the next frame. Unity would wait for a yielded routine to finish
                // first.
                co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
                return true;
            }
            catch (Exception e) { Console.WriteLine("[Error  :     Unity] " + e); return false; }
        }

        static void Kill(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go)
            {
                foreach (var c in go.components) c.destroyed = true;
                foreach (Transform ch in go.transform) Kill(ch.gameObject);
                go.transform.SetParent(null, false);
            }
        }

        /// <summary>Object.Instantiate: copies a GameObject with its children and components.</summary>
        internal static GameObject Clone(GameObject src, Vector3 pos, Quaternion rot)
        {
            var map = new Dictionary<Object, Object>();
            // The copy keeps the source's name; Unity appends "(Clone)" to the name of the copied
            // root.
            var copy = CloneTree(src, map);
            copy.transform.localPosition = pos;
            copy.transform.localRotation = rot;
            foreach (var kv in map)
                if (kv.Key is Component from && !(from is Transform)) CopyFields(from, (Component)kv.Value, map);
            if (copy.activeInHierarchy)
                foreach (var c in copy.GetComponentsInChildren<Component>()) Awake(c);
            return copy;
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, hideFlags = src.hideFlags };
            go.tag = src.tag;
            go.SetActive(src.activeSelf);
            map[src] = go; map[src.transform] = go.transform;
            var t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponent(c.GetType(), false);
            foreach (Transform ch in src.transform) CloneTree(ch.gameObject, map).transform.SetParent(t, false);
            return go;
        }
        // Scripts keep their serialized (public) fields; the engine's own components keep all state.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Script fields are copied only when public. Unity also copies private fields
                    // marked with SerializeField.
                    if (f.IsInitOnly || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)) || (script && !f.IsPublic)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), f.FieldType, map));
                }
            (to as Animation)?.CopyStates((Animation)from);
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }
        static object Remap(object v, Type type, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            if (v is Array a && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var r = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Remap(a.GetValue(i), null, map), i);
                return r;
            }
            // An event gets a new empty instance here, while Unity copies its persistent listeners
            // to the clone.
            if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
            return v;
        }
    }
}
