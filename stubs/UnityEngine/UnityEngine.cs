// Stand-in for the Unity engine, which no package registry serves: not Unity, only the members
// that the scripts in src/ and the start in example/ call. It holds the objects of one scene and
// runs their messages and coroutines frame by frame, at about 60 frames a second of real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine keeps: game objects, their components and assets.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Takes the object and its children out of the scene at the end of the frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.destroyed.Add(obj);
        }

        /// <summary>
        /// Copies the object with its children and its components' field values under parent;
        /// references into the copied hierarchy point at the copies.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<object, object>();
            var copy = Copy(original, copies);
            copy.transform.parent = parent;
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                for (var type = pair.Key.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsDefined(typeof(NonSerializedAttribute)))
                            field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), copies));
                    }
                }
            }
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
                copies[component] = copy.AddComponent(component.GetType());
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copies).transform.parent = copy.transform;
            return copy;
        }

        private static object Remap(object value, Dictionary<object, object> copies)
        {
            if (value is Delegate method && method.Target != null && copies.TryGetValue(method.Target, out var target))
                return Delegate.CreateDelegate(method.GetType(), target, method.Method);
            return value != null && copies.TryGetValue(value, out var copy) ? copy : value;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool destroyed;

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Every object is made with a RectTransform, as everything in this scene is UI.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(RectTransform));
            Engine.roots.Add(transform);
        }

        public Transform transform => (Transform)components[0];

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Public List fields start empty, as Unity's serializer leaves them.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            foreach (var field in componentType.GetFields().Where(f => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                field.SetValue(component, Activator.CreateInstance(field.FieldType));
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The components of this object, then of its children depth-first in sibling order,
        /// active objects only.
        /// </summary>
        internal IEnumerable<T> InChildren<T>()
        {
            return activeSelf ? components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.InChildren<T>())) : Enumerable.Empty<T>();
        }
    }

    public class Component : Object
    {
        [field: NonSerialized]
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.InChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.InChildren<T>().ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponent<T>() ?? (transform.parent == null ? default : transform.parent.GetComponentInParent<T>());
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        [NonSerialized] private Transform parentTransform;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                (parentTransform?.children ?? Engine.roots).Remove(this);
                parentTransform = value;
                (value?.children ?? Engine.roots).Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Finds a child by name, or a descendant by a path of names split by '/'.
        /// </summary>
        public Transform Find(string n)
        {
            return n.Split('/').Aggregate(this, (t, name) => t?.children.FirstOrDefault(c => c.gameObject.name == name));
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool awoken, started;

        /// <summary>
        /// Runs the routine at once up to its first yield, then on with the frames until it ends or
        /// this object is destroyed.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }
    }

    /// <summary>
    /// What a coroutine can wait for; it is resumed once the wait is done.
    /// </summary>
    public class YieldInstruction
    {
        internal virtual bool done => true;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly float end;

        public WaitForSeconds(float seconds)
        {
            end = Time.time + seconds;
        }

        internal override bool done => Time.time >= end;
    }

    /// <summary>
    /// The engine's player loop, which the start and the tests run one frame at a time.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        private static DateTime last;

        /// <summary>
        /// Runs frames until that much game time has passed.
        /// </summary>
        public static void Run(float seconds)
        {
            for (var end = Time.time + seconds; Time.time < end;)
                RunFrame();
        }

        /// <summary>
        /// One frame: Awake, then Start, where not called yet, all Updates, the coroutines, all
        /// LateUpdates; then the destroyed objects leave the scene.
        /// </summary>
        public static void RunFrame()
        {
            var wait = last.AddSeconds(1 / 60.0) - DateTime.Now;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            var now = DateTime.Now;
            // As in Unity, one frame counts for at most a third of a second of game time.
            Time.deltaTime = last == default ? 1 / 60f : Math.Min((float)(now - last).TotalSeconds, 1 / 3f);
            Time.time += Time.deltaTime;
            last = now;

            var behaviours = roots.ToList().SelectMany(r => r.gameObject.InChildren<MonoBehaviour>()).ToList();
            foreach (var b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            behaviours.ForEach(b => Send(b, "Update"));
            // A routine goes on once what it yielded is done, and ends with its last step or its
            // object.
            foreach (var r in routines.ToList())
            {
                if (r.owner.gameObject.destroyed || !(r.routine.Current is YieldInstruction { done: false }) && !Logged(r.routine.MoveNext))
                    routines.Remove(r);
            }
            behaviours.ForEach(b => Send(b, "LateUpdate"));

            foreach (var obj in destroyed)
            {
                (obj.transform.parent?.children ?? roots).Remove(obj.transform);
                MarkDestroyed(obj.transform);
            }
            destroyed.Clear();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Logged(routine.MoveNext))
                routines.Add((owner, routine));
        }

        private static void MarkDestroyed(Transform t)
        {
            t.gameObject.destroyed = true;
            t.children.ForEach(MarkDestroyed);
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            var method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                Logged(() =>
                {
                    method.Invoke(behaviour, null);
                    return true;
                });
        }

        /// <summary>
        /// As in Unity, an exception in a message or a coroutine is written out and ends only that
        /// call or coroutine.
        /// </summary>
        private static bool Logged(Func<bool> step)
        {
            try
            {
                return step();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
                return false;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The layout's virtual screen.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// Moves from a toward b by t, with t clamped to 0..1.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator *(Vector2 v, float d) => new Vector2(v.x * d, v.y * d);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    /// <summary>
    /// Missing art: a named blank placeholder.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// The fields of a form to post, in the order they were added.
    /// </summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
