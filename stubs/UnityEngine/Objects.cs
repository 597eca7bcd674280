// Stand-in for the Unity engine's object model (UnityEngine): objects that compare equal to null
// once destroyed, game objects with components and a world-space transform hierarchy, cameras
// with a pinhole projection, box colliders and raycasts, time, screen, cursor and the drawing
// resources (which draw nothing here). Only the members its callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Object
    {
        /// <summary>Every live object in creation order; the engine loop and the Find calls walk it.</summary>
        internal static readonly List<Object> Live = new List<Object>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private bool _destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        internal bool IsDestroyed => _destroyed;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>As in Unity, the object goes at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !PendingDestroy.Contains(obj))
            {
                PendingDestroy.Add(obj);
            }
        }

        internal static void FlushDestroyed()
        {
            Object[] pending = PendingDestroy.ToArray();
            PendingDestroy.Clear();
            foreach (Object o in pending)
            {
                o.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Marks the root of whatever object is passed in, while Unity applies
                // DontDestroyOnLoad only to root objects and warns for a child.
                go.transform.root.gameObject.KeepOnLoad = true;
            }
        }

        /// <summary>
        /// Both arguments are ignored, so results come in creation order with no active check,
        /// while Unity skips inactive objects under Exclude and sorts by instance ID under
        /// InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object => Live.OfType<T>().ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => Live.OfType<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => Live.OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        internal bool KeepOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public GameObject() : this("New Game Object") { }

        public Transform transform => (Transform)_components[0];
        public string tag { get; set; } = "Untagged";

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Awake runs inside AddComponent, as in Unity.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            EngineLoop.Invoke(component, "Awake");
            return component;
        }

        /// <summary>
        /// A destroyed component stays in the list, so this still returns it, and it then compares
        /// equal to null; Unity no longer returns a destroyed component.
        /// </summary>
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        /// <summary>Finds "/A/B" (a root named A with a child B) or a plain name anywhere.</summary>
        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            foreach (Transform t in Live.OfType<Transform>().Where(t => t.name == parts[0] && (t.parent == null || !path.StartsWith("/"))).ToArray())
            {
                Transform found = t;
                for (int i = 1; i < parts.Length && found != null; i++)
                {
                    found = found.Children.FirstOrDefault(c => c.name == parts[i]);
                }
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            // Components are only flagged as destroyed, so no OnDisable or OnDestroy message is
            // sent, unlike Unity.
            foreach (Component c in _components)
            {
                c.DestroyNow();
            }
            transform.SetParent(null);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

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
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>Position and rotation are kept local to the parent; no scale.</summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 local) => position + rotation * local;
        public Vector3 InverseTransformPoint(Vector3 world) => Quaternion.Inverse(rotation) * (world - position);

        /// <summary>The world position and rotation stay as they were, as Unity's default does.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            position = p;
            rotation = r;
        }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            clearFlags = other.clearFlags;
        }

        /// <summary>Pinhole projection on Screen: pixels from the bottom left, z the depth in metres.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float f = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3(Screen.width * 0.5f + v.x / z * f, Screen.height * 0.5f + v.y / z * f, v.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The world box around the rotated local box.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
                    Vector3 w = transform.TransformPoint(corner);
                    lo = Vector3.Min(lo, w);
                    hi = Vector3.Max(hi, w);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }

    public static class Physics
    {
        /// <summary>The nearest entry of the ray into any enabled collider's box; a ray that starts
        /// inside a box does not hit that box, as in Unity.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            hit = default;
            float best = maxDistance;
            // layerMask is never read, so colliders on every layer are hit, unlike Unity, which
            // skips colliders outside the mask.
            foreach (Collider c in Object.Live.OfType<Collider>().Where(c => c.enabled && !(c.isTrigger && query == QueryTriggerInteraction.Ignore)).ToArray())
            {
                Bounds b = c.bounds;
                float enter = 0f, exit = float.MaxValue;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = ray.origin[i], d = ray.direction[i];
                    if (Math.Abs(d) < 1e-8f)
                    {
                        miss = o < b.min[i] || o > b.max[i];
                        continue;
                    }
                    float t1 = (b.min[i] - o) / d, t2 = (b.max[i] - o) / d;
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > enter) { enter = t1; axis = i; }
                    exit = Math.Min(exit, t2);
                    miss = enter > exit;
                }
                if (miss || axis < 0 || enter > best)
                {
                    continue;
                }
                best = enter;
                Vector3 normal = Vector3.zero;
                normal[axis] = ray.direction[axis] > 0f ? -1f : 1f;
                hit = new RaycastHit { point = ray.GetPoint(enter), normal = normal, distance = enter, collider = c };
            }
            return hit.collider != null;
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed defaults that the host may overwrite, while Unity's Screen size is read-only and
        /// follows the window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static event Action quitting;

        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void ClearHandlers() => quitting = null;
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        /// <summary>
        /// SetPixel and Apply store nothing, so the texture holds no pixels, unlike Unity.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public sealed class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => new Font { name = fontNames[0] };
    }

    public static class Resources
    {
        /// <summary>
        /// Any path gives a new object named after the path, while Unity returns one shared
        /// built-in asset and fails for an unknown path.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
