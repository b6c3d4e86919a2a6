/*
 * Reads keys each frame for the main menu and passes them to the options menu as hotkeys. Any
 * positive IgnoreKeyboardInputCounter skips only a single frame, because it is reset to 0 at once.
 * Direction keys come from the Input System keyboard, while the action keys come from the legacy
 * Input class.
 */
using UnityEngine.InputSystem;
using TMPro;

/// <summary>
/// Keyboard counterpart of the main-menu gamepad input. Update sends keys to the options menu while
/// it is open, unless IgnoreKeyboardInputCounter asks to skip this frame.
/// </summary>
public class MainMenuInputKeyboardMouse : SingletonMonoBehaviour<MainMenuInputKeyboardMouse>
{
    public TextMeshProUGUI ConsoleButtonsHelper;
    public int IgnoreKeyboardInputCounter = 0;

    /// <summary>
    /// Both properties return the current device each time they are read, not a stored one.
    /// </summary>
    public Keyboard KeyboardInput => Keyboard.current;
    
    public Mouse MouseInput => Mouse.current;

    void Update()
    {
        if (IgnoreKeyboardInputCounter > 0)
        {
            IgnoreKeyboardInputCounter = 0;
            return;
        }

        if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible())
        {
            HandleOptionsManager();
            return;
        }

        HandleMainMenu();
    }

    private void HandleOptionsManager()
    {
        Keyboard keyboard = Keyboard.current;

        // The else-if chain sends at most one direction per frame, checking left, right, up, then
        // down.
        if(keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame)
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveLeft);
        }
        else if (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame)
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveRight);
        }
        else if (keyboard.wKey.wasPressedThisFrame || keyboard.upArrowKey.wasPressedThisFrame)
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveUp);
        }
        else if (keyboard.sKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame)
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveDown);
        }

        // These checks are separate from the direction chain, so an action key and a direction can
        // both fire in one frame; Escape sends the secondary action.
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Space) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return))
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MainActionButton);
        }

        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
        }
    }

    private void HandleCredits()
    {
        Keyboard keyboard = Keyboard.current;
    }

    private void HandleMainMenu()
    {
        Keyboard keyboard = Keyboard.current;


    }
}
