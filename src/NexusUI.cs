/*
 * Supplies immediate-mode GUI drawing helpers and a shared colour palette for the plugin's
 * interface. EnsureInit lazily builds a font and a set of procedural textures once, and most shape
 * helpers draw by tinting a texture through GUI.color. Sizes passed in are design units that S and
 * SF multiply by the shared Scale field. Text builds label styles and caches them in a dictionary
 * keyed by every parameter, so repeated calls each frame reuse one GUIStyle. Shape helpers return
 * early unless the current event is Repaint, while widgets that show text or take clicks also run
 * on other events.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ShipSortNexus;

public static class NexusUI
{
    public static readonly Color Ink = new Color32(4, 8, 14, 255);
    public static readonly Color Panel = new Color32(7, 15, 24, 255);
    public static readonly Color Panel2 = new Color32(10, 23, 35, 255);
    public static readonly Color Cyan = new Color32(70, 240, 255, 255);
    public static readonly Color CyanDim = new Color32(38, 130, 150, 255);
    public static readonly Color Mint = new Color32(65, 255, 190, 255);
    public static readonly Color Amber = new Color32(255, 184, 82, 255);
    public static readonly Color Red = new Color32(255, 82, 112, 255);
    public static readonly Color TextPrimary = new Color32(210, 232, 240, 255);
    public static readonly Color Muted = new Color32(112, 148, 164, 255);
    public static readonly Color LineColor = new Color32(30, 90, 108, 255);
    public static Font Font;
    /// <summary>
    /// Multiplier applied by S and SF to every design-unit size, thickness and offset handed to
    /// these helpers.
    /// </summary>
    public static float Scale = 1f;

    private static bool _initialized;
    private static Texture2D _white;
    private static Texture2D _grid;
    private static Texture2D _glow;
    private static Texture2D _header;
    private static Texture2D _scan;
    /// <summary>
    /// Style cache filled by Text; entries stay for the life of the class, one per distinct
    /// parameter combination.
    /// </summary>
    private static readonly Dictionary<string, GUIStyle> _styles = new();

    public static Texture2D White { get { EnsureInit(); return _white; } }

    /// <summary>
    /// The flag is set before the resources are built, so this body runs at most once even if a
    /// later step throws.
    /// </summary>
    public static void EnsureInit()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        Font = CreateFont();
        _white = MakeSolid(Color.white);
        _grid = MakeGrid();
        _glow = MakeGlow();
        _header = MakeHeader();
        _scan = MakeScan();
    }

    /// <summary>
    /// Scaled size rounded to whole pixels, used for font sizes; for example Scale 1.2 and value 15
    /// give 18.
    /// </summary>
    public static int S(float value)
    {
        return Mathf.RoundToInt(value * Scale);
    }

    /// <summary>
    /// Unrounded counterpart of S, used for rect geometry where fractional pixels are acceptable.
    /// </summary>
    public static float SF(float value)
    {
        return value * Scale;
    }

    public static GUIStyle Text(int size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft,
        FontStyle fontStyle = FontStyle.Normal, bool wrap = false)
    {
        EnsureInit();
        // The key holds the unscaled size, so the scaled fontSize is fixed when a style is first
        // created and reused for later calls with the same key. Colour goes in as an RGBA hex
        // string, so colours that differ only in alpha get separate styles.
        string key = size + "|" + ColorUtility.ToHtmlStringRGBA(color) + "|" + (int)anchor + "|" + (int)fontStyle + "|" + (wrap ? 1 : 0);
        if (!_styles.TryGetValue(key, out GUIStyle style))
        {
            // GUI.skin is only reachable from inside an OnGUI call, so the first Text call for a
            // key must happen there. Font size is floored at 8 pixels: size 5 at Scale 1 becomes
            // 8.
            style = new GUIStyle(GUI.skin.label)
            {
                font = Font,
                fontSize = Mathf.Max(8, S(size)),
                alignment = anchor,
                wordWrap = wrap,
                richText = true,
                clipping = TextClipping.Clip,
                padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0)
            };
            style.normal.textColor = color;
            _styles[key] = style;
        }

        return style;
    }

    public static void Label(Rect rect, string text, int size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft,
        FontStyle style = FontStyle.Normal)
    {
        GUI.Label(rect, NexusLoc.T(text), Text(size, color, anchor, style));
    }

    public static void LabelWrap(Rect rect, string text, int size, Color color, TextAnchor anchor = TextAnchor.UpperLeft)
    {
        GUI.Label(rect, NexusLoc.T(text), Text(size, color, anchor, FontStyle.Normal, true));
    }

    /// <summary>
    /// Stretches the 1x1 white texture over the rect and tints it with GUI.color; the previous
    /// GUI.color is restored so the tint does not carry over to later drawing.
    /// </summary>
    public static void Rect(Rect rect, Color color)
    {
        // OnGUI runs for layout and input events too; drawing only on Repaint avoids repeated
        // work.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        Color old = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, White);
        GUI.color = old;
    }

    /// <summary>
    /// Same tint-and-draw pattern as Rect but with a caller-supplied texture.
    /// </summary>
    public static void Gradient(Rect rect, Texture2D texture, Color color)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        Color old = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, texture);
        GUI.color = old;
    }

    /// <summary>
    /// Alias that forwards to Frame with the same arguments.
    /// </summary>
    public static void Border(Rect rect, Color color, float thickness = 1f)
    {
        Frame(rect, color, thickness);
    }

    public static void Frame(Rect rect, Color color, float thickness = 1f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        // Four edge strips, each at least one pixel thick after scaling; the strips overlap at the
        // corners.
        float t = Mathf.Max(1f, SF(thickness));
        Rect(new Rect(rect.x, rect.y, rect.width, t), color);
        Rect(new Rect(rect.x, rect.yMax - t, rect.width, t), color);
        Rect(new Rect(rect.x, rect.y, t, rect.height), color);
        Rect(new Rect(rect.xMax - t, rect.y, t, rect.height), color);
    }

    /// <summary>
    /// Draws a segment as a thin horizontal rect rotated about point a. Width is in raw pixels, not
    /// scaled. For a at (0,0) and b at (0,10) the angle is 90 degrees and the strip is 10 long.
    /// </summary>
    public static void Line(Vector2 a, Vector2 b, Color color, float width = 1f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        float length = Vector2.Distance(a, b);
        // Near-zero lengths are skipped, where the angle is undefined and the strip would be
        // invisible.
        if (length < 0.01f)
        {
            return;
        }

        float angle = Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
        Matrix4x4 old = GUI.matrix;
        // The rotation is applied to GUI.matrix, which is saved first and restored afterwards so
        // later drawing is not rotated.
        GUIUtility.RotateAroundPivot(angle, a);
        Rect(new Rect(a.x, a.y - width * 0.5f, length, width), color);
        GUI.matrix = old;
    }

    /// <summary>
    /// Approximates the circle with segments chords starting at angle 0; the last point lands back
    /// on the start, closing the loop. A segment count of zero or less draws nothing.
    /// </summary>
    public static void Circle(Vector2 center, float radius, Color color, int segments = 48, float width = 1.5f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        Vector2 prev = center + new Vector2(radius, 0f);
        for (int i = 1; i <= segments; i++)
        {
            float angle = Mathf.PI * 2f * i / segments;
            Vector2 next = center + new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            Line(prev, next, color, width);
            prev = next;
        }
    }

    /// <summary>
    /// Angles are in degrees, interpolated linearly from startDeg to endDeg, so endDeg below
    /// startDeg traces backwards. Because GUI y grows downward, increasing angles move clockwise on
    /// screen.
    /// </summary>
    public static void Arc(Vector2 center, float radius, float startDeg, float endDeg, Color color, int segments = 32,
        float width = 1.5f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        float start = startDeg * Mathf.Deg2Rad;
        float end = endDeg * Mathf.Deg2Rad;
        Vector2 prev = center + new Vector2(Mathf.Cos(start), Mathf.Sin(start)) * radius;
        for (int i = 1; i <= segments; i++)
        {
            float angle = Mathf.Lerp(start, end, (float)i / segments);
            Vector2 next = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            Line(prev, next, color, width);
            prev = next;
        }
    }

    /// <summary>
    /// Draws the radial falloff texture tinted by color; the rect sets the glow's extent.
    /// </summary>
    public static void Glow(Rect rect, Color color)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        Color old = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, _glow);
        GUI.color = old;
    }

    public static void Grid(Rect rect, Color color, float spacing = 26f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        Color old = GUI.color;
        GUI.color = color;
        float s = Mathf.Max(8f, SF(spacing));
        // One texture tile holds four 16-texel cells, so the tile count is rect size divided by
        // four spacings. At Scale 1 the default 26 gives 104 pixels per tile; a 520-wide rect
        // repeats 5 times, giving 20 cells of 26 pixels.
        GUI.DrawTextureWithTexCoords(rect, _grid, new Rect(0f, 0f, rect.width / (s * 4f), rect.height / (s * 4f)));
        GUI.color = old;
    }

    public static void Scanline(Rect rect, float time, Color color)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        // The line moves 46 pixels per unit of time and wraps back to the top once it passes the
        // rect height; height is floored at 1 to keep Repeat's divisor positive.
        float y = rect.y + Mathf.Repeat(time * 46f, Mathf.Max(1f, rect.height));
        Rect(new Rect(rect.x, y, rect.width, SF(2f)), color);
        Rect(new Rect(rect.x, y + SF(5f), rect.width, SF(1f)), new Color(color.r, color.g, color.b, color.a * 0.35f));
    }

    public static bool Button(Rect rect, string label, bool primary = false, bool active = false, bool disabled = false,
        int fontSize = 15)
    {
        // Hover is read from the current mouse position on every event and never counts while
        // disabled.
        bool hover = !disabled && rect.Contains(Event.current.mousePosition);
        // Colour priority is disabled, then active, then primary, then hover, then the idle
        // default.
        Color border = disabled ? new Color(0.20f, 0.28f, 0.32f, 0.70f) :
            active ? Mint :
            primary ? Cyan :
            hover ? new Color(0.45f, 0.9f, 1f, 0.95f) : new Color(0.16f, 0.45f, 0.55f, 0.9f);
        Color fill = disabled ? new Color(0.03f, 0.06f, 0.08f, 0.72f) :
            active ? new Color(0.08f, 0.32f, 0.31f, 0.9f) :
            primary ? new Color(0.05f, 0.22f, 0.27f, 0.92f) :
            hover ? new Color(0.06f, 0.18f, 0.22f, 0.95f) : new Color(0.035f, 0.09f, 0.12f, 0.88f);

        if (Event.current.type == EventType.Repaint)
        {
            Rect(rect, fill);
            Frame(rect, border);
            // A 3-pixel accent strip in the border colour marks the left edge.
            Rect(new Rect(rect.x, rect.y, SF(3f), rect.height), border);
            if (hover)
            {
                Rect(new Rect(rect.x + SF(3f), rect.y, rect.width - SF(3f), SF(1f)), new Color(0.6f, 1f, 1f, 0.8f));
            }
        }

        Color textColor = disabled ? new Color(0.35f, 0.45f, 0.50f, 0.75f) :
            active ? Mint :
            primary ? new Color(0.78f, 0.98f, 1f, 1f) : TextPrimary;
        GUI.Label(rect, NexusLoc.T(label), Text(fontSize, textColor, TextAnchor.MiddleCenter,
            primary || active ? FontStyle.Bold : FontStyle.Normal));
        // An invisible GUI.Button over the same rect handles the click; when disabled it is never
        // called, so the click is not consumed and the result is false.
        return !disabled && GUI.Button(rect, GUIContent.none, GUIStyle.none);
    }

    public static void Chip(Rect rect, string text, Color color, bool filled = false)
    {
        if (Event.current.type == EventType.Repaint)
        {
            // Filled chips use the colour at 20 percent alpha as background; otherwise a fixed
            // dark fill is used.
            Rect(rect, filled ? new Color(color.r, color.g, color.b, 0.20f) : new Color(0.02f, 0.06f, 0.08f, 0.82f));
            Frame(rect, new Color(color.r, color.g, color.b, 0.8f));
        }
        GUI.Label(rect, NexusLoc.T(text), Text(11, color, TextAnchor.MiddleCenter, FontStyle.Bold));
    }

    /// <summary>
    /// Draws an L-shaped pair of strips at each of the four corners, each strip length long and
    /// thickness thick after scaling.
    /// </summary>
    public static void CornerBrackets(Rect rect, Color color, float length = 18f, float thickness = 2f)
    {
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        float l = SF(length);
        float t = SF(thickness);
        Rect(new Rect(rect.x, rect.y, l, t), color);
        Rect(new Rect(rect.x, rect.y, t, l), color);
        Rect(new Rect(rect.xMax - l, rect.y, l, t), color);
        Rect(new Rect(rect.xMax - t, rect.y, t, l), color);
        Rect(new Rect(rect.x, rect.yMax - t, l, t), color);
        Rect(new Rect(rect.x, rect.yMax - l, t, l), color);
        Rect(new Rect(rect.xMax - l, rect.yMax - t, l, t), color);
        Rect(new Rect(rect.xMax - t, rect.yMax - l, t, l), color);
    }

    /// <summary>
    /// Layout from top: a small muted caption, a large bold value, and a sub line pinned 28 units
    /// above the bottom edge in the accent colour. The value is drawn as given, without passing
    /// through NexusLoc.T.
    /// </summary>
    public static void Card(Rect rect, string label, string value, string sub, Color accent)
    {
        if (Event.current.type == EventType.Repaint)
        {
            Rect(rect, new Color(0.025f, 0.065f, 0.09f, 0.9f));
            Frame(rect, new Color(0.12f, 0.32f, 0.38f, 0.9f));
            Rect(new Rect(rect.x, rect.y, SF(3f), rect.height), accent);
        }

        GUI.Label(new Rect(rect.x + SF(14f), rect.y + SF(10f), rect.width - SF(24f), SF(18f)), NexusLoc.T(label),
            Text(10, Muted, TextAnchor.UpperLeft, FontStyle.Bold));
        GUI.Label(new Rect(rect.x + SF(14f), rect.y + SF(28f), rect.width - SF(24f), SF(32f)), value,
            Text(24, TextPrimary, TextAnchor.UpperLeft, FontStyle.Bold));
        GUI.Label(new Rect(rect.x + SF(14f), rect.yMax - SF(28f), rect.width - SF(24f), SF(20f)), NexusLoc.T(sub),
            Text(10, accent, TextAnchor.UpperLeft));
    }

    /// <summary>
    /// Invariant culture keeps a dot decimal separator on every system locale; for example 3.14159
    /// with the default format gives "3.14".
    /// </summary>
    public static string Fmt(float value, string format = "0.00")
    {
        return value.ToString(format, CultureInfo.InvariantCulture);
    }

    private static Font CreateFont()
    {
        Font font = null;
        try
        {
            // Asks the OS for the first available font from this list at size 18; any exception is
            // swallowed so the fallback below can run.
            font = Font.CreateDynamicFontFromOSFont(new[]
            {
                "Microsoft YaHei UI",
                "Microsoft YaHei",
                "Yu Gothic UI",
                "Meiryo UI",
                "MS Gothic",
                "SimHei",
                "Noto Sans CJK SC",
                "Arial Unicode MS",
                "Arial"
            }, 18);
        }
        catch
        {
        }
        if (font == null)
        {
            try
            {
                // Falls back to Unity's built-in Arial; if that also fails the result is null.
                font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            catch
            {
                font = null;
            }
        }

        return font;
    }

    private static Texture2D MakeSolid(Color color)
    {
        // HideAndDontSave keeps these generated textures out of the scene hierarchy and from being
        // unloaded with it.
        Texture2D texture = new(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    private static Texture2D MakeGrid()
    {
        Texture2D texture = new(64, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
        // Repeat wrapping lets Grid tile the texture with coordinates above 1, and point filtering
        // keeps the 1-texel lines sharp.
        texture.wrapMode = TextureWrapMode.Repeat;
        texture.filterMode = FilterMode.Point;
        Color clear = new(0f, 0f, 0f, 0f);
        Color line = new(0.35f, 0.95f, 1f, 0.10f);
        Color major = new(0.55f, 1f, 1f, 0.24f);
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                Color c = clear;
                // Every 16th row or column becomes a faint line; where both meet, the later check
                // overrides with the brighter major colour.
                if (x % 16 == 0 || y % 16 == 0)
                {
                    c = line;
                }
                if (x % 16 == 0 && y % 16 == 0)
                {
                    c = major;
                }
                texture.SetPixel(x, y, c);
            }
        }
        texture.Apply();
        return texture;
    }

    private static Texture2D MakeGlow()
    {
        Texture2D texture = new(64, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        // The centre sits between the middle texels so the falloff is symmetric across all four
        // quadrants.
        Vector2 center = new(31.5f, 31.5f);
        float radius = 32f;
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                float d = Vector2.Distance(new Vector2(x, y), center) / radius;
                float a = Mathf.Clamp01(1f - d);
                // Cubing gives a soft edge: halfway out, at distance 16, the alpha is 0.125, and
                // from distance 32 outward it is 0.
                a = a * a * a;
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        }
        texture.Apply();
        return texture;
    }

    private static Texture2D MakeHeader()
    {
        Texture2D texture = new(1, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        for (int y = 0; y < 64; y++)
        {
            // A single column fades from row 0 to row 63, with alpha going from 0.34 to 0.02 and
            // colour from teal to near black.
            float t = y / 63f;
            float alpha = Mathf.Lerp(0.34f, 0.02f, t);
            Color color = Color.Lerp(new Color(0.12f, 0.55f, 0.65f), new Color(0.02f, 0.08f, 0.12f), t);
            color.a = alpha;
            texture.SetPixel(0, y, color);
        }
        texture.Apply();
        return texture;
    }

    private static Texture2D MakeScan()
    {
        // A four-row repeating pattern of two tinted rows, the second fainter, followed by two
        // transparent rows.
        Texture2D texture = new(1, 4, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
        texture.wrapMode = TextureWrapMode.Repeat;
        texture.SetPixel(0, 0, new Color(0.5f, 1f, 1f, 0.12f));
        texture.SetPixel(0, 1, new Color(0.5f, 1f, 1f, 0.04f));
        texture.SetPixel(0, 2, new Color(0f, 0f, 0f, 0f));
        texture.SetPixel(0, 3, new Color(0f, 0f, 0f, 0f));
        texture.Apply();
        return texture;
    }
}
