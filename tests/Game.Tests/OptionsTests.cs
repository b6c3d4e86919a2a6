using System.Collections.Generic;
using System.IO;
using Assets.SimpleLocalization.Scripts;
using D_I_V_I_N_E;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    public class OptionsTests : EngineTest
    {
        public override void Dispose()
        {
            base.Dispose();
            LocalizationManager.Language = "EN";
        }

        private static GameSettings.RootData Options => GameSettings.Instance.Options;

        private static void BootMenu()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(200);
        }

        [Fact]
        public void OptionsScreenChangesAreSavedOnHideAndKeptAfterRestart()
        {
            BootMenu();
            Assert.True(File.Exists(GameSettings.GetSaveFilePath()));
            var audio = ProfilesUi.Audio();
            ProfilesUi.CameraAndTime();
            var om = ProfilesUi.Options();
            EngineLoop.RunFrames(2);

            om.Show();
            EngineLoop.RunFrames(30);
            Assert.True(om.IsVisible());
            var master = ProfilesUi.Field<Slider>(om, "_master_KeyboardMouse");
            Assert.Equal(8, master.value);

            master.value = 6;
            var sfx = ProfilesUi.Field<UIOptions_Slider>(om, "_sfx");
            sfx.Move_Left();
            sfx.OnConfirm();
            ProfilesUi.Field<UIOptions_Dropdown>(om, "_language_KeyboardMouse").OnSelectionChanged((int)SupportedLanguages.DE);
            var movement = ProfilesUi.Field<UIOptions_Carousel_LocalizedChoices>(om, "_movementMode");
            movement.Move_Right();
            movement.Move_Right();
            movement.OnConfirm();
            Options.Graphics.JoystickDeadZoneThreshold = 0.5f;
            Options.KeyboardHotkeys.Add(new GameSettings.HotkeyData { ActionId = HotkeyId.MoveUp, KeyboardKey = KeyCode.W, SecondaryKey = KeyCode.UpArrow });
            EngineLoop.Frame();
            Assert.Equal(0.6f * 0.9f, audio.OneOffSource.volume, 4);
            Assert.Equal("DE", LocalizationManager.Language);

            om.Hide();
            EngineLoop.RunFrames(60);
            Assert.False(om.IsVisible());
            Assert.Equal(0, EngineLoop.ExceptionCount);

            EngineLoop.Reset();
            LocalizationManager.Language = "EN";
            BootMenu();
            Assert.Equal((6f, 9f), (Options.Audio.MasterVolumeStep, Options.Audio.SoundVolumeStep));
            Assert.Equal((SupportedLanguages.DE, true), (Options.Language, Options.UserHasChangeLanguage));
            Assert.Equal("DE", LocalizationManager.Language);
            Assert.Equal(GamepadMovementType.Inversed_X, Options.Gameplay.MovementMode);
            Assert.Equal(0.5f, Options.Graphics.JoystickDeadZoneThreshold);
            Assert.Equal(KeyCode.W, GameSettings.Instance.GetActionKey(HotkeyId.MoveUp));
            Assert.Equal(KeyCode.None, GameSettings.Instance.GetActionKey(HotkeyId.MoveDown));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void GamepadSticksUseTheSavedDeadZone()
        {
            BootMenu();
            Options.Graphics.JoystickDeadZoneThreshold = 0.5f;
            var gamepad = InputSystem.AddDevice<Gamepad>();
            var pad = GamepadManager.Instance.AvailableGamepads[0];
            var pressed = new List<GamepadButtonId>();
            pad.OnButtonDownEvent.Add((id, p, special) => pressed.Add(id));

            InputState.Set(gamepad.leftStick, new Vector2(0.4f, 0.6f));
            EngineLoop.RunFrames(3);

            Assert.Same(gamepad, pad.HardwareGamepadRef);
            Assert.Equal(new Vector2(0f, 0.6f), pad.LeftStickWithGameSettingsClamp());
            Assert.Contains(GamepadButtonId.LEFTSTICK_UP, pressed);
            Assert.DoesNotContain(GamepadButtonId.LEFTSTICK_RIGHT, pressed);
        }
    }
}
