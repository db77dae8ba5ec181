// Stand-in for the Unity engine (UnityEngine), not the real engine: the part of it that the plugin
// calls, in plain C#. Engine is the stand-in's own part, for the host to drive: the scene, the
// objects kept across scene loads, and Step, one frame. AssetBundle reads a text format of this
// stand-in's own (see LoadFromMemory), not Unity's bundle files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        public static readonly HashSet<Object> Persistent = new HashSet<Object>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>One frame: Start once for each component new to the scene, then Update for all.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
                if (started.Add(behaviour))
                    Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in behaviours)
                Call(behaviour, "Update");
        }

        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);

        /// <summary>
        /// Copies keep the original's name, while Unity's Instantiate appends "(Clone)" to the root
        /// copy's name; cloned components also get no Awake call here, where Unity runs Awake on
        /// the new active objects.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent, bool inScene)
        {
            GameObject copy = new GameObject(original.name, inScene && parent == null);
            foreach (Component component in original.components.Skip(1))
            {
                Component clone = (Component)Clone(component);
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            if (parent != null)
                copy.transform.SetParent(parent);
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform, false);
            return copy;
        }

        // A copy keeps its references to engine objects; arrays, lists and plain classes in its
        // fields are copied as well, as the engine does with serialized fields.
        internal static object Clone(object original)
        {
            if (original is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Deep(copy.GetValue(i)), i);
                return copy;
            }
            object clone = memberwiseClone.Invoke(original, null);
            for (Type type = original.GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(clone, Deep(field.GetValue(original)));
            return clone;
        }

        static object Deep(object value) =>
            value == null || value is Object || value is string || value is Delegate || value.GetType().IsValueType ? value : Clone(value);
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only null counts as false here; Unity's operator also gives false for an object that has
        /// been destroyed.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// A component passed here is cloned alone, with no GameObject, whereas Unity's Instantiate
        /// copies the component's whole GameObject and returns the matching component on the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object =>
            original is GameObject gameObject ? (T)(Object)Engine.Copy(gameObject, null, true) : (T)Engine.Clone(original);

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Copy(original, parent, true);

        public static void DontDestroyOnLoad(Object target) => Engine.Persistent.Add(target);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Roots.SelectMany(root => root.GetComponentsInChildren<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, true) { }

        // Bundle assets, the game's prefabs and pooled copies are not in the scene.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            AddComponent<Transform>();
            if (inScene)
                Engine.Roots.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain field, so moving a parent does not move its children here, unlike Unity,
        /// where position is the world position derived through the hierarchy.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform root => parent == null ? this : parent.root;

        /// <summary>
        /// Unlike Unity, the transform is not removed from its old parent's children, and a null
        /// parent throws instead of making the object a root.
        /// </summary>
        public void SetParent(Transform parent)
        {
            Engine.Roots.Remove(gameObject);
            this.parent = parent;
            parent.children.Add(this);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position => transform.position;
        public Quaternion rotation => transform.rotation;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, while in Unity it turns false when the clip finishes.
        /// </summary>
        public void Play() => isPlaying = true;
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

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        /// <summary>
        /// Unity formats each component to a fixed number of decimals; this prints the full float.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Turns the forward axis (z) to the direction with no roll: a turn about y, then a pitch about x.
        public static Quaternion LookRotation(Vector3 forward)
        {
            double length = Vector3.Distance(forward, default);
            if (length == 0)
                return identity;
            double yaw = Math.Atan2(forward.x, forward.z) / 2, pitch = -Math.Asin(forward.y / length) / 2;
            return new Quaternion((float)(Math.Cos(yaw) * Math.Sin(pitch)), (float)(Math.Sin(yaw) * Math.Cos(pitch)),
                (float)(-Math.Sin(yaw) * Math.Sin(pitch)), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        // One asset a line: `Type name [Component…] [field=value…]`. A value names another asset of
        // the bundle (a comma list for an array), or is a plain string or number; a dotted field
        // such as Entity.Name reaches into a field. Lines that start with # are comments.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = new AssetBundle();
            List<string[]> lines = Encoding.UTF8.GetString(binary).Split('\n')
                .Select(line => line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Where(tokens => tokens.Length > 1 && !tokens[0].StartsWith("#")).ToList();
            foreach (string[] tokens in lines)
            {
                Type type = TypeNamed(tokens[0]);
                Object asset = type == typeof(GameObject) ? new GameObject(tokens[1], false) : (Object)Activator.CreateInstance(type);
                asset.name = tokens[1];
                bundle.assets.Add(asset);
            }
            for (int i = 0; i < lines.Count; i++)
                foreach (string token in lines[i].Skip(2))
                {
                    string[] pair = token.Split('=', 2);
                    if (pair.Length == 1)
                    {
                        ((GameObject)bundle.assets[i]).AddComponent(TypeNamed(token));
                        continue;
                    }
                    object target = bundle.assets[i];
                    string[] path = pair[0].Split('.');
                    for (int j = 0; j < path.Length - 1; j++)
                        target = Field(target, path[j]).GetValue(target);
                    FieldInfo field = Field(target, path[^1]);
                    field.SetValue(target, bundle.Value(field.FieldType, pair[1]));
                }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(asset => asset.name == name);

        static Type TypeNamed(string name) => typeof(Object).Assembly.GetTypes().First(type => type.Name == name);

        static FieldInfo Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        object Value(Type type, string text)
        {
            if (type.IsArray)
            {
                string[] items = text.Split(',');
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Value(type.GetElementType(), items[i]), i);
                return array;
            }
            return typeof(Object).IsAssignableFrom(type)
                ? assets.First(asset => asset.name == text && type.IsInstanceOfType(asset))
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
