// Stand-in for the Unity engine: the host's part (scene, frame loop, messages by reflection, coroutines,
// Instantiate's deep clone, deferred Destroy) that the start drives. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal sealed class Pending
        {
            public readonly MonoBehaviour owner; public readonly string method; public readonly float at;
            public Pending(MonoBehaviour owner, string method, float at) { this.owner = owner; this.method = method; this.at = at; }
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Func<bool>, Action>> whens = new List<KeyValuePair<Func<bool>, Action>>();
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static float time;
        public static int frame;
        public static bool QuitRequested;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>Where Debug.Log writes.</summary>
        public static TextWriter Log = Console.Error;
        /// <summary>The screen: what a stand-in shows to the player (web view, look).</summary>
        public static TextWriter Out = Console.Out;

        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed); } }

        /// <summary>Puts a hierarchy built by the start into the scene: Awake and OnEnable now, Start before the first Update.</summary>
        public static void Load(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all)
            {
                go.inScene = true;
                objects.Add(go);
                foreach (Component c in go.components) if (!(c is Transform)) FillNulls(c);
            }
            foreach (GameObject go in all) if (go.active) Activate(go);
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, all);
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (!mb.awoken) Awake(mb);
                    else Call(mb, "OnEnable", true);
                }
        }

        internal static void Awake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake", true);
            Call(mb, "OnEnable", true);
        }

        /// <summary>Runs one frame: Start, Update, Invoke, coroutines, then the deferred destroys.</summary>
        public static void Frame(float deltaTime)
        {
            frame++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Input.NextFrame();

            for (int pass = 0; pass < 5; pass++)
            {
                List<MonoBehaviour> toStart = Behaviours().Where(b => b.awoken && !b.started).ToList();
                if (toStart.Count == 0) break;
                foreach (MonoBehaviour b in toStart) { b.started = true; Call(b, "Start", true); }
            }
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b.started && Runs(b)) Call(b, "Update", true);

            foreach (Pending p in invokes.Where(p => p.at <= time).ToList())
            {
                invokes.Remove(p);
                if (p.owner) Call(p.owner, p.method);
            }
            foreach (KeyValuePair<Func<bool>, Action> w in whens.ToList())
                if (w.Key()) { whens.Remove(w); Guard(w.Value); }
            foreach (Coroutine co in coroutines.ToList())
                if (!co.done && co.steppedFrame != frame && Ready(co)) Step(co);
            coroutines.RemoveAll(c => c.done);

            FlushDestroyed();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject go in objects.ToList())
                if (go.active && !go.destroyed)
                    foreach (Component c in go.components.ToList())
                        if (c is MonoBehaviour mb) yield return mb;
        }

        static bool Runs(MonoBehaviour b) { return b && !b.destroyPending && !b.gameObject.destroyPending && b.gameObject.active; }

        /// <summary>Runs an action on the main thread in the first frame where the condition holds.</summary>
        public static void When(Func<bool> condition, Action action) { whens.Add(new KeyValuePair<Func<bool>, Action>(condition, action)); }

        public static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (o is GameObject go) DestroyTree(go);
                else if (o is Component c && !c.destroyed) DestroyComponent(c);
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            if (!ReferenceEquals(go.transform.parent, null)) go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy", true);
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        /// <summary>Destroys the whole scene and forgets all pending work (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) if (ReferenceEquals(go.transform.parent, null)) Object.Destroy(go);
            FlushDestroyed();
            objects.Clear(); coroutines.Clear(); invokes.Clear(); whens.Clear(); destroyQueue.Clear(); Exceptions.Clear();
            time = 0; frame = 0; QuitRequested = false;
            Input.Clear();
            PlayerPrefs.values = null;
        }

        // ---- messages by reflection ----
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(Members | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().All(p => p.IsOptional));
                methods[key] = m;
            }
            return m;
        }

        internal static bool Has(MonoBehaviour mb, string name) { return Find(mb.GetType(), name) != null; }

        /// <summary>Calls a method without arguments (or with all defaults) on a behaviour, as Unity's messages do.</summary>
        public static object Call(MonoBehaviour mb, string name, bool optional = false)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null)
            {
                if (!optional) Debug.LogError("Trying to call method " + mb.GetType().Name + "." + name + " failed: no such method");
                return null;
            }
            try { return m.Invoke(mb, m.GetParameters().Select(p => p.DefaultValue).ToArray()); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        static void Guard(Action action)
        {
            try { action(); } catch (Exception e) { Report(e); }
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Log.WriteLine("EXCEPTION: " + e);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            if (routine == null) { co.done = true; return co; }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner) && (methodName == null || co.methodName == methodName)) co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            if (!co.owner) { co.done = true; return false; }
            object w = co.waitingFor;
            if (w is WaitForSeconds) return time >= co.resumeAt;
            if (w is WWW www) return www.isDone;
            if (w is Coroutine other) return other.done;
            return true;
        }

        static void Step(Coroutine co)
        {
            co.steppedFrame = frame;
            try
            {
                if (!co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e) { co.done = true; Report(e); return; }
            co.waitingFor = co.routine.Current;
            if (co.waitingFor is WaitForSeconds ws) co.resumeAt = time + ws.seconds;
        }

        // ---- Instantiate: a deep clone of the hierarchy ----
        internal static Object Instantiate(Object original, Vector3? position)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, null, map);
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), typeof(Component), map);
            clone.name = source.name + "(Clone)";
            clone.transform.position = position ?? source.transform.position;
            Load(clone);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.active = source.active;
            go.transform.parent = parent;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>Copies what Unity serializes: public or [SerializeField] fields of serializable types.</summary>
        static void CopyFields(object source, object target, Type type, Type stopAt, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && Serializable(f.FieldType))
                        f.SetValue(target, CloneValue(f.GetValue(source), map));
        }

        /// <summary>As Unity's serialization does, a serialized string, list, array or plain class field is never null.</summary>
        static void FillNulls(object target)
        {
            for (Type t = target.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Members | BindingFlags.DeclaredOnly))
                    if (f.GetValue(target) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(target, f.FieldType == typeof(string) ? string.Empty : f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t));
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            object plain = Activator.CreateInstance(value.GetType());
            CopyFields(value, plain, value.GetType(), null, map);
            return plain;
        }

        // ---- input and the click raycast ----
        public static void Click(float x, float y) { Input.Press(new Vector3(x, y, 0), null); }
        public static void PressKey(KeyCode key) { Input.Press(Input.mousePosition, key); }

        /// <summary>The nearest active object with a collider under the point (x, y), within the distance from the camera.</summary>
        public static Collider Raycast(float x, float y, float z, float distance)
        {
            Collider best = null;
            float bestDistance = float.MaxValue;
            foreach (GameObject go in objects)
            {
                if (!go.active || go.destroyed) continue;
                Collider c = go.GetComponent<Collider>();
                if (ReferenceEquals(c, null)) continue;
                Vector3 p = go.transform.position;
                float d = p.z - z;
                if (Math.Abs(x - p.x) <= c.size.x / 2 && Math.Abs(y - p.y) <= c.size.y / 2 && d >= 0 && d <= distance && d < bestDistance)
                {
                    best = c;
                    bestDistance = d;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// Only deltaTime exists here, set by Frame; Unity's Time has many more members.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
    }

    /// <summary>
    /// Only None and Escape exist in this stub, unlike Unity's KeyCode, which has a value for every
    /// key; Escape keeps Unity's value.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        static Vector3 pendingPosition;
        static bool pendingClick, click;
        static KeyCode pendingKey, key;

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 can ever read as pressed in this stub, while Unity also reports buttons 1
        /// and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && click; }
        public static bool GetKeyDown(KeyCode k) { return k != KeyCode.None && key == k; }

        internal static void Press(Vector3 position, KeyCode? k)
        {
            pendingPosition = position;
            if (k.HasValue) pendingKey = k.Value; else pendingClick = true;
        }

        internal static void NextFrame()
        {
            mousePosition = pendingPosition;
            click = pendingClick; key = pendingKey;
            pendingClick = false; pendingKey = KeyCode.None;
        }

        internal static void Clear() { pendingPosition = mousePosition = Vector3.zero; pendingClick = click = false; pendingKey = key = KeyCode.None; }
    }

    /// <summary>A box of the given width and height around its object, for clicks only.</summary>
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public float distance;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance)
        {
            // The hit is the nearest collider by z whose box holds the ray origin's x and y. The
            // ray's direction is ignored, unlike Unity, which casts along the ray against the
            // colliders' shapes.
            Collider c = Host.Raycast(ray.origin.x, ray.origin.y, ray.origin.z, distance);
            hit = new RaycastHit { collider = c, transform = c ? c.transform : null, distance = c ? c.transform.position.z - ray.origin.z : 0 };
            return c;
        }
    }

    /// <summary>Looks along +z; screen and world share x and y.</summary>
    public class Camera : Component
    {
        /// <summary>
        /// Returns the first object with any Camera, unlike Unity, which returns the camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host.objects) { Camera c = go.GetComponent<Camera>(); if (c) return c; }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, transform.position.z), new Vector3(0, 0, 1)); }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Log.WriteLine(message); }
        public static void LogWarning(object message) { Host.Log.WriteLine("WARNING: " + message); }
        public static void LogError(object message) { Host.Log.WriteLine("ERROR: " + message); }
    }
}
