/*
 * Checks how connected gamepads are bound to GamepadInput slots, how analog triggers and sticks
 * become button events, and which prompt text or sprite index the game picks for a hotkey. Each
 * test boots the main-menu scene and lets a few frames run so the boot singletons exist. It then
 * adds simulated devices through the input system and advances frames with EngineLoop, so the
 * game's per-frame polling sees the new state. Listen subscribes to a slot's events and collects
 * the ids it reports, and the assertions compare those lists.
 */
using System.Collections.Generic;
using D_I_V_I_N_E;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using Xunit;

namespace GameTests
{
    public class InputTests : EngineTest
    {
        /// <summary>
        /// Returns a new list that receives each id passed to OnButtonDownEvent; when held is
        /// given, ids from OnButtonIsPressedDownEvent are appended to it too, so a caller can tell
        /// a first press from a held one.
        /// </summary>
        private static List<GamepadButtonId> Listen(GamepadInput pad, List<GamepadButtonId> held = null)
        {
            var downs = new List<GamepadButtonId>();
            pad.OnButtonDownEvent.Add((id, p, special) => downs.Add(id));
            if (held != null)
                pad.OnButtonIsPressedDownEvent.Add((id, p, special) => held.Add(id));
            return downs;
        }

        [Fact]
        public void PadsAreBoundAndTheFirstToPressBecomesPrimary()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(5);
            // Set before the pads are added, so the preference is already in place on the frame
            // that binds them.
            GameBoot.Instance.PcInputPreference = GameBoot.PcUserInputPreference.UseGamepad;
            var first = InputSystem.AddDevice<Gamepad>();
            var second = InputSystem.AddDevice<Gamepad>();
            // One frame lets the manager pick up both new devices; the asserts below show the
            // slots follow the order the devices were added.
            EngineLoop.Frame();

            var slots = GamepadManager.Instance.AvailableGamepads;
            Assert.Same(first, slots[0].HardwareGamepadRef);
            Assert.Same(second, slots[1].HardwareGamepadRef);
            // Only the second slot is listened to, so downs shows that slot's press arriving as
            // A_or_CROSS.
            var downs = Listen(slots[1]);

            // The second-added pad presses first, so it becomes primary rather than slot 0;
            // PressedButtonOnce records that some pad has pressed.
            InputState.Press(second.aButton);
            EngineLoop.Frame();
            Assert.Same(slots[1], GamepadManager.Instance.PrimaryGamepad);
            Assert.True(GamepadManager.Instance.PressedButtonOnce);
            Assert.Equal(new[] { GamepadButtonId.A_or_CROSS }, downs);

            // A later press on the other pad makes it secondary and leaves primary unchanged.
            InputState.Press(first.bButton);
            EngineLoop.Frame();
            Assert.Same(slots[0], GamepadManager.Instance.SecondaryGamepad);
            Assert.Same(slots[1], GamepadManager.Instance.PrimaryGamepad);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void TriggersAndSticksRaiseEventsPastTheirThresholds()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(5);
            var pad = InputSystem.AddDevice<Gamepad>();
            EngineLoop.Frame();
            var input = GamepadManager.Instance.AvailableGamepads[0];
            var held = new List<GamepadButtonId>();
            // held is collected alongside downs, but the assertions here read only downs and
            // IsRightTriggerConsideredPressed.
            var downs = Listen(input, held);

            // Between the held threshold (0.4) and the old 0.5 edge the trigger must report "down"
            // before it reports "held".
            InputState.Set(pad.rightTrigger, 0.45f);
            // Both triggers get 0.45 so each side's id is checked; the right trigger must also
            // count as pressed at this value.
            InputState.Set(pad.leftTrigger, 0.45f);
            EngineLoop.RunFrames(2);
            Assert.Contains(GamepadButtonId.RightTriggerButton_or_ZR, downs);
            Assert.Contains(GamepadButtonId.LeftTriggerButton_or_ZL, downs);
            Assert.True(input.IsRightTriggerConsideredPressed());

            // The dead zone (0.3 by default) keeps a small tilt silent; a larger one moves left.
            downs.Clear();
            // A tilt of -0.2 on x stays inside the 0.3 dead zone, so no event fires and the
            // clamped stick reads exactly zero.
            InputState.Set(pad.leftStick, new Vector2(-0.2f, 0f));
            EngineLoop.Frame();
            Assert.Empty(downs);
            Assert.Equal(Vector2.zero, input.LeftStickWithGameSettingsClamp());
            // At -0.8 the tilt clears the dead zone; since downs was cleared, it must hold
            // LEFTSTICK_LEFT and nothing else.
            InputState.Set(pad.leftStick, new Vector2(-0.8f, 0f));
            EngineLoop.Frame();
            Assert.Equal(new[] { GamepadButtonId.LEFTSTICK_LEFT }, downs);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void PromptIconsFollowThePadFamilyAndKeysWithoutAPad()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(5);

            // With no pad connected, the hotkeys resolve to keyboard key names.
            Assert.Equal("SPACE", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS));
            Assert.Equal("ESC", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE));
            // HelperBuildButtonUI pairs each id with the text key at the same index and joins the
            // parts with three spaces; the {0} is left unformatted in the result.
            Assert.Equal("(<color=#F2B13E>SPACE</color>) {0} Back   (<color=#F2B13E>ESC</color>) {0} Back",
                GameBoot.HelperBuildButtonUI(new[] { GamepadButtonId.A_or_CROSS, GamepadButtonId.B_or_CIRCLE },
                    new[] { "Tutorial.InGamePrompt.Back", "Tutorial.InGamePrompt.Back" }));

            // Adding an XInput-layout pad switches the result from key names to sprite indices,
            // and the prompt uses a sprite tag in place of the colored key text.
            var xbox = InputSystem.AddDevice<Gamepad>("XInputController");
            Assert.Equal("0", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS));
            Assert.Equal("5", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE));
            Assert.Equal("<sprite=0/> {0} Back",
                GameBoot.HelperBuildButtonUI(new[] { GamepadButtonId.A_or_CROSS }, new[] { "Tutorial.InGamePrompt.Back" }));

            // The pad added last decides the icons here, even though the earlier pads are still
            // connected.
            InputSystem.AddDevice<DualShockGamepad>();
            Assert.Equal("14", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS));
            Assert.Equal("12", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE));

            InputSystem.AddDevice<SwitchProControllerHID>();
            Assert.Equal("24", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS));
            Assert.Equal("25", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE));
        }
    }
}
