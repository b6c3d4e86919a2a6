/*
 * Boots the game from a persistent singleton. Awake loads the platform scene additively and takes
 * the blur render feature. Start waits one frame and then loads the scenes chosen by
 * GameBootOption. Update handles the screenshot and interface-hide keys and keeps the cursor
 * locked in gamepad mode. The static helpers classify the running platform and the connected
 * controller, and turn GamepadButtonId values into sprite indices or key names for on-screen
 * hints. Three things together decide gamepad mode: whether Steam reports a Steam Deck, whether a
 * GamepadManager and a current gamepad exist, and PcInputPreference.
 */
using UnityEngine.InputSystem;
using Assets.SimpleLocalization.Scripts;
using System.Collections;
using Steamworks;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
namespace D_I_V_I_N_E
{
    /// <summary>
    /// Reached mostly through SingletonMonoBehaviour&lt;GameBoot&gt;.Instance, even from its own
    /// instance methods, so the static helpers depend on one live instance being in the scene.
    /// </summary>
    public class GameBoot : SingletonMonoBehaviour<GameBoot>
    {
        /// <summary>
        /// Its renderer feature list must hold the KawaseBlurEffect at index 1, because Awake reads
        /// it from there into the static blur instance.
        /// </summary>
        public Renderer2DData RenderPipelineDataRef;
        public Renderer2DData RenderPipelineDataLowRef;
        /// <summary>
        /// Only when true can Update let the H key toggle ShouldInterfaceBeVisible; otherwise that
        /// toggle can never be reached.
        /// </summary>
        public bool IsVideoBuild;
        public bool
            ShouldInterfaceBeVisible =
                true; // for video capture, you can disable interface by hitting H (useful for cutscene design)
        
        
        /// <summary>
        /// Read once by Start, one frame after boot, to pick which scenes load. The ShowIf
        /// attributes below show the option-specific fields in the inspector only for the matching
        /// choice.
        /// </summary>
        public GameBootOptions GameBootOption;
        /// <summary>
        /// Index into QuestDatabase_FullGame.QuestsInOrder used by the TestQuest boot; an index
        /// outside that list throws when Start runs.
        /// </summary>
        [ShowIf("GameBootOption", GameBootOptions.TestQuest)]
        public int TestQuestIndexInDatabase;
        /// <summary>
        /// Copied into IntroManager.DisplayMode just before the Intro scene is loaded.
        /// </summary>
        [ShowIf("GameBootOption", GameBootOptions.IntroScene)]
        public IntroManager.DisplayType IntroDisplayType;

        public enum GameBootOptions
        {
            MainMenu,
            Creator,
            Demo,
            HeroCamp,
            TestQuest,
            IntroScene,
            SplashAnimation
        }

        /// <summary>
        /// On the MainMenu boot, NoDecision plus a detected PC gamepad opens the gamepad-detected
        /// screen instead of the menu. Off the Steam Deck, IsGamepadVersion also requires
        /// UseGamepad.
        /// </summary>
        public enum PcUserInputPreference
        {
            NoDecision,
            UseGamepad,
            UseKeyboardMouse
        }

        public PcUserInputPreference PcInputPreference;
        /// <summary>
        /// Fixed to Steam, so every switch on ActivePlatform in this class starts from the Steam
        /// case. GetPlatformGamepad and GetButtonImageForHotkey then refine it from the connected
        /// controller.
        /// </summary>
        public PlatformId ActivePlatform
        {
            get { return PlatformId.Steam; }
        }

        /// <summary>
        /// Name of the scene Awake loads additively for the platform back end.
        /// </summary>
        private string PlatformScene
        {
            get { return "SteamPlatform"; }
        }
        public enum PlatformId
        {
            Steam,
            Switch,
            Xbox,
            PS4,
            Mobile,
            PS5,
            Unknown
        }
        
