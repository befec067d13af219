/*
 * Stand-in for the Unity engine: plain objects with only the members the mod, example and tests use.
 * AddComponent runs Awake on an active object; nothing is rendered or heard; the program playing
 * the engine advances Time.time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Every object made so far, for Resources.FindObjectsOfTypeAll.</summary>
        internal static readonly List<Object> All = new List<Object>();
        public virtual string name { get; set; }
        /// <summary>
        /// Objects stay in All until DestroyImmediate, even when nothing else refers to them.
        /// </summary>
        public Object() => All.Add(this);

        public static void DestroyImmediate(Object obj)
        {
            // Destroying a GameObject leaves its components in place here, unlike Unity.
            if (obj is Component c) c.gameObject.components.Remove(c);
            All.Remove(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;
        public int layer;
        public string tag;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        public void SetActive(bool value)
        {
            _active = value;
            if (value) components.ToList().ForEach(c => c.Wake());
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (_active) c.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Searches this object, then its children depth first.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
                found = found ?? child.gameObject.GetComponentInChildren<T>(includeInactive);
            return found;
        }
    }

    public class Component : Object
    {
        private bool _awake;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>A component goes by its GameObject's name.</summary>
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (_awake) return;
            _awake = true;
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    /// <summary>Positions are kept as given; rotation and scale don't move children.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;
        public Vector3 position { get => localPosition; set => localPosition = value; }

        /// <summary>
        /// worldPositionStays is ignored.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshRenderer : Renderer { }
    public class Collider : Component { public bool isTrigger; }
    public class BoxCollider : Collider { public Vector3 center, size; }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true, loop;
        public float spatialBlend, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Playing never ends by itself here; in Unity a non-looping clip stops when it finishes.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// Does nothing and leaves isPlaying unchanged; Unity plays the clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public static class Time
    {
        /// <summary>Seconds since start; the program playing the engine moves it on each frame.</summary>
        public static float time { get; set; }
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => Rng.Next(minInclusive, maxExclusive);
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader, while Unity returns null for a name it does not know.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>A property exists once it has been set; copies get their own property table.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();
        public Material(Shader shader) { }
        public Material(Material source) => _props = new Dictionary<string, object>(source._props);
        public bool HasProperty(string name) => _props.ContainsKey(name);
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => (Color)_props[name];
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => (Texture)_props[name];
        public void SetFloat(string name, float value) => _props[name] = value;
        public void DisableKeyword(string keyword) { }
    }

    public class Mesh : Object { }
    public class Texture : Object { public FilterMode filterMode; public TextureWrapMode wrapMode; }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => _pixels = new Color32[width * height];
        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public struct Rect { public Rect(float x, float y, float width, float height) { } }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color black => new Color(0f, 0f, 0f);
        /// <summary>
        /// Truncates without clamping; Unity clamps to 0–1 and rounds, so 0.5 gives 127 here but
        /// 128 in Unity.
        /// </summary>
        public static implicit operator Color32(Color c) =>
            new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255));
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }
    public enum AudioRolloffMode { Logarithmic, Linear }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
}
