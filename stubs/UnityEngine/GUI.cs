// Stand-in for Unity's immediate-mode GUI (part of the UnityEngine stand-in): control ids, hot and
// keyboard control, buttons, text fields, windows, groups and a one-pass GUILayout. Nothing is
// drawn; each Repaint records what would be, in screen pixels, in Engine.LastFrame.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public enum FocusType { Keyboard = 1, Passive = 2 }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft = 3, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow, Clip }

    // One thing a Repaint drew: its text (or a texture's size) and its rect in screen pixels
    public sealed class Drawn
    {
        public string Text;
        public Rect Rect;
        public bool Enabled;
        public float Alpha;
    }

    public class Event
    {
        private EventType _type;
        // kept in screen pixels; read inside a window or group, relative to it and scaled
        private Vector2 _screen;
        private Vector2 _delta;

        public static Event current { get; internal set; }
        public int button;
        public KeyCode keyCode;
        public char character;

        public EventType type
        {
            get { return _type; }
            set { _type = value; rawType = value; }
        }

        public EventType rawType { get; private set; }

        public Vector2 mousePosition
        {
            get { return _screen / GUI.Scale - GUI.Offset; }
            set { _screen = (value + GUI.Offset) * GUI.Scale; }
        }

        public Vector2 delta
        {
            get { return _delta / GUI.Scale; }
            set { _delta = value * GUI.Scale; }
        }

        public void Use()
        {
            // Using a Layout or Repaint event is ignored silently here, where Unity logs a
            // warning.
            if (_type != EventType.Layout && _type != EventType.Repaint) _type = EventType.Used;
        }

        // while a control is hot, the mouse goes to it alone
        public EventType GetTypeForControl(int controlID)
        {
            bool mouse = _type <= EventType.MouseDrag;
            return mouse && GUIUtility.hotControl != 0 && GUIUtility.hotControl != controlID ? EventType.Ignore : _type;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText;
        public bool wordWrap;
        public TextAnchor alignment;
        public TextClipping clipping;
        public RectOffset border = new RectOffset();
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public Vector2 contentOffset;
        public float fixedHeight;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState();
        public GUIStyleState onFocused = new GUIStyleState();

        public GUIStyle() { }

        // a copy of every value, each state copied too
        public GUIStyle(GUIStyle other)
        {
            foreach (var field in typeof(GUIStyle).GetFields())
            {
                var value = field.GetValue(other);
                var state = value as GUIStyleState;
                field.SetValue(this, state != null ? new GUIStyleState { background = state.background, textColor = state.textColor } : value);
            }
        }

        // There are no fonts, so a character is taken as 0.55 of the font size wide.
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            return new Vector2(content.text.Length * size * 0.55f + padding.horizontal,
                fixedHeight > 0f ? fixedHeight : size * 1.3f + padding.vertical);
        }

        /// <summary>
        /// The width is ignored, so word wrap never adds lines, unlike Unity, which wraps at that
        /// width when wordWrap is on.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) => CalcSize(content).y;

        // a background alone records nothing
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }

        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record(position, richText ? Regex.Replace(content.text, "<[^>]*>", "") : content.text);
        }
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle { padding = new RectOffset(8, 8, 20, 8) };
        public GUIStyle label = new GUIStyle { padding = new RectOffset(2, 2, 2, 2) };
        public GUIStyle button = new GUIStyle { padding = new RectOffset(6, 6, 3, 3) };
        public GUIStyle textField = new GUIStyle { padding = new RectOffset(3, 3, 3, 3) };
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>
        /// The hint and focus type are ignored; ids simply count up from 1 in call order.
        /// </summary>
        public static int GetControlID(int hint, FocusType focus) => GUI.NextId();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color = Color.white;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static readonly GUISkin skin = new GUISkin();

        private static int _lastId;
        private static string _nextName;
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private static readonly Stack<Vector2> Offsets = new Stack<Vector2>();
        private static Vector2 _windowMoved;

        internal static float Scale => matrix.Scale.x;
        internal static Vector2 Offset => Offsets.Count > 0 ? Offsets.Peek() : Vector2.zero;

        // Unity starts each OnGUI call with the GUI state reset and control ids counted anew
        internal static void Reset()
        {
            color = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            _lastId = 0;
            _nextName = null;
            Names.Clear();
            Offsets.Clear();
            GUILayoutUtility.Clear();
        }

        internal static int NextId()
        {
            _lastId++;
            if (_nextName != null) Names[_lastId] = _nextName;
            _nextName = null;
            return _lastId;
        }

        internal static void Record(Rect position, string text)
        {
            if (Event.current.type != EventType.Repaint) return;
            Vector2 at = (new Vector2(position.x, position.y) + Offset) * Scale;
            Engine.Drawing.Add(new Drawn
            {
                Text = text,
                Rect = new Rect(at.x, at.y, position.width * Scale, position.height * Scale),
                Enabled = enabled,
                Alpha = color.a,
            });
        }

        public static void SetNextControlName(string name) => _nextName = name;
        public static string GetNameOfFocusedControl() => Names.TryGetValue(GUIUtility.keyboardControl, out var name) ? name : "";

        // null, or a name drawn in no control, clears the focus
        public static void FocusControl(string name) => GUIUtility.keyboardControl = Names.FirstOrDefault(n => n.Value == name).Key;

        public static void Label(Rect position, GUIContent content, GUIStyle style) => style.Draw(position, content, false, false, false, false);
        public static void DrawTexture(Rect position, Texture image) => Record(position, $"[texture {image.width}x{image.height}]");
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(0, FocusType.Passive);
            Event e = Event.current;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && position.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        return position.Contains(e.mousePosition);
                    }
                    break;
                case EventType.Repaint:
                    style.Draw(position, content, false, false, false, false);
                    break;
            }
            return false;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(0, FocusType.Keyboard);
            Event e = Event.current;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && position.Contains(e.mousePosition))
                    {
                        GUIUtility.keyboardControl = id;
                        e.Use();
                    }
                    break;
                // Only Backspace and typed characters are handled, always at the end of the text;
                // there is no caret, selection, arrow keys, Delete or clipboard as in Unity's text
                // field.
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id) break;
                    if (e.keyCode == KeyCode.Backspace)
                    {
                        if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    }
                    else if (e.character == 0) break;
                    else if (text.Length < maxLength) text += e.character;
                    e.Use();
                    break;
                case EventType.Repaint:
                    style.Draw(position, new GUIContent(text), false, false, false, false);
                    break;
            }
            return text;
        }

        // Runs the window function at once, inside the window and its style's padding
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            style.Draw(clientRect, new GUIContent(text), false, false, false, false);
            _windowMoved = Vector2.zero;
            BeginGroup(clientRect);
            GUILayoutUtility.Push(new Rect(style.padding.left, style.padding.top,
                clientRect.width - style.padding.horizontal, clientRect.height - style.padding.vertical));
            // Unity queues the window function to run after the rest of the OnGUI call and draws
            // windows on top; here it runs inside the call, in code order.
            func(id);
            GUILayoutUtility.Clear();
            EndGroup();
            return new Rect(clientRect.x + _windowMoved.x, clientRect.y + _windowMoved.y, clientRect.width, clientRect.height);
        }

        public static void DragWindow(Rect position)
        {
            int id = GUIUtility.GetControlID(0, FocusType.Passive);
            Event e = Event.current;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    if (e.button == 0 && position.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        _windowMoved += e.delta;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                    }
                    break;
            }
        }

        /// <summary>
        /// Groups only shift positions here; nothing drawn inside is clipped to the group as Unity
        /// would clip it.
        /// </summary>
        public static void BeginGroup(Rect position) => Offsets.Push(Offset + new Vector2(position.x, position.y));
        public static void EndGroup() => Offsets.Pop();
    }

    public sealed class GUILayoutOption
    {
        internal float? Width;
        internal float? Height;
        internal bool Expand;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption { Width = width };
        public static GUILayoutOption Height(float height) => new GUILayoutOption { Height = height };
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption { Expand = expand };
        public static void BeginHorizontal() => GUILayoutUtility.BeginHorizontal();
        public static void EndHorizontal() => GUILayoutUtility.EndHorizontal();
        public static void Space(float pixels) => GUILayoutUtility.Advance(pixels, 0f);

        // room is handed out in one pass, so there is none left over to fill
        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.GetRect(content, style, options), content, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            return GUI.Button(GUILayoutUtility.GetRect(content, style, options), content, style);
        }
    }

    /// <summary>
    /// Places each rect as it is asked for: down a vertical group, left to right in a horizontal one.
    /// </summary>
    public static class GUILayoutUtility
    {
        private sealed class Group
        {
            public bool Horizontal;
            public Rect Area;
            public float Used;
            public float Across;
        }

        private static readonly Stack<Group> Groups = new Stack<Group>();

        internal static void Clear() => Groups.Clear();
        internal static void Push(Rect area) => Groups.Push(new Group { Area = area });

        internal static void BeginHorizontal()
        {
            var g = Groups.Peek();
            var area = g.Horizontal
                ? new Rect(g.Area.x + g.Used, g.Area.y, g.Area.width - g.Used, 0f)
                : new Rect(g.Area.x, g.Area.y + g.Used, g.Area.width, 0f);
            Groups.Push(new Group { Horizontal = true, Area = area });
        }

        internal static void EndHorizontal()
        {
            var row = Groups.Pop();
            Take(row.Used, row.Across);
        }

        internal static void Advance(float along, float across)
        {
            var g = Groups.Peek();
            g.Used += along;
            g.Across = Mathf.Max(g.Across, across);
        }

        private static void Take(float width, float height)
        {
            if (Groups.Peek().Horizontal) Advance(width, height);
            else Advance(height, width);
        }

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            var size = style.CalcSize(content);
            return GetRect(size.x, size.y, options);
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
        {
            var g = Groups.Peek();
            foreach (var option in options)
            {
                // Nothing stretches unless ExpandWidth(true) is given, while Unity stretches
                // buttons across a vertical group by default.
                width = option.Width ?? (option.Expand ? g.Area.width - (g.Horizontal ? g.Used : 0f) : width);
                height = option.Height ?? height;
            }
            // Style margins are never added between items, unlike in Unity's layout.
            var r = g.Horizontal
                ? new Rect(g.Area.x + g.Used, g.Area.y, width, height)
                : new Rect(g.Area.x, g.Area.y + g.Used, width, height);
            Take(width, height);
            return r;
        }
    }
}