        /// <summary>
        /// Started from Start without being waited on, so it runs alongside the boot routing.
        /// </summary>
        private IEnumerator DelayStart()
        {
            yield return null;
            yield return null; // need to wait 2 frames for array data such as resolutions to populate
            OptionsManager.LoadResolutions();
        }
        
        protected override void Awake()
        {
            base.Awake();

			// hardware dependent loading of platform-specific back end logic (steam or stadia, maybe others)
			UnityEngine.SceneManagement.SceneManager.LoadScene(PlatformScene, LoadSceneMode.Additive);

            // Assumes the 2D renderer data holds the blur at index 1 as a KawaseBlurEffect; otherwise
            // "as" yields null and the next line throws.
            KawaseBlur.KawaseBlurEffect.Instance = RenderPipelineDataRef.rendererFeatures[1] as KawaseBlur.KawaseBlurEffect;
            // Switching the feature on and then off leaves the blur inactive at boot, whatever
            // state the asset was saved in.
            KawaseBlur.KawaseBlurEffect.Instance.SetActive(true);
            KawaseBlur.KawaseBlurEffect.Instance.SetActive(false);
        }
        
        void Update()
        {
            // The screenshot key only works while the Steam chat singleton exists and its input
            // field is hidden. Typing F into the chat therefore does not capture, and with no chat
            // instance at all F does nothing.
            if (SingletonMonoBehaviour<UISteamChat>.Instance != null &&
                !SingletonMonoBehaviour<UISteamChat>.Instance.InputField.gameObject.activeSelf)
            {
                if (Input.GetKeyDown(KeyCode.F))
                {
                    // works for windows and steamdeck
                    ScreenCapture.CaptureScreenshot(PlayerProfile.GetUniqueScreenshotPath());
                }
            }


            // hide interface for video types (after intro slideshow)
            // because we don't want to bother checking in every spot that displays interface stuff
            bool canInterfaceBeHidden = false;
            if (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
            {
                canInterfaceBeHidden = true;
            }
            
            
            // The toggle also requires that no UI screen is open, so pressing H inside menus
            // leaves the interface state unchanged.
            if (canInterfaceBeHidden && !Helper.IsAnyUIScreenActive() && Input.GetKeyDown(KeyCode.H))
            {
                ShouldInterfaceBeVisible = !ShouldInterfaceBeVisible;
            }

            // Applied every frame, not only at boot, so while gamepad mode holds, a cursor
            // unlocked elsewhere is locked and hidden again on the next frame.
            if (IsGamepadVersion())
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine. The single yield below delays the scene
        /// routing by one frame, after the cursor, the resolution coroutine and the background
        /// setting have been applied.
        /// </summary>
        private IEnumerator Start() // not delayed singleton
		{
            
            if (IsGamepadVersion())
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            StartCoroutine(DelayStart());
            
            // runInBackground follows the gameplay option: On keeps the game updating while
            // unfocused, and any other value lets the player pause when focus is lost.
            Application.runInBackground = SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay
                .KeepRunningInBackground == ToggleOption.On;
            yield return null;

            switch (GameBootOption)
            {
                case GameBootOptions.MainMenu:
                    // The gamepad prompt shows only when a pad is seen off the Steam Deck and the
                    // player has not yet picked an input mode. Once PcInputPreference is set, boot
                    // goes straight to the menu.
                    if (SingletonMonoBehaviour<GameBoot>.Instance.GamepadDetectedOnPC() && SingletonMonoBehaviour<GameBoot>.Instance.PcInputPreference == GameBoot.PcUserInputPreference.NoDecision)
                    {
                        SingletonMonoBehaviour<SceneLoader>.Instance.LoadGamepadDetected();
                    } else
                        SingletonMonoBehaviour<SceneLoader>.Instance.LoadMainMenu();

                    break;
                // Demo and SplashAnimation take the same main-menu load as MainMenu, but without
                // the gamepad-prompt check.
                case GameBootOptions.Demo:
                    SingletonMonoBehaviour<SceneLoader>.Instance.LoadMainMenu();
                    break;
                case GameBootOptions.Creator:
                    // Set before the load call, so the value is already in place when the
                    // GameBoard and Creator scenes are requested.
                    PlayerProfile.ActiveLevelCreatorName = "DEFAULTLOADBOOT";
                    SingletonMonoBehaviour<SceneLoader>.Instance.Load(null, new string[]{"GameBoard", "Creator"}, true);
                break;
                case GameBootOptions.HeroCamp:
                    // Profile slot 0 is loaded if it exists; otherwise a new one is created and
                    // saved at once, so slot 0 holds a profile before the scenes load.
                    if (SingletonMonoBehaviour<PlayerProfile>.Instance.LoadAndActivate(0))
                    {
                        Debug.Log("existing profile found");
                    }
                    else
                    {
                        SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(0);
                        SingletonMonoBehaviour<PlayerProfile>.Instance.SaveImmediately();
                    }
                    SingletonMonoBehaviour<SceneLoader>.Instance.Load(null, new string[]{"GameBoard", "HeroCamp"}, true);
                    break;
                // Uses the same slot-0 profile setup as HeroCamp. The quest at
                // QuestsInOrder[TestQuestIndexInDatabase] is then added as progress, its asset
                // bytes become the active level, and its UniqueId becomes the session's last
                // quest.
                case GameBootOptions.TestQuest:
                    if (SingletonMonoBehaviour<PlayerProfile>.Instance.LoadAndActivate(0))
                    {
                        Debug.Log("existing profile found");
                    }
                    else
                    {
                        SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(0);
                        SingletonMonoBehaviour<PlayerProfile>.Instance.SaveImmediately();
                    }
                    
                    SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile
                        .AddNewQuestProgress(SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase_FullGame.QuestsInOrder[TestQuestIndexInDatabase]);
                    PlayerProfile.ActiveLevelBytes = SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase_FullGame
                        .QuestsInOrder[TestQuestIndexInDatabase].AssetRef.bytes;
                    SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.LastQuestId =
                        SingletonMonoBehaviour<PlayerProfile>.Instance.QuestDatabase_FullGame
                            .QuestsInOrder[TestQuestIndexInDatabase].UniqueId;
                    
                    // Fills the first three starting-hero slots from the first three unlocked
                    // heroes, each owned by the local Steam user. The profile needs at least three
                    // unlocked heroes or the index throws. Example: UnlockedHeroes [h0, h1, h2,
                    // h3] fills the slots with h0, h1 and h2, and h3 is left out.
                    for (int i = 0; i < 3; i++)
                    {
                        var data = new HeroCamp.StartingHeroData();
                        HeroCamp.SelectedStartingHeroes[i] = data;
                        HeroCamp.SelectedStartingHeroes[i].HeroData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.UnlockedHeroes[i];
                        HeroCamp.SelectedStartingHeroes[i].PlayerId = Steamworks.SteamUser.GetSteamID();
                    }
                    SingletonMonoBehaviour<SceneLoader>.Instance.Load(null, new string[]{"GameBoard", "Game"}, true);
                    break;
                case GameBootOptions.IntroScene:
                    IntroManager.DisplayMode = IntroDisplayType;
                    SingletonMonoBehaviour<SceneLoader>.Instance.Load(null, new string[]{"Intro"}, false);
                    break;
                case GameBootOptions.SplashAnimation:
                    SingletonMonoBehaviour<SceneLoader>.Instance.LoadMainMenu();
                    break;
            }
        }
        
        /// <summary>
        /// Waits three frames, then loads the Animations scene additively and checks each frame
        /// until SceneLoader reports it. It then shows the loading screen, removes the boot splash
        /// if one exists, hides the loading screen and pauses for 0.1 seconds.
        /// </summary>
        private IEnumerator LoadSwitch() // not delayed singleton
		{
            yield return null;
            yield return null;
            yield return null;
            Debug.Log("waiting for switch loaders");

            Debug.Log("begin to load welcome screen");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Animations", LoadSceneMode.Additive);
            yield return null;
            // Checked once per frame with no time limit, so the steps below run only after the
            // scene is reported.
            while (!SingletonMonoBehaviour<SceneLoader>.Instance.HasActiveSceneWithName("Animations"))
                yield return null;

            Debug.Log("menu loaded");
            SingletonMonoBehaviour<LoadingManager>.Instance.Show(true);
            yield return null; // this makes it so the logo screen is up and no longer a black screen on boot
            
            // Removed only after the loading screen has had a frame to appear; if there is no
            // splash, this step is skipped.
            if (GameBootSplash.Instance != null)
                Destroy(GameBootSplash.Instance.gameObject);

            yield return null;
            SingletonMonoBehaviour<LoadingManager>.Instance.Hide(false);
            yield return new WaitForSeconds(0.1f);
            Debug.Log("prepare to enter menu");
        }

        /// <summary>
        /// Builds one hint line from parallel arrays: buttons[i] pairs with the localization key
        /// descriptionPerButton[i], so the key array must be at least as long as the button array.
        /// Without a gamepad, each entry is a key name in a color tag inside parentheses; with one,
        /// it is a sprite tag by index. Entries are joined by three spaces, and an empty buttons
        /// array gives an empty string.
        /// </summary>
        public static string HelperBuildButtonUI(GamepadButtonId[] buttons, string[] descriptionPerButton)
        {
            string txt = string.Empty;
            bool defaultToKeyboardInstead = false;
            if (UnityEngine.InputSystem.Gamepad.current == null)
            {
                defaultToKeyboardInstead = true;
            }
            
            for (int i = 0; i < buttons.Length; i++)
            {
                if (defaultToKeyboardInstead)
                {
                    // Example with no gamepad and buttons A_or_CROSS, B_or_CIRCLE:
                    // "(<color=#F2B13E>SPACE</color>) text1   (<color=#F2B13E>ESC</color>) text2",
                    // where text1 and text2 are the localized descriptions.
                    txt += string.Format("({0}) {1}", "<color=#F2B13E>" + GetButtonImageForHotkey(buttons[i]) + "</color>", LocalizationManager.Localize(descriptionPerButton[i]));
                }
                else
                {
                    // The number comes from GetButtonImageForHotkey; for example, A_or_CROSS on a
                    // DualShock gives "<sprite=14/>".
                    txt += string.Format("<sprite={0}/> {1}", GetButtonImageForHotkey(buttons[i]), LocalizationManager.Localize(descriptionPerButton[i]));
                }
                if (i + 1 < buttons.Length)
                    txt += "   ";
            }

            return txt;
        }

		/// <summary>
		/// Refines Steam into a controller family, but only while the current gamepad is actuated,
		/// meaning some control is away from its default right now. An idle pad, no pad or any
		/// non-Steam platform returns ActivePlatform unchanged. A DualShock, by type or device
		/// name, maps to PS5; a Switch Pro controller or a name containing Nintendo maps to Switch;
		/// any other actuated pad maps to Xbox.
		/// </summary>
		public static PlatformId GetPlatformGamepad()
        {
            var id = SingletonMonoBehaviour<GameBoot>.Instance.ActivePlatform;
            if (id == PlatformId.Steam)
            {
                var gamepad = Gamepad.current;
                string gamepadName = string.Empty;
                if (gamepad != null && gamepad.device != null && gamepad.device.IsActuated())
                {
                    gamepadName = gamepad.device.name;
                    
                    if (gamepad is UnityEngine.InputSystem.DualShock.DualShockGamepad || gamepadName.Contains("DualShock"))
                    {
                        return PlatformId.PS5;
                    }
                    if (gamepad is UnityEngine.InputSystem.Switch.SwitchProControllerHID || gamepadName.Contains("Nintendo"))
                    {
                        return PlatformId.Switch;
                    }
                    
                    return PlatformId.Xbox;
                }
            }

            return id;
        }

        /// <summary>
        /// Returns, as text, a sprite index made from a base row for the controller family plus a
        /// per-button offset. On Steam with no gamepad, it returns a key name instead.
        /// </summary>
        public static string GetButtonImageForHotkey(GamepadButtonId id)
        {
            int row = 0;
            var platform = SingletonMonoBehaviour<GameBoot>.Instance.ActivePlatform;
            // Picks the base row. On Steam it also rewrites the platform from the connected pad:
            // DualShock becomes PS4 with row 12, Switch Pro or Nintendo becomes Switch with row
            // 24, and anything else stays Steam with row 0. Unlike GetPlatformGamepad, this does
            // not require the pad to be actuated.
            switch (platform)
            {
                case PlatformId.Switch:
                    row = 24;
                    break;
                case PlatformId.PS4:
                case PlatformId.PS5:
                    row = 12;
                    break;
                case PlatformId.Steam:
                    {
                        var gamepad = Gamepad.current;
                        string gamepadName = string.Empty;
                        if (gamepad != null && gamepad.device != null)
                        {
                            gamepadName = gamepad.device.name;

                            if (gamepad is UnityEngine.InputSystem.DualShock.DualShockGamepad || gamepadName.Contains("DualShock"))
                            {
                                row = 12;
                                platform = PlatformId.PS4;
                            }
                            else if (gamepad is UnityEngine.InputSystem.Switch.SwitchProControllerHID || gamepadName.Contains("Nintendo"))
                            {
                                row = 24;
                                platform = PlatformId.Switch;
                            }
                        }
                    }
                    break;
            }

            // Adds the per-button offset, whose order differs per family. Examples: DualShock
            // B_or_CIRCLE is 12 + 0 = "12" and A_or_CROSS is "14"; Switch Pro X_or_SQUARE is 24 +
            // 3 = "27"; another pad on Steam gives B_or_CIRCLE 0 + 5 = "5".
            switch (platform)
            {
                case PlatformId.Switch:
                    switch (id)
                    {
                        case GamepadButtonId.START:
                            break;
                        case GamepadButtonId.SELECT:
                            break;
                        case GamepadButtonId.DPAD_LEFT:
                            break;
                        case GamepadButtonId.DPAD_UP:
                            break;
                        case GamepadButtonId.DPAD_RIGHT:
                            break;
                        case GamepadButtonId.DPAD_DOWN:
                            break;
                        case GamepadButtonId.A_or_CROSS:
                            return row.ToString();
                        case GamepadButtonId.B_or_CIRCLE:
                            return (row + 1).ToString();
                        case GamepadButtonId.Y_or_TRIANGLE:
                            return (row + 2).ToString();
                        case GamepadButtonId.X_or_SQUARE:
                            return (row + 3).ToString();
                        case GamepadButtonId.RightTriggerButton_or_ZR:
                            return (row + 4).ToString();
                        case GamepadButtonId.LeftTriggerButton_or_ZL:
                            return (row + 5).ToString();
                        case GamepadButtonId.LEFTBUMPER:
                            return (row + 6).ToString();
                        case GamepadButtonId.RIGHTBUMPER:
                            return (row + 7).ToString();
                        case GamepadButtonId.LEFTSTICK:
                            return (row + 8).ToString();
                        case GamepadButtonId.RIGHTSTICK:
                            return (row + 9).ToString();
                        case GamepadButtonId.LeftStickAnalog:
                            return (row + 10).ToString();
                        case GamepadButtonId.RightStickAnalog:
                            return (row + 11).ToString();
                    }

                    break;
                case PlatformId.PS4:
                case PlatformId.PS5:
                    switch (id)
                    {
                        case GamepadButtonId.START:
                            break;
                        case GamepadButtonId.SELECT:
                            break;
                        case GamepadButtonId.DPAD_LEFT:
                            break;
                        case GamepadButtonId.DPAD_UP:
                            break;
                        case GamepadButtonId.DPAD_RIGHT:
                            break;
                        case GamepadButtonId.DPAD_DOWN:
                            break;
                        case GamepadButtonId.A_or_CROSS:
                            return (row + 2).ToString();
                        case GamepadButtonId.B_or_CIRCLE:
                            return (row).ToString();
                        case GamepadButtonId.Y_or_TRIANGLE:
                            return (row + 1).ToString();
                        case GamepadButtonId.X_or_SQUARE:
                            return (row + 3).ToString();
                        case GamepadButtonId.RightTriggerButton_or_ZR:
                            return (row + 4).ToString();
                        case GamepadButtonId.LeftTriggerButton_or_ZL:
                            return (row + 5).ToString();
                        case GamepadButtonId.LEFTBUMPER:
                            return (row + 6).ToString();
                        case GamepadButtonId.RIGHTBUMPER:
                            return (row + 7).ToString();
                        case GamepadButtonId.LEFTSTICK:
                            return (row + 8).ToString();
                        case GamepadButtonId.RIGHTSTICK:
                            return (row + 9).ToString();
                        case GamepadButtonId.LeftStickAnalog:
                            return (row + 10).ToString();
                        case GamepadButtonId.RightStickAnalog:
                            return (row + 11).ToString();
                    }

                    break;
                case PlatformId.Xbox:
                    switch (id)
                    {
                        case GamepadButtonId.START:
                            break;
                        case GamepadButtonId.SELECT:
                            break;
                        case GamepadButtonId.DPAD_LEFT:
                            break;
                        case GamepadButtonId.DPAD_UP:
                            break;
                        case GamepadButtonId.DPAD_RIGHT:
                            break;
                        case GamepadButtonId.DPAD_DOWN:
                            break;
                        case GamepadButtonId.A_or_CROSS:
                            return row.ToString();
                        case GamepadButtonId.Y_or_TRIANGLE:
                            return (row + 1).ToString();
                        case GamepadButtonId.X_or_SQUARE:
                            return (row + 2).ToString();
                        case GamepadButtonId.RightTriggerButton_or_ZR:
                            return (row + 3).ToString();
                        case GamepadButtonId.LeftTriggerButton_or_ZL:
                            return (row + 4).ToString();
                        case GamepadButtonId.B_or_CIRCLE:
                            return (row + 5).ToString();
                        case GamepadButtonId.LEFTBUMPER:
                            return (row + 6).ToString();
                        case GamepadButtonId.RIGHTBUMPER:
                            return (row + 7).ToString();
                        case GamepadButtonId.LEFTSTICK:
                            return (row + 8).ToString();
                        case GamepadButtonId.RIGHTSTICK:
                            return (row + 9).ToString();
                        case GamepadButtonId.LeftStickAnalog:
                            return (row + 10).ToString();
                        case GamepadButtonId.RightStickAnalog:
                            return (row + 11).ToString();
                    }

                    break;
                case PlatformId.Steam:
                    // With no gamepad, only A, Y and B map to key names. Every other id returns
                    // the row, which is "0" here because no pad set one.
                    if (UnityEngine.InputSystem.Gamepad.current == null)
                    {
                        switch (id)
                        {
                            case GamepadButtonId.A_or_CROSS:
                                return "SPACE";
                            case GamepadButtonId.Y_or_TRIANGLE:
                                return "Y";
                            case GamepadButtonId.B_or_CIRCLE:
                                return "ESC";
                            default:
                                return row.ToString();
                        }
                    }
                    
                    
                    // A Steam pad that is neither DualShock nor Nintendo uses row 0 with the same
                    // offsets as the Xbox table.
                    switch (id)
                    {
                        case GamepadButtonId.START:
                            break;
                        case GamepadButtonId.SELECT:
                            break;
                        case GamepadButtonId.DPAD_LEFT:
                            break;
                        case GamepadButtonId.DPAD_UP:
                            break;
                        case GamepadButtonId.DPAD_RIGHT:
                            break;
                        case GamepadButtonId.DPAD_DOWN:
                            break;
                        case GamepadButtonId.A_or_CROSS:
                            return row.ToString();
                        case GamepadButtonId.Y_or_TRIANGLE:
                            return (row + 1).ToString();
                        case GamepadButtonId.X_or_SQUARE:
                            return (row + 2).ToString();
                        case GamepadButtonId.RightTriggerButton_or_ZR:
                            return (row + 3).ToString();
                        case GamepadButtonId.LeftTriggerButton_or_ZL:
                            return (row + 4).ToString();
                        case GamepadButtonId.B_or_CIRCLE:
                            return (row + 5).ToString();
                        case GamepadButtonId.LEFTBUMPER:
                            return (row + 6).ToString();
                        case GamepadButtonId.RIGHTBUMPER:
                            return (row + 7).ToString();
                        case GamepadButtonId.LEFTSTICK:
                            return (row + 8).ToString();
                        case GamepadButtonId.RIGHTSTICK:
                            return (row + 9).ToString();
                        case GamepadButtonId.LeftStickAnalog:
                            return (row + 10).ToString();
                        case GamepadButtonId.RightStickAnalog:
                            return (row + 11).ToString();
                    }

                    break;
            }

            // Reached by START, SELECT, the d-pad and any id a table lacks, so those return the
            // family's bare base row.
            return row.ToString();
        }
        
        /// <summary>
        /// True whenever the Input System has a current gamepad, whatever PcInputPreference says
        /// and whether or not this is a Steam Deck; compare IsGamepadVersion.
        /// </summary>
        public bool IsGamepadActive()
        {
            return Gamepad.current != null;
        }

        /// <summary>
        /// Checks the Unity runtime platform directly rather than ActivePlatform.
        /// </summary>
        public static bool IsRunningOnLastGenHardware()
        {
            if (Application.platform == RuntimePlatform.Switch)
                return true;
            if (Application.platform == RuntimePlatform.PS4)
                return true;

            return false;
        }
        
        /// <summary>
        /// On the Steam Deck this reports no PC gamepad, which stops the MainMenu boot from showing
        /// the gamepad prompt there. Elsewhere it needs a live GamepadManager (Unity object
        /// truthiness, so a destroyed one counts as absent) and a current gamepad.
        /// </summary>
        public bool GamepadDetectedOnPC()
        {
            if (IsRunningOnSteamDeck())
            {
                return false;
            }
            return SingletonMonoBehaviour<GamepadManager>.Instance && Gamepad.current != null;
        }

        /// <summary>
        /// The Deck is always in gamepad mode. Elsewhere the player must also have chosen
        /// UseGamepad, so a connected pad with NoDecision or UseKeyboardMouse stays in keyboard
        /// mode. Start and Update lock and hide the cursor while this is true.
        /// </summary>
        public bool IsGamepadVersion()
        {
            if (IsRunningOnSteamDeck())
            {
                return true;
            }
            
            return SingletonMonoBehaviour<GamepadManager>.Instance && Gamepad.current != null 
                                                  && PcInputPreference == PcUserInputPreference.UseGamepad;
        }

        /// <summary>
        /// Reads the preference from the singleton instance, not from this object's field.
        /// </summary>
        public bool PrefersGamepadOnPC()
        {
            return SingletonMonoBehaviour<GameBoot>.Instance.PcInputPreference ==
                   GameBoot.PcUserInputPreference.UseGamepad;
        }

        public bool IsRunningOnSteamDeck()
        {
            if (SteamUtils.IsSteamRunningOnSteamDeck())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fixed to false.
        /// </summary>
        public static bool IsRunningOnMobile()
        {
            return false;
        }

        /// <summary>
        /// True on the console platforms (Switch, Xbox, PS4, PS5); false on Steam and mobile.
        /// </summary>
        public static bool IsRunningOnConsole()
        {
            PlatformId platform = SingletonMonoBehaviour<GameBoot>.Instance.ActivePlatform;
            return platform == PlatformId.Switch || platform == PlatformId.Xbox || platform == PlatformId.PS4 || platform == PlatformId.PS5;

        }
        
    }
}
