// Stand-in for Unity's engine (UnityEngine): input and a minimal immediate-mode GUI. Controls are
// laid out and hit-tested for real; nothing is drawn, but each frame's controls are listed in
// GUI.controls with their screen rects, which is what the host shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Tab }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == Engine.key;
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.clicked;
    }

    public class Event
    {
        public static readonly Event current = new Event();
        public Vector2 mousePosition => new Vector2(Engine.mouse.x - GUI.offset.x, Engine.mouse.y - GUI.offset.y);
    }

    public class GUIStyle { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static bool enabled = true;
        public static Color color = Color.white;
        /// <summary>The controls of the frame drawn last: kind, text, screen rect and whether enabled.</summary>
        public static List<(string kind, string text, Rect rect, bool enabled)> controls = new List<(string, string, Rect, bool)>();
        internal static Vector2 offset;
        static Rect focus;

        internal static void Begin()
        {
            controls = new List<(string, string, Rect, bool)>();
            enabled = true;
            offset = Vector2.zero;
        }

        static Rect Record(string kind, string text, Rect r)
        {
            r = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
            controls.Add((kind, text, r, enabled));
            return r;
        }

        public static void Label(Rect r, string text) => Record("Label", text, r);
        /// <summary>
        /// The style is ignored here, while Unity draws with it.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) => Record("Label", text, r);
        public static void Box(Rect r, string text) => Record("Box", text, r);
        public static void DrawTexture(Rect r, Texture texture) => Record("Texture", texture ? texture.name : null, r);

        public static bool Button(Rect r, string text)
        {
            Rect screen = Record("Button", text, r);
            return enabled && Engine.clicked && screen.Contains(Engine.mouse);
        }

        /// <summary>A click focuses the field; typed text then replaces its text, cut to maxLength.</summary>
        public static string TextField(Rect r, string text, int maxLength)
        {
            Rect screen = Record("TextField", text, r);
            if (Engine.clicked && screen.Contains(Engine.mouse)) focus = screen;
            if (Engine.typed != null && focus.Equals(screen))
                text = Engine.typed.Length > maxLength ? Engine.typed.Substring(0, maxLength) : Engine.typed;
            return text;
        }

        public static Rect Window(int id, Rect r, WindowFunction function, string title)
        {
            Record("Window", title, r);
            offset = new Vector2(r.x, r.y);
            GUILayout.Begin();
            function(id);
            offset = Vector2.zero;
            return r;
        }
    }

    public class GUILayoutOption
    {
        internal bool height;
        internal float value;
    }

    /// <summary>Stacks controls in rows and columns from the window's top left corner.</summary>
    public static class GUILayout
    {
        class Group { public bool horizontal; public float x, y, left, top, right, bottom; public GUILayoutOption[] options; }
        static readonly Stack<Group> groups = new Stack<Group>();
        static Group current;

        internal static void Begin()
        {
            groups.Clear();
            current = new Group { x = 10, y = 10, left = 10, top = 10, right = 10, bottom = 10, options = new GUILayoutOption[0] };
        }

        static Rect Place(float width, float height)
        {
            Rect r = new Rect(current.x, current.y, width, height);
            if (current.horizontal) current.x += width; else current.y += height;
            current.right = Math.Max(current.right, r.x + width);
            current.bottom = Math.Max(current.bottom, r.y + height);
            return GUILayoutUtility.last = r;
        }

        static float Size(GUILayoutOption[] options, bool height, float otherwise) =>
            options.LastOrDefault(o => o.height == height)?.value ?? otherwise;

        static void Push(bool horizontal, GUILayoutOption[] options)
        {
            groups.Push(current);
            current = new Group { horizontal = horizontal, x = current.x, y = current.y, left = current.x, top = current.y, right = current.x, bottom = current.y, options = options };
        }

        static void Pop()
        {
            Group group = current;
            current = groups.Pop();
            Place(Size(group.options, false, group.right - group.left), Size(group.options, true, group.bottom - group.top));
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption { value = width };
        public static GUILayoutOption Height(float height) => new GUILayoutOption { height = true, value = height };
        /// <summary>
        /// Labels without a size option get 100 by 20 here, while Unity sizes them to their text.
        /// </summary>
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(Place(Size(options, false, 100), Size(options, true, 20)), text);
        public static void Space(float pixels) => Place(current.horizontal ? pixels : 0, current.horizontal ? 0 : pixels);
        /// <summary>
        /// This takes no space here, while in Unity it fills the leftover room.
        /// </summary>
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => Push(true, options);
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) => Push(true, options);
        public static void EndHorizontal() => Pop();
        public static void BeginVertical(params GUILayoutOption[] options) => Push(false, options);
        public static void EndVertical() => Pop();
        public static void EndScrollView() => Pop();

        public static Vector2 BeginScrollView(Vector2 position, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            // This neither clips nor scrolls here, and the position comes back unchanged, unlike
            // in Unity.
            Push(false, options);
            return position;
        }
    }

    public static class GUILayoutUtility
    {
        internal static Rect last;
        public static Rect GetLastRect() => last;
    }
}
