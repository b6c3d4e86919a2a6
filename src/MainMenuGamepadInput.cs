/*
 * Drives the main menu from the primary gamepad. Start waits for the gamepad manager's primary
 * gamepad, subscribes OnPrimaryGamepadButtonDown to its button-down event, and fills the helper
 * text with button sprites before setting InitFinished; OnDestroy removes the subscription. Each
 * press goes to the first visible layer among options, message box, global menu and profiles. If
 * none of those is visible, demo mode reacts to A/cross and any other mode shows the profiles.
 * Update keeps the profile highlight in step with UIProfileIndex, which the profile handler moves.
 */
using Assets.SimpleLocalization.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuGamepadInput : MonoBehaviour
{
    /// <summary>
    /// Percent value put into the size rich-text tag around each helper button sprite.
    /// </summary>
    public const int DefaultFontButtonSize = 120;

    public GameObject ButtonsHelper;

    [Header("Debug")]
    public bool InitFinished = false;
    /// <summary>
    /// Selected profile slot, matched against the child order of the profiles layout and wrapped at
    /// both ends by the D-pad and left stick.
    /// </summary>
    public int UIProfileIndex = 0;
    public Transform CurrentRoot;
    public int Index_GlobalMessageBox;

    public List<Transform> CurrentChildren = new();

    /// <summary>
    /// Returns a format string, not final text: string.Format fills {0} with the button image. For
    /// example, size 120 gives " &lt;size=120%&gt;&lt;sprite={0}/&gt; &lt;/size&gt;".
    /// </summary>
    public static string GetSpriteButtonWithSize(int size)
    {
        return " <size=" + size + "%><sprite={0}/> </size>";
    }

    IEnumerator Start()
    {
        // The helper stays hidden until the gamepad exists and its handler is subscribed.
        ButtonsHelper.SetActive(false);

        // Wait until the gamepad initializes:
        yield return new WaitUntil(() => GamepadManager.Instance != null && GamepadManager.Instance.PrimaryGamepad != null);
        
        SubscribeToGamepadEvents(GamepadManager.Instance.PrimaryGamepad);
        
        Debug.Log("Subscribed to gamepad events");
        
        ButtonsHelper.SetActive(true);

        // Update buttons localization to display gamepad:
        var textData = new TextData("Menu.GamepadHelper.SelectSaveSlot", FontType.Primary);
        // Two entries for the localized text: A/cross first, X/square second.
        textData.DynamicInfo = new object[]
        {
            string.Format(GetSpriteButtonWithSize(DefaultFontButtonSize), GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)),
            string.Format(GetSpriteButtonWithSize(DefaultFontButtonSize), GameBoot.GetButtonImageForHotkey(GamepadButtonId.X_or_SQUARE))
        };
        ButtonsHelper.GetComponent<LocalizeTextTMP>().UpdateTextAndApply(textData);

        // Wait a frame just to be safe:
        yield return null;

        // Update does nothing before this flag is set, one frame after the helper text is applied.
        InitFinished = true;
    }

    private void OnDestroy()
    {
        if (GamepadManager.Instance != null && GamepadManager.Instance.PrimaryGamepad != null)
        {
            GamepadManager.Instance.PrimaryGamepad.OnButtonDownEvent.Remove(OnPrimaryGamepadButtonDown);
        }
    }

    void Update()
    {
        if (!InitFinished)
            return;

        // Handle Profile UI selection:

        if (UIProfiles.Instance.IsVisible())
        {
            Transform profilesTransform = UIProfiles.Instance.ProfilesLayout.transform;

            // Runs every frame while profiles are visible, highlighting the child at
            // UIProfileIndex and clearing all others.
            for (int i = 0; i < profilesTransform.childCount; i++)
            {
                UIGamepadSelector gs = profilesTransform.GetChild(i).GetComponentInChildren<UIGamepadSelector>();
                gs.SetState(i == UIProfileIndex); // weird naming, SetState(true) highlights the profile
            }
        }
    }

    #region Input Handlers

    /// <summary>
    /// Called once the primary gamepad has been initialized.
    /// </summary>
    private void SubscribeToGamepadEvents(GamepadInput gamepad)
    {
        GamepadManager.Instance.PrimaryGamepad.OnButtonDownEvent.Add(OnPrimaryGamepadButtonDown);
    }

    public void OnPrimaryGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad,
        GamepadButtonSpecialId specialId)
    {
        if (LoadingManager.Instance.IsAnimating)
            return; // to prevent double input on rare circumstances

        // Each branch returns, so one press never reaches two layers.
        if (OptionsManager.Instance.IsVisible())
        {
            // Profiles or Credits or Options (i.e. anything else)...
            HeroCampGamepadInput.HandleInput_Options(buttonId);
            return;
        }

        if (UIGlobalMessageBox.Instance.IsVisible())
        {
            UIGlobalMessageBox.Instance.HandleInputForGamepad(buttonId);
            return;
        }

        if (UIGlobalMenu.Instance.IsVisible())
        {
            UIGlobalMenu.Instance.HandleInputForGamepad(buttonId);
            return;
        }

        if (UIProfiles.Instance.IsVisibleAndInteractive())
        {
            HandleInput_Profiles(buttonId);
            return;
        }
        
        // Profiles are invisible and not interactive, so we need some special cases here to show profile (GameBootOptions.Demo):

        if (GameBoot.Instance.GameBootOption == GameBoot.GameBootOptions.Demo)
        {
            // In demo mode only A/cross acts, calling LaunchDemo and then
            // AnimateExitingDemoScreen; other buttons do nothing.
            if (buttonId == GamepadButtonId.A_or_CROSS)
            {
                // Hide the demo...

                AnimationScene.Instance.LaunchDemo();
                AnimationScene.Instance.AnimateExitingDemoScreen();

                return;
            }
        }
        else
        {
            // Otherwise, when any key is pressed outside the demo mode, open profiles:

            UIProfiles.Instance.Show();

            return;
        }
    }

    private void HandleInput_Profiles(GamepadButtonId buttonId)
    {
        // Accept sound by default; only X/square on a slot with no profile switches to the error
        // sound. It plays after every button, including buttons with no case here.
        AudioClip[] sfx = AudioFiles.Instance.UISelectAcceptClip;

        switch (buttonId)
        {
            case GamepadButtonId.START:

                if (GameBoot.Instance.IsRunningOnSteamDeck() || GameBoot.Instance.PrefersGamepadOnPC())
                    UIGlobalMenu.Instance.Show(true);
                else
                    OptionsManager.Instance.Show();

                break;


            case GamepadButtonId.A_or_CROSS:
                UIProfiles.Instance.OnPlayProfile(UIProfileIndex);
                break;

            case GamepadButtonId.B_or_CIRCLE:
                UIProfiles.Instance.Hide(true);
                break;

            case GamepadButtonId.X_or_SQUARE:
                if (PlayerProfile.DoesProfileExist(UIProfileIndex))
                    UIProfiles.Instance.OnDeleteProfile(UIProfileIndex);
                else
                    sfx = AudioFiles.Instance.UIErrorClip;
                break;

            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTSTICK_LEFT:
                // Going left from 0 wraps to the last child. The right-hand case wraps by modulo,
                // so with 3 children index 2 becomes 0.
                UIProfileIndex--;

                if (UIProfileIndex < 0)
                    UIProfileIndex = UIProfiles.Instance.ProfilesLayout.transform.childCount - 1;

                break;

            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.LEFTSTICK_RIGHT:
                UIProfileIndex = (UIProfileIndex + 1) % UIProfiles.Instance.ProfilesLayout.transform.childCount;
                break;
        }

        AudioManager.Instance.PlaySfx(sfx);
    }

    #endregion

}
