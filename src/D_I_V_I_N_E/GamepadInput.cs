/*
 * Holds the button, stick and trigger state of one gamepad player and sends button events to
 * listener lists. The protected virtual hooks call their listeners first; OnButtonDown and
 * OnButtonUp then update the press flags. LateUpdate clears the WasPressedThisFrame flags, so each
 * stays true only for the frame of the press. Axis helpers read legacy Input Manager axes named by
 * player index, while IsSpecificButtoPressedRightNow reads HardwareGamepadRef directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine;
namespace D_I_V_I_N_E
{
    public class GamepadInput : MonoBehaviour
    {
        /// <summary>
        /// One-based player number used in axis names, so the default 1 reads P1_AXIS_1 through
        /// P1_AXIS_8.
        /// </summary>
        public uint GamepadPlayerIndex = 1;
        /// <summary>
        /// Argument-less listeners called by OnClearButtonPressed. The four lists below receive the
        /// button id, this instance and the special id, through OnButtonAlwaysDown,
        /// OnButtonAlwaysUp, OnButtonDown and OnButtonUp respectively.
        /// </summary>
        public List<Action> OnButtonClearPressed = new List<Action>();
        public List<OnGamepadButtonEvent> OnButtonIsPressedDownEvent = new List<OnGamepadButtonEvent>();
        public List<OnGamepadButtonEvent> OnButtonIsNotPressedDownEvent = new List<OnGamepadButtonEvent>();
        public List<OnGamepadButtonEvent> OnButtonDownEvent = new List<OnGamepadButtonEvent>();
        public List<OnGamepadButtonEvent> OnButtonUpEvent = new List<OnGamepadButtonEvent>();

        /// <summary>
        /// Read only by IsSpecificButtoPressedRightNow; when null, that query returns false.
        /// </summary>
        public Gamepad HardwareGamepadRef;

        public const int MaxJoystickButtons = 20;
        public const int MaxJoystickPlayers = 4;
        public const float CooldownForPadPress = 0.22f;
        public float LeftTrigger { get; protected set; }
        public float RightTrigger { get; protected set; }
        public Vector2 LeftStick { get; protected set; }
        public Vector2 RightStick { get; protected set; }
        public Vector2 Arrowpad { get; protected set; }
        /// <summary>
        /// WasPressedThisFrame flags are set in OnButtonDown and cleared in LateUpdate. IsPressed
        /// flags are set in OnButtonDown and cleared only in OnButtonUp, so they stay true until a
        /// matching release arrives.
        /// </summary>
        public bool WasPressedThisFrame_A_or_CROSS { get; protected set; }
        public bool IsPressed_A_or_CROSS { get; protected set; }
        
        public bool IsPressed_DPAD_Left { get; protected set; }
        
        public bool IsPressed_DPAD_Right { get; protected set; }
        
        public bool IsPressed_DPAD_Up { get; protected set; }
        
        public bool IsPressed_DPAD_Down { get; protected set; }
        public bool WasPressedThisFrame_B_or_CIRCLE { get; protected set; }
        public bool WasPressedThisFrame_LeftBumper { get; protected set; }
        public bool WasPressedThisFrame_RightBumper { get; protected set; }
        public bool WasPressedThisFrame_LeftStick_Left { get; protected set; }
        public bool WasPressedThisFrame_LeftStick_Right { get; protected set; }
        public bool WasPressedThisFrame_DPAD_Left { get; protected set; }
        public bool WasPressedThisFrame_DPAD_Right { get; protected set; }
        protected Vector2 LeftStickPrevious;
        protected Vector2 RightStickPrevious;
        protected Vector2 ArrowpadPrevious;

        /// <summary>
        /// Zeroes each axis on its own when it is strictly inside the settings dead zone, so the
        /// other axis keeps its value. Example with threshold 0.15: (0.10, -0.50) becomes (0,
        /// -0.50), and exactly 0.15 stays because both comparisons are strict.
        /// </summary>
        public Vector2 LeftStickWithGameSettingsClamp()
        {
            Vector2 returnValue = LeftStick;
            
            if (returnValue.x < SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold 
                && returnValue.x > -SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold)
            {
                returnValue.x = 0;
            }
            if (returnValue.y < SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold 
                && returnValue.y > -SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold)
            {
                returnValue.y = 0;
            }
            
            return returnValue;
        }
        
        /// <summary>
        /// Same per-axis dead zone as LeftStickWithGameSettingsClamp, applied to RightStick.
        /// </summary>
        public Vector2 RightStickWithGameSettingsClamp()
        {
            Vector2 returnValue = RightStick;
            
            if (returnValue.x < SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold 
                && returnValue.x > -SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold)
            {
                returnValue.x = 0;
            }
            if (returnValue.y < SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold 
                && returnValue.y > -SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold)
            {
                returnValue.y = 0;
            }
            
            return returnValue;
        }

        /// <summary>
        /// Handles only A_or_CROSS; every other id returns false. It reads the device's live state,
        /// not the event-driven IsPressed flags.
        /// </summary>
        public virtual bool IsSpecificButtoPressedRightNow(GamepadButtonId id) // direct and immediate
        {
            var gamepad = HardwareGamepadRef;
            if (gamepad != null)
            {
                if (id == GamepadButtonId.A_or_CROSS)
                    return gamepad.aButton.isPressed;
            }

            return false;
        }
        
        /// <summary>
        /// Strictly greater: a trigger at exactly 0.4 counts as not pressed, while 0.41 counts as
        /// pressed.
        /// </summary>
        public const float TriggerPressedThreshold = 0.4f;
        public bool IsLeftTriggerConsideredPressed()
        {
            if (LeftTrigger > TriggerPressedThreshold)
                return true;

            return false;
        }

        public bool IsRightTriggerConsideredPressed()
        {
            if (RightTrigger > TriggerPressedThreshold)
                return true;

            return false;
        }
        
        /// <summary>
        /// Builds the eight axis names for any player index; for example, 2 gives P2_AXIS_1 through
        /// P2_AXIS_8.
        /// </summary>
        protected string[] GetAllAxisForPlayer(uint playerIndex)
        {
            string[] returnValue = new string[] { "_AXIS_1", "_AXIS_2", "_AXIS_3", "_AXIS_4", "_AXIS_5", "_AXIS_6", "_AXIS_7", "_AXIS_8" };
            for (int i = 0; i < returnValue.Length; i++)
            {
                returnValue[i] = "P" + playerIndex + returnValue[i];
            }

            return returnValue;
        }
        
        /// <summary>
        /// axisIndex is one-based to match the names. Each name must exist in the Input Manager,
        /// because Input.GetAxis throws for an unknown axis.
        /// </summary>
        protected string GetAxisNameFromAxisIndex(int axisIndex)
        {
            return "P" + GamepadPlayerIndex + "_AXIS_" + axisIndex;
        }

        protected float GetAxisValue(int axisIndex)
        {
            // A fixed inclusive dead zone, separate from the settings threshold: 0.2 and -0.2
            // become 0, while 0.21 passes through.
            float deadZone = 0.2f;
            float returnValue = Input.GetAxis(GetAxisNameFromAxisIndex(axisIndex));
            if (returnValue <= deadZone && returnValue >= -deadZone)
                returnValue = 0;
            return returnValue;
        }
        
        /// <summary>
        /// No dead zone and no smoothing, unlike GetAxisValue.
        /// </summary>
        protected float GetRawAxisValue(int axisIndex)
        {
            float returnValue = Input.GetAxisRaw(GetAxisNameFromAxisIndex(axisIndex));
            return returnValue;
        }

        protected void DebugPrintAllAxisValues()
        {
            string[] str = GetAllAxisForPlayer(GamepadPlayerIndex);
            for (int j = 0; j < str.Length; j++)
            {
                // j + 1 turns the zero-based array position into the one-based axis number, so
                // str[j] and the value refer to the same axis. Values inside the dead zone are not
                // logged.
                float val = GetAxisValue(j + 1);
                if (val != 0)
                {
                    Debug.Log(str[j] + ":" + val);
                }
            }
        }
        
        protected virtual void OnButtonDown(GamepadButtonId id, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
        {
            // Listeners run over a copy, so one that adds or removes listeners does not change
            // this pass. They also run before the flags below are set, so a listener that reads
            // WasPressedThisFrame for this id still sees the old value.
            var List = new List<OnGamepadButtonEvent>();
            List.AddRange(OnButtonDownEvent);
            for (int i = 0; i < List.Count; i++)
            {
                List[i](id, this, specialId);
            }
            
            // DPAD_UP and DPAD_DOWN set only IsPressed flags. B, the bumpers and
            // LEFTSTICK_LEFT/RIGHT set only WasPressedThisFrame flags. Ids without a case only
            // notify listeners.
            switch (id)
            {
                case GamepadButtonId.A_or_CROSS:
                    WasPressedThisFrame_A_or_CROSS = true;
                    IsPressed_A_or_CROSS = true;
                    break;
                case GamepadButtonId.B_or_CIRCLE:
                    WasPressedThisFrame_B_or_CIRCLE = true;
                    break;
                case GamepadButtonId.LEFTBUMPER:
                    WasPressedThisFrame_LeftBumper = true;
                    break;
                case GamepadButtonId.RIGHTBUMPER:
                    WasPressedThisFrame_RightBumper = true;
                    break;
                case GamepadButtonId.LEFTSTICK_LEFT:
                    WasPressedThisFrame_LeftStick_Left = true;
                    break;
                case GamepadButtonId.LEFTSTICK_RIGHT:
                    WasPressedThisFrame_LeftStick_Right = true;
                    break;
                case GamepadButtonId.DPAD_LEFT:
                    WasPressedThisFrame_DPAD_Left = true;
                    IsPressed_DPAD_Left = true;
                    break;
                case GamepadButtonId.DPAD_RIGHT:
                    WasPressedThisFrame_DPAD_Right = true;
                    IsPressed_DPAD_Right = true;
                    break;
                case GamepadButtonId.DPAD_UP:
                    IsPressed_DPAD_Up = true;
                    break;
                case GamepadButtonId.DPAD_DOWN:
                    IsPressed_DPAD_Down = true;
                    break;
            }
        }

        /// <summary>
        /// Runs after every Update of the frame, so a press raised during Update stays visible to
        /// code that reads it later in that frame and is gone by the next.
        /// </summary>
        void LateUpdate()
        {
            WasPressedThisFrame_A_or_CROSS = false;
            WasPressedThisFrame_B_or_CIRCLE = false;
            WasPressedThisFrame_LeftBumper = false;
            WasPressedThisFrame_RightBumper = false;
            WasPressedThisFrame_LeftStick_Left = false;
            WasPressedThisFrame_LeftStick_Right = false;
            WasPressedThisFrame_DPAD_Left = false;
            WasPressedThisFrame_DPAD_Right = false;
        }

        protected virtual void OnButtonUp(GamepadButtonId id, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
        {
            // Uses a copy as in OnButtonDown. There are no release flags; only the IsPressed flags
            // for A and the d-pad are cleared.
            var List = new List<OnGamepadButtonEvent>();
            List.AddRange(OnButtonUpEvent);
            for (int i = 0; i < List.Count; i++)
            {
                List[i](id, this, specialId);
            }
            
            switch (id)
            {
                case GamepadButtonId.A_or_CROSS:
                    IsPressed_A_or_CROSS = false;
                    break;
                case GamepadButtonId.DPAD_LEFT:
                    IsPressed_DPAD_Left = false;
                    break;
                case GamepadButtonId.DPAD_RIGHT:
                    IsPressed_DPAD_Right = false;
                    break;
                case GamepadButtonId.DPAD_UP:
                    IsPressed_DPAD_Up = false;
                    break;
                case GamepadButtonId.DPAD_DOWN:
                    IsPressed_DPAD_Down = false;
                    break;
            }
        }

        protected virtual void OnButtonAlwaysDown(GamepadButtonId id, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
        {
            // Walks the live list rather than a copy, so a listener that changes the list affects
            // this same pass.
            for (int i = 0; i < OnButtonIsPressedDownEvent.Count; i++)
                OnButtonIsPressedDownEvent[i](id, this, specialId);
        }

        protected virtual void OnButtonAlwaysUp(GamepadButtonId id, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
        {
            for (int i = 0; i < OnButtonIsNotPressedDownEvent.Count; i++)
                OnButtonIsNotPressedDownEvent[i](id, this, specialId);
        }
        
        protected virtual void OnClearButtonPressed()
        {
            for (int i = 0; i < OnButtonClearPressed.Count; i++)
            {
                OnButtonClearPressed[i]();
            }
        }

    }
}
