// Stand-in for Unity's immediate-mode GUI (UnityEngine): Event.current, labels that record what
// a Repaint shows, invisible buttons that answer a mouse-up inside their rect, scroll views that
// offset and clip, and draw calls that draw nothing. Only the members its callers use.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        public static Event current { get; internal set; } = new Event(EventType.Layout, Vector2.zero, Vector2.zero);

        private readonly Vector2 _screenPosition;

        internal Event(EventType type, Vector2 screenPosition, Vector2 delta)
        {
            this.type = type;
            _screenPosition = screenPosition;
            this.delta = delta;
        }

        public EventType type { get; set; }
        public Vector2 delta { get; }
        /// <summary>In the coordinates of the innermost scroll view, as Unity reports it.</summary>
        public Vector2 mousePosition => _screenPosition - GUI.Offset;
        internal Vector2 screenPosition => _screenPosition;

        public void Use() { type = EventType.Used; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            // Padding and margin are not copied in this stub; Unity's copy constructor copies
            // every style setting.
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            normal.textColor = other.normal.textColor;
        }

        public static GUIStyle none => new GUIStyle();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public RectOffset padding { get; set; }
        public RectOffset margin { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIContent
    {
        public static GUIContent none => new GUIContent();
    }

    /// <summary>A label as the last Repaint showed it: its text and its visible screen rect.</summary>
    public readonly struct ShownLabel
    {
        public readonly string Text;
        public readonly Rect Rect;

        public ShownLabel(string text, Rect rect) { Text = text; Rect = rect; }
    }

    public static class GUI
    {
        private static readonly List<(Vector2 offset, Rect clip)> Clips = new List<(Vector2, Rect)>();
        internal static readonly List<ShownLabel> Recording = new List<ShownLabel>();

        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static int depth;
        public static GUISkin skin { get; } = new GUISkin();

        internal static Vector2 Offset => Clips.Count == 0 ? Vector2.zero : Clips[Clips.Count - 1].offset;
        private static Rect Clip => Clips.Count == 0 ? new Rect(0f, 0f, Screen.width, Screen.height) : Clips[Clips.Count - 1].clip;

        internal static void ResetFrame()
        {
            Clips.Clear();
            color = Color.white;
            matrix = Matrix4x4.identity;
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            Vector2 o = Offset;
            Rect clip = Clip;
            float x0 = Mathf.Max(position.x + o.x, clip.x), y0 = Mathf.Max(position.y + o.y, clip.y);
            float x1 = Mathf.Min(position.xMax + o.x, clip.xMax), y1 = Mathf.Min(position.yMax + o.y, clip.yMax);
            if (x1 > x0 && y1 > y0)
            {
                Recording.Add(new ShownLabel(text, new Rect(x0, y0, x1 - x0, y1 - y0)));
            }
        }

        /// <summary>True on a mouse-up inside the rect and inside the visible clip; it takes the event.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Event.current;
            // Any mouse-up inside counts here, whereas Unity's button also needs the press to have
            // started on it.
            if (e.type != EventType.MouseUp || !position.Contains(e.mousePosition) || !Clip.Contains(e.screenPosition))
            {
                return false;
            }
            e.Use();
            return true;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            Vector2 o = Offset;
            Rect outer = Clip;
            var screen = new Rect(position.x + o.x, position.y + o.y, position.width, position.height);
            float x0 = Mathf.Max(screen.x, outer.x), y0 = Mathf.Max(screen.y, outer.y);
            var clip = new Rect(x0, y0, Mathf.Max(0f, Mathf.Min(screen.xMax, outer.xMax) - x0), Mathf.Max(0f, Mathf.Min(screen.yMax, outer.yMax) - y0));
            // The scroll position comes back unchanged and no scrollbar is drawn or dragged,
            // unlike Unity's scroll view.
            Clips.Add((new Vector2(screen.x, screen.y) - scrollPosition, clip));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Clips.RemoveAt(Clips.Count - 1);
        }

        /// <summary>
        /// Both draw calls do nothing in this stub, where Unity draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            float r = angle * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            var rotate = new Matrix4x4 { m00 = c, m01 = -s, m10 = s, m11 = c, m03 = pivot.x - c * pivot.x + s * pivot.y, m13 = pivot.y - s * pivot.x - c * pivot.y };
            GUI.matrix = rotate * GUI.matrix;
        }
    }
}
