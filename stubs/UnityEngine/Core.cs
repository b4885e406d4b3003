// Stand-in for UnityEngine's object model and player loop: objects, components, messages, coroutines,
// time, debug output and the frame loop that the example host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class Object
    {
        private string _name;
        internal bool _destroyed;

        public string name
        {
            // Setting name on a component here stores it on the component and leaves the
            // GameObject's name unchanged, unlike Unity, where it renames the GameObject.
            get => this is Component c ? c.gameObject._name : _name;
            set => _name = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => Engine.Clone(original);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, position, rotation);
        }

        /// <summary>
        /// Destroying a component here destroys its whole GameObject, unlike Unity, which removes
        /// only that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null)
            {
                Engine._toDestroy.Add(go);
            }
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // A child is handled here by keeping its whole root hierarchy, unlike Unity, which
            // applies DontDestroyOnLoad only to root objects and warns for others.
            go.transform.root.gameObject._kept = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.LiveObjects().SelectMany(go => go._components).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _kept;
        internal bool _prefab;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine._objects.Add(this);
        }

        public Transform transform => _destroyed ? throw new NullReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.") : (Transform)_components[0];

        /// <summary>
        /// Awake does not run on AddComponent here; it waits for Engine.AwakeAll or a clone, while
        /// Unity calls Awake during AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(new T());
        }

        internal Component AddComponent(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject._components.OfType<T>()).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal float _resumeAt;
        internal int _startFrame;
        internal bool _done;
    }

    public class WaitForSeconds
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { _owner = this, _routine = routine, _startFrame = Engine._frame };
            Engine._coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine._done = true;
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
            }
        }

        internal Transform root => _parent == null ? this : _parent.root;
        internal IEnumerable<Transform> Children => _children;

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in _children.ToList())
            {
                foreach (Transform t in child.SelfAndDescendants())
                {
                    yield return t;
                }
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public static class Time
    {
        public const float fixedDeltaTime = 0.02f;
        /// <summary>
        /// deltaTime is a fixed 0.02 here, equal to fixedDeltaTime, so each frame runs exactly one
        /// FixedUpdate; in Unity deltaTime varies from frame to frame.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> _toDestroy = new List<GameObject>();
        internal static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        internal static int _frame;
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        public static void RegisterScene(string name, Action build)
        {
            _scenes[name] = build;
        }

        public static GameObject MakePrefab(GameObject root)
        {
            foreach (Transform t in root.transform.SelfAndDescendants())
            {
                t.gameObject._prefab = true;
                _objects.Remove(t.gameObject);
            }
            return root;
        }

        public static IEnumerable<GameObject> LiveObjects() => _objects.Where(go => !go._destroyed).ToList();

        public static void AwakeAll()
        {
            foreach (GameObject go in LiveObjects())
            {
                foreach (MonoBehaviour mb in go._components.OfType<MonoBehaviour>().Where(mb => !mb._awoken))
                {
                    mb._awoken = true;
                    Send(mb, "Awake");
                }
            }
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.deltaTime);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            _frame++;
            Time.time += Time.deltaTime;
            Mirror.NetworkServer.HandleDisconnects();
            foreach (MonoBehaviour mb in Behaviours().Where(mb => !mb._started))
            {
                mb._started = true;
                Send(mb, "Start");
            }
            foreach (MonoBehaviour mb in Behaviours())
            {
                Send(mb, "FixedUpdate");
            }
            Physics.Simulate();
            foreach (MonoBehaviour mb in Behaviours())
            {
                Send(mb, "Update");
            }
            foreach (Component c in LiveObjects().SelectMany(go => go._components).ToList())
            {
                (c as Animator)?.Advance();
                (c as AI.NavMeshAgent)?.Advance();
            }
            foreach (Coroutine coroutine in _coroutines.ToList())
            {
                if (coroutine._startFrame < _frame && Time.time >= coroutine._resumeAt - 1e-4f)
                {
                    Step(coroutine);
                }
            }
            _coroutines.RemoveAll(c => c._done);
            _toDestroy.ForEach(DestroyObject);
            _toDestroy.Clear();
            Mirror.NetworkServer.CheckSyncVars();
            Input.EndFrame();
        }

        public static void Reset()
        {
            Mirror.NetworkServer.Shutdown();
            foreach (GameObject go in _objects.ToList())
            {
                DestroyObject(go);
            }
            _coroutines.Clear();
            _toDestroy.Clear();
            Time.time = 0;
            Input.Reset();
        }

        private static List<MonoBehaviour> Behaviours() =>
            LiveObjects().SelectMany(go => go._components).OfType<MonoBehaviour>().Where(mb => mb.enabled && !mb._destroyed).ToList();

        internal static void Step(Coroutine coroutine)
        {
            if (coroutine._done || coroutine._owner._destroyed)
            {
                coroutine._done = true;
                return;
            }
            try
            {
                if (!coroutine._routine.MoveNext())
                {
                    coroutine._done = true;
                    return;
                }
                coroutine._startFrame = _frame;
                coroutine._resumeAt = coroutine._routine.Current is WaitForSeconds wait ? Time.time + wait._seconds : 0;
            }
            catch (Exception e)
            {
                coroutine._done = true;
                Debug.LogError(e);
            }
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                _methods[(type, message)] = method;
            }
            if (method == null || target._destroyed)
            {
                return;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void SendMessage(GameObject go, string message, params object[] args)
        {
            foreach (Component c in go._components.ToList())
            {
                Send(c, message, args);
            }
        }

        internal static void DestroyObject(GameObject go)
        {
            if (go._destroyed)
            {
                return;
            }
            go.transform.parent = null;
            foreach (Transform t in go.transform.SelfAndDescendants().ToList())
            {
                t.gameObject._destroyed = true;
                foreach (Component c in t.gameObject._components)
                {
                    c._destroyed = true;
                }
                _objects.Remove(t.gameObject);
            }
        }

        internal static void LoadScene(string name)
        {
            foreach (GameObject go in _objects.Where(go => go.transform.parent == null && !go._kept).ToList())
            {
                DestroyObject(go);
            }
            _scenes[name]();
            AwakeAll();
        }

        internal static GameObject Clone(GameObject original, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<object, object>();
            GameObject root = CloneHierarchy(original, null, map);
            root.name = original.name + "(Clone)";
            root.transform.localPosition = position ?? original.transform.localPosition;
            root.transform.localRotation = rotation ?? original.transform.localRotation;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                        if (serialized && !field.IsInitOnly && !field.FieldType.Name.StartsWith("Dictionary"))
                        {
                            field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                        }
                    }
                }
            }
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>())
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            return root;
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var clone = new GameObject(original.name) { layer = original.layer };
            clone.transform.parent = parent;
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.localRotation = original.transform.localRotation;
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component c in original._components.Skip(1))
            {
                map[c] = clone.AddComponent((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in original.transform.Children)
            {
                CloneHierarchy(child.gameObject, clone.transform, map);
            }
            return clone;
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object clone) ? clone : obj;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
