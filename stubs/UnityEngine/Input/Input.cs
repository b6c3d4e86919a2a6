// Stand-in for Unity's legacy input manager (UnityEngine.Input, Touch, Cursor): reads the same keyboard and mouse devices as the Input System stand-in.
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>
    /// Answers legacy Input queries by mapping each KeyCode to a key on Keyboard.current or a
    /// button on Mouse.current. Codes with no mapping get their own button that no device drives.
    /// Touch, Cursor and axis state are stored values that are cleared when EngineLoop resets.
    /// </summary>
    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public TouchPhase phase;
    }

    public static class Cursor
    {
        /// <summary>
        /// Only stored: unlike in Unity, setting these neither locks nor hides any cursor.
        /// </summary>
        public static CursorLockMode lockState;
        public static bool visible = true;

        static Cursor()
        {
            EngineLoop.OnReset += () =>
            {
                lockState = CursorLockMode.None;
                visible = true;
            };
        }
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, Key> s_KeyMap = BuildKeyMap();
        private static readonly Dictionary<KeyCode, ButtonControl> s_OtherButtons = new Dictionary<KeyCode, ButtonControl>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Touch[] s_Touches = new Touch[0];

        static Input()
        {
            EngineLoop.OnReset += ResetAll;
        }

        private static void ResetAll()
        {
            s_OtherButtons.Clear();
            s_Axes.Clear();
            s_Touches = new Touch[0];
        }

        private static Dictionary<KeyCode, Key> BuildKeyMap()
        {
            Dictionary<KeyCode, Key> map = new Dictionary<KeyCode, Key>();
            for (int i = 0; i < 26; i++)
                map[KeyCode.A + i] = Key.A + i;
            for (int i = 0; i < 10; i++)
            {
                map[KeyCode.Alpha0 + i] = i == 0 ? Key.Digit0 : Key.Digit1 + (i - 1);
                map[KeyCode.Keypad0 + i] = Key.Numpad0 + i;
            }
            for (int i = 0; i < 12; i++)
                map[KeyCode.F1 + i] = Key.F1 + i;
            map[KeyCode.Backspace] = Key.Backspace;
            map[KeyCode.Tab] = Key.Tab;
            map[KeyCode.Return] = Key.Enter;
            map[KeyCode.Pause] = Key.Pause;
            map[KeyCode.Escape] = Key.Escape;
            map[KeyCode.Space] = Key.Space;
            map[KeyCode.Quote] = Key.Quote;
            map[KeyCode.Comma] = Key.Comma;
            map[KeyCode.Minus] = Key.Minus;
            map[KeyCode.Period] = Key.Period;
            map[KeyCode.Slash] = Key.Slash;
            map[KeyCode.Semicolon] = Key.Semicolon;
            map[KeyCode.Equals] = Key.Equals;
            map[KeyCode.LeftBracket] = Key.LeftBracket;
            map[KeyCode.Backslash] = Key.Backslash;
            map[KeyCode.RightBracket] = Key.RightBracket;
            map[KeyCode.BackQuote] = Key.Backquote;
            map[KeyCode.Delete] = Key.Delete;
            map[KeyCode.KeypadPeriod] = Key.NumpadPeriod;
            map[KeyCode.KeypadDivide] = Key.NumpadDivide;
            map[KeyCode.KeypadMultiply] = Key.NumpadMultiply;
            map[KeyCode.KeypadMinus] = Key.NumpadMinus;
            map[KeyCode.KeypadPlus] = Key.NumpadPlus;
            map[KeyCode.KeypadEnter] = Key.NumpadEnter;
            map[KeyCode.KeypadEquals] = Key.NumpadEquals;
            map[KeyCode.UpArrow] = Key.UpArrow;
            map[KeyCode.DownArrow] = Key.DownArrow;
            map[KeyCode.RightArrow] = Key.RightArrow;
            map[KeyCode.LeftArrow] = Key.LeftArrow;
            map[KeyCode.Insert] = Key.Insert;
            map[KeyCode.Home] = Key.Home;
            map[KeyCode.End] = Key.End;
            map[KeyCode.PageUp] = Key.PageUp;
            map[KeyCode.PageDown] = Key.PageDown;
            map[KeyCode.Numlock] = Key.NumLock;
            map[KeyCode.CapsLock] = Key.CapsLock;
            map[KeyCode.ScrollLock] = Key.ScrollLock;
            map[KeyCode.RightShift] = Key.RightShift;
            map[KeyCode.LeftShift] = Key.LeftShift;
            map[KeyCode.RightControl] = Key.RightCtrl;
            map[KeyCode.LeftControl] = Key.LeftCtrl;
            map[KeyCode.RightAlt] = Key.RightAlt;
            map[KeyCode.LeftAlt] = Key.LeftAlt;
            map[KeyCode.RightCommand] = Key.RightMeta;
            map[KeyCode.LeftCommand] = Key.LeftMeta;
            map[KeyCode.Print] = Key.PrintScreen;
            map[KeyCode.Menu] = Key.ContextMenu;
            return map;
        }

        private static ButtonControl Resolve(KeyCode key)
        {
            Key k;
            if (s_KeyMap.TryGetValue(key, out k))
                return Keyboard.current != null ? Keyboard.current[k] : null;
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
                return MouseButton(key - KeyCode.Mouse0);
            if (key == KeyCode.None)
                return null;
            ButtonControl c;
            if (!s_OtherButtons.TryGetValue(key, out c))
            {
                c = new ButtonControl();
                s_OtherButtons[key] = c;
            }
            return c;
        }

        private static ButtonControl MouseButton(int button)
        {
            Mouse m = Mouse.current;
            if (m == null)
                return null;
            switch (button)
            {
                case 0: return m.leftButton;
                case 1: return m.rightButton;
                case 2: return m.middleButton;
                default: return null;
            }
        }

        public static bool GetKey(KeyCode key)
        {
            ButtonControl c = Resolve(key);
            return c != null && c.isPressed;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            ButtonControl c = Resolve(key);
            return c != null && c.wasPressedThisFrame;
        }

        public static bool GetMouseButton(int button)
        {
            ButtonControl c = MouseButton(button);
            return c != null && c.isPressed;
        }

        public static bool GetMouseButtonDown(int button)
        {
            ButtonControl c = MouseButton(button);
            return c != null && c.wasPressedThisFrame;
        }

        public static bool GetMouseButtonUp(int button)
        {
            ButtonControl c = MouseButton(button);
            return c != null && c.wasReleasedThisFrame;
        }

        private static bool AnyButton(bool down)
        {
            foreach (InputDevice device in UnityEngine.InputSystem.InputSystem.devices)
            {
                if (!(device is Keyboard) && !(device is Mouse))
                    continue;
                foreach (InputControl control in device.m_Controls)
                {
                    ButtonControl b = control as ButtonControl;
                    if (b != null && (down ? b.wasPressedThisFrame : b.isPressed))
                        return true;
                }
            }
            foreach (ButtonControl b in s_OtherButtons.Values)
                if (down ? b.wasPressedThisFrame : b.isPressed)
                    return true;
            return false;
        }

        public static bool anyKey
        {
            get { return AnyButton(false); }
        }

        public static bool anyKeyDown
        {
            get { return AnyButton(true); }
        }

        public static Vector3 mousePosition
        {
            get
            {
                Mouse m = Mouse.current;
                if (m == null)
                    return Vector3.zero;
                Vector2 p = m.position.ReadValue();
                return new Vector3(p.x, p.y, 0f);
            }
        }

        /// <summary>
        /// Unity throws for an axis name that is not set up in its input manager, and smooths
        /// Horizontal and Vertical from keys. Here, any name other than the scroll wheel reads
        /// s_Axes, which this class only clears, so it returns 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            Mouse m = Mouse.current;
            if (axisName == "Mouse ScrollWheel")
                return m != null ? m.scroll.ReadValue().y : 0f;
            float v;
            return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static int touchCount
        {
            // Always 0, since s_Touches is only ever reset to an empty array.
            get { return s_Touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        /// <summary>
        /// Unity's Input has no SetKey or SetMousePosition; these press, release or move, through
        /// InputState, the same controls the getters read.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            ButtonControl c = Resolve(key);
            if (c == null)
                return;
            if (pressed)
                InputState.Press(c);
            else
                InputState.Release(c);
        }

        public static void SetMousePosition(Vector3 position)
        {
            if (Mouse.current != null)
                InputState.Set(Mouse.current.position, new Vector2(position.x, position.y));
        }

    }
}
