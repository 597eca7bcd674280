/*
 * Draws an immediate-mode control console and, while the camera is detached from the body, a
 * flight overlay, on top of the game's own GUI. Draw runs on every GUI event: it recomputes a
 * screen-fit scale, then draws the full menu if the plugin reports it open, otherwise the
 * detached-camera overlay, and in every case a toast last. The menu is a fixed frame (header,
 * navigation column, footer) around one of five pages chosen by _tab. Each page reads live state
 * from the plugin (items, anchors, config entries) and calls plugin methods when a widget reports
 * a click. The class itself holds only view state: current tab, per-list scroll offsets, the
 * slider that owns the mouse, the clear-confirmation deadline, the animation clock and the item
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using GameNetcodeStuff;
using UnityEngine;

namespace ShipSortNexus
{
    /// <summary>Orbital control console opened with F8.</summary>
    public sealed class NexusMenu
    {
        /// <summary>
        /// Each entry is a native title and an English subtitle joined by '|', split apart in
        /// DrawNavigation, so every entry needs exactly that separator. An entry's array index is
        /// the value stored in _tab, so the order here must match the switch in DrawMenu: 0 to 3
        /// are matched explicitly and every other index falls through to the settings page.
        /// </summary>
        private static readonly string[] Tabs = new string[] { "总览|OVERVIEW", "布局|LAYOUT", "灵魂|SOUL", "物资|ITEMS", "设置|SETTINGS" };

        /// <summary>
        /// Source of every piece of game data and every action the console shows. The menu keeps no
        /// copy of items or anchors and re-reads them from here on each event.
        /// </summary>
        private readonly NexusPlugin _plugin;
        /// <summary>
        /// Index into Tabs. It is reset to 0 by OnOpened and set by navigation clicks; any value
        /// above 3 renders the settings page.
        /// </summary>
        private int _tab;
        /// <summary>
        /// Vertical offset of the anchor list on the layout page, passed by ref into
        /// DrawScrollFrame, which clamps it to the scrollable range. It is zeroed whenever the tab
        /// changes or the menu opens.
        /// </summary>
        private Vector2 _layoutScroll;
        /// <summary>
        /// Vertical offset of the item list, handled like _layoutScroll and also zeroed whenever
        /// the item filter changes, so a shorter filtered list never opens scrolled past its end.
        /// </summary>
        private Vector2 _itemsScroll;
        /// <summary>
        /// Config entry whose slider currently has the mouse captured, or null. Capture is matched
        /// by reference, so two sliders bound to the same entry would share it; the soul page and
        /// the settings page both bind the camera speed entry, but only one page is drawn at a
        /// time.
        /// </summary>
        private ConfigEntry<float> _draggingSlider;
        /// <summary>
        /// Unscaled-time deadline until which the layout page's clear button is armed for its
        /// second, confirming click. A value of 0 or any past time means disarmed.
        /// </summary>
        private float _clearArmedUntil;
        /// <summary>
        /// Snapshot of Time.unscaledTime taken once per Draw. Every pulse, rotation and sweep
        /// derives from it, and because unscaled time ignores Time.timeScale the animations keep
        /// moving even when the game is paused.
        /// </summary>
        private float _anim;
        /// <summary>
        /// One of "ALL", "SCRAP", "TOOLS" or "HELD". FilteredItems has no default branch, so any
        /// other value shows the unfiltered list. The filter survives closing and reopening the
        /// menu.
        /// </summary>
        private string _itemFilter = "ALL";

        /// <summary>
        /// Takes the plugin whose state the console reads and whose methods the widgets call.
        /// </summary>
        public NexusMenu(NexusPlugin plugin) { _plugin = plugin; }

        /// <summary>
        /// Puts the console back on the overview page with both lists scrolled to the top. Clearing
        /// the slider capture means a drag cut short by closing the menu cannot resume on the next
        /// open. The item filter and the clear-confirmation deadline are deliberately left as they
        /// were.
        /// </summary>
        public void OnOpened()
        {
            _tab = 0;
            _layoutScroll = Vector2.zero;
            _itemsScroll = Vector2.zero;
            _draggingSlider = null;
        }

        /// <summary>
        /// Entry point for each GUI event; because it uses Event.current and GUI calls it must run
        /// inside an OnGUI pass. The order matters: styles are initialised and the scale is set
        /// before anything is drawn, and the toast is drawn after whichever main view is active.
        /// </summary>
        public void Draw()
        {
            // NexusUI must be initialised before any of its drawing helpers run, so this comes
            // first on every event.
            NexusUI.EnsureInit();
            _anim = Time.unscaledTime;
            // Fits a 1360 by 820 design area to the screen and keeps the smaller ratio so both
            // axes fit, then clamps it. At 1920 by 1080 the ratios are 1.41 and 1.32, giving 1.32.
            // At 800 by 600 they are 0.59 and 0.73; the minimum 0.59 is raised to the floor of
            // 0.62.
            NexusUI.Scale = Mathf.Clamp(Mathf.Min(Screen.width / 1360f, Screen.height / 820f), 0.62f, 1.45f);

            // With neither the menu nor the detached camera active, only a pending toast is drawn,
            // so notifications still appear during normal play.
            if (!_plugin.MenuOpen && !_plugin.SoulActive)
            {
                DrawToast();
                return;
            }

            // A lower GUI.depth draws on top of other OnGUI scripts, keeping the console above the
            // rest of the game's immediate-mode GUI.
            GUI.depth = -1000;
            // The menu takes precedence: while it is open the flight overlay is hidden even if the
            // detached camera is still active.
            if (_plugin.MenuOpen)
                DrawMenu();
            else
                DrawSoulHud();

            // Drawn last so the notification strip sits above both the menu and the overlay.
            DrawToast();
        }

        /// <summary>
        /// Builds the framed panel centred on screen, then the header, navigation and footer
        /// chrome, and finally the page body inside the space the chrome leaves free.
        /// </summary>
        private void DrawMenu()
        {
            float scale = NexusUI.Scale;
            // The panel is 1280 by 760 times the scale, which is smaller than the 1360 by 820
            // design area used for the scale itself, leaving a margin around the panel at every
            // resolution.
            float width = 1280f * scale;
            float height = 760f * scale;
            var full = new Rect(0f, 0f, Screen.width, Screen.height);
            // Centring subtracts the panel size from the screen size and halves it, giving equal
            // gaps on opposite sides.
            var panel = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);

            // Full-screen translucent dim behind the panel, so the game view stays faintly
            // visible.
            NexusUI.Rect(full, new Color(0.005f, 0.012f, 0.020f, 0.64f));

            var panelBg = new Color(0.018f, 0.037f, 0.055f, 0.975f);
            NexusUI.Rect(panel, panelBg);
            NexusUI.Grid(panel, new Color(0.4f, 0.95f, 1f, 0.55f), 28f);
            // The header band is 92 SF-units tall. Both the content rect and the navigation column
            // start below its yMax.
            var header = new Rect(panel.x, panel.y, panel.width, NexusUI.SF(92f));
            NexusUI.Rect(header, new Color(0.02f, 0.07f, 0.10f, 0.58f));
            NexusUI.Grid(header, new Color(0.4f, 0.95f, 1f, 0.6f), 22f);
            NexusUI.Frame(panel, new Color(0.18f, 0.78f, 0.90f, 0.65f), 1f);
            NexusUI.CornerBrackets(panel, NexusUI.Cyan, 20f, 2f);
            // One-unit divider line drawn just inside the header's bottom edge.
            NexusUI.Rect(new Rect(panel.x, header.yMax - NexusUI.SF(1f), panel.width, NexusUI.SF(1f)), new Color(0.35f, 0.94f, 1f, 0.55f));
            NexusUI.Scanline(panel, _anim, new Color(0.45f, 1f, 1f, 0.05f));

            // Chrome is drawn before the page, so page widgets can cover it where they overlap.
            DrawHeader(panel, header);
            DrawNavigation(panel, header);
            DrawFooter(panel);

            float navW = NexusUI.SF(222f);
            // The content rect starts right of the 222-unit navigation column plus a 26-unit gap
            // and loses another 24 on the right, which adds up to the 50 subtracted from the
            // width. Its height removes the header, an 18-unit top gap, the 38-unit footer band
            // drawn by DrawFooter and a 12-unit bottom margin.
            var content = new Rect(panel.x + navW + NexusUI.SF(26f), header.yMax + NexusUI.SF(18f), panel.width - navW - NexusUI.SF(50f), panel.height - header.height - NexusUI.SF(18f) - NexusUI.SF(38f) - NexusUI.SF(12f));
            // Page dispatch by _tab; default rather than case 4 makes any out-of-range index
            // render the settings page.
            switch (_tab)
            {
                case 0: DrawOverview(content); break;
                case 1: DrawLayout(content); break;
                case 2: DrawSoul(content); break;
                case 3: DrawItems(content); break;
                default: DrawSettings(content); break;
            }
        }

        /// <summary>
        /// Draws the crosshair mark, the title lines, the animated badge on the far right, and a
        /// row of status chips and info labels laid out leftwards from the badge.
        /// </summary>
        private void DrawHeader(Rect panel, Rect header)
        {
            float x = panel.x + NexusUI.SF(26f);
            float y = panel.y + NexusUI.SF(13f);
            var mark = new Vector2(x + NexusUI.SF(10f), y + NexusUI.SF(22f));
            NexusUI.Circle(mark, NexusUI.SF(11f), new Color(0.4f, 1f, 1f, 0.85f), 32, 1.5f);
            NexusUI.Circle(mark, NexusUI.SF(5f), new Color(0.4f, 1f, 1f, 0.95f), 24, 1f);
            NexusUI.Line(mark + new Vector2(-NexusUI.SF(16f), 0f), mark + new Vector2(NexusUI.SF(16f), 0f), new Color(0.4f, 1f, 1f, 0.55f), 1f);
            NexusUI.Line(mark + new Vector2(0f, -NexusUI.SF(16f)), mark + new Vector2(0f, NexusUI.SF(16f)), new Color(0.4f, 1f, 1f, 0.55f), 1f);

            // The title text carries an inline color tag around the separator; whether it renders
            // as color depends on the label style in NexusUI.
            NexusUI.Label(new Rect(x + NexusUI.SF(32f), y + NexusUI.SF(2f), NexusUI.SF(620f), NexusUI.SF(34f)), "SHIPSORT <color=#46F0FF>//</color> NEXUS", 27, NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(x + NexusUI.SF(33f), y + NexusUI.SF(36f), NexusUI.SF(650f), NexusUI.SF(18f)), "星舰物资阵列 · ORBITAL CARGO MATRIX", 11, NexusUI.Muted, TextAnchor.MiddleLeft);

            float logoW = NexusUI.SF(178f);
            // The badge is pinned 24 units in from the panel's right edge; everything else on the
            // header's right side is positioned relative to it.
            var logoRect = new Rect(panel.xMax - NexusUI.SF(24f) - logoW, panel.y + NexusUI.SF(10f), logoW, NexusUI.SF(52f));
            DrawLogo(logoRect);

            // Chips are laid out right to left: each starts 108 units left of the previous one
            // (100 wide plus an 8-unit gap).
            float statusX = logoRect.x - NexusUI.SF(16f);
            float statusY = panel.y + NexusUI.SF(22f);
            bool orbit = _plugin.IsOrbit;
            var statusLabel = new Rect(statusX - NexusUI.SF(108f), statusY, NexusUI.SF(108f), NexusUI.SF(26f));
            // Three-way status: orbit first, then whether ship features are usable at all. The
            // color depends only on CanUseShipFeatures, so the orbit text is also red when ship
            // features are unavailable.
            NexusUI.Chip(statusLabel, orbit ? "ORBIT LOCK" : (_plugin.CanUseShipFeatures ? "SURFACE LINK" : "NO SHIP"), _plugin.CanUseShipFeatures ? NexusUI.Mint : NexusUI.Red, true);
            var cargo = new Rect(statusLabel.x - NexusUI.SF(108f), statusY, NexusUI.SF(100f), NexusUI.SF(26f));
            // The "00" format pads to at least two digits: 7 items show as "07", while 123 shows
            // unpadded as "123".
            NexusUI.Chip(cargo, "CARGO " + _plugin.Items.Count.ToString("00"), NexusUI.Cyan, false);
            var anchors = new Rect(cargo.x - NexusUI.SF(108f), statusY, NexusUI.SF(100f), NexusUI.SF(26f));
            NexusUI.Chip(anchors, "ANCHOR " + _plugin.Anchors.LayoutPointCount.ToString("00"), NexusUI.Amber, false);

            // Local wall-clock time is re-read on every event, so the readout ticks while the menu
            // is open.
            string now = System.DateTime.Now.ToString("HH:mm:ss");
            NexusUI.Label(new Rect(statusX - NexusUI.SF(470f), statusY + NexusUI.SF(28f), NexusUI.SF(300f), NexusUI.SF(18f)), "UPLINK " + now + "  //  " + (_plugin.SoulActive ? "SOUL LINK ACTIVE" : "BODY SIGNAL STABLE"), 10, NexusUI.CyanDim, TextAnchor.MiddleRight);
            NexusUI.Label(new Rect(statusX - NexusUI.SF(880f), statusY + NexusUI.SF(28f), NexusUI.SF(390f), NexusUI.SF(18f)), (_plugin.IsHost ? "HOST" : "CLIENT") + "  ·  BEPINEX PLUGIN " + NexusPlugin.VersionText + "  ·  F8 CONSOLE", 10, NexusUI.Muted, TextAnchor.MiddleRight);
        }

        /// <summary>
        /// Animated badge: a frame, grid, rotating arcs, a spinning three-line star, a sweep bar
        /// and drifting particles, all timed from _anim, with a brand label on top.
        /// </summary>
        private void DrawLogo(Rect rect)
        {
            // A sine wave mapped into the range 0 to 1. Its angular speed is 2.8 radians per
            // second, so one pulse lasts about 2.24 seconds.
            float pulse = 0.5f + 0.5f * Mathf.Sin(_anim * 2.8f);
            // Shifts the accent at most 55 percent of the way from cyan toward mint at the peak of
            // the pulse.
            Color accent = Color.Lerp(NexusUI.Cyan, NexusUI.Mint, pulse * 0.55f);
            var center = new Vector2(rect.x + NexusUI.SF(24f), rect.y + rect.height * 0.5f);

            // Shapes are drawn only during Repaint events; layout and input events would not show
            // them anyway. The labels below this block are drawn on every event.
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, new Color(0.018f, 0.055f, 0.070f, 0.88f));
                NexusUI.Grid(rect, new Color(0.4f, 1f, 1f, 0.35f), 18f);
                NexusUI.Frame(rect, new Color(accent.r, accent.g, accent.b, 0.55f + pulse * 0.25f), 1f);
                NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(2f), rect.height), accent);
                NexusUI.Glow(new Rect(center.x - NexusUI.SF(24f), center.y - NexusUI.SF(24f), NexusUI.SF(48f), NexusUI.SF(48f)), new Color(0.35f, 1f, 1f, 0.12f + pulse * 0.1f));
                NexusUI.Circle(center, NexusUI.SF(17f), new Color(accent.r, accent.g, accent.b, 0.32f), 40, 1f);
                // Two arcs turning in opposite directions, at 70 and 95 degrees per second,
                // spanning 205 and 130 degrees.
                NexusUI.Arc(center, NexusUI.SF(17f), _anim * 70f, _anim * 70f + 205f, accent, 26, 1.8f);
                NexusUI.Arc(center, NexusUI.SF(12f), -_anim * 95f, -_anim * 95f + 130f, new Color(accent.r, accent.g, accent.b, 0.75f), 20, 1.2f);
                // Three lines through the centre, 60 degrees apart and turning at 24 degrees per
                // second, which looks like a six-spoke star.
                for (int i = 0; i < 3; i++)
                {
                    float angle = (_anim * 24f + i * 60f) * Mathf.Deg2Rad;
                    var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    NexusUI.Line(center - dir * NexusUI.SF(7f), center + dir * NexusUI.SF(7f), accent, 1.2f);
                }
                // Mathf.Repeat wraps the offset into the range from 0 up to the rect width, so a
                // thin bar sweeps left to right at 38 units per second and jumps back to the left
                // edge.
                NexusUI.Rect(new Rect(rect.x + Mathf.Repeat(_anim * 38f, rect.width), rect.y + NexusUI.SF(3f), NexusUI.SF(1.5f), rect.height - NexusUI.SF(6f)), new Color(0.6f, 1f, 1f, 0.12f));
                // Three particles cross the badge on a shared cycle. For example, at _anim = 2
                // their progress t is 0.44, 0.75 and 0.06 (1.06 wrapped). They are stacked 9 units
                // apart vertically with a small sine bob.
                for (int i = 0; i < 3; i++)
                {
                    float speed = 0.22f;
                    float offset = i * 0.31f;
                    float t = Mathf.Repeat(_anim * speed + offset, 1f);
                    float px = rect.x + NexusUI.SF(8f) + t * (rect.width - NexusUI.SF(16f));
                    float py = rect.y + NexusUI.SF(8f) + Mathf.Sin((_anim + i * 1.7f) * 1.4f) * NexusUI.SF(5f) + i * NexusUI.SF(9f);
                    NexusUI.Rect(new Rect(px, py, NexusUI.SF(1.6f), NexusUI.SF(1.6f)), new Color(0.65f, 1f, 1f, 0.45f));
                }
            }

            // The label color also follows the pulse, moving 25 to 50 percent of the way toward
            // mint.
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(46f), rect.y + NexusUI.SF(4f), rect.width - NexusUI.SF(52f), NexusUI.SF(26f)), "Vega<color=#46F0FF>lab</color>", 17, Color.Lerp(NexusUI.TextPrimary, NexusUI.Mint, 0.25f + pulse * 0.25f), TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(47f), rect.y + NexusUI.SF(28f), rect.width - NexusUI.SF(54f), NexusUI.SF(14f)), "VEGALAB // 维加", 7, new Color(accent.r, accent.g, accent.b, 0.85f), TextAnchor.MiddleLeft);
            NexusUI.Circle(new Vector2(rect.xMax - NexusUI.SF(10f), rect.y + NexusUI.SF(9f)), NexusUI.SF(3f), accent, 12, 1f);
        }

        /// <summary>
        /// Draws the navigation list from Tabs, handles tab switching, and draws the link-status
        /// block with the language button pinned near the panel's bottom.
        /// </summary>
        private void DrawNavigation(Rect panel, Rect header)
        {
            float x = panel.x + NexusUI.SF(14f);
            float y = header.yMax + NexusUI.SF(18f);
            float width = NexusUI.SF(194f);
            NexusUI.Label(new Rect(x + NexusUI.SF(6f), y, width, NexusUI.SF(16f)), "// NAVIGATION", 9, NexusUI.CyanDim, TextAnchor.MiddleLeft, FontStyle.Bold);
            y += NexusUI.SF(22f);
            // Rows are 46 units tall and placed 56 units apart, leaving 10-unit gaps between them.
            for (int i = 0; i < Tabs.Length; i++)
            {
                var parts = Tabs[i].Split('|');
                var rect = new Rect(x, y + i * NexusUI.SF(56f), width, NexusUI.SF(46f));
                // Clicking any row, including the active one, resets both scroll offsets and drops
                // slider capture, so no scroll position or drag carries over from the page being
                // left.
                if (DrawNavItem(rect, i, parts[0], parts[1]))
                {
                    _tab = i;
                    _layoutScroll = Vector2.zero;
                    _itemsScroll = Vector2.zero;
                    _draggingSlider = null;
                }
            }

            // The status block is anchored 88 units above the panel's bottom edge rather than
            // below the last tab, so it stays put regardless of the tab count.
            float statusY = panel.yMax - NexusUI.SF(88f);
            NexusUI.Line(new Vector2(x, statusY), new Vector2(x + width, statusY), new Color(0.2f, 0.55f, 0.65f, 0.55f), 1f);
            NexusUI.Label(new Rect(x + NexusUI.SF(6f), statusY + NexusUI.SF(8f), width, NexusUI.SF(16f)), "LINK STATUS", 9, NexusUI.CyanDim, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Circle(new Vector2(x + NexusUI.SF(11f), statusY + NexusUI.SF(32f)), NexusUI.SF(4f), NexusUI.Mint, 16, 1f);
            NexusUI.Label(new Rect(x + NexusUI.SF(20f), statusY + NexusUI.SF(24f), width - NexusUI.SF(20f), NexusUI.SF(16f)), "STABLE / 0.02s", 10, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            // The caption passes through NexusLoc.T, and LanguageLabel renders the stored value in
            // the current UI language. A click calls CycleLanguage on the plugin.
            if (NexusUI.Button(new Rect(x + NexusUI.SF(6f), statusY + NexusUI.SF(42f), width - NexusUI.SF(12f), NexusUI.SF(22f)), NexusLoc.T("界面语言") + ": " + LanguageLabel(_plugin.LanguageConfig.Value), false, fontSize: 9))
                _plugin.CycleLanguage();
            NexusUI.Label(new Rect(x + NexusUI.SF(6f), statusY + NexusUI.SF(68f), width, NexusUI.SF(14f)), "NEXUS v" + NexusPlugin.VersionText + " · VEGALAB", 8, NexusUI.Muted, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Draws one navigation row and returns true when it is clicked. Active, hovered and idle
        /// states each get their own border and fill colors.
        /// </summary>
        private bool DrawNavItem(Rect rect, int index, string title, string sub)
        {
            bool active = _tab == index;
            // Hover is tested against the raw mouse position, so it only works because the
            // navigation is drawn outside any scroll view.
            bool hover = rect.Contains(Event.current.mousePosition);
            Color border = active ? NexusUI.Cyan : (hover ? new Color(0.4f, 0.85f, 0.95f, 0.65f) : new Color(0.12f, 0.28f, 0.34f, 0.55f));
            Color fill = active ? new Color(0.04f, 0.20f, 0.24f, 0.94f) : (hover ? new Color(0.04f, 0.12f, 0.15f, 0.85f) : new Color(0.02f, 0.05f, 0.07f, 0.55f));
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, fill);
                NexusUI.Frame(rect, border, 1f);
                if (active)
                {
                    NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(3f), rect.height), NexusUI.Cyan);
                    NexusUI.Glow(new Rect(rect.x - NexusUI.SF(10f), rect.y - NexusUI.SF(6f), NexusUI.SF(22f), rect.height + NexusUI.SF(12f)), new Color(0.3f, 1f, 1f, 0.12f));
                }
            }

            // Numbering prefixes a literal "0", giving "01" to "05" for the five tabs.
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(12f), rect.y + NexusUI.SF(4f), NexusUI.SF(28f), rect.height - NexusUI.SF(8f)), "0" + (index + 1).ToString(), 10, active ? NexusUI.Cyan : NexusUI.CyanDim, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(42f), rect.y + NexusUI.SF(5f), rect.width - NexusUI.SF(50f), NexusUI.SF(20f)), title, 15, active ? NexusUI.TextPrimary : new Color(0.72f, 0.86f, 0.9f), TextAnchor.MiddleLeft, active ? FontStyle.Bold : FontStyle.Normal);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(42f), rect.y + NexusUI.SF(22f), rect.width - NexusUI.SF(50f), NexusUI.SF(16f)), sub, 8, active ? NexusUI.CyanDim : NexusUI.Muted, TextAnchor.MiddleLeft);
            // An invisible GUI.Button laid over the whole row does the click detection. Because
            // GUIStyle.none draws nothing, the row's own visuals stay visible beneath it.
            return GUI.Button(rect, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Footer band in the bottom 38 units of the panel, matching the 38 units reserved in
        /// DrawMenu's content height, with a hotkey hint on the left and ship status on the right.
        /// </summary>
        private void DrawFooter(Rect panel)
        {
            float y = panel.yMax - NexusUI.SF(38f);
            NexusUI.Line(new Vector2(panel.x + NexusUI.SF(18f), y), new Vector2(panel.xMax - NexusUI.SF(18f), y), new Color(0.2f, 0.6f, 0.7f, 0.45f), 1f);
            NexusUI.Label(new Rect(panel.x + NexusUI.SF(22f), y, NexusUI.SF(700f), NexusUI.SF(38f)), "F8 关闭菜单  ·  ESC 返回  ·  F6 灵魂模式  ·  F9 脚下锚点  ·  F10 应用布局", 10, NexusUI.Muted, TextAnchor.MiddleLeft);
            // Same three-way status logic as the header chip: orbit, ship in range, or no ship,
            // with the color set by CanUseShipFeatures alone.
            NexusUI.Label(new Rect(panel.xMax - NexusUI.SF(360f), y, NexusUI.SF(338f), NexusUI.SF(38f)), "◈  ORBITAL CONSOLE  //  " + (_plugin.IsOrbit ? "LINK NOMINAL" : (_plugin.CanUseShipFeatures ? "SURFACE SHIP RANGE" : "NO SHIP")), 10, _plugin.CanUseShipFeatures ? NexusUI.Mint : NexusUI.Red, TextAnchor.MiddleRight);
        }

        /// <summary>
        /// Shared page title block: a code line, a large title, an English subtitle, an optional
        /// description, then a divider at 94 units with a cyan accent 86 units wide. The pages
        /// start their bodies at 106 to 108 units, just below the divider.
        /// </summary>
        private void DrawPageHeader(Rect content, string code, string title, string english, string description)
        {
            NexusUI.Label(new Rect(content.x, content.y, content.width, NexusUI.SF(14f)), code, 9, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(content.x, content.y + NexusUI.SF(16f), content.width, NexusUI.SF(38f)), title, 28, NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(content.x + NexusUI.SF(2f), content.y + NexusUI.SF(52f), content.width, NexusUI.SF(18f)), english, 10, NexusUI.CyanDim, TextAnchor.MiddleLeft);
            // A null, empty or whitespace description leaves its line blank, and the divider stays
            // in the same place.
            if (!string.IsNullOrWhiteSpace(description))
                NexusUI.Label(new Rect(content.x + NexusUI.SF(2f), content.y + NexusUI.SF(70f), content.width, NexusUI.SF(18f)), description, 10, NexusUI.Muted, TextAnchor.MiddleLeft);
            NexusUI.Line(new Vector2(content.x, content.y + NexusUI.SF(94f)), new Vector2(content.xMax, content.y + NexusUI.SF(94f)), new Color(0.2f, 0.58f, 0.68f, 0.55f), 1f);
            NexusUI.Rect(new Rect(content.x, content.y + NexusUI.SF(94f), NexusUI.SF(86f), NexusUI.SF(2f)), NexusUI.Cyan);
        }

        /// <summary>
        /// Overview page: a status banner, four summary cards, a 2 by 2 grid of action buttons, and
        /// a quick-steps panel if there is room for it.
        /// </summary>
        private void DrawOverview(Rect content)
        {
            DrawPageHeader(content, "01 / OVERVIEW", "总览", "ORBITAL OVERVIEW", "轨道状态、物资数量与灵魂链路的实时摘要。");
            float y = content.y + NexusUI.SF(108f);
            bool orbit = _plugin.IsOrbit;
            bool shipReady = _plugin.CanUseShipFeatures;
            var areaRect = new Rect(content.x, y, content.width, NexusUI.SF(92f));
            // The banner accent is red when ship features are unavailable, otherwise mint in orbit
            // and cyan on the surface. The same three cases choose the banner texts below.
            Color areaAccent = shipReady ? (orbit ? NexusUI.Mint : NexusUI.Cyan) : NexusUI.Red;
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(areaRect, new Color(0.02f, 0.075f, 0.085f, 0.92f));
                NexusUI.Grid(areaRect, new Color(0.4f, 1f, 1f, 0.45f), 20f);
                NexusUI.Frame(areaRect, new Color(areaAccent.r, areaAccent.g, areaAccent.b, 0.65f), 1f);
                NexusUI.Rect(new Rect(areaRect.x, areaRect.y, NexusUI.SF(4f), areaRect.height), areaAccent);
                NexusUI.Glow(new Rect(areaRect.x - NexusUI.SF(20f), areaRect.y - NexusUI.SF(16f), NexusUI.SF(120f), areaRect.height + NexusUI.SF(32f)), new Color(areaAccent.r, areaAccent.g, areaAccent.b, 0.10f));
            }

            NexusUI.Label(new Rect(areaRect.x + NexusUI.SF(20f), areaRect.y + NexusUI.SF(12f), NexusUI.SF(420f), NexusUI.SF(18f)), orbit ? "轨道锁定 / ORBITAL LINK" : (shipReady ? "地表模式 / SURFACE LINK" : "等待飞船 / NO SHIP"), 10, areaAccent, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(areaRect.x + NexusUI.SF(20f), areaRect.y + NexusUI.SF(34f), NexusUI.SF(520f), NexusUI.SF(36f)), orbit ? "外太空作业窗口已开启" : (shipReady ? "地表模式：仅飞船范围" : "飞船尚未就绪"), 22, NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(areaRect.x + NexusUI.SF(21f), areaRect.y + NexusUI.SF(68f), NexusUI.SF(600f), NexusUI.SF(16f)), orbit ? "所有坐标均相对 /Environment/HangarShip 本地空间记录。" : (shipReady ? "只整理飞船内物品；设施内物品不会被吸取或移动。" : "等待飞船加载完成。"), 9, NexusUI.Muted, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(areaRect.xMax - NexusUI.SF(245f), areaRect.y + NexusUI.SF(12f), NexusUI.SF(220f), NexusUI.SF(16f)), "LAYOUT POINTS", 9, NexusUI.Muted, TextAnchor.MiddleRight);
            // The "000" format shows the layout point count as three digits, for example 5 as
            // "005".
            NexusUI.Label(new Rect(areaRect.xMax - NexusUI.SF(245f), areaRect.y + NexusUI.SF(26f), NexusUI.SF(220f), NexusUI.SF(48f)), _plugin.Anchors.LayoutPointCount.ToString("000"), 40, areaAccent, TextAnchor.MiddleRight, FontStyle.Bold);
            NexusUI.Label(new Rect(areaRect.xMax - NexusUI.SF(245f), areaRect.y + NexusUI.SF(70f), NexusUI.SF(220f), NexusUI.SF(14f)), "ANCHOR BUFFER / 锚点缓存", 8, NexusUI.CyanDim, TextAnchor.MiddleRight);

            y = areaRect.yMax + NexusUI.SF(12f);
            float gap = NexusUI.SF(10f);
            // Four equal cards separated by three gaps, so each card is the content width minus
            // three gaps, divided by four.
            float cardWidth = (content.width - gap * 3f) / 4f;
            float cardHeight = NexusUI.SF(82f);
            var held = _plugin.GetHeldItem();
            string heldName = held != null ? NexusPlugin.ItemDisplayName(held) : "—";
            // Long names are cut to 17 characters plus an ellipsis, so the shown text never
            // exceeds 18 characters. A 20-character name keeps its first 17.
            if (heldName.Length > 18) heldName = heldName.Substring(0, 17) + "…";
            // With nothing held, the card shows a dash as its value and a fixed note in place of
            // the item key.
            NexusUI.Card(new Rect(content.x, y, cardWidth, cardHeight), "HELD ITEM / 手持", heldName, held != null ? NexusPlugin.ItemKey(held) : "NO ITEM IN HAND", NexusUI.Cyan);
            NexusUI.Card(new Rect(content.x + cardWidth + gap, y, cardWidth, cardHeight), "CARGO / 物资", _plugin.Items.Count.ToString("00"), "SPAWNED GRABBABLES", NexusUI.Mint);
            NexusUI.Card(new Rect(content.x + (cardWidth + gap) * 2f, y, cardWidth, cardHeight), "ANCHORS / 锚点", _plugin.Anchors.LayoutPointCount.ToString("00"), "CUSTOM LAYOUT POINTS", NexusUI.Amber);
            NexusUI.Card(new Rect(content.x + (cardWidth + gap) * 3f, y, cardWidth, cardHeight), "SOUL / 灵魂", _plugin.SoulActive ? "LINK" : "IDLE", _plugin.SoulActive ? "CAMERA DISEMBODIED" : "BODY SIGNAL STABLE", _plugin.SoulActive ? NexusUI.Mint : NexusUI.CyanDim);

            float actionY = y + cardHeight + NexusUI.SF(16f);
            float actionGap = NexusUI.SF(12f);
            // Two columns separated by one gap; the second row starts one button height plus 10
            // units lower.
            float actionWidth = (content.width - actionGap) * 0.5f;
            float actionHeight = NexusUI.SF(52f);
            // Both held-item actions are disabled when nothing is held or ship features are
            // unavailable. A disabled action button never reports a click.
            if (DrawActionButton(new Rect(content.x, actionY, actionWidth, actionHeight), "手持物品 → 脚下", "立即放置当前手持物品", true, _plugin.GetHeldItem() == null || !shipReady))
                _plugin.MoveHeldToFeet();
            if (DrawActionButton(new Rect(content.x + actionWidth + actionGap, actionY, actionWidth, actionHeight), "捕获脚下锚点", "记录物品 + 坐标到布局", false, _plugin.GetHeldItem() == null || !shipReady))
                _plugin.CaptureHeldAtFeet();
            // Applying is disabled until some layout exists and a ship is available.
            if (DrawActionButton(new Rect(content.x, actionY + actionHeight + NexusUI.SF(10f), actionWidth, actionHeight), "应用全部锚点", "按捕获布局重排物资", false, !_plugin.Anchors.HasAnyLayout || !shipReady))
                _plugin.ApplyAnchors();
            // One button does both jobs: its label follows SoulActive, and either way the click
            // calls Soul.Toggle.
            if (DrawActionButton(new Rect(content.x + actionWidth + actionGap, actionY + actionHeight + NexusUI.SF(10f), actionWidth, actionHeight), _plugin.SoulActive ? "返回身体" : "进入灵魂模式", "脱离身体 / 相机自由飞行", false, !shipReady))
                _plugin.Soul.Toggle();

            // The quick panel fills whatever height remains after two rows of buttons and is
            // skipped entirely when 40 units or less are left, so it does not render as a sliver
            // on small layouts.
            float quickY = actionY + actionHeight * 2f + NexusUI.SF(22f);
            var quick = new Rect(content.x, quickY, content.width, content.yMax - quickY);
            if (quick.height > NexusUI.SF(40f))
            {
                NexusUI.Rect(quick, new Color(0.02f, 0.05f, 0.07f, 0.78f));
                NexusUI.Frame(quick, new Color(0.12f, 0.34f, 0.4f, 0.7f), 1f);
                NexusUI.Label(new Rect(quick.x + NexusUI.SF(14f), quick.y + NexusUI.SF(9f), quick.width - NexusUI.SF(28f), NexusUI.SF(16f)), "QUICK PROTOCOL / 快速流程", 9, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
                NexusUI.Label(new Rect(quick.x + NexusUI.SF(14f), quick.y + NexusUI.SF(28f), quick.width - NexusUI.SF(28f), NexusUI.SF(16f)), "手持物品 → F9 捕获脚下锚点 → F6 进入灵魂模式 → 左键捕获准星 → F10 应用布局。", 10, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
                NexusUI.Label(new Rect(quick.x + NexusUI.SF(14f), quick.y + NexusUI.SF(46f), quick.width - NexusUI.SF(28f), NexusUI.SF(16f)), "灵魂模式仅限外太空；一旦进入地表，会立刻断开链路并返回身体。", 9, NexusUI.Muted, TextAnchor.MiddleLeft);
            }
        }

        /// <summary>
        /// Layout page: a capture/apply/clear toolbar, the placement panel, the bulk category
        /// panel, and a scrollable list of individual anchors.
        /// </summary>
        private void DrawLayout(Rect content)
        {
            DrawPageHeader(content, "02 / LAYOUT", "布局", "ANCHOR MATRIX", "捕获物品的飞船本地坐标，并保存为可重复应用的自定义布局。");
            float top = content.y + NexusUI.SF(106f);
            float buttonHeight = NexusUI.SF(36f);
            float captureWidth = NexusUI.SF(150f);
            if (NexusUI.Button(new Rect(content.x, top, captureWidth, buttonHeight), "捕获手持 → 脚下", primary: true, disabled: _plugin.GetHeldItem() == null || !_plugin.CanUseShipFeatures, fontSize: 12))
                _plugin.CaptureHeldAtFeet();
            float applyWidth = NexusUI.SF(120f);
            if (NexusUI.Button(new Rect(content.x + captureWidth + NexusUI.SF(8f), top, applyWidth, buttonHeight), "应用布局", disabled: !_plugin.Anchors.HasAnyLayout || !_plugin.CanUseShipFeatures, fontSize: 12))
                _plugin.ApplyAnchors();
            float clearWidth = NexusUI.SF(110f);
            // Clearing takes two clicks. The first arms the button for 3 seconds and the second,
            // within that window, clears. For example, a first click at t = 10 arms it until 13,
            // so a click at 12 clears, but a click at 14 only re-arms.
            bool armed = Time.unscaledTime < _clearArmedUntil;
            // Clear is disabled when there is no layout, so it cannot be armed against an empty
            // store.
            if (NexusUI.Button(new Rect(content.x + captureWidth + applyWidth + NexusUI.SF(16f), top, clearWidth, buttonHeight), armed ? "确认清空?" : "清空全部", active: armed, disabled: !_plugin.Anchors.HasAnyLayout, fontSize: 12))
            {
                if (armed)
                {
                    _plugin.Anchors.Clear();
                    // Disarms right after clearing, so the next click starts a fresh confirmation.
                    _clearArmedUntil = 0f;
                    _plugin.Notify("锚点与集中点已清空。", NexusUI.Red);
                }
                else _clearArmedUntil = Time.unscaledTime + 3f;
            }
            // Shows the size of the individual anchor list against the configured maximum.
            NexusUI.Label(new Rect(content.xMax - NexusUI.SF(260f), top, NexusUI.SF(260f), buttonHeight), "BUFFER " + _plugin.Anchors.Anchors.Count.ToString() + " / " + _plugin.MaxAnchorsConfig.Value.ToString(), 10, NexusUI.CyanDim, TextAnchor.MiddleRight);

            float editorTop = top + NexusUI.SF(46f);
            // The placement panel is 74 units tall and the cursor advances 84, leaving a 10-unit
            // gap before the bulk panel.
            DrawPlacementPanel(new Rect(content.x, editorTop, content.width, NexusUI.SF(74f)));
            editorTop += NexusUI.SF(84f);

            // The bulk panel is 160 units tall, fitting a title row, three category rows starting
            // at 30 units and spaced 31 apart, and a footnote at 130.
            var bulk = new Rect(content.x, editorTop, content.width, NexusUI.SF(160f));
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(bulk, new Color(0.022f, 0.058f, 0.078f, 0.9f));
                NexusUI.Grid(bulk, new Color(0.4f, 1f, 1f, 0.35f), 24f);
                NexusUI.Frame(bulk, new Color(0.14f, 0.4f, 0.46f, 0.7f), 1f);
                NexusUI.Rect(new Rect(bulk.x, bulk.y, NexusUI.SF(3f), bulk.height), NexusUI.Amber);
            }
            NexusUI.Label(new Rect(bulk.x + NexusUI.SF(14f), bulk.y + NexusUI.SF(7f), NexusUI.SF(300f), NexusUI.SF(16f)), "BULK ASSIGN / 分类吸取", 9, NexusUI.Amber, TextAnchor.MiddleLeft, FontStyle.Bold);
            var followToggle = new Rect(bulk.xMax - NexusUI.SF(56f), bulk.y + NexusUI.SF(6f), NexusUI.SF(42f), NexusUI.SF(22f));
            // DrawToggle returns a click, not the new value, so the config entry is flipped here.
            if (DrawToggle(followToggle, _plugin.FollowSameTypeConfig.Value))
                _plugin.FollowSameTypeConfig.Value = !_plugin.FollowSameTypeConfig.Value;
            NexusUI.Label(new Rect(bulk.xMax - NexusUI.SF(300f), bulk.y + NexusUI.SF(6f), NexusUI.SF(238f), NexusUI.SF(22f)), "捕获时同类跟随", 10, NexusUI.TextPrimary, TextAnchor.MiddleRight);
            // The index argument sets each row's vertical slot and its alternating shade.
            DrawBulkRow(bulk, 0, BulkCategory.Tool, "工具", NexusUI.Cyan);
            DrawBulkRow(bulk, 1, BulkCategory.OneHandScrap, "单手废料", NexusUI.Amber);
            DrawBulkRow(bulk, 2, BulkCategory.TwoHandScrap, "双手废料", NexusUI.Red);
            NexusUI.Label(new Rect(bulk.x + NexusUI.SF(14f), bulk.y + NexusUI.SF(130f), bulk.width - NexusUI.SF(28f), NexusUI.SF(16f)), "工具吸取含单手/双手工具、不含废料，会覆盖工具坐标；废料吸取保留已有坐标并保存废料集中点。", 8, NexusUI.Muted, TextAnchor.MiddleLeft);

            float listTop = bulk.yMax + NexusUI.SF(10f);
            var view = new Rect(content.x, listTop, content.width, content.yMax - listTop);
            var anchors = _plugin.Anchors.Anchors;
            // With no individual anchors the list shows an empty state and the method returns.
            // Bulk groups may still exist and stay visible above.
            if (anchors.Count == 0)
            {
                DrawEmptyState(view, "NO ANCHORS", "没有单独锚点", "用上方分类吸取，或手持物品点击“捕获手持 → 脚下” / F9。");
                return;
            }

            float rowHeight = NexusUI.SF(62f);
            // The scroll content is at least as tall as the view, plus an 8-unit pad. Five anchors
            // at 62 units each give 318 units of content (310 plus the pad) when the view is
            // shorter than that.
            float contentHeight = Mathf.Max(view.height, anchors.Count * rowHeight + NexusUI.SF(8f));
            // The delegate runs inside the scroll view, where IMGUI reports mouse positions in
            // content coordinates. That is why rows start at y = 0 and the hover tests still line
            // up.
            DrawScrollFrame(view, ref _layoutScroll, contentHeight, delegate
            {
                // A delete is recorded and applied after the loop, because removing from the list
                // while indexing through it would shift the remaining rows and skip one.
                LayoutAnchor removed = null;
                for (int i = 0; i < anchors.Count; i++)
                {
                    var anchor = anchors[i];
                    // Rows are 10 units narrower than the view, leaving room for the custom
                    // scrollbar drawn by DrawScrollFrame.
                    var row = new Rect(0f, i * rowHeight, view.width - NexusUI.SF(10f), rowHeight - NexusUI.SF(4f));
                    bool hover = row.Contains(Event.current.mousePosition);
                    if (Event.current.type == EventType.Repaint)
                    {
                        NexusUI.Rect(row, i % 2 == 0 ? new Color(0.025f, 0.06f, 0.08f, 0.78f) : new Color(0.02f, 0.05f, 0.07f, 0.62f));
                        if (hover) NexusUI.Rect(row, new Color(0.05f, 0.18f, 0.22f, 0.5f));
                        NexusUI.Frame(row, new Color(0.1f, 0.28f, 0.34f, 0.65f), 1f);
                        NexusUI.Rect(new Rect(row.x, row.y, NexusUI.SF(3f), row.height), i % 2 == 0 ? NexusUI.CyanDim : new Color(0.2f, 0.55f, 0.6f, 0.8f));
                    }
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(12f), row.y, NexusUI.SF(40f), row.height), "#" + (i + 1).ToString("00"), 10, NexusUI.CyanDim, TextAnchor.MiddleLeft, FontStyle.Bold);
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(52f), row.y + NexusUI.SF(9f), NexusUI.SF(250f), NexusUI.SF(20f)), anchor.PrettyName, 14, NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
                    // The second line shows the anchor key and its stored rotation in degrees.
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(52f), row.y + NexusUI.SF(30f), NexusUI.SF(250f), NexusUI.SF(18f)), anchor.Key + "  ·  " + anchor.Rotation.ToString() + "°", 9, NexusUI.Muted, TextAnchor.MiddleLeft);
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(315f), row.y + NexusUI.SF(9f), NexusUI.SF(230f), NexusUI.SF(20f)), NexusPlugin.Fmt(new Vector3(anchor.X, anchor.Y, anchor.Z)), 13, NexusUI.Cyan, TextAnchor.MiddleLeft);
                    // Rows marked FollowFirst are labelled as type leaders; all others as plain
                    // ship-local coordinates.
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(315f), row.y + NexusUI.SF(30f), NexusUI.SF(230f), NexusUI.SF(18f)), anchor.FollowFirst ? "TYPE LEADER / 同类首件" : "SHIP LOCAL / 飞船坐标", 8, anchor.FollowFirst ? NexusUI.Mint : NexusUI.Muted, TextAnchor.MiddleLeft);
                    if (NexusUI.Button(new Rect(row.xMax - NexusUI.SF(224f), row.y + NexusUI.SF(13f), NexusUI.SF(66f), NexusUI.SF(30f)), "首件", active: anchor.FollowFirst, fontSize: 11)) _plugin.ToggleTypeLeader(anchor);
                    // Focusing needs an available ship. Deleting does not, so anchors can be
                    // pruned at any time.
                    if (NexusUI.Button(new Rect(row.xMax - NexusUI.SF(152f), row.y + NexusUI.SF(13f), NexusUI.SF(66f), NexusUI.SF(30f)), "定位", disabled: !_plugin.CanUseShipFeatures, fontSize: 11)) _plugin.FocusAnchor(anchor);
                    if (NexusUI.Button(new Rect(row.xMax - NexusUI.SF(80f), row.y + NexusUI.SF(13f), NexusUI.SF(66f), NexusUI.SF(30f)), "删除", fontSize: 11)) removed = anchor;
                }
                // The anchor store is called at most once per pass, whatever the number of delete
                // clicks.
                if (removed != null) _plugin.Anchors.Remove(removed);
            }, view.height, contentHeight);
        }

        /// <summary>
        /// Detached-camera page: a status panel with an animated ring icon and the toggle button,
        /// two static info panels, a speed slider and an item-marker toggle, plus a warning when no
        /// ship is available.
        /// </summary>
        private void DrawSoul(Rect content)
        {
            DrawPageHeader(content, "03 / SOUL", "灵魂模式", "DISEMBODIED CAMERA", "自由飞行以检查货舱、定位落点；仅在外太空允许使用。");
            float y = content.y + NexusUI.SF(108f);
            var status = new Rect(content.x, y, content.width, NexusUI.SF(142f));
            bool active = _plugin.SoulActive;
            Color accent = active ? NexusUI.Mint : NexusUI.Cyan;
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(status, new Color(0.02f, 0.07f, 0.085f, 0.92f));
                NexusUI.Grid(status, new Color(0.4f, 1f, 1f, 0.4f), 22f);
                NexusUI.Frame(status, new Color(accent.r, accent.g, accent.b, 0.55f), 1f);
                NexusUI.Rect(new Rect(status.x, status.y, NexusUI.SF(4f), status.height), accent);
                // The ring icon sits 98 units in from the panel's right edge, with two arcs
                // turning in opposite directions at 55 and 80 degrees per second.
                var ghost = new Vector2(status.xMax - NexusUI.SF(98f), status.y + NexusUI.SF(62f));
                NexusUI.Circle(ghost, NexusUI.SF(42f), new Color(accent.r, accent.g, accent.b, 0.22f), 48, 1f);
                NexusUI.Arc(ghost, NexusUI.SF(42f), _anim * 55f, _anim * 55f + 210f, accent, 28, 2f);
                NexusUI.Arc(ghost, NexusUI.SF(30f), -_anim * 80f, -_anim * 80f + 130f, new Color(accent.r, accent.g, accent.b, 0.65f), 22, 1.5f);
                NexusUI.Circle(ghost, NexusUI.SF(8f), accent, 24, 2f);
            }
            NexusUI.Label(new Rect(status.x + NexusUI.SF(20f), status.y + NexusUI.SF(14f), NexusUI.SF(460f), NexusUI.SF(18f)), active ? "SOUL LINK ACTIVE" : "SOUL LINK STANDBY", 10, accent, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(status.x + NexusUI.SF(20f), status.y + NexusUI.SF(36f), NexusUI.SF(620f), NexusUI.SF(42f)), active ? "灵魂链路已接入" : "灵魂模式待命", 28, NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(status.x + NexusUI.SF(21f), status.y + NexusUI.SF(82f), NexusUI.SF(650f), NexusUI.SF(18f)), active ? "身体留在飞船内，仅摄像机脱离；地表限制在飞船外围 30m。" : "进入后可以穿过船体飞行，用准星定位物品摆放位置。", 10, NexusUI.Muted, TextAnchor.MiddleLeft);
            string action = active ? "返回身体" : "进入灵魂模式";
            // The button switches between entering and leaving, and is disabled without an
            // available ship.
            if (NexusUI.Button(new Rect(status.x + NexusUI.SF(20f), status.yMax - NexusUI.SF(46f), NexusUI.SF(180f), NexusUI.SF(34f)), action, primary: true, active: active, disabled: !_plugin.CanUseShipFeatures, fontSize: 12))
                _plugin.Soul.Toggle();
            // Three states are shown: unrestricted in orbit, limited to the ship's surroundings on
            // the surface, or locked without a ship.
            NexusUI.Label(new Rect(status.x + NexusUI.SF(212f), status.yMax - NexusUI.SF(46f), NexusUI.SF(400f), NexusUI.SF(34f)), _plugin.CanUseShipFeatures ? (_plugin.IsOrbit ? "ALLOWED // 外太空无限制" : "ALLOWED // 飞船外围 30m") : "LOCKED // 无飞船", 10, _plugin.CanUseShipFeatures ? NexusUI.Mint : NexusUI.Red, TextAnchor.MiddleLeft);

            float cy = status.yMax + NexusUI.SF(16f);
            // Two equal columns with a 12-unit gap between them.
            float halfW = (content.width - NexusUI.SF(12f)) * 0.5f;
            DrawInfoPanel(new Rect(content.x, cy, halfW, NexusUI.SF(126f)), "LINK PARAMETERS / 链路参数", new[] { "允许条件    轨道 / 地表飞船 30m", "禁用条件    离开飞船 30m / 死亡", "强制回归    是（自动）", "身体状态    留在飞船内" });
            DrawInfoPanel(new Rect(content.x + halfW + NexusUI.SF(12f), cy, halfW, NexusUI.SF(126f)), "FLIGHT CONTROL / 飞行", new[] { "WASD        水平移动", "SPACE/CTRL  上升 / 下降", "SHIFT       加速", "左键        选中 / 再次点击设坐标" });

            float sy = cy + NexusUI.SF(142f);
            NexusUI.Label(new Rect(content.x, sy, NexusUI.SF(120f), NexusUI.SF(22f)), "CAMERA SPEED", 9, NexusUI.CyanDim, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(content.x + NexusUI.SF(120f), sy, NexusUI.SF(80f), NexusUI.SF(22f)), _plugin.SoulSpeedConfig.Value.ToString("0.0") + " m/s", 12, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            var track = new Rect(content.x + NexusUI.SF(218f), sy + NexusUI.SF(7f), content.width - NexusUI.SF(300f), NexusUI.SF(8f));
            // Camera speed runs from 2 to 20, the same range the settings page uses for this
            // entry.
            DrawSlider(track, 2f, 20f, _plugin.SoulSpeedConfig);

            var toggle = new Rect(content.xMax - NexusUI.SF(62f), sy - NexusUI.SF(2f), NexusUI.SF(40f), NexusUI.SF(22f));
            if (DrawToggle(toggle, _plugin.ShowItemMarkersConfig.Value)) _plugin.ShowItemMarkersConfig.Value = !_plugin.ShowItemMarkersConfig.Value;
            NexusUI.Label(new Rect(content.xMax - NexusUI.SF(250f), sy, NexusUI.SF(180f), NexusUI.SF(22f)), "显示物品标记", 10, NexusUI.TextPrimary, TextAnchor.MiddleRight);

            // The red note appears only when ship features are unavailable, under the slider row.
            if (!_plugin.CanUseShipFeatures)
            {
                float noteY = sy + NexusUI.SF(42f);
                var note = new Rect(content.x, noteY, content.width, NexusUI.SF(46f));
                NexusUI.Rect(note, new Color(0.25f, 0.04f, 0.07f, 0.75f));
                NexusUI.Frame(note, new Color(1f, 0.3f, 0.4f, 0.7f), 1f);
                NexusUI.Label(new Rect(note.x + NexusUI.SF(14f), note.y, note.width - NexusUI.SF(28f), note.height), "当前没有可用飞船：灵魂模式不可用。", 10, NexusUI.Red, TextAnchor.MiddleLeft);
            }
        }

        /// <summary>
        /// Items page: filter buttons, a count of everything scanned, and a distance-sorted
        /// scrollable list of items with focus and move-to-feet buttons.
        /// </summary>
        private void DrawItems(Rect content)
        {
            DrawPageHeader(content, "04 / ITEMS", "物资", "CARGO INVENTORY", "扫描飞船内所有可抓取物，快速定位或移动到脚下。");
            float top = content.y + NexusUI.SF(106f);
            // Filter keys and their button labels are parallel arrays, so both must keep the same
            // order and length.
            string[] filters = new[] { "ALL", "SCRAP", "TOOLS", "HELD" };
            string[] filterLabels = new[] { "全部", "废料", "工具", "手持" };
            float x = content.x;
            for (int i = 0; i < filters.Length; i++)
            {
                bool active = _itemFilter == filters[i];
                // Switching filter scrolls the list back to the top, so a shorter filtered list
                // never opens past its end.
                if (NexusUI.Button(new Rect(x, top, NexusUI.SF(66f), NexusUI.SF(30f)), filterLabels[i], active: active, fontSize: 11)) { _itemFilter = filters[i]; _itemsScroll = Vector2.zero; }
                x += NexusUI.SF(70f);
            }
            // The count is the unfiltered total, so it can differ from the number of rows shown.
            NexusUI.Label(new Rect(content.xMax - NexusUI.SF(220f), top, NexusUI.SF(220f), NexusUI.SF(30f)), "SCAN " + _plugin.Items.Count.ToString() + " OBJECTS", 9, NexusUI.CyanDim, TextAnchor.MiddleRight);

            // Built fresh on every GUI event, which keeps the order current as the player moves.
            var items = FilteredItems();
            var view = new Rect(content.x, top + NexusUI.SF(42f), content.width, content.yMax - (top + NexusUI.SF(42f)));
            if (items.Count == 0)
            {
                DrawEmptyState(view, "NO SIGNALS", "当前过滤器没有物资", "切换筛选条件，或在轨道内扫描货舱。");
                return;
            }

            float rowHeight = NexusUI.SF(58f);
            // Same sizing rule as the anchor list: at least the view height, otherwise rows times
            // 58 plus an 8-unit pad.
            float contentHeight = Mathf.Max(view.height, items.Count * rowHeight + NexusUI.SF(8f));
            DrawScrollFrame(view, ref _itemsScroll, contentHeight, delegate
            {
                // The held item is fetched once per pass and compared by reference to highlight
                // its row.
                var held = _plugin.GetHeldItem();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // A skipped entry keeps its slot because row positions come from i, so the
                    // rows that follow do not move up.
                    if (item == null) continue;
                    var row = new Rect(0f, i * rowHeight, view.width - NexusUI.SF(10f), rowHeight - NexusUI.SF(4f));
                    bool isHeld = item == held;
                    bool hover = row.Contains(Event.current.mousePosition);
                    if (Event.current.type == EventType.Repaint)
                    {
                        NexusUI.Rect(row, isHeld ? new Color(0.04f, 0.15f, 0.14f, 0.75f) : (i % 2 == 0 ? new Color(0.025f, 0.06f, 0.08f, 0.72f) : new Color(0.02f, 0.05f, 0.07f, 0.58f)));
                        if (hover) NexusUI.Rect(row, new Color(0.05f, 0.18f, 0.22f, 0.42f));
                        NexusUI.Frame(row, new Color(0.1f, 0.28f, 0.34f, 0.6f), 1f);
                        NexusUI.Rect(new Rect(row.x, row.y, NexusUI.SF(3f), row.height), isHeld ? NexusUI.Mint : NexusUI.CyanDim);
                    }
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(12f), row.y + NexusUI.SF(8f), NexusUI.SF(300f), NexusUI.SF(20f)), NexusPlugin.ItemDisplayName(item), 13, isHeld ? NexusUI.Mint : NexusUI.TextPrimary, TextAnchor.MiddleLeft, FontStyle.Bold);
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(12f), row.y + NexusUI.SF(29f), NexusUI.SF(380f), NexusUI.SF(18f)), NexusPlugin.ItemKey(item) + "  ·  " + ItemType(item) + (isHeld ? "  ·  HELD" : ""), 9, NexusUI.Muted, TextAnchor.MiddleLeft);
                    // Distance falls back to 0 when there is no player object, so the readout
                    // shows "0.0 m".
                    float dist = _plugin.Player != null ? Vector3.Distance(_plugin.Player.transform.position, item.transform.position) : 0f;
                    // The "00" format pads single-digit values; items worth 0 get a muted color.
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(390f), row.y + NexusUI.SF(8f), NexusUI.SF(150f), NexusUI.SF(20f)), "$" + item.scrapValue.ToString("00"), 12, item.scrapValue > 0 ? NexusUI.Amber : NexusUI.Muted, TextAnchor.MiddleLeft);
                    NexusUI.Label(new Rect(row.x + NexusUI.SF(390f), row.y + NexusUI.SF(29f), NexusUI.SF(180f), NexusUI.SF(18f)), "DIST " + dist.ToString("0.0") + " m", 9, NexusUI.Muted, TextAnchor.MiddleLeft);
                    if (NexusUI.Button(new Rect(row.xMax - NexusUI.SF(146f), row.y + NexusUI.SF(11f), NexusUI.SF(62f), NexusUI.SF(30f)), "定位", disabled: !_plugin.CanUseShipFeatures, fontSize: 11)) _plugin.FocusItem(item);
                    // The move button is shown as active on the held item's row, but the click
                    // still calls MoveItemToFeet.
                    if (NexusUI.Button(new Rect(row.xMax - NexusUI.SF(78f), row.y + NexusUI.SF(11f), NexusUI.SF(62f), NexusUI.SF(30f)), "脚下", active: isHeld, disabled: !_plugin.CanUseShipFeatures, fontSize: 11)) _plugin.MoveItemToFeet(item);
                }
            }, view.height, contentHeight);
        }

        /// <summary>
        /// Maps the stored language value to a display label in the current UI language. In the
        /// English UI "日本語" becomes "Japanese", and any value other than the two checked ones
        /// becomes "English". Under any other UI language the raw value is returned as is.
        /// </summary>
        private static string LanguageLabel(string value)
        {
            if (NexusLoc.Current == UiLanguage.English)
                return value == "中文" ? "Chinese" : (value == "日本語" ? "Japanese" : "English");
            if (NexusLoc.Current == UiLanguage.Japanese)
                return value == "中文" ? "中国語" : (value == "日本語" ? "日本語" : "English");
            return value;
        }

        /// <summary>
        /// Settings page: two static info panels, camera speed and sensitivity sliders, and buttons
        /// to reload or save anchors and restore default camera values.
        /// </summary>
        private void DrawSettings(Rect content)
        {
            DrawPageHeader(content, "05 / SETTINGS", "设置", "CONSOLE PARAMETERS", "快捷键、灵魂相机与布局缓存的本地参数。");
            float y = content.y + NexusUI.SF(108f);
            float half = (content.width - NexusUI.SF(12f)) * 0.5f;
            // Six lines at 20-unit spacing starting at 32 end at 170 units, inside the panel's
            // 174-unit height.
            DrawInfoPanel(new Rect(content.x, y, half, NexusUI.SF(174f)), "HOTKEYS / 快捷键", new[] { "F8       打开 / 关闭菜单", "F6       进入 / 退出灵魂模式", "F9       捕获手持物品到脚下", "F10      应用全部锚点", "ESC      关闭菜单 / 退出灵魂", "配置文件  BepInEx/config/cydaro.ShipSortNexus.cfg" });
            // The right panel has seven lines; the last one starts at 152 and ends at 170, still
            // inside 174. The anchor limit and the session role are read live from the plugin.
            DrawInfoPanel(new Rect(content.x + half + NexusUI.SF(12f), y, half, NexusUI.SF(174f)), "PERSISTENCE / 持久化", new[] { "锚点文件  BepInEx/config/ShipSortNexus/anchors.tsv", "坐标空间  HangarShip local", "自动保存  捕获 / 删除 / 应用前", "锚点上限  " + _plugin.MaxAnchorsConfig.Value.ToString(), "脚本集成  ShipSort v5 Lua runtime", "会话角色  " + (_plugin.IsHost ? "HOST" : "CLIENT"), "同步方式  ShipSort 内部 RPC" });

            float sliderTop = y + NexusUI.SF(190f);
            NexusUI.Label(new Rect(content.x, sliderTop, content.width, NexusUI.SF(18f)), "SOUL CAMERA / 灵魂相机", 10, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(content.x, sliderTop + NexusUI.SF(24f), NexusUI.SF(140f), NexusUI.SF(22f)), "移动速度", 11, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(content.x + NexusUI.SF(120f), sliderTop + NexusUI.SF(24f), NexusUI.SF(90f), NexusUI.SF(22f)), _plugin.SoulSpeedConfig.Value.ToString("0.0") + " m/s", 11, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            // Speed uses the same 2 to 20 range as the soul page. Sensitivity uses 0.03 to 0.35,
            // and since the slider rounds to 0.01 that gives 33 possible sensitivity values.
            DrawSlider(new Rect(content.x + NexusUI.SF(220f), sliderTop + NexusUI.SF(31f), content.width - NexusUI.SF(420f), NexusUI.SF(8f)), 2f, 20f, _plugin.SoulSpeedConfig);
            NexusUI.Label(new Rect(content.x, sliderTop + NexusUI.SF(56f), NexusUI.SF(140f), NexusUI.SF(22f)), "鼠标灵敏度", 11, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(content.x + NexusUI.SF(120f), sliderTop + NexusUI.SF(56f), NexusUI.SF(90f), NexusUI.SF(22f)), _plugin.SoulSensitivityConfig.Value.ToString("0.00"), 11, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            DrawSlider(new Rect(content.x + NexusUI.SF(220f), sliderTop + NexusUI.SF(63f), content.width - NexusUI.SF(420f), NexusUI.SF(8f)), 0.03f, 0.35f, _plugin.SoulSensitivityConfig);

            float actionY = sliderTop + NexusUI.SF(96f);
            float actionWidth = NexusUI.SF(150f);
            // Reloads anchors from the store and shows a mint toast. Saving works the same way
            // with its own message.
            if (NexusUI.Button(new Rect(content.x, actionY, actionWidth, NexusUI.SF(34f)), "重新载入锚点", fontSize: 11)) { _plugin.Anchors.Load(); _plugin.Notify("已重新载入锚点。", NexusUI.Mint); }
            if (NexusUI.Button(new Rect(content.x + actionWidth + NexusUI.SF(8f), actionY, actionWidth, NexusUI.SF(34f)), "保存锚点", fontSize: 11)) { _plugin.Anchors.Save(); _plugin.Notify("锚点已写入磁盘。", NexusUI.Mint); }
            // Restores 8 and 0.11, both inside their sliders' ranges, so the knobs land within
            // their tracks.
            if (NexusUI.Button(new Rect(content.x + (actionWidth + NexusUI.SF(8f)) * 2f, actionY, actionWidth, NexusUI.SF(34f)), "恢复默认速度", fontSize: 11))
            {
                _plugin.SoulSpeedConfig.Value = 8f;
                _plugin.SoulSensitivityConfig.Value = 0.11f;
            }
            NexusUI.Label(new Rect(content.x, actionY + NexusUI.SF(52f), content.width, NexusUI.SF(18f)), "ABOUT / 关于", 10, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.LabelWrap(new Rect(content.x, actionY + NexusUI.SF(74f), content.width, NexusUI.SF(80f)), "ShipSort Nexus 是 ShipSort v5 的客户端扩展：复用 ShipSort 的 Lua 排序运行时与物品 RPC，新增 F8 轨道控制台、脚下锚点捕获、可持久化布局和仅限外太空的灵魂相机。所有位置以 HangarShip 本地坐标保存，换图后仍可直接应用。制作与维护：Vegalab。", 10, NexusUI.Muted, TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Framed list of text lines: a title at 9 units, then one line every 20 units from 32. The
        /// first line gets the primary text color and the rest a dimmer one. The caller must size
        /// the rect to fit; nothing clips or wraps.
        /// </summary>
        private void DrawInfoPanel(Rect rect, string title, string[] lines)
        {
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, new Color(0.02f, 0.052f, 0.07f, 0.82f));
                NexusUI.Frame(rect, new Color(0.11f, 0.3f, 0.36f, 0.7f), 1f);
                NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(3f), rect.height), NexusUI.CyanDim);
            }
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(14f), rect.y + NexusUI.SF(9f), rect.width - NexusUI.SF(28f), NexusUI.SF(18f)), title, 9, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            for (int i = 0; i < lines.Length; i++)
                NexusUI.Label(new Rect(rect.x + NexusUI.SF(14f), rect.y + NexusUI.SF(32f) + i * NexusUI.SF(20f), rect.width - NexusUI.SF(28f), NexusUI.SF(18f)), lines[i], 10, i == 0 ? NexusUI.TextPrimary : new Color(0.68f, 0.82f, 0.86f), TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Two rows of placement controls. The top row has the offset toggle, live spread and
        /// rotation readouts, and the sequential-mode toggle with its status. The bottom row has
        /// the sliders for spread (0 to 0.6 m), rotation (0 to 60 degrees) and the sequential delay
        /// (0.05 to 0.5 s).
        /// </summary>
        private void DrawPlacementPanel(Rect rect)
        {
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, new Color(0.018f, 0.045f, 0.06f, 0.88f));
                NexusUI.Frame(rect, new Color(0.11f, 0.3f, 0.36f, 0.65f), 1f);
                NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(3f), rect.height), NexusUI.CyanDim);
            }
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(12f), rect.y + NexusUI.SF(7f), NexusUI.SF(130f), NexusUI.SF(18f)), "PLACEMENT / 放置", 9, NexusUI.Cyan, TextAnchor.MiddleLeft, FontStyle.Bold);
            var toggle = new Rect(rect.x + NexusUI.SF(148f), rect.y + NexusUI.SF(5f), NexusUI.SF(38f), NexusUI.SF(20f));
            // Flips the offset config entry on click, in the same way as the other toggles.
            if (DrawToggle(toggle, _plugin.PlacementJitterConfig.Value)) _plugin.PlacementJitterConfig.Value = !_plugin.PlacementJitterConfig.Value;
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(192f), rect.y + NexusUI.SF(7f), NexusUI.SF(44f), NexusUI.SF(18f)), "偏移", 9, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(238f), rect.y + NexusUI.SF(7f), NexusUI.SF(48f), NexusUI.SF(18f)), "偏移度", 9, NexusUI.Muted, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(288f), rect.y + NexusUI.SF(7f), NexusUI.SF(52f), NexusUI.SF(18f)), _plugin.PlacementSpreadConfig.Value.ToString("0.00") + "m", 9, NexusUI.Cyan, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(350f), rect.y + NexusUI.SF(7f), NexusUI.SF(40f), NexusUI.SF(18f)), "旋转", 9, NexusUI.Muted, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(392f), rect.y + NexusUI.SF(7f), NexusUI.SF(42f), NexusUI.SF(18f)), _plugin.PlacementRotationConfig.Value.ToString("0") + "°", 9, NexusUI.Cyan, TextAnchor.MiddleLeft);

            var seqToggle = new Rect(rect.x + NexusUI.SF(456f), rect.y + NexusUI.SF(5f), NexusUI.SF(38f), NexusUI.SF(20f));
            if (DrawToggle(seqToggle, _plugin.SequentialScrapConfig.Value))
                _plugin.SequentialScrapConfig.Value = !_plugin.SequentialScrapConfig.Value;
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(500f), rect.y + NexusUI.SF(7f), NexusUI.SF(70f), NexusUI.SF(18f)), "逐个放置", 9, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            // Describes the sequential mode in words; amber while it is on.
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(574f), rect.y + NexusUI.SF(7f), NexusUI.SF(120f), NexusUI.SF(18f)), (_plugin.SequentialScrapConfig.Value ? "逐个放置" : "原版全部"), 8, _plugin.SequentialScrapConfig.Value ? NexusUI.Amber : NexusUI.Muted, TextAnchor.MiddleRight);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(12f), rect.y + NexusUI.SF(36f), NexusUI.SF(56f), NexusUI.SF(16f)), "偏移度", 8, NexusUI.Muted, TextAnchor.MiddleLeft);
            DrawSlider(new Rect(rect.x + NexusUI.SF(70f), rect.y + NexusUI.SF(41f), NexusUI.SF(140f), NexusUI.SF(7f)), 0f, 0.6f, _plugin.PlacementSpreadConfig);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(216f), rect.y + NexusUI.SF(36f), NexusUI.SF(44f), NexusUI.SF(16f)), "旋转", 8, NexusUI.Muted, TextAnchor.MiddleLeft);
            DrawSlider(new Rect(rect.x + NexusUI.SF(260f), rect.y + NexusUI.SF(41f), NexusUI.SF(140f), NexusUI.SF(7f)), 0f, 60f, _plugin.PlacementRotationConfig);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(406f), rect.y + NexusUI.SF(36f), NexusUI.SF(44f), NexusUI.SF(16f)), "间隔", 8, NexusUI.Muted, TextAnchor.MiddleLeft);
            // Because of the 0.01 rounding, the delay moves in 0.01 s steps between 0.05 and 0.50.
            DrawSlider(new Rect(rect.x + NexusUI.SF(450f), rect.y + NexusUI.SF(41f), NexusUI.SF(120f), NexusUI.SF(7f)), 0.05f, 0.50f, _plugin.SequentialDelayConfig);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(576f), rect.y + NexusUI.SF(36f), NexusUI.SF(80f), NexusUI.SF(16f)), _plugin.SequentialDelayConfig.Value.ToString("0.00") + "s", 8, NexusUI.Cyan, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// One category row inside the bulk panel: a label, the group's saved position or a not-set
        /// note, and assign, focus and clear buttons aligned to the right.
        /// </summary>
        private void DrawBulkRow(Rect bulk, int index, BulkCategory category, string label, Color accent)
        {
            // GetGroup returns null when the category has no saved group; that null disables focus
            // and clear and selects the not-set text.
            var anchor = _plugin.Anchors.GetGroup(category);
            float y = bulk.y + NexusUI.SF(30f) + index * NexusUI.SF(31f);
            var row = new Rect(bulk.x + NexusUI.SF(10f), y, bulk.width - NexusUI.SF(20f), NexusUI.SF(28f));
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(row, index % 2 == 0 ? new Color(0.025f, 0.065f, 0.085f, 0.72f) : new Color(0.02f, 0.05f, 0.07f, 0.56f));
                NexusUI.Rect(new Rect(row.x, row.y, NexusUI.SF(2f), row.height), new Color(accent.r, accent.g, accent.b, 0.8f));
                NexusUI.Frame(row, new Color(accent.r, accent.g, accent.b, 0.28f), 1f);
            }
            float clearX = row.xMax - NexusUI.SF(68f);
            float focusX = clearX - NexusUI.SF(68f);
            // Buttons are placed right to left: clear 68 units from the row's right edge, focus 68
            // further left, and assign 78 further again, leaving room for its wider 70-unit
            // button.
            float assignX = focusX - NexusUI.SF(78f);
            NexusUI.Label(new Rect(row.x + NexusUI.SF(10f), row.y, NexusUI.SF(96f), row.height), label, 10, accent, TextAnchor.MiddleLeft, FontStyle.Bold);
            // Mathf.Max keeps the label width from going negative when the row is too narrow for
            // the text column.
            NexusUI.Label(new Rect(row.x + NexusUI.SF(104f), row.y, Mathf.Max(0f, assignX - row.x - NexusUI.SF(112f)), row.height), anchor != null ? "已设 " + NexusPlugin.Fmt(anchor.LocalPosition) : "未设置", 8, anchor != null ? NexusUI.Mint : NexusUI.Muted, TextAnchor.MiddleLeft);
            // Assigning is allowed only with an available ship and passes true as the second
            // argument to SetBulkGroup.
            if (NexusUI.Button(new Rect(assignX, row.y + NexusUI.SF(3f), NexusUI.SF(70f), NexusUI.SF(22f)), "吸取", primary: true, disabled: !_plugin.CanUseShipFeatures, fontSize: 10)) _plugin.SetBulkGroup(category, true);
            if (NexusUI.Button(new Rect(focusX, row.y + NexusUI.SF(3f), NexusUI.SF(60f), NexusUI.SF(22f)), "定位", disabled: anchor == null || !_plugin.CanUseShipFeatures, fontSize: 10)) _plugin.FocusBulkGroup(category);
            if (NexusUI.Button(new Rect(clearX, row.y + NexusUI.SF(3f), NexusUI.SF(60f), NexusUI.SF(22f)), "清除", disabled: anchor == null, fontSize: 10)) _plugin.ClearBulkGroup(category);
        }

        /// <summary>
        /// Centred placeholder for an empty list. Its three lines start at 36 percent of the rect
        /// height.
        /// </summary>
        private void DrawEmptyState(Rect rect, string code, string title, string description)
        {
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, new Color(0.02f, 0.045f, 0.06f, 0.55f));
                NexusUI.Frame(rect, new Color(0.1f, 0.26f, 0.32f, 0.55f), 1f);
                NexusUI.CornerBrackets(rect, new Color(0.3f, 0.8f, 0.9f, 0.4f), 16f, 1f);
            }
            NexusUI.Label(new Rect(rect.x, rect.y + rect.height * 0.36f, rect.width, NexusUI.SF(22f)), code, 10, NexusUI.CyanDim, TextAnchor.MiddleCenter, FontStyle.Bold);
            NexusUI.Label(new Rect(rect.x, rect.y + rect.height * 0.36f + NexusUI.SF(24f), rect.width, NexusUI.SF(30f)), title, 18, NexusUI.TextPrimary, TextAnchor.MiddleCenter, FontStyle.Bold);
            NexusUI.Label(new Rect(rect.x, rect.y + rect.height * 0.36f + NexusUI.SF(58f), rect.width, NexusUI.SF(20f)), description, 10, NexusUI.Muted, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Two-line action tile. When disabled it skips hover, uses grey colors and returns false
        /// without creating a button, so it never reports a click.
        /// </summary>
        private bool DrawActionButton(Rect rect, string title, string sub, bool primary, bool disabled)
        {
            bool hover = !disabled && rect.Contains(Event.current.mousePosition);
            // A primary tile keeps its cyan accent even on hover; only non-primary tiles brighten.
            Color accent = disabled ? new Color(0.2f, 0.28f, 0.32f, 0.6f) : (primary ? NexusUI.Cyan : (hover ? new Color(0.45f, 0.9f, 1f, 0.9f) : new Color(0.14f, 0.4f, 0.48f, 0.8f)));
            Color fill = disabled ? new Color(0.025f, 0.05f, 0.065f, 0.65f) : (primary ? new Color(0.04f, 0.2f, 0.24f, 0.9f) : (hover ? new Color(0.05f, 0.15f, 0.18f, 0.9f) : new Color(0.025f, 0.07f, 0.09f, 0.82f)));
            if (Event.current.type == EventType.Repaint)
            {
                NexusUI.Rect(rect, fill);
                NexusUI.Frame(rect, accent, 1f);
                NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(3f), rect.height), accent);
                if (hover) NexusUI.Glow(new Rect(rect.x - NexusUI.SF(10f), rect.y - NexusUI.SF(8f), NexusUI.SF(120f), rect.height + NexusUI.SF(16f)), new Color(0.3f, 1f, 1f, 0.08f));
            }
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(16f), rect.y + NexusUI.SF(7f), rect.width - NexusUI.SF(30f), NexusUI.SF(22f)), title, 14, disabled ? new Color(0.35f, 0.45f, 0.5f) : (primary ? new Color(0.8f, 0.99f, 1f) : NexusUI.TextPrimary), TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(16f), rect.y + NexusUI.SF(28f), rect.width - NexusUI.SF(30f), NexusUI.SF(16f)), sub, 9, disabled ? new Color(0.3f, 0.38f, 0.42f) : NexusUI.Muted, TextAnchor.MiddleLeft);
            // Short-circuit evaluation means GUI.Button is never called for a disabled tile.
            return !disabled && GUI.Button(rect, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Pill switch showing the given value. It returns true on click and leaves flipping the
        /// value to the caller.
        /// </summary>
        private bool DrawToggle(Rect rect, bool value)
        {
            Color accent = value ? NexusUI.Mint : new Color(0.25f, 0.4f, 0.45f);
            NexusUI.Rect(rect, value ? new Color(0.05f, 0.25f, 0.22f, 0.9f) : new Color(0.03f, 0.07f, 0.09f, 0.9f));
            NexusUI.Frame(rect, accent, 1f);
            // The knob is a square 6 units shorter than the track, kept 3 units from the ends:
            // right side when on, left side when off.
            float knob = rect.height - NexusUI.SF(6f);
            var knobRect = new Rect(value ? rect.xMax - knob - NexusUI.SF(3f) : rect.x + NexusUI.SF(3f), rect.y + NexusUI.SF(3f), knob, knob);
            NexusUI.Rect(knobRect, value ? NexusUI.Mint : new Color(0.45f, 0.6f, 0.65f));
            return GUI.Button(rect, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Horizontal slider bound straight to a float config entry. It draws the fill and knob,
        /// captures the mouse on press, and writes rounded values while dragging and on release.
        /// </summary>
        private void DrawSlider(Rect track, float min, float max, ConfigEntry<float> entry)
        {
            // InverseLerp clamps to the range 0 to 1, so a config value outside the range draws
            // the knob pinned at the nearer end.
            float t = Mathf.InverseLerp(min, max, entry.Value);
            NexusUI.Rect(track, new Color(0.04f, 0.1f, 0.12f, 0.9f));
            NexusUI.Frame(track, new Color(0.15f, 0.4f, 0.46f, 0.8f), 1f);
            NexusUI.Rect(new Rect(track.x, track.y, track.width * t, track.height), new Color(0.25f, 0.9f, 0.9f, 0.85f));
            var knob = new Rect(track.x + track.width * t - NexusUI.SF(7f), track.y - NexusUI.SF(4f), NexusUI.SF(14f), track.height + NexusUI.SF(8f));
            NexusUI.Glow(new Rect(knob.x - NexusUI.SF(10f), knob.y - NexusUI.SF(10f), knob.width + NexusUI.SF(20f), knob.height + NexusUI.SF(20f)), new Color(0.4f, 1f, 1f, 0.25f));
            NexusUI.Rect(knob, NexusUI.Cyan);
            var e = Event.current;
            bool hover = track.Contains(e.mousePosition) || knob.Contains(e.mousePosition);
            // Pressing on the track or knob captures this entry and consumes the event, so nothing
            // beneath it also reacts to the press.
            if (e.type == EventType.MouseDown && hover) { _draggingSlider = entry; e.Use(); }
            // Once captured, drag events update the value even when the mouse leaves the track,
            // because the position is clamped to the track's ends.
            if (_draggingSlider == entry && (e.type == EventType.MouseDrag || e.type == EventType.MouseUp))
            {
                float x = Mathf.Clamp(e.mousePosition.x, track.x, track.xMax);
                // Maps the clamped position linearly onto the range. On a 200-unit track from 2 to
                // 20, a point 73 units in gives 2 + 18 × 0.365 = 8.57.
                float value = Mathf.Lerp(min, max, (x - track.x) / track.width);
                // Rounds to two decimals; on the 0.03 to 0.35 range, 40 percent of the way gives
                // 0.158, stored as 0.16.
                entry.Value = Mathf.Round(value * 100f) / 100f;
                // Release sets the final value and then drops capture, so the next press can take
                // any slider.
                if (e.type == EventType.MouseUp) _draggingSlider = null;
                e.Use();
            }
        }

        /// <summary>
        /// Scroll view with hidden built-in bars. The scroll range comes from the caller's view and
        /// total heights, the wheel is handled manually, and a thin custom bar is drawn on the
        /// right edge.
        /// </summary>
        private void DrawScrollFrame(Rect view, ref Vector2 scroll, float contentHeight, Action draw, float viewHeight, float totalHeight)
        {
            // Zero when the content fits, which also stops the wheel from moving anything.
            float maxScroll = Mathf.Max(0f, totalHeight - viewHeight);
            if (view.Contains(Event.current.mousePosition) && Event.current.type == EventType.ScrollWheel)
            {
                // The wheel is read before the scroll view begins, while the mouse is still in
                // outer coordinates. Each wheel unit moves the list 26 SF-units, and the event is
                // consumed.
                scroll.y = Mathf.Clamp(scroll.y + Event.current.delta.y * NexusUI.SF(26f), 0f, maxScroll);
                Event.current.Use();
            }
            // Clamped again on every call, so when the list shrinks (after a delete or a filter
            // change) the offset snaps back into range.
            scroll.y = Mathf.Clamp(scroll.y, 0f, maxScroll);
            // The inner rect is 10 units narrower than the view, matching the row widths, and
            // empty styles hide the built-in scrollbars.
            GUI.BeginScrollView(view, scroll, new Rect(0f, 0f, view.width - NexusUI.SF(10f), contentHeight), false, false, GUIStyle.none, GUIStyle.none);
            draw();
            GUI.EndScrollView();
            if (maxScroll > 0.01f)
            {
                float barWidth = NexusUI.SF(3f);
                var track = new Rect(view.xMax - barWidth, view.y, barWidth, view.height);
                NexusUI.Rect(track, new Color(0.1f, 0.22f, 0.26f, 0.55f));
                // The handle's share of the track equals the share of the content in view, with a
                // 26-unit minimum. For a 300-unit view over 600 units of content the handle is 150
                // tall; at a scroll of 150 out of a maximum of 300 it sits 75 units down.
                float handleHeight = Mathf.Max(NexusUI.SF(26f), view.height * (view.height / totalHeight));
                float handleY = view.y + (scroll.y / maxScroll) * (view.height - handleHeight);
                NexusUI.Rect(new Rect(track.x, handleY, track.width, handleHeight), new Color(0.35f, 0.9f, 0.95f, 0.65f));
            }
        }

        /// <summary>
        /// Drops null entries, applies the current filter, sorts by distance to the player (nearest
        /// first) when a player exists, and materialises a new list. The query is deferred, so it
        /// runs only once, at ToList.
        /// </summary>
        private List<GrabbableObject> FilteredItems()
        {
            IEnumerable<GrabbableObject> items = _plugin.Items.Where(i => i != null);
            var held = _plugin.GetHeldItem();
            switch (_itemFilter)
            {
                case "SCRAP": items = items.Where(i => NexusPlugin.IsScrapItem(i)); break;
                case "TOOLS": items = items.Where(i => NexusPlugin.IsToolItem(i)); break;
                // When nothing is held, held is null and every remaining item is non-null, so the
                // held filter yields an empty list.
                case "HELD": items = items.Where(i => i == held); break;
            }
            var player = _plugin.Player;
            // Without a player the order is left as the plugin supplied it.
            if (player != null) items = items.OrderBy(i => Vector3.Distance(player.transform.position, i.transform.position));
            return items.ToList();
        }

        /// <summary>
        /// Type tag for the item rows: anything that is not a tool is labelled scrap, without a
        /// separate scrap check.
        /// </summary>
        private static string ItemType(GrabbableObject item)
        {
            if (item == null) return "UNKNOWN";
            if (NexusPlugin.IsToolItem(item)) return "TOOL";
            return "SCRAP";
        }

        /// <summary>
        /// Centred notification strip near the screen's bottom, framed and marked in the toast's
        /// color; nothing is drawn for a null, empty or whitespace message.
        /// </summary>
        private void DrawToast()
        {
            string message = _plugin.Toast;
            if (string.IsNullOrWhiteSpace(message)) return;
            float scale = NexusUI.Scale;
            // The width is capped at 20 pixels short of each screen edge; on an 800-pixel-wide
            // screen at scale 1.0 it becomes 760 rather than 760.
            float width = Mathf.Min(760f * scale, Screen.width - 40f);
            float height = 38f * scale;
            float x = (Screen.width - width) * 0.5f;
            float y = Screen.height - 118f * scale;
            var rect = new Rect(x, y, width, height);
            NexusUI.Rect(rect, new Color(0.015f, 0.05f, 0.06f, 0.96f));
            NexusUI.Frame(rect, new Color(_plugin.ToastColor.r, _plugin.ToastColor.g, _plugin.ToastColor.b, 0.8f), 1f);
            NexusUI.Rect(new Rect(rect.x, rect.y, NexusUI.SF(3f), rect.height), _plugin.ToastColor);
            NexusUI.Circle(new Vector2(rect.x + NexusUI.SF(18f), rect.y + rect.height * 0.5f), NexusUI.SF(4f), _plugin.ToastColor, 16, 1f);
            NexusUI.Label(new Rect(rect.x + NexusUI.SF(30f), rect.y, rect.width - NexusUI.SF(40f), rect.height), message, 11, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Overlay for the detached camera: a telemetry box, a centre crosshair, the aim point, the
        /// range ring on the surface, anchor markers, optional item markers, the selected item and
        /// a bottom hint bar. It draws nothing unless the soul object exists, is active and has a
        /// camera.
        /// </summary>
        private void DrawSoulHud()
        {
            var soul = _plugin.Soul;
            if (soul == null || !soul.Active || soul.Camera == null) return;
            float scale = NexusUI.Scale;
            var cam = soul.Camera;
            var pos = soul.Position;

            // This overlay multiplies raw pixel values by the scale directly instead of going
            // through SF.
            var info = new Rect(20f * scale, 20f * scale, 340f * scale, 148f * scale);
            NexusUI.Rect(info, new Color(0.012f, 0.04f, 0.05f, 0.82f));
            NexusUI.Frame(info, new Color(0.3f, 0.9f, 0.95f, 0.55f), 1f);
            NexusUI.CornerBrackets(info, NexusUI.Cyan, 12f, 1f);
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 8f * scale, info.width - 28f * scale, 18f * scale), "SOUL // 灵魂模式", 12, NexusUI.Mint, TextAnchor.MiddleLeft, FontStyle.Bold);
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 30f * scale, info.width - 28f * scale, 16f * scale), "ORBIT LINK · BODY SAFE", 9, NexusUI.CyanDim, TextAnchor.MiddleLeft);
            // Position is shown with one decimal per axis.
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 50f * scale, info.width - 28f * scale, 18f * scale), "X " + pos.x.ToString("0.0") + "   Y " + pos.y.ToString("0.0") + "   Z " + pos.z.ToString("0.0"), 10, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 70f * scale, info.width - 28f * scale, 16f * scale), "SPEED " + soul.Speed.ToString("0.0") + " m/s", 9, NexusUI.Cyan, TextAnchor.MiddleLeft);
            var held = _plugin.GetHeldItem();
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 88f * scale, info.width - 28f * scale, 16f * scale), held != null ? "HELD " + NexusPlugin.ItemDisplayName(held) : "HELD — 空手", 9, held != null ? NexusUI.Amber : NexusUI.Muted, TextAnchor.MiddleLeft);
            var selected = soul.SelectedItem;
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 106f * scale, info.width - 28f * scale, 16f * scale), selected != null ? "SELECT " + NexusPlugin.ItemDisplayName(selected) : "SELECT — 左键选中", 9, selected != null ? NexusUI.Amber : NexusUI.Muted, TextAnchor.MiddleLeft);
            NexusUI.Label(new Rect(info.x + 14f * scale, info.y + 124f * scale, info.width - 28f * scale, 16f * scale), _plugin.IsOrbit ? "RANGE ∞ // 太空无限制" : "RANGE 30m // 飞船范围", 9, new Color(0.45f, 0.80f, 1f), TextAnchor.MiddleLeft);

            var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            var crossColor = selected != null ? NexusUI.Amber : new Color(0.5f, 1f, 1f, 0.65f);
            // Crosshair: a 10-unit ring with four ticks running from 10 to 18 units out. It turns
            // amber while an item is selected.
            NexusUI.Circle(center, 10f * scale, crossColor, 28, 1f);
            NexusUI.Line(center + new Vector2(-18f * scale, 0f), center + new Vector2(-10f * scale, 0f), crossColor, 1f);
            NexusUI.Line(center + new Vector2(10f * scale, 0f), center + new Vector2(18f * scale, 0f), crossColor, 1f);
            NexusUI.Line(center + new Vector2(0f, -18f * scale), center + new Vector2(0f, -10f * scale), crossColor, 1f);
            NexusUI.Line(center + new Vector2(0f, 10f * scale), center + new Vector2(0f, 18f * scale), crossColor, 1f);

            // Crosshair target
            Vector3 ct = soul.CrosshairPoint();
            // WorldToScreenPoint gives z as depth in front of the camera, so points with z of 0 or
            // less are behind it and skipped. Screen y counts up from the bottom, so it is flipped
            // into GUI space, which counts down from the top.
            Vector3 ctp = cam.WorldToScreenPoint(ct);
            if (ctp.z > 0f)
                NexusUI.Circle(new Vector2(ctp.x, Screen.height - ctp.y), 4f * scale, new Color(1f, 0.8f, 0.35f, 0.8f), 12, 1f);

            // Ship range boundary (surface only)
            if (!_plugin.IsOrbit)
                DrawSoulRange(cam, scale);

            // Layout anchors: diamond marker + index + distance
            var ship = _plugin.GetShipTransform();
            // Without a ship transform no anchor can be placed in world space, so anchor markers
            // are skipped.
            if (ship != null)
            {
                var anchors = _plugin.Anchors.Anchors;
                for (int i = 0; i < anchors.Count; i++)
                {
                    var anchor = anchors[i];
                    // Converts the ship-local anchor into world space and lifts it 0.28 m so the
                    // marker sits above the stored floor point.
                    Vector3 pointWorld = ship.TransformPoint(anchor.LocalPosition) + Vector3.up * 0.28f;
                    Vector3 screen = cam.WorldToScreenPoint(pointWorld);
                    if (screen.z <= 0f) continue;
                    var p = new Vector2(screen.x, Screen.height - screen.y);
                    // Points more than 40 pixels off any screen edge are skipped; markers partly
                    // on screen are still drawn.
                    if (p.x < -40f || p.x > Screen.width + 40f || p.y < -40f || p.y > Screen.height + 40f) continue;
                    float dist = Vector3.Distance(cam.transform.position, pointWorld);
                    // Anchors within 8 m of the camera turn mint.
                    var col = dist < 8f ? NexusUI.Mint : NexusUI.Cyan;
                    DrawDiamond(p, 7f * scale, col);
                    // Numbering matches the "#01" style of the layout list, since both use the
                    // list index plus one.
                    NexusUI.Label(new Rect(p.x + 12f * scale, p.y - 10f * scale, 260f * scale, 18f * scale), "#" + (i + 1).ToString("00") + "  " + anchor.PrettyName, 9, col, TextAnchor.MiddleLeft, FontStyle.Bold);
                    NexusUI.Label(new Rect(p.x + 12f * scale, p.y + 7f * scale, 220f * scale, 14f * scale), dist.ToString("0.0") + " m", 8, NexusUI.Muted, TextAnchor.MiddleLeft);
                }
            }

            // Discovered item markers within 35m (optional)
            if (_plugin.ShowItemMarkersConfig.Value)
            {
                // Items farther than 35 m are skipped before projection. Dots are drawn out to 35
                // m and name labels only within 18 m, with a 20-pixel off-screen margin.
                Vector3 cameraPosition = cam.transform.position;
                for (int i = 0; i < _plugin.Items.Count; i++)
                {
                    var item = _plugin.Items[i];
                    if (item == null) continue;
                    Vector3 p3 = item.transform.position + Vector3.up * 0.15f;
                    float dist = Vector3.Distance(cameraPosition, p3);
                    if (dist > 35f) continue;
                    Vector3 sc = cam.WorldToScreenPoint(p3);
                    if (sc.z <= 0f) continue;
                    var p = new Vector2(sc.x, Screen.height - sc.y);
                    if (p.x < -20f || p.x > Screen.width + 20f || p.y < -20f || p.y > Screen.height + 20f) continue;
                    // The held item is re-fetched for each marker and its dot drawn in amber.
                    bool isHeld = item == _plugin.GetHeldItem();
                    NexusUI.Rect(new Rect(p.x - 2f * scale, p.y - 2f * scale, 4f * scale, 4f * scale), isHeld ? NexusUI.Amber : new Color(0.5f, 0.9f, 1f, 0.75f));
                    if (dist < 18f)
                        NexusUI.Label(new Rect(p.x + 7f * scale, p.y - 8f * scale, 200f * scale, 14f * scale), NexusPlugin.ItemDisplayName(item), 8, isHeld ? NexusUI.Amber : new Color(0.65f, 0.85f, 0.9f), TextAnchor.MiddleLeft);
                }
            }
            // Selected item marker
            if (selected != null)
            {
                // The selected item gets a larger amber diamond lifted 0.2 m, plus two lines of
                // instructions beside it.
                Vector3 sp = selected.transform.position + Vector3.up * 0.2f;
                Vector3 ss = cam.WorldToScreenPoint(sp);
                if (ss.z > 0f)
                {
                    var p = new Vector2(ss.x, Screen.height - ss.y);
                    DrawDiamond(p, 13f * scale, NexusUI.Amber);
                    NexusUI.Label(new Rect(p.x + 18f * scale, p.y - 12f * scale, 300f * scale, 18f * scale), "选中: " + NexusPlugin.ItemDisplayName(selected), 10, NexusUI.Amber, TextAnchor.MiddleLeft, FontStyle.Bold);
                    NexusUI.Label(new Rect(p.x + 18f * scale, p.y + 6f * scale, 300f * scale, 14f * scale), "左键设置坐标 · 右键取消", 8, NexusUI.TextPrimary, TextAnchor.MiddleLeft);
                }
            }

            // The hint bar is at most 900 × scale wide and capped at 20 pixels inside each screen
            // edge, placed 46 × scale above the bottom.
            float hintW = Mathf.Min(Screen.width - 40f, 900f * scale);
            var hint = new Rect((Screen.width - hintW) * 0.5f, Screen.height - 46f * scale, hintW, 30f * scale);
            NexusUI.Rect(hint, new Color(0.012f, 0.04f, 0.05f, 0.78f));
            NexusUI.Frame(hint, new Color(0.25f, 0.6f, 0.68f, 0.55f), 1f);
            // Hint text by priority: a selected item first, then no held item, otherwise the
            // held-item variant.
            string hintText =
                selected != null ? "左键 设置坐标 · 右键 取消选择 · F6 返回身体" :
                (held == null ? "WASD 移动 · SPACE/CTRL 升降 · SHIFT 加速 · 左键 选中准星物品 · F6 返回身体" : "WASD 移动 · SPACE/CTRL 升降 · SHIFT 加速 · 左键 捕获手持物品 · F6 返回身体");
            NexusUI.Label(hint, hintText, 9, NexusUI.TextPrimary, TextAnchor.MiddleCenter);
        }

        /// <summary>Projects the 30m ship boundary onto the screen (surface only).</summary>
        private void DrawSoulRange(Camera cam, float scale)
        {
            // Samples 97 points (steps 0 to 96), so the last one coincides with the first and
            // closes the ring. The ring has a radius of 30 m around ShipCenter, 0.6 m up. At step
            // 24, theta is π/2 and the point is 30 m along +Z from the centre.
            Vector3 center = _plugin.ShipCenter;
            Vector2 prev = Vector2.zero;
            bool hasPrev = false;
            var col = new Color(0.35f, 0.78f, 1f, 0.55f);
            for (int step = 0; step <= 96; step++)
            {
                float theta = step / 96f * Mathf.PI * 2f;
                Vector3 pt = center + new Vector3(Mathf.Cos(theta) * 30f, 0.6f, Mathf.Sin(theta) * 30f);
                Vector3 sc = cam.WorldToScreenPoint(pt);
                // A point behind the camera breaks the polyline, so no segment is drawn across the
                // screen between the two visible ends.
                if (sc.z <= 0f) { hasPrev = false; continue; }
                var p = new Vector2(sc.x, Screen.height - sc.y);
                if (hasPrev) NexusUI.Line(prev, p, col, 1f);
                prev = p;
                hasPrev = true;
            }
            // The caption sits at 176 × scale, just under the telemetry box, which ends at 168 ×
            // scale.
            NexusUI.Label(new Rect(20f * scale, 176f * scale, 320f * scale, 16f * scale), "SHIP RANGE // 天蓝线 = 30m", 8, col, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Outline diamond whose four corners lie radius pixels from the centre along the screen
        /// axes, joined by four lines.
        /// </summary>
        private void DrawDiamond(Vector2 center, float radius, Color color)
        {
            var up = center + new Vector2(0f, -radius);
            var right = center + new Vector2(radius, 0f);
            var down = center + new Vector2(0f, radius);
            var left = center + new Vector2(-radius, 0f);
            NexusUI.Line(up, right, color, 1f);
            NexusUI.Line(right, down, color, 1f);
            NexusUI.Line(down, left, color, 1f);
            NexusUI.Line(left, up, color, 1f);
        }
    }
}
