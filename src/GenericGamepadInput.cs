/*
 * Reads one hardware gamepad each frame and turns its raw state into the base class's button
 * events. Update first runs the stick cooldown and the base clear step. It stops early if no
 * device is assigned or the device is not listed in Gamepad.all, then samples both sticks and both
 * triggers. Triggers become down, up or held events by comparing this frame's value with last
 * frame's against a threshold. Left-stick directions become down events paced by a shared
 * cooldown. Each physical button goes through HandleButton, which raises one of four events per
 * frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Generic gamepad input can adapt to anything, PS4 controller, Xbox, Switch pro, most other generic controllers
// Doesnt currently support trackballs and track pads more exotic things. Because gamepad.all only picks up stuff thats categorized as "gamepad" 
// Otherwise you would have to use InputSystem.devices

public class GenericGamepadInput : GamepadInput
{
    /// <summary>
    /// Counts down in unscaled time, and stick directions may fire only when it is at or below
    /// zero. Any direction that fires resets it to CooldownForPadPress, so all four directions
    /// share one pacing timer.
    /// </summary>
    protected float CooldownTimerForThumbstickPress;

    /// <summary>
    /// Each flag records whether its direction fired at the last cooldown expiry. A direction still
    /// held when the cooldown ends again is then tagged JoystickContinuedMovement instead of being
    /// sent as a fresh press.
    /// </summary>
    bool IsConstantlyPressedLeft = false;
    bool IsConstantlyPressedRight = false;

    bool IsConstantlyPressedTop = false;
    bool IsConstantlyPressedBottom = false;

    /// <summary>
    /// Last frame's trigger readings, used for edge detection, forced to 0 whenever the trigger
    /// sits at or below 0.2.
    /// </summary>
    float RightTriggerBefore;
    float LeftTriggerBefore;

    // Update is called once per frame
    void Update()
    {
        // Unscaled delta keeps stick repeat running even while Time.timeScale is zero.
        CooldownTimerForThumbstickPress -= Time.unscaledDeltaTime;

        OnClearButtonPressed();

        Gamepad usedGamepad = HardwareGamepadRef;

        // Not assigned!
        if (usedGamepad == null)
        {
            return;
        }

        var gamepads = Gamepad.all;

        bool foundGamepadInList = false;
        // The stored reference can outlive the device. If it is no longer in Gamepad.all, nothing
        // is read or dispatched this frame.
        for (int i = 0; i < gamepads.Count; i++)
        {
            if (gamepads[i] == usedGamepad)
            {
                foundGamepadInList = true;
                break;
            }
        }

        // Hardware gamepad must have reported as gamepad, otherwise dont use it
        if (foundGamepadInList == false)
        {
            return;
        }

        GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None;

        // Each Previous field keeps last frame's reading and is copied before the new sample
        // overwrites the current value.
        LeftStickPrevious = LeftStick;
        LeftStick = usedGamepad.leftStick.ReadValue();

        RightStickPrevious = RightStick;
        RightStick = usedGamepad.rightStick.ReadValue();

        ArrowpadPrevious = Arrowpad;

        LeftTrigger = usedGamepad.leftTrigger.ReadValue();
        RightTrigger = usedGamepad.rightTrigger.ReadValue();

        // If the previous value was below the threshold and the current one is at or above it, a
        // down event fires once. On the next frame, with both at or above it, held events fire. A
        // value at or below the threshold after being above it sends up, so a value exactly equal
        // to the threshold counts as released.
        if (RightTrigger >= TriggerPressedThreshold && RightTriggerBefore < TriggerPressedThreshold)
        {
            OnButtonDown(GamepadButtonId.RightTriggerButton_or_ZR, specialId);
        }
        else if (RightTrigger <= TriggerPressedThreshold && RightTriggerBefore > TriggerPressedThreshold)
        {
            OnButtonUp(GamepadButtonId.RightTriggerButton_or_ZR, specialId);
        }
        else if (RightTrigger >= TriggerPressedThreshold && RightTriggerBefore >= TriggerPressedThreshold)
        {
            OnButtonAlwaysDown(GamepadButtonId.RightTriggerButton_or_ZR, specialId);
        }


        RightTriggerBefore = RightTrigger;
        // Nullify deadzone.
        if (RightTrigger <= 0.2f)
        {
            // Storing 0 for small readings means a trigger resting in its low noise range counts
            // as fully released for next frame's edge test.
            RightTriggerBefore = 0.0f;
        }

        if (LeftTrigger >= TriggerPressedThreshold && LeftTriggerBefore < TriggerPressedThreshold)
        {
            OnButtonDown(GamepadButtonId.LeftTriggerButton_or_ZL, specialId);
        }
        else if (LeftTrigger <= TriggerPressedThreshold && LeftTriggerBefore > TriggerPressedThreshold)
        {
            OnButtonUp(GamepadButtonId.LeftTriggerButton_or_ZL, specialId);
        }
        else if (LeftTrigger >= TriggerPressedThreshold && LeftTriggerBefore >= TriggerPressedThreshold)
        {
            OnButtonAlwaysDown(GamepadButtonId.LeftTriggerButton_or_ZL, specialId);
        }


        LeftTriggerBefore = LeftTrigger;
        // Nullify deadzone.
        if (LeftTrigger <= 0.2f)
        {
            LeftTriggerBefore = 0.0f;
        }

        // The dead zone is read from Options.Graphics every frame, so changing that value applies
        // without reassigning the device.
        float JoystickTolerance = SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.JoystickDeadZoneThreshold;

        // Several directions can fire in one frame here. For example, with a 0.3 tolerance, a
        // diagonal at x -0.8 and y 0.8 sends both LEFTSTICK_LEFT and LEFTSTICK_UP.
        if (CooldownTimerForThumbstickPress <= 0.0f)
        {
            if (LeftStick.x <= -JoystickTolerance)
            {
                if (IsConstantlyPressedLeft)
                {
                    specialId = GamepadButtonSpecialId.JoystickContinuedMovement;
                }

                OnButtonDown(GamepadButtonId.LEFTSTICK_LEFT, specialId);
                CooldownTimerForThumbstickPress = CooldownForPadPress;
                IsConstantlyPressedLeft = true;
            }
            else
            {
                // A direction's flag is cleared only once the cooldown has expired, because this
                // whole block is skipped while it runs.
                IsConstantlyPressedLeft = false;
            }

            if (LeftStick.x >= JoystickTolerance)
            {   
                if (IsConstantlyPressedRight)
                {
                    specialId = GamepadButtonSpecialId.JoystickContinuedMovement;
                }

                OnButtonDown(GamepadButtonId.LEFTSTICK_RIGHT, specialId);
                CooldownTimerForThumbstickPress = CooldownForPadPress;
                IsConstantlyPressedRight = true;
            }
            else
            {
                IsConstantlyPressedRight = false;
            }

            if (LeftStick.y <= -JoystickTolerance)
            {
                if (IsConstantlyPressedBottom)
                {
                    specialId = GamepadButtonSpecialId.JoystickContinuedMovement;
                }

                OnButtonDown(GamepadButtonId.LEFTSTICK_DOWN, specialId);
                CooldownTimerForThumbstickPress = CooldownForPadPress;
                IsConstantlyPressedBottom = true;
            }
            else
            {
                IsConstantlyPressedBottom = false;
            }

            if (LeftStick.y >= JoystickTolerance)
            {
                if (IsConstantlyPressedTop)
                {
                    specialId = GamepadButtonSpecialId.JoystickContinuedMovement;
                }

                OnButtonDown(GamepadButtonId.LEFTSTICK_UP, specialId);

                CooldownTimerForThumbstickPress = CooldownForPadPress;
                IsConstantlyPressedTop = true;
            }
            else
            {
                IsConstantlyPressedTop = false;
            }

        }

        // All digital buttons share HandleButton. The right stick only updates RightStick and
        // RightStickPrevious here and raises no direction events.
        HandleButton(usedGamepad.dpad.left, GamepadButtonId.DPAD_LEFT);
        HandleButton(usedGamepad.dpad.right, GamepadButtonId.DPAD_RIGHT);
        HandleButton(usedGamepad.dpad.up, GamepadButtonId.DPAD_UP);
        HandleButton(usedGamepad.dpad.down, GamepadButtonId.DPAD_DOWN);

        HandleButton(usedGamepad.aButton, GamepadButtonId.A_or_CROSS);
        HandleButton(usedGamepad.bButton, GamepadButtonId.B_or_CIRCLE);
        HandleButton(usedGamepad.xButton, GamepadButtonId.X_or_SQUARE);
        HandleButton(usedGamepad.yButton, GamepadButtonId.Y_or_TRIANGLE);

        HandleButton(usedGamepad.startButton, GamepadButtonId.START);
        HandleButton(usedGamepad.selectButton, GamepadButtonId.SELECT);

        HandleButton(usedGamepad.leftShoulder, GamepadButtonId.LEFTBUMPER);
        HandleButton(usedGamepad.rightShoulder, GamepadButtonId.RIGHTBUMPER);

        HandleButton(usedGamepad.leftStickButton, GamepadButtonId.LEFTSTICK);
        HandleButton(usedGamepad.rightStickButton, GamepadButtonId.RIGHTSTICK);
    }

    void HandleButton(UnityEngine.InputSystem.Controls.ButtonControl button, GamepadButtonId id)
    {
        // Pressed and released are checked first and return early, so a button pressed and let go
        // within one frame reports only down.
        if (button.wasPressedThisFrame == true)
        {
            OnButtonDown(id);
            return;
        }

        if (button.wasReleasedThisFrame == true)
        {
            OnButtonUp(id);
            return;
        }

        // No events triggered

        if (button.isPressed == true && !button.wasPressedThisFrame && !button.wasReleasedThisFrame)
        {
            OnButtonAlwaysDown(id);
            return;
        }
        else
        {
            // An idle button still gets an always-up event every frame, so listeners receive a
            // per-frame state for each tracked button.
            OnButtonAlwaysUp(id);
        }

    }
}
