// Stand-in for the Unity engine (assembly UnityEngine), not Unity itself: the objects, the player
// loop and the plain values that the plug-in and the game stand-in use. Nothing is rendered; see
// GUI.cs for the immediate-mode GUI and the record of what a frame drew.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, KeypadEnter = 271,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    /// <summary>
    /// Stand-in only: runs the player loop that Unity would, one frame a call, and keeps what the
    /// last frame drew.
    /// </summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static Vector2 _mouse;
        internal static List<Drawn> Drawing = new List<Drawn>();

        // what the last Repaint drew, in drawing order
        public static List<Drawn> LastFrame { get; private set; } = new List<Drawn>();

        internal static void Add(MonoBehaviour behaviour)
        {
            Live.Add(behaviour);
            // Only Awake is called on adding; OnEnable and Start, which Unity calls before a
            // behaviour's first Update, never run here.
            Call(behaviour, "Awake");
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var component in go.Components) Destroy(component);
            }
            // Destruction takes effect at once and OnDestroy is never called, while Unity's
            // Destroy waits until the end of the current frame and then calls OnDestroy.
            obj.Destroyed = true;
            if (obj is MonoBehaviour behaviour) Live.Remove(behaviour);
        }

        // Destroys every object, for a test that starts anew
        public static void Reset()
        {
            foreach (var behaviour in Live.ToArray()) Destroy(behaviour.gameObject);
            GUIUtility.hotControl = 0;
            GUIUtility.keyboardControl = 0;
        }

        /// <summary>
        /// One frame of the given length: Update, LateUpdate, then OnGUI with a Layout pass and
        /// each input event, then a Layout and a Repaint pass.
        /// </summary>
        public static void Frame(float seconds, params Event[] input)
        {
            Time.deltaTime = seconds;
            Time.unscaledTime += seconds;
            foreach (var behaviour in Live.ToArray()) Call(behaviour, "Update");
            foreach (var behaviour in Live.ToArray()) Call(behaviour, "LateUpdate");
            foreach (var e in input)
            {
                Pass(new Event { type = EventType.Layout, mousePosition = _mouse });
                if (e.type <= EventType.MouseDrag) _mouse = e.mousePosition;
                Pass(e);
            }
            Pass(new Event { type = EventType.Layout, mousePosition = _mouse });
            Drawing = new List<Drawn>();
            Pass(new Event { type = EventType.Repaint, mousePosition = _mouse });
            LastFrame = Drawing;
        }

        private static void Pass(Event e)
        {
            Event.current = e;
            foreach (var behaviour in Live.ToArray())
            {
                GUI.Reset();
                Call(behaviour, "OnGUI");
            }
            GUI.Reset();
            Event.current = null;
        }

        // Unity calls these by name, private or not, and logs what one throws
        private static void Call(MonoBehaviour behaviour, string name)
        {
            if (behaviour.Destroyed) return;
            var method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }

    public class Object
    {
        internal bool Destroyed;
        public string name;
        public HideFlags hideFlags;

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        // there are no scenes to unload, so everything stays anyway
        public static void DontDestroyOnLoad(Object target) { }

        // as in Unity, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b)
        {
            bool aNone = (object)a == null || a.Destroyed;
            bool bNone = (object)b == null || b.Destroyed;
            return aNone || bNone ? aNone && bNone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        /// <summary>
        /// No Transform is added, unlike Unity, where every new GameObject gets one.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Add(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// These can be set here so a test can change the screen size; in Unity they are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        // halves round to the even number, as in Unity
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    // Only the scale is kept: nothing here moves or turns the GUI
    public struct Matrix4x4
    {
        internal Vector3 Scale;

        public static Matrix4x4 identity => TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, 1f));
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4 { Scale = s };
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        public override string ToString() => $"({x:0.#}, {y:0.#}, {width:0.#}x{height:0.#})";
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mip chain are ignored; pixels are kept as Color values whatever the
        /// format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        // there is no graphics card to upload to
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }
}
