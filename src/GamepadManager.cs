using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

// It does sorting of available controllers, the primary one is always in charge of the main UI navigation.
// Second one can be used for a second player for example.
public class GamepadManager : SingletonMonoBehaviour<GamepadManager>
{
    /// <summary>
    /// The primary gamepad is whichever pad first presses a button while the activation handler is
    /// subscribed, not the first pad detected.
    /// </summary>
    public GamepadInput PrimaryGamepad;
    [System.NonSerialized]
    public GamepadInput SecondaryGamepad;

    /// <summary>
    /// Fixed pool of input slots. Update fills the first slot whose HardwareGamepadRef is null, and
    /// a pad that finds no free slot gets no input.
    /// </summary>
    public GamepadInput[] AvailableGamepads;

    public bool PressedButtonOnce;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < AvailableGamepads.Length; i++)
        {
            // Every slot listens until it wins the primary or secondary role. The handler
            // unsubscribes the winning slot itself.
            AvailableGamepads[i].OnButtonDownEvent.Add(WaitForAnyButtonToActivateGamepad);
        }
    }

    // Remove back after a MainMenu was present on first launch
    IEnumerator Start()
    {
        // Wait until we have some sort of menu open. If UIMainMenu is open then we look for Removing those events if there is no press, 
        yield return new WaitUntil(() => SingletonMonoBehaviour<UIMainMenu>.Instance);
        
        // We dont Remove them immediately if UI is selected, cuz then they get removed on start when a menu gets opened immediately. Instead wait for it to be closed.
        yield return new WaitUntil(() => !SingletonMonoBehaviour<UIMainMenu>.Instance);

        // Remove again once ui is gone! Otherwise it triggers once someone presses a key after the main menu has closed. 
        for (int i = 0; i < AvailableGamepads.Length; i++)
        {
            // Slots still unassigned stop listening here, so no primary or secondary can be
            // claimed after the main menu has closed.
            AvailableGamepads[i].OnButtonDownEvent.Remove(WaitForAnyButtonToActivateGamepad);
        }
        yield return null;
    }

    /// <summary>
    /// Runs every frame to pick up pads connected at runtime. It only assigns slots and never
    /// clears them when a pad disconnects.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < Gamepad.all.Count; i++)
        {
            bool foundExistingGamepad = false;
            for (int j = 0; j < AvailableGamepads.Length; j++)
            {
                if (AvailableGamepads[j].HardwareGamepadRef == Gamepad.all[i])
                {
                    foundExistingGamepad = true;
                    break;
                }
            }

            // Bind a newly seen pad to the first empty slot. When all slots are taken the pad is
            // ignored.
            if (foundExistingGamepad == false)
            {
                for (int j = 0; j < AvailableGamepads.Length; j++)
                {
                    if (AvailableGamepads[j].HardwareGamepadRef == null)
                    {
                        AvailableGamepads[j].HardwareGamepadRef = Gamepad.all[i];
                        break;
                    }
                }
            }
        }
    }

    void WaitForAnyButtonToActivateGamepad(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        // With keyboard and mouse preferred, pad presses never claim a role, and the handler stays
        // subscribed.
        if (SingletonMonoBehaviour<GameBoot>.Instance.PcInputPreference == GameBoot.PcUserInputPreference.UseKeyboardMouse)
        {
            return;
        }

        if (PrimaryGamepad == null)
        {
            PrimaryGamepad = gamePad;
            // PressedButtonOnce is only set when the primary is chosen. It stays false for the
            // secondary.
            PressedButtonOnce = true;
            gamePad.OnButtonDownEvent.Remove(WaitForAnyButtonToActivateGamepad);

            if (SingletonMonoBehaviour<AnimationScene>.Instance != null)
            {
                SingletonMonoBehaviour<AnimationScene>.Instance.OnGamepadActivatedWithButton(gamePad);
            }
        }
        else if (SecondaryGamepad == null && gamePad != PrimaryGamepad)
        {
            SecondaryGamepad = gamePad;
            gamePad.OnButtonDownEvent.Remove(WaitForAnyButtonToActivateGamepad);
        }
    }
}
