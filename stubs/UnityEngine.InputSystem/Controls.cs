// Stand-in for the Input System's controls (UnityEngine.InputSystem, .Controls): values set through InputState, with per-frame press and release edges.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }

        public virtual bool IsActuated(float threshold = 0f)
        {
            return false;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;

        public override float ReadValue()
        {
            return m_Value;
        }

        internal virtual void Apply(float value, int frame)
        {
            m_Value = value;
        }

        public override bool IsActuated(float threshold = 0f)
        {
            return Mathf.Abs(m_Value) > threshold;
        }
    }

    public class ButtonControl : AxisControl
    {
        /// <summary>
        /// The press point is fixed at 0.5 here, whereas the Input System lets each button or its
        /// settings choose it.
        /// </summary>
        private const float pressPoint = 0.5f;

        private int m_PressFrame = -1;
        private int m_ReleaseFrame = -1;

        private bool Pressed(float v)
        {
            return v >= pressPoint;
        }

        internal override void Apply(float value, int frame)
        {
            bool was = Pressed(m_Value);
            m_Value = value;
            bool now = Pressed(m_Value);
            if (now && !was)
                m_PressFrame = frame;
            else if (!now && was)
                m_ReleaseFrame = frame;
        }

        public bool isPressed
        {
            get
            {
                return Pressed(m_Value);
            }
        }

        public bool wasPressedThisFrame
        {
            get
            {
                return m_PressFrame == Time.frameCount;
            }
        }

        public bool wasReleasedThisFrame
        {
            get
            {
                return m_ReleaseFrame == Time.frameCount;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;
        internal bool m_ResetEachFrame;
        private int m_Frame = -1;

        public override Vector2 ReadValue()
        {
            if (m_ResetEachFrame && m_Frame != Time.frameCount)
                return Vector2.zero;
            return m_Value;
        }

        internal void Apply(Vector2 value, int frame)
        {
            m_Value = value;
            m_Frame = frame;
        }

        public override bool IsActuated(float threshold = 0f)
        {
            return ReadValue().magnitude > threshold;
        }
    }

    public class StickControl : Vector2Control
    {
    }

    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; internal set; }
        public ButtonControl down { get; internal set; }
        public ButtonControl left { get; internal set; }
        public ButtonControl right { get; internal set; }

        public override Vector2 ReadValue()
        {
            float x = (right.isPressed ? 1f : 0f) - (left.isPressed ? 1f : 0f);
            float y = (up.isPressed ? 1f : 0f) - (down.isPressed ? 1f : 0f);
            return new Vector2(x, y);
        }
    }
}
