// Stand-in for Unity's Input System (UnityEngine.InputSystem): a keyboard and a mouse whose keys, buttons, wheel
// and pointer movement the host sets. A control reads wasPressedThisFrame (or its value) on the one frame after
// the host sets it, and a button stays isPressed until released. PlayerInput is plain.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public sealed class Keyboard
    {
        private readonly KeyControl[] _keys;

        public Keyboard()
        {
            var keys = new List<KeyControl>();
            foreach (Key k in Enum.GetValues(typeof(Key))) if (k != Key.None) keys.Add(new KeyControl(k));
            _keys = keys.ToArray();
        }

        public static Keyboard current { get; set; } = new Keyboard();
        public IReadOnlyList<KeyControl> allKeys => _keys;
        public KeyControl this[Key key] => Array.Find(_keys, k => k.keyCode == key);
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl backspaceKey => this[Key.Backspace];
    }

    public sealed class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public ButtonControl leftButton { get; } = new();
        public ButtonControl middleButton { get; } = new();
        public ButtonControl rightButton { get; } = new();
        public ButtonControl backButton { get; } = new();
        public ButtonControl forwardButton { get; } = new();
        public Vector2Control scroll { get; } = new();
        /// <summary>Pointer movement in screen pixels.</summary>
        public Vector2Control delta { get; } = new();
    }

    public sealed class PlayerInput : MonoBehaviour
    {
        public bool inputIsActive { get; private set; } = true;
        public void ActivateInput() => inputIsActive = true;
        public void DeactivateInput() => inputIsActive = false;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private int _downFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && _downFrame == Time.frameCount;

        /// <summary>Host: the button goes down before the next frame.</summary>
        public void Press() { isPressed = true; _downFrame = Time.frameCount + 1; }
        public void Release() => isPressed = false;
    }

    public sealed class KeyControl : ButtonControl
    {
        public KeyControl(Key key) { keyCode = key; }
        public Key keyCode { get; }
    }

    public sealed class Vector2Control
    {
        private Vector2 _value;
        private int _frame = -1;
        public Vector2 ReadValue() => _frame == Time.frameCount ? _value : Vector2.zero;

        /// <summary>Host: the value the next frame reads.</summary>
        public void Set(Vector2 v) { _value = v; _frame = Time.frameCount + 1; }
    }
}
