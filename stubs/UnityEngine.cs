/*
 * Stand-in for the Unity engine (UnityEngine), which can't be had here: plain objects, components,
 * textures, sprites, a frame loop and Resources loading, only as far as the mod and the game
 * stand-in call them. Nothing is drawn and there are no scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }

    public class Object
    {
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // Copies a GameObject with its components and children, and parents the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = Copy(original as GameObject);
            copy.transform.parent = parent;
            return copy as T;
        }

        private static GameObject Copy(GameObject o)
        {
            // The copy keeps the original's name, while Unity gives the copy a "(Clone)" suffix.
            var c = new GameObject(o.name);
            c.SetActive(o.activeSelf);
            c.transform.localPosition = o.transform.localPosition;
            // Components are shallow-copied, so lists such as a sprite list stay shared, and no
            // Awake runs on the copy; Unity gives serialized lists their own copies and runs Awake
            // on active copies.
            foreach (var comp in o.components.Skip(1)) c.Attach((Component)comp.MemberwiseClone());
            foreach (Transform child in o.transform) Copy(child.gameObject).transform.parent = c.transform;
            return c;
        }

        // There are no scene loads here, so everything already stays.
        public static void DontDestroyOnLoad(Object o) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) { this.name = name; transform = (Transform)Attach(new Transform()); }

        /// <summary>
        /// Only the flag changes here, while Unity also runs a pending Awake and OnEnable or
        /// OnDisable when an object is switched.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }
        public T GetComponent<T>() where T : class { return components.OfType<T>().FirstOrDefault(); }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Runs the component's Awake when the object is active in the hierarchy, as the engine does.
        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) c.Call("Awake");
            return c;
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) MonoBehaviour.live.Add(m);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
    }

    public class Transform : Component, IEnumerable
    {
        private Transform up;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 position => up == null ? localPosition : up.position + localPosition;

        public Transform parent
        {
            get { return up; }
            // Reparenting keeps the local position here, unlike Unity, whose parent setter keeps
            // the world position.
            set { up?.children.Remove(this); up = value; value?.children.Add(this); }
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class SpriteRenderer : Component { public Sprite sprite { get; set; } }

    public class BoxCollider2D : Component
    {
        public Vector2 size { get; set; }
        public Vector2 offset { get; set; }
    }

    public class Texture2D : Object
    {
        private Color32[] pixels;
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        // There is no graphics card to upload to.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // The pivot is given as a fraction of the rect and kept in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        /// <summary>
        /// Equality is exact here, while Unity's operator counts vectors within a tiny distance of
        /// each other as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector2 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    // The host's side of the frame loop.
    public static class Engine
    {
        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            // Only Update is called, while Unity also calls Start before a component's first
            // Update.
            foreach (var m in MonoBehaviour.live.ToList())
                if (m.gameObject.activeInHierarchy) m.Call("Update");
        }
    }

    public class ResourcesAPI
    {
        internal static readonly ResourcesAPI Default = new ResourcesAPI();
        public static ResourcesAPI overrideAPI { get; set; }

        protected ResourcesAPI() { }

        // Answers from the game's own resources when the asset is of the type asked for.
        protected internal virtual Object Load(string path, Type systemTypeInstance)
        {
            var o = GameResources.Find(path);
            return o != null && (systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(o)) ? o : null;
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return (ResourcesAPI.overrideAPI ?? ResourcesAPI.Default).Load(path, typeof(T)) as T;
        }
    }
}
