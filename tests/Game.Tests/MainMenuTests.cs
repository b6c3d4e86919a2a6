/*
 * Drives the main menu as a player would, through 3D button clicks, keyboard keys and gamepad
 * buttons, and checks which screens are visible, what the Steam overlay was last asked to open,
 * and which scene and profile slot end up active. Boot waits until the menu animation exists and
 * has stopped before any input. Key and Press hold a control down for a single frame and then give
 * the menu 60 frames to react, so each assertion sees a finished transition.
 */
using D_I_V_I_N_E;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameTests
{
    public class MainMenuTests : EngineTest
    {
        private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>
        /// Sets the input preference right after Build returns, before the wait below steps any
        /// frames. Then it waits up to 600 frames for the animation scene to exist and stop
        /// animating, failing with the last engine exception as its message, and runs 10 more
        /// frames so the menu settles.
        /// </summary>
        private static GameBoot Boot(GameBoot.GameBootOptions option, GameBoot.PcUserInputPreference input = GameBoot.PcUserInputPreference.NoDecision)
        {
            MenuScene.Register();
            var boot = BootScene.Build(option);
            boot.PcInputPreference = input;
            Assert.True(EngineLoop.RunUntil(() => AnimationScene.Instance != null && !LoadingManager.Instance.IsAnimating, 600), "" + EngineLoop.LastException);
            EngineLoop.RunFrames(10);
            return boot;
        }

        /// <summary>
        /// The key is down for exactly one frame and then released; the 60 frames after it let
        /// fades and screen changes finish before the caller asserts.
        /// </summary>
        private static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Frame();
            Input.SetKey(key, false);
            EngineLoop.RunFrames(60);
        }

        [Fact]
        public void MenuButtonsReachTheirScreensAndEscapeClosesThem()
        {
            Boot(GameBoot.GameBootOptions.MainMenu);
            // In MainMenu mode the 3D buttons show at once with no press-start prompt; the Demo
            // and gamepad starts show the prompt instead.
            Assert.True(AnimationScene.Instance.Menu3DButtonsRoot.activeSelf);
            Assert.False(AnimationScene.Instance.PressStartKeyRoot.activeSelf);

            MenuScene.Find(ButtonId.ButtonID.MainMenu_Play).Click();
            EngineLoop.RunFrames(60);
            Assert.True(UIProfiles.Instance.IsVisible());
            // Escape closes each screen the button opened, so every pair of asserts covers one
            // open and one close.
            Key(KeyCode.Escape);
            Assert.False(UIProfiles.Instance.IsVisible());

            MenuScene.Find(ButtonId.ButtonID.MainMenu_Creator).Click();
            EngineLoop.RunFrames(60);
            Assert.True(UICreatorMaps.Instance.IsVisible());
            Key(KeyCode.Escape);
            Assert.False(UICreatorMaps.Instance.IsVisible());

            MenuScene.Find(ButtonId.ButtonID.MainMenu_Options).Click();
            EngineLoop.RunFrames(60);
            Assert.True(OptionsManager.Instance.IsVisible());
            Key(KeyCode.Escape);
            Assert.False(OptionsManager.Instance.IsVisible());

            // These buttons open no browser here; each request is recorded as a prefixed string,
            // "webpage:" with the address or "store:" with the app id.
            MenuScene.Find(ButtonId.ButtonID.MainMenu_OpenLinkToAllDarkQuests).Click();
            Assert.Equal("webpage:https://store.steampowered.com/bundle/32515", SteamStandIn.LastOverlay);
            AnimationScene.Instance.WishlistNow();
            Assert.Equal("store:" + SteamUtils.GetAppID().m_AppId, SteamStandIn.LastOverlay);
            Assert.Equal(0, EngineLoop.ExceptionCount);

            // Quitting is only requested: the flag is read one frame after the click.
            MenuScene.Find(ButtonId.ButtonID.MainMenu_Exit).Click();
            EngineLoop.Frame();
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void DemoStartsOnProfile99WithTheDemoMapAndThreeHeroes()
        {
            Boot(GameBoot.GameBootOptions.Demo);
            Assert.True(AnimationScene.Instance.PressStartKeyRoot.activeSelf);
            Assert.True(AnimationScene.Instance.ButtonWishlistNow.activeSelf);

            // The map reference is taken before the key press, because the menu scene is no longer
            // loaded once the game scene is up.
            var map = AnimationScene.Instance.GamesComMap;
            Key(KeyCode.Space);
            EngineLoop.RunUntil(() => Loaded(SceneLoader.GameScene), 600);

            Assert.True(EngineLoop.ExceptionCount == 0, "" + EngineLoop.LastException);
            // Demo play uses profile slot 99, records the map's id as the last quest and loads the
            // map's own bytes as the active level. Its first three unlocked heroes fill the three
            // starting slots as the same objects.
            Assert.Equal(99, PlayerProfile.Instance.ActiveProfileSlot);
            Assert.Equal(map.UniqueId, PlayerProfile.Instance.ActiveProfile.Session.LastQuestId);
            Assert.Equal(map.AssetRef.bytes, PlayerProfile.ActiveLevelBytes);
            for (int i = 0; i < 3; i++)
                Assert.Same(PlayerProfile.Instance.ActiveProfile.UnlockedHeroes[i], HeroCamp.SelectedStartingHeroes[i].HeroData);
            Assert.True(Loaded(SceneLoader.GameScene));
            Assert.False(Loaded(SceneLoader.MenuScene));
        }

        [Fact]
        public void GamepadOpensProfilesSelectsDeletesAndPlaysASlot()
        {
            // The gamepad device exists before Boot runs with the UseGamepad preference, and the
            // menu then starts on the press-start prompt.
            var pad = InputSystem.AddDevice<Gamepad>();
            Boot(GameBoot.GameBootOptions.MainMenu, GameBoot.PcUserInputPreference.UseGamepad);
            Assert.True(AnimationScene.Instance.PressStartKeyRoot.activeSelf);

            // Same timing as Key: pressed for one frame, released, then 60 frames to settle.
            void Press(UnityEngine.InputSystem.Controls.ButtonControl button)
            {
                InputState.Press(button);
                EngineLoop.Frame();
                InputState.Release(button);
                EngineLoop.RunFrames(60);
            }

            Press(pad.aButton);
            Assert.True(UIProfiles.Instance.IsVisible());

            var input = Object.FindObjectOfType<MainMenuGamepadInput>();
            Press(pad.dpad.right);
            Assert.Equal(1, input.UIProfileIndex);
            // Slot 1 is filled and saved directly so X has a profile to act on; X raises a
            // confirmation box, B cancels it, and slot 1 still exists.
            PlayerProfile.Instance.NewProfile(1);
            PlayerProfile.Instance.SaveImmediately();
            Press(pad.xButton);
            Assert.True(UIGlobalMessageBox.Instance.IsVisible());
            Press(pad.bButton);
            Assert.False(UIGlobalMessageBox.Instance.IsVisible());
            Assert.True(PlayerProfile.DoesProfileExist(1));

            // Right again moves to slot 2, and A there ends with a profile in slot 2, that slot
            // active and the intro scene loaded.
            Press(pad.dpad.right);
            Press(pad.aButton);
            EngineLoop.RunUntil(() => Loaded(SceneLoader.Intro), 600);
            Assert.True(PlayerProfile.DoesProfileExist(2));
            Assert.Equal(2, PlayerProfile.Instance.ActiveProfileSlot);
            Assert.True(Loaded(SceneLoader.Intro));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
