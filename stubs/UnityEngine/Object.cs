// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and behaviours,
// only as far as the game's scripts and the start use them. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Objects, components, a position-only hierarchy and behaviours whose lifecycle, activation,
    /// coroutines and destruction queue are run by Host; the bool conversion and == treat a
    /// destroyed object as null.
    /// </summary>
    public class Object
    {
        string _name;
        internal bool destroyed, destroyPending;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : _name; }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else _name = value; }
        }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object x ? this == x : o == null && !this; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return Host.Instantiate(original, null); }
        /// <summary>
        /// The rotation is ignored here, while Unity applies it to the copy.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Host.Instantiate(original, position); }
        public static void Destroy(Object obj) { if (obj && !obj.destroyPending) { obj.destroyPending = true; Host.destroyQueue.Add(obj); } }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool _active = true;
        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
        }

        public bool active
        {
            get { return _active; }
            set { if (_active == value) return; _active = value; if (value && inScene) Host.Activate(this); }
        }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            components.Add(c);
            if (inScene && _active) Host.Awake(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            // An inactive object's own components are skipped but its children are still searched,
            // each by its own flag; Unity skips everything under an inactive parent.
            T found = _active ? GetComponent<T>() : null;
            if (!ReferenceEquals(found, null)) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (!ReferenceEquals(found, null)) return found;
            }
            return null;
        }

        public Animation animation { get { return GetComponent<Animation>(); } }

        public void SendMessage(string methodName)
        {
            if (!this) throw new InvalidOperationException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && Host.Has(mb, methodName)) { received = true; Host.Call(mb, methodName); }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            // Only exact whole names and each object's own active flag count; Unity also reads '/'
            // as a path and skips children of inactive parents.
            foreach (GameObject go in Host.objects) if (go.name == name && go._active && !go.destroyed) return go;
            return null;
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;
        internal void Attach(GameObject go) { _gameObject = go; }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return ReferenceEquals(_gameObject, null) ? null : _gameObject.transform; } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public T GetComponent<T>() where T : Component { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return _gameObject.GetComponentInChildren<T>(); }
    }

    /// <summary>Positions only: a child's world position is its parent's plus its local position.</summary>
    public sealed class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Scale and rotation play no part here, unlike Unity, where a parent's scale and
            // rotation change a child's world position.
            get { return ReferenceEquals(_parent, null) ? localPosition : _parent.position + localPosition; }
            set { localPosition = ReferenceEquals(_parent, null) ? value : value - _parent.position; }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 world = position;
                if (!ReferenceEquals(_parent, null)) _parent.children.Remove(this);
                _parent = value;
                if (!ReferenceEquals(value, null)) value.children.Add(this);
                position = world;
            }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return Host.StartCoroutine(this, (IEnumerator)Host.Call(this, methodName), methodName); }
        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Host.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { Host.invokes.Add(new Host.Pending(this, methodName, Host.time + time)); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object waitingFor;
        internal float resumeAt;
        internal int steppedFrame;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
