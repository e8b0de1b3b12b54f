// Stand-in for the Unity engine's immediate-mode GUI: nothing is drawn. Each frame OnGUI runs once
// for the frame's mouse event (from the touch queue) and once to repaint; a button returns true when
// a press and release fall in its rect. GUILayout stacks rects plainly, top to bottom (left to right
// in a horizontal group). What the repaint pass laid out is kept for the host's `show`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8, Used = 12,
        mouseDown = 0, mouseUp = 1, mouseDrag = 3, repaint = 7
    }

    public enum FocusType { Passive }

    public class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public Vector2 delta;

        public static Event current { get; internal set; }

        public void Use() { type = EventType.Used; }
    }

    public class GUIContent
    {
        public string text;
        public Texture image;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public float fixedHeight;
        public float fixedWidth;

        public GUIStyle() { }

        /// <summary>Old Unity turned a style name into the current skin's style.</summary>
        public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str); }

        /// <summary>
        /// Ignores content and width and answers fixedHeight or one 30-unit line; Unity's
        /// CalcHeight measures the content wrapped to the given width.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) { return fixedHeight > 0f ? fixedHeight : GUILayout.LineHeight; }
    }

    public class GUISkin : Object, IEnumerable
    {
        readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle toggle = new GUIStyle { name = "toggle" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        /// <summary>A blank skin answers every style name with a plain style of that name.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            GUIStyle s;
            // Unity's FindStyle gives null for a name the skin lacks; here a style is made and
            // kept under that name, so the string-to-style conversion never yields null.
            if (!m_styles.TryGetValue(styleName, out s)) { s = new GUIStyle { name = styleName }; m_styles[styleName] = s; }
            return s;
        }

        public IEnumerator GetEnumerator()
        {
            List<GUIStyle> all = new List<GUIStyle> { box, button, label, textField, toggle, scrollView };
            all.AddRange(customStyles);
            all.AddRange(m_styles.Values);
            return all.GetEnumerator();
        }
    }

    public sealed class GUILayoutOption
    {
        internal float width = -1f, height = -1f;
    }

    /// <summary>One thing the last repaint pass laid out: kind, text and screen rect.</summary>
    public struct GUIRecord
    {
        public string kind;
        public string text;
        public Rect rect;
    }

    public static class GUIUtility
    {
        static int s_nextId;
        public static int hotControl;

        /// <summary>
        /// The focus type is ignored and numbers never repeat, so a control gets a new ID on every
        /// call; Unity gives a control the same ID in each event pass of a frame.
        /// </summary>
        public static int GetControlID(FocusType focus) { return ++s_nextId; }

        /// <summary>
        /// Empty: Unity rotates the GUI matrix about the pivot, but here later controls are
        /// recorded and hit-tested unrotated.
        /// </summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public static class GUI
    {
        static GUISkin s_defaultSkin;
        static GUISkin s_skin;
        internal static List<GUIRecord> s_drawing = new List<GUIRecord>();
        static List<GUIRecord> s_lastFrame = new List<GUIRecord>();
        static Vector2 s_pressPosition;

        public static Color color = Color.white;
        static readonly Dictionary<MonoBehaviour, int> s_depths = new Dictionary<MonoBehaviour, int>();

        /// <summary>The sorting depth of the behaviour whose callback runs; lower is nearer the front.</summary>
        public static int depth
        {
            get { return GetDepth(Engine.Current); }
            set { if (Engine.Current != null) s_depths[Engine.Current] = value; }
        }

        public static GUISkin skin
        {
            get
            {
                if (s_skin != null) return s_skin;
                if (s_defaultSkin == null) s_defaultSkin = new GUISkin();
                return s_defaultSkin;
            }
            set { s_skin = value; }
        }

        /// <summary>What the last frame's repaint pass laid out.</summary>
        public static IList<GUIRecord> LastFrame { get { return s_lastFrame; } }

        internal static void RunOnGUI(List<MonoBehaviour> behaviours)
        {
            List<MonoBehaviour> withGui = behaviours.FindAll(b => Engine.FindMethod(b.GetType(), "OnGUI", false) != null);
            if (Input.Touching)
            {
                Touch t = Input.Current;
                Vector2 p = new Vector2(t.position.x, Screen.height - t.position.y);
                EventType type = t.phase == TouchPhase.Began ? EventType.MouseDown
                    : t.phase == TouchPhase.Ended ? EventType.MouseUp
                    : t.phase == TouchPhase.Moved ? EventType.MouseDrag : EventType.Layout;
                if (type == EventType.MouseDown) s_pressPosition = p;
                if (type != EventType.Layout)
                {
                    Pass(withGui, new Event { type = type, mousePosition = p, delta = new Vector2(t.deltaPosition.x, -t.deltaPosition.y) });
                }
            }
            s_drawing = new List<GUIRecord>();
            Pass(withGui, new Event { type = EventType.Repaint });
            s_lastFrame = s_drawing;
        }

        /// <summary>A mouse event goes to the front behaviour first, so what it uses never reaches those behind;
        /// the repaint draws from the back.</summary>
        static void Pass(List<MonoBehaviour> behaviours, Event e)
        {
            List<MonoBehaviour> order = e.type == EventType.Repaint ? behaviours.OrderByDescending(GetDepth).ToList() : behaviours.OrderBy(GetDepth).ToList();
            foreach (MonoBehaviour mb in order)
            {
                if (mb.m_destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                Event.current = e;
                color = Color.white;
                GUILayout.BeginPass();
                Engine.Call(mb, "OnGUI");
            }
            Event.current = null;
        }

        static int GetDepth(MonoBehaviour mb)
        {
            int d;
            return mb != null && s_depths.TryGetValue(mb, out d) ? d : 0;
        }

        internal static void Record(string kind, object content, Rect rect)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            s_drawing.Add(new GUIRecord { kind = kind, text = TextOf(content), rect = rect });
        }

        static string TextOf(object content)
        {
            if (content == null) return "";
            if (content is string) return (string)content;
            if (content is GUIContent) return ((GUIContent)content).text ?? (((GUIContent)content).image != null ? "[image]" : "");
            if (content is Texture) return "[" + ((Texture)content).name + "]";
            return content.ToString();
        }

        /// <summary>True on the release of a press that began and ended in the rect.</summary>
        internal static bool Clicked(Rect rect)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseUp) return false;
            if (!rect.Contains(e.mousePosition) || !rect.Contains(s_pressPosition)) return false;
            e.Use();
            return true;
        }

        public static bool Button(Rect position, string text) { return Button(position, (object)text, null); }

        static bool Button(Rect position, object content, GUIStyle style)
        {
            Record("button", content, position);
            return Clicked(position);
        }

        public static void Box(Rect position, string text, GUIStyle style) { Record("box", text, position); }
        public static void Label(Rect position, string text, GUIStyle style) { Record("label", text, position); }
        public static void Label(Rect position, Texture image) { Record("label", image, position); }

        /// <summary>
        /// Both overloads are empty: Unity draws the texture into the rect, but here nothing is
        /// recorded, so it never appears in LastFrame.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() { return GUILayout.s_lastRect; }
    }

    public static class GUILayout
    {
        internal const float LineHeight = 30f;

        class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor;
            public float extent;
        }

        static readonly Stack<Group> s_groups = new Stack<Group>();
        static Rect? s_focus;

        internal static void BeginPass()
        {
            s_groups.Clear();
            s_groups.Push(new Group { rect = new Rect(0f, 0f, Screen.width, Screen.height) });
        }

        static Group Top
        {
            get
            {
                if (s_groups.Count == 0) BeginPass();
                return s_groups.Peek();
            }
        }

        static void Size(GUILayoutOption[] options, GUIStyle style, out float w, out float h)
        {
            Group g = Top;
            // Unity sizes a control in a horizontal group by its content; here each one is 100
            // wide, and in a vertical group the group's full width, unless fixedWidth or a Width
            // option says otherwise.
            w = g.horizontal ? 100f : g.rect.width;
            h = style != null && style.fixedHeight > 0f ? style.fixedHeight : LineHeight;
            if (style != null && style.fixedWidth > 0f) w = style.fixedWidth;
            if (options == null) return;
            foreach (GUILayoutOption o in options)
            {
                if (o == null) continue;
                if (o.width >= 0f) w = o.width;
                if (o.height >= 0f) h = o.height;
            }
        }

        internal static Rect s_lastRect;

        static Rect Next(float w, float h)
        {
            Rect r = Place(w, h);
            s_lastRect = r;
            return r;
        }

        static Rect Place(float w, float h)
        {
            Group g = Top;
            Rect r;
            if (g.horizontal)
            {
                r = new Rect(g.rect.x + g.cursor, g.rect.y, w, h);
                g.cursor += w;
                g.extent = Math.Max(g.extent, h);
            }
            else
            {
                r = new Rect(g.rect.x, g.rect.y + g.cursor, w, h);
                g.cursor += h;
                g.extent = Math.Max(g.extent, w);
            }
            return r;
        }

        static Rect Next(GUILayoutOption[] options, GUIStyle style)
        {
            float w, h;
            Size(options, style, out w, out h);
            return Next(w, h);
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption { width = width }; }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption { height = height }; }
        /// <summary>
        /// MaxWidth and the two Expand options return blank options that Size skips; in Unity they
        /// cap or stretch the control.
        /// </summary>
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }

        public static void BeginArea(Rect screenRect) { BeginArea(screenRect, (GUIStyle)null); }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
            Group parent = Top;
            Rect r = new Rect(parent.rect.x + screenRect.x, parent.rect.y + screenRect.y, screenRect.width, screenRect.height);
            s_groups.Push(new Group { rect = r });
        }

        public static void BeginArea(Rect screenRect, string text, GUIStyle style) { BeginArea(screenRect, style); }

        public static void EndArea() { if (s_groups.Count > 1) s_groups.Pop(); }

        static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            Group parent = Top;
            float x = parent.rect.x + (parent.horizontal ? parent.cursor : 0f);
            float y = parent.rect.y + (parent.horizontal ? 0f : parent.cursor);
            float w = parent.horizontal ? parent.rect.width - parent.cursor : parent.rect.width;
            float h = parent.horizontal ? parent.rect.height : parent.rect.height - parent.cursor;
            if (options != null) foreach (GUILayoutOption o in options) { if (o != null && o.width >= 0f) w = o.width; if (o != null && o.height >= 0f) h = o.height; }
            s_groups.Push(new Group { rect = new Rect(x, y, w, h), horizontal = horizontal });
        }

        static void EndGroup()
        {
            if (s_groups.Count <= 1) return;
            Group g = s_groups.Pop();
            Group parent = Top;
            float w = g.horizontal ? g.cursor : Math.Max(g.extent, 0f);
            float h = g.horizontal ? g.extent : g.cursor;
            if (parent.horizontal) { parent.cursor += w; parent.extent = Math.Max(parent.extent, h); }
            else { parent.cursor += h; parent.extent = Math.Max(parent.extent, w); }
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { BeginGroup(true, options); }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(true, options); }
        public static void EndHorizontal() { EndGroup(); }
        public static void BeginVertical(params GUILayoutOption[] options) { BeginGroup(false, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { BeginGroup(false, options); }
        public static void EndVertical() { EndGroup(); }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // Unity's scroll view moves on drag or wheel and clips its content; here the position
            // comes back unchanged and the content is laid out as a plain vertical group.
            BeginGroup(false, options);
            return scrollPosition;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return BeginScrollView(scrollPosition, options); }

        public static void EndScrollView() { EndGroup(); }

        /// <summary>
        /// Empty: in Unity this takes the group's leftover room and pushes later controls aside,
        /// but here they follow with no gap.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void Space(float pixels)
        {
            Group g = Top;
            g.cursor += pixels;
        }

        public static void Label(string text, params GUILayoutOption[] options) { Label((object)text, null, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label((object)text, style, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { Label((object)image, null, options); }

        static void Label(object content, GUIStyle style, GUILayoutOption[] options) { GUI.Record("label", content, Next(options, style)); }

        public static void Box(Texture image, params GUILayoutOption[] options) { GUI.Record("box", image, Next(options, null)); }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button((object)text, null, options); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button((object)text, style, options); }
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return Button((object)image, style, options); }

        static bool Button(object content, GUIStyle style, GUILayoutOption[] options)
        {
            Rect r = Next(options, style);
            GUI.Record("button", content, r);
            return GUI.Clicked(r);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            Rect r = Next(options, null);
            GUI.Record("toggle", text, r);
            return GUI.Clicked(r) ? !value : value;
        }

        /// <summary>A text field shows its text; typing reaches it through the phone's keyboard stand-in.</summary>
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            Rect r = Next(options, null);
            GUI.Record("field", text, r);
            if (GUI.Clicked(r)) s_focus = r;
            string typed = s_focus.HasValue && s_focus.Value.Equals(r) ? TouchScreenKeyboard.TakeFieldText() : null;
            if (typed != null) text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            return text;
        }

        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            for (int i = 0; i < contents.Length; i++)
            {
                // xCount is ignored: each cell is placed as its own control in the group and sized
                // by the options, whereas Unity lays xCount cells to a row inside one rect that
                // the options size.
                Rect r = Next(options, style);
                GUI.Record("button", contents[i], r);
                if (GUI.Clicked(r)) selected = i;
            }
            return selected;
        }
    }
}
