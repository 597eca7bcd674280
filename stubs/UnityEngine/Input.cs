// Stand-in for Unity's Input System (UnityEngine.InputSystem): a keyboard with a full set of key
// names, so a config value parses, and a mouse; the host sets keys and buttons for the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    /// <summary>A key or button: down for as many frames as the host asked, pressed on the first.</summary>
    public class ButtonControl
    {
        private int _framesLeft;
        private bool _wasDown;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && !_wasDown;

        internal void Hold(int frames) { _framesLeft = Math.Max(_framesLeft, frames); }

        internal void Step()
        {
            _wasDown = isPressed;
            isPressed = _framesLeft > 0;
            if (_framesLeft > 0) _framesLeft--;
        }
    }

    public sealed class KeyControl : ButtonControl
    {
    }

    public sealed class Vector2Control
    {
        private Vector2 _pending, _value;

        public Vector2 ReadValue() => _value;

        internal void Add(Vector2 v) { _pending += v; }

        internal void Step()
        {
            _value = _pending;
            _pending = Vector2.zero;
        }
    }

    public sealed class Keyboard
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Always an instance in this stub, while Unity's Keyboard.current is null when no keyboard
        /// is connected.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl this[Key key]
        {
            get
            {
                if (!_keys.TryGetValue(key, out KeyControl k))
                {
                    _keys[key] = k = new KeyControl();
                }
                return k;
            }
        }

        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl escapeKey => this[Key.Escape];

        /// <summary>The host's side: hold the key for the next frames.</summary>
        public void Hold(Key key, int frames) { this[key].Hold(frames); }

        internal void Step()
        {
            foreach (KeyControl k in _keys.Values)
            {
                k.Step();
            }
        }
    }

    public sealed class Mouse
    {
        /// <summary>
        /// Always an instance in this stub, while Unity's Mouse.current is null when no mouse is
        /// connected.
        /// </summary>
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();

        /// <summary>The host's side: move the mouse or click for the next frame.</summary>
        public void Move(float dx, float dy) { delta.Add(new Vector2(dx, dy)); }
        public void Click(bool left) { (left ? leftButton : rightButton).Hold(1); }
        public void Scroll(float dy) { scroll.Add(new Vector2(0f, dy)); }

        internal void Step()
        {
            leftButton.Step();
            rightButton.Step();
            delta.Step();
            scroll.Step();
        }
    }
}
