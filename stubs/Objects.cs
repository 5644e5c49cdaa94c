// Stand-in for the Unity engine: objects, game objects, components and their lifecycle, transforms, cameras and renderers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; internal set; } = "";

        // A destroyed object compares equal to null and converts to false, as in the engine.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            // Two distinct objects that are both destroyed compare equal here. Unity compares them
            // by instance ID, so they stay unequal. In both, either one still compares equal to
            // null.
            return aLive || bLive ? ReferenceEquals(a, b) : true;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o)
        {
            // Destruction happens at once here, with OnDisable and OnDestroy run inside this call.
            // Unity defers it to the end of the current frame, so until then the object still
            // answers as live.
            if (!o) return;
            if (o is GameObject go) go.DestroyAll();
            else if (o is Component c) c.DestroyComponent();
            else o.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelf = true;
        public Transform transform { get; private set; }

        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name;
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Lifecycle.ActiveChanged(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Lifecycle.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (c && c is T t) return t;
            return null;
        }

        internal void DestroyAll()
        {
            foreach (Transform child in transform.children.ToArray()) Destroy(child.gameObject);
            foreach (var c in components.ToArray()) c.DestroyComponent();
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; internal set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (this is Behaviour b && b.enabled && gameObject.activeInHierarchy) Lifecycle.Call(this, "OnDisable");
            Lifecycle.Call(this, "OnDestroy");
            destroyed = true;
            Lifecycle.Removed(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour && gameObject.activeInHierarchy) Lifecycle.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition = Vector3.zero, localScale = Vector3.one;
        internal Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        // A point of this transform's space in the world, through every parent's scale, rotation and position.
        Vector3 TransformPoint(Vector3 p)
        {
            p = localPosition + localRotation * Scale(p, localScale);
            return parent == null ? p : parent.TransformPoint(p);
        }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            return Scale(Inverse(localRotation) * (p - localPosition), Reciprocal(localScale));
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position; Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            // Only the world position and rotation are kept, and localScale stays as it was. Unity
            // also adjusts the local scale to keep the world scale.
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public void SetAsFirstSibling()
        {
            // A root transform is left where it is here. Unity moves a root object to the front of
            // the scene's root list.
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Reciprocal(Vector3 a) => new Vector3(1 / a.x, 1 / a.y, 1 / a.z);
        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax = Vector2.one, offsetMin, offsetMax;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public enum FilterMode { Point }

    public sealed class Texture2D : Texture
    {
        internal Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4) { name = "UnityBlack" };
    }

    public enum RenderTextureFormat { ARGB32 }

    public sealed class RenderTexture : Texture
    {
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        /// <summary>
        /// Create reports success and Release does nothing, so no render target is made. Unity
        /// allocates it on the graphics device.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
                                    uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            if (!texture) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here. Unity returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        /// <summary>
        /// The shader argument is dropped here, while a Unity material keeps and exposes it.
        /// </summary>
        public Material(Shader shader) { }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Vector4> values = new Dictionary<string, Vector4>();
        public void SetFloat(string key, float value) { values[key] = new Vector4(value, 0, 0, 0); }
        public void SetVector(string key, Vector4 value) { values[key] = value; }
        public Vector4 GetVector(string key) => values.TryGetValue(key, out var v) ? v : Vector4.zero;
    }

    public class Renderer : Component
    {
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock into)
        {
            into.values.Clear();
            foreach (var pair in block.values) into.values[pair.Key] = pair.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock from)
        {
            block.values.Clear();
            foreach (var pair in from.values) block.values[pair.Key] = pair.Value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera camera);
        public static CameraCallback onPreCull;
        internal static readonly List<Camera> all = new List<Camera>();
        internal Camera() { all.Add(this); }
        public float depth { get; set; }
        public RenderTexture targetTexture { internal get; set; }
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        public void CopyFrom(Camera other)
        {
            depth = other.depth; targetTexture = other.targetTexture; projectionMatrix = other.projectionMatrix; enabled = other.enabled;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public AudioClip clip { get; set; }
        /// <summary>
        /// Play, Stop, Pause and UnPause have empty bodies, and playOnAwake starts nothing, so no
        /// sound is made. Unity's AudioSource plays the clip.
        /// </summary>
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void UnPause() { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        internal RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) { this.loadType = loadType; }
    }

    // Keeps every live behaviour in creation order and calls its messages by name, as the engine does.
    internal static class Lifecycle
    {
        internal static readonly List<Component> live = new List<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Added(Component c)
        {
            live.Add(c);
            // Awake runs as soon as the component is added, even on an inactive object. Unity
            // holds Awake back until the object first becomes active in the hierarchy.
            Call(c, "Awake");
            if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Removed(Component c)
        {
            live.Remove(c);
            if (c is Camera cam) Camera.all.Remove(cam);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var c in live.ToArray())
                if (c is MonoBehaviour b && b.enabled && Below(c.transform, go.transform)) Call(c, active ? "OnEnable" : "OnDisable");
        }

        static bool Below(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        internal static MethodInfo Find(Type type, string name, int arguments)
        {
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == arguments) { m = candidate; break; }
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Call(Component c, string name, params object[] arguments)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Find(c.GetType(), name, arguments.Length);
            if (m == null) return;
            // An exception from the message reaches the caller with its stack kept, and this also
            // ends any Broadcast loop partway. Unity logs an exception thrown by a message and
            // goes on calling the other scripts.
            try { m.Invoke(c, arguments); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Messages go to enabled behaviours on active objects only.
        internal static void Broadcast(string name, params object[] arguments)
        {
            foreach (var c in live.ToArray())
                if (c && c is MonoBehaviour b && b.enabled && c.gameObject.activeInHierarchy) Call(c, name, arguments);
        }
    }
}
