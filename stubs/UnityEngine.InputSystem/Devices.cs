// Stand-in for the Input System's devices (Keyboard, Mouse, Gamepad and platform gamepads) and the InputSystem device list.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// The Input System's Key enum also has OEM1 to OEM5, IMESelected and alias names such as
    /// LeftWindows, which this stub does not define.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus,
        NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6,
        Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> m_Controls = new List<InputControl>();

        public bool added { get; internal set; }

        protected T Control<T>(string controlName) where T : InputControl, new()
        {
            T c = new T();
            c.name = controlName;
            c.device = this;
            m_Controls.Add(c);
            return c;
        }

        public override bool IsActuated(float threshold = 0f)
        {
            for (int i = 0; i < m_Controls.Count; i++)
                if (m_Controls[i].IsActuated(threshold))
                    return true;
            return false;
        }

        public virtual void MakeCurrent()
        {
        }

        internal virtual void OnRemoved()
        {
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        private static Keyboard s_Current;

        /// <summary>
        /// Reading current calls EnsureDefaultDevices, which adds a Keyboard and a Mouse on first
        /// use and again after an engine reset. So current is null only after the keyboard that was
        /// last made current has been removed. In the Input System, current follows the keyboards
        /// that are really connected and is null when there is none.
        /// </summary>
        public static Keyboard current
        {
            get
            {
                InputSystem.EnsureDefaultDevices();
                return s_Current;
            }
        }

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None)
                    continue;
                m_Keys[k] = Control<KeyControl>(k.ToString());
            }
        }

        public KeyControl this[Key key]
        {
            get { return m_Keys[key]; }
        }

        public KeyControl aKey => m_Keys[Key.A];
        public KeyControl dKey => m_Keys[Key.D];
        public KeyControl sKey => m_Keys[Key.S];
        public KeyControl wKey => m_Keys[Key.W];
        public KeyControl tabKey => m_Keys[Key.Tab];
        public KeyControl leftCtrlKey => m_Keys[Key.LeftCtrl];
        public KeyControl f1Key => m_Keys[Key.F1];
        public KeyControl leftArrowKey => m_Keys[Key.LeftArrow];
        public KeyControl rightArrowKey => m_Keys[Key.RightArrow];
        public KeyControl upArrowKey => m_Keys[Key.UpArrow];
        public KeyControl downArrowKey => m_Keys[Key.DownArrow];

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
                s_Current = null;
        }
    }

    public class Mouse : InputDevice
    {
        private static Mouse s_Current;

        /// <summary>
        /// As with Keyboard.current, the first read adds the default Keyboard and Mouse. After
        /// that, current is null only once the mouse that was last made current has been removed,
        /// rather than depending on connected hardware as in the Input System.
        /// </summary>
        public static Mouse current
        {
            get
            {
                InputSystem.EnsureDefaultDevices();
                return s_Current;
            }
        }

        public Vector2Control position { get; private set; }
        public Vector2Control scroll { get; private set; }
        public ButtonControl leftButton { get; private set; }
        public ButtonControl rightButton { get; private set; }
        public ButtonControl middleButton { get; private set; }

        public Mouse()
        {
            position = Control<Vector2Control>("position");
            scroll = Control<Vector2Control>("scroll");
            scroll.m_ResetEachFrame = true;
            leftButton = Control<ButtonControl>("leftButton");
            rightButton = Control<ButtonControl>("rightButton");
            middleButton = Control<ButtonControl>("middleButton");
        }

        public override bool IsActuated(float threshold = 0f)
        {
            for (int i = 0; i < m_Controls.Count; i++)
                if (m_Controls[i] != position && m_Controls[i].IsActuated(threshold))
                    return true;
            return false;
        }

        public override void MakeCurrent()
        {
            s_Current = this;
        }

        internal override void OnRemoved()
        {
            if (s_Current == this)
                s_Current = null;
        }
    }

    public class Gamepad : InputDevice
    {
        private static readonly List<Gamepad> s_All = new List<Gamepad>();

        public static Gamepad current { get; private set; }

        public static IReadOnlyList<Gamepad> all
        {
            get { return s_All; }
        }

        public ButtonControl buttonSouth { get; private set; }
        public ButtonControl buttonEast { get; private set; }
        public ButtonControl buttonWest { get; private set; }
        public ButtonControl buttonNorth { get; private set; }
        public ButtonControl startButton { get; private set; }
        public ButtonControl selectButton { get; private set; }
        public ButtonControl leftShoulder { get; private set; }
        public ButtonControl rightShoulder { get; private set; }
        public ButtonControl leftTrigger { get; private set; }
        public ButtonControl rightTrigger { get; private set; }
        public ButtonControl leftStickButton { get; private set; }
        public ButtonControl rightStickButton { get; private set; }
        public StickControl leftStick { get; private set; }
        public StickControl rightStick { get; private set; }
        public DpadControl dpad { get; private set; }

        public ButtonControl aButton => buttonSouth;
        public ButtonControl bButton => buttonEast;
        public ButtonControl xButton => buttonWest;
        public ButtonControl yButton => buttonNorth;

        public Gamepad()
        {
            buttonSouth = Control<ButtonControl>("buttonSouth");
            buttonEast = Control<ButtonControl>("buttonEast");
            buttonWest = Control<ButtonControl>("buttonWest");
            buttonNorth = Control<ButtonControl>("buttonNorth");
            startButton = Control<ButtonControl>("start");
            selectButton = Control<ButtonControl>("select");
            leftShoulder = Control<ButtonControl>("leftShoulder");
            rightShoulder = Control<ButtonControl>("rightShoulder");
            leftTrigger = Control<ButtonControl>("leftTrigger");
            rightTrigger = Control<ButtonControl>("rightTrigger");
            leftStickButton = Control<ButtonControl>("leftStickPress");
            rightStickButton = Control<ButtonControl>("rightStickPress");
            leftStick = Control<StickControl>("leftStick");
            rightStick = Control<StickControl>("rightStick");
            dpad = Control<DpadControl>("dpad");
            dpad.up = Control<ButtonControl>("dpad/up");
            dpad.down = Control<ButtonControl>("dpad/down");
            dpad.left = Control<ButtonControl>("dpad/left");
            dpad.right = Control<ButtonControl>("dpad/right");
        }

        public override void MakeCurrent()
        {
            current = this;
        }

        internal void OnAdded()
        {
            if (!s_All.Contains(this))
                s_All.Add(this);
        }

        internal override void OnRemoved()
        {
            s_All.Remove(this);
            if (current == this)
                current = s_All.Count > 0 ? s_All[s_All.Count - 1] : null;
        }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        private static readonly List<Action<int>> s_Pending = new List<Action<int>>();
        private static bool s_DefaultsCreated;

        static InputSystem()
        {
            EngineLoop.OnReset += ResetAll;
            EngineLoop.EarlyUpdate += Update;
        }

        private static void ResetAll()
        {
            s_Pending.Clear();
            foreach (InputDevice device in s_Devices.ToArray())
                RemoveDevice(device);
            s_DefaultsCreated = false;
        }

        public static IReadOnlyList<InputDevice> devices
        {
            get
            {
                EnsureDefaultDevices();
                return s_Devices;
            }
        }

        internal static void EnsureDefaultDevices()
        {
            if (s_DefaultsCreated)
                return;
            s_DefaultsCreated = true;
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new()
        {
            TDevice device = new TDevice();
            device.name = name;
            AddDevice(device);
            return device;
        }

        public static void AddDevice(InputDevice device)
        {
            if (device.added)
                return;
            EnsureDefaultDevices();
            if (device.name == null)
                device.name = device.GetType().Name;
            device.device = device;
            device.added = true;
            s_Devices.Add(device);
            Gamepad pad = device as Gamepad;
            if (pad != null)
                pad.OnAdded();
            device.MakeCurrent();
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!device.added)
                return;
            device.added = false;
            s_Devices.Remove(device);
            device.OnRemoved();
        }

        public static void Update()
        {
            if (s_Pending.Count == 0)
                return;
            Action<int>[] pending = s_Pending.ToArray();
            s_Pending.Clear();
            for (int i = 0; i < pending.Length; i++)
                pending[i](Time.frameCount);
        }

        internal static void Queue(Action<int> change)
        {
            s_Pending.Add(change);
        }
    }

    public static class InputState
    {
        /// <summary>
        /// The change is queued and applied only when InputSystem.Update runs on the next early
        /// update, with Time.frameCount passed as the frame. Applying it also makes the control's
        /// device current if that device is still added. The Input System's InputState has no Set,
        /// Press or PressKey.
        /// </summary>
        public static void Set(AxisControl control, float value)
        {
            InputSystem.Queue(frame =>
            {
                control.Apply(value, frame);
                if (control.device != null && control.device.added)
                    control.device.MakeCurrent();
            });
        }

        public static void Set(Vector2Control control, Vector2 value)
        {
            InputSystem.Queue(frame =>
            {
                control.Apply(value, frame);
                if (control.device != null && control.device.added)
                    control.device.MakeCurrent();
            });
        }

        public static void Press(ButtonControl button)
        {
            Set(button, 1f);
        }

        public static void Release(ButtonControl button)
        {
            Set(button, 0f);
        }

        public static void PressKey(Key key)
        {
            InputSystem.EnsureDefaultDevices();
            if (Keyboard.current != null)
                Press(Keyboard.current[key]);
        }

        public static void ReleaseKey(Key key)
        {
            InputSystem.EnsureDefaultDevices();
            if (Keyboard.current != null)
                Release(Keyboard.current[key]);
        }

    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The body is empty in this stub, so no pointer or navigation input reaches the UI. The Input
    /// System's module turns device input into UI events.
    /// </summary>
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
    }
}
