/*
 * Shows the controls help screen. Show enables only the layout for the active platform, shows the
 * close button on non-gamepad builds, and fades RootScreen in from the state captured in Awake.
 * Hide fades the screen out and reopens UIGlobalMenu. On gamepad, B or Start calls Hide.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UIControlsScreen : SingletonMonoBehaviour<UIControlsScreen>
{
    public GameObject RootScreen;

    public Transform Layout;
    public GameObject Controls_PC;
    public GameObject Controls_PS;
    public GameObject Controls_Xbox;
    public GameObject Controls_Switch;

    public GameObject CloseButton_X;

    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new();
    
    protected override void Awake()
    {
        base.Awake();
        // Captured once after base.Awake, before any Show can use the list.
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }
    
    public bool IsVisibleAndInteractive()
    {
        return RootScreen.activeSelf == true && RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade() == false;
    }

    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }
    
    public void Show(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        SetupUIBasedOnCurrentPlatform();

        CloseButton_X.SetActive(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == false);
        
        RootScreen.gameObject.SetActive(true);
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);
    }

    private void SetupUIBasedOnCurrentPlatform()
    {
        // Every layout child is disabled first so at most one platform panel is visible; Unknown
        // and Mobile leave them all hidden.
        for (int i = 0; i < Layout.childCount; i++)
        {
            Layout.GetChild(i).gameObject.SetActive(false);
        }

        switch (SingletonMonoBehaviour<GameBoot>.Instance.ActivePlatform)
        {
            case GameBoot.PlatformId.Unknown:
                break;
            
            case GameBoot.PlatformId.Steam:
                // On Steam, gamepad builds get the Xbox layout and other builds get the PC layout.
                if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == true)
                {
                    Controls_Xbox.SetActive(true);
                }
                else
                {
                    Controls_PC.SetActive(true);
                }
                break;
            
            case GameBoot.PlatformId.Switch:
                Controls_Switch.SetActive(true);
                break;
            
            case GameBoot.PlatformId.Xbox:
                Controls_Xbox.SetActive(true);
                break;
            
            case GameBoot.PlatformId.PS4:
            case GameBoot.PlatformId.PS5:
                Controls_PS.SetActive(true);
                break;

            case GameBoot.PlatformId.Mobile:
                break;
        }
    }
    
    public void Hide(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
        
        // The global menu is shown with sound whatever withSound was.
        SingletonMonoBehaviour<UIGlobalMenu>.Instance.Show(withSound: true);
    }

    public void HandleInputForGamepad(GamepadButtonId buttonId)
    {
        switch (buttonId)
        {
            // B and Start both close the screen.
            case GamepadButtonId.B_or_CIRCLE:
            case GamepadButtonId.START:
                Hide();
                break;
        }
    }
}
