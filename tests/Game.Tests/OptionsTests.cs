/*
 * Tests the options screen from end to end: a change made through its sliders, carousels and
 * dropdowns must reach the live audio, language, camera or input, be written out when the screen
 * hides, and come back after EngineLoop.Reset and a fresh menu boot. The helpers build the audio,
 * camera and options objects the screen needs, and ShowOptions gives them two frames before
 * opening it. Dispose sets the static language back because several tests switch it.
 */
using System.Collections.Generic;
using System.IO;
using Assets.SimpleLocalization.Scripts;
using D_I_V_I_N_E;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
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

        /// <summary>
        /// Boots the main menu and runs 200 frames, so the settings are loaded and the save file is
        /// in place before a test reads or changes them.
        /// </summary>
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
            // A fresh boot shows master step 8 on the keyboard and mouse slider.
            Assert.Equal(8, master.value);

            master.value = 6;
            var sfx = ProfilesUi.Field<UIOptions_Slider>(om, "_sfx");
            // One step left on the sound slider, then a confirm, leaves the sound step at 9, the
            // value the restart check expects.
            sfx.Move_Left();
            sfx.OnConfirm();
            ProfilesUi.Field<UIOptions_Dropdown>(om, "_language_KeyboardMouse").OnSelectionChanged((int)SupportedLanguages.DE);
            var movement = ProfilesUi.Field<UIOptions_Carousel_LocalizedChoices>(om, "_movementMode");
            // Two steps right on the movement carousel, then a confirm, select Inversed_X, which
            // the restart check reads back.
            movement.Move_Right();
            movement.Move_Right();
            movement.OnConfirm();
            // The dead zone and the hotkey go straight into the settings data, so only the save on
            // hide carries them over; only MoveUp gets a key, which is why MoveDown reads None
            // after restart.
            Options.Graphics.JoystickDeadZoneThreshold = 0.5f;
            Options.KeyboardHotkeys.Add(new GameSettings.HotkeyData { ActionId = HotkeyId.MoveUp, KeyboardKey = KeyCode.W, SecondaryKey = KeyCode.UpArrow });
            EngineLoop.Frame();
            // The one-off source volume is master times sound, with each step counted as tenths:
            // step 6 and step 9 give 0.6 * 0.9 = 0.54.
            Assert.Equal(0.6f * 0.9f, audio.OneOffSource.volume, 4);
            Assert.Equal("DE", LocalizationManager.Language);

            om.Hide();
            EngineLoop.RunFrames(60);
            Assert.False(om.IsVisible());
            Assert.Equal(0, EngineLoop.ExceptionCount);

            // Reset drops the engine state and the language is forced back to EN, so DE after the
            // second boot can only come from the saved file.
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

        private static OptionsManager ShowOptions()
        {
            ProfilesUi.Audio();
            ProfilesUi.CameraAndTime();
            var om = ProfilesUi.Options();
            EngineLoop.RunFrames(2);
            om.Show();
            return om;
        }

        /// <summary>
        /// Reads the anti-aliasing mode that the world camera's URP camera data actually uses.
        /// </summary>
        private static AntialiasingMode CameraAntialiasing => WorldCameraManager.Instance.CameraRef.GetComponent<UniversalAdditionalCameraData>().antialiasing;

        [Fact]
        public void AntialiasingReachesTheWorldCameraAndIsKeptAfterRestart()
        {
            BootMenu();
            var om = ShowOptions();
            // Dropdown index 2 gives SMAA on the camera once the screen hides; after restart the
            // carousel shows index 2 again.
            ProfilesUi.Field<UIOptions_Dropdown>(om, "_antialiasing_KeyboardMouse").OnSelectionChanged(2);
            om.Hide();
            EngineLoop.RunFrames(60);
            Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, CameraAntialiasing);

            EngineLoop.Reset();
            BootMenu();
            om = ShowOptions();
            Assert.Equal(AntialiasingMode.SubpixelMorphologicalAntiAliasing, CameraAntialiasing);
            Assert.Equal(2, ProfilesUi.Field<UIOptions_Carousel_LocalizedChoices>(om, "_antialiasing").SelectedIndex);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        /// <summary>
        /// The soundtrack is built inactive so its music source and menu clip are assigned before
        /// it wakes. 441000 samples at 44100 Hz make a 10-second stereo clip, and the 90 frames let
        /// it start playing.
        /// </summary>
        private static AudioSource Soundtrack()
        {
            var go = new GameObject("Soundtrack");
            go.SetActive(false);
            var music = go.AddComponent<AudioSoundtrack>();
            music.MusicSource = go.AddComponent<AudioSource>();
            music.MenuAndHeroCampTrack = AudioClip.Create("menu", 441000, 2, 44100, false);
            go.SetActive(true);
            EngineLoop.RunFrames(90);
            return music.MusicSource;
        }

        [Fact]
        public void MusicAndSoundOffSilenceThemAfterHideAndAfterRestart()
        {
            BootMenu();
            var om = ShowOptions();
            // One step left on each toggle, then a confirm, turns music and sound off.
            foreach (var name in new[] { "_musicToggle", "_sfxToggle" })
            {
                var toggle = ProfilesUi.Field<UIOptions_Carousel_LocalizedChoices>(om, name);
                toggle.Move_Left();
                toggle.OnConfirm();
            }
            om.Hide();
            // The soundtrack only exists once the screen has hidden, so its zero volume comes from
            // the settings in force when it starts.
            var music = Soundtrack();
            Assert.True(music.isPlaying);
            Assert.Equal((0f, 0f), (music.volume, AudioManager.Instance.OneOffSource.volume));

            EngineLoop.Reset();
            BootMenu();
            ShowOptions();
            music = Soundtrack();
            Assert.Equal((0f, 0f), (music.volume, AudioManager.Instance.OneOffSource.volume));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        /// <summary>
        /// Builds a camera rig, plays the default shake effect at the origin, and returns the
        /// largest distance the world transform moves from its start over 60 frames; 0 means the
        /// camera never moved.
        /// </summary>
        private static float ShakeDistance()
        {
            var world = CameraEffectsTests.CameraRig();
            EngineLoop.Frame();
            var start = world.transform.position;
            VisualEffectsManagement.Instance.PlayEffect("DefaultShakeEffect", Vector3.zero);
            float furthest = 0f;
            for (int i = 0; i < 60; i++)
            {
                EngineLoop.Frame();
                furthest = Mathf.Max(furthest, Vector3.Distance(world.transform.position, start));
            }
            return furthest;
        }

        [Fact]
        public void ScreenShakeOffKeepsTheCameraStillAfterHideAndAfterRestart()
        {
            // The shake prefab is registered under its resource path before each boot, so it is
            // registered again after Reset.
            Resources.Register("Prefabs/Effects/DefaultShakeEffect", EngineLoop.CreatePrefab("DefaultShakeEffect", typeof(ShakeEffectClientObject)));
            BootMenu();
            var om = ShowOptions();
            om.OnScreenShakeChanged((int)ToggleOption.Off);
            om.Hide();
            Assert.Equal(0f, ShakeDistance());

            EngineLoop.Reset();
            Resources.Register("Prefabs/Effects/DefaultShakeEffect", EngineLoop.CreatePrefab("DefaultShakeEffect", typeof(ShakeEffectClientObject)));
            BootMenu();
            Assert.Equal(0f, ShakeDistance());
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void GamepadSticksUseTheSavedDeadZone()
        {
            BootMenu();
            // The dead zone is set on the live settings without saving; with 0.5, a stick axis
            // below it counts as zero.
            Options.Graphics.JoystickDeadZoneThreshold = 0.5f;
            var gamepad = InputSystem.AddDevice<Gamepad>();
            var pad = GamepadManager.Instance.AvailableGamepads[0];
            var pressed = new List<GamepadButtonId>();
            pad.OnButtonDownEvent.Add((id, p, special) => pressed.Add(id));

            // The stick sits at (0.4, 0.6): x is under the 0.5 dead zone and clamps to 0 while y
            // passes, so LEFTSTICK_UP is raised and LEFTSTICK_RIGHT is not.
            InputState.Set(gamepad.leftStick, new Vector2(0.4f, 0.6f));
            EngineLoop.RunFrames(3);

            Assert.Same(gamepad, pad.HardwareGamepadRef);
            Assert.Equal(new Vector2(0f, 0.6f), pad.LeftStickWithGameSettingsClamp());
            Assert.Contains(GamepadButtonId.LEFTSTICK_UP, pressed);
            Assert.DoesNotContain(GamepadButtonId.LEFTSTICK_RIGHT, pressed);
        }
    }
}
