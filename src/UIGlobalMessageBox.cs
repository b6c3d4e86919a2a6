/*
 * Runs a single shared modal dialog that shows either Yes and No buttons or one Back button. Show
 * stores the callbacks, sets the text and the language font, and fades the dialog in. OnYes, OnNo
 * and OnBack each start the fade-out first and then run their stored callback. Gamepad input moves
 * a wrapping highlight over the active buttons in ButtonsLayout. A click is sent to the
 * highlighted button's EventTrigger, which presumably leads to one of the three handlers.
 */
using System;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using static UIScreenFader;

public class UIGlobalMessageBox : SingletonMonoBehaviour<UIGlobalMessageBox>
{
    public GameObject RootScreen;
    public TextMeshProUGUI MessageText;

    public Transform ButtonsLayout;
    public GameObject YesButton;
    public GameObject NoButton;
    public GameObject BackButton;

    /// <summary>
    /// Any of these may be null, which makes that button just close the dialog. Every Show replaces
    /// all three, so a callback that calls Show replaces them for the new message.
    /// </summary>
    Action OnYesAction, OnNoAction, OnBackAction;

    public GameObject CloseButton_X;
    List<StoredUIObject> CachedStoredObjects = new List<StoredUIObject>();

    [Header("Debug")]
    public int SelectorIndexForGamepad;

    protected override void Awake()
    {
        base.Awake();
        // The fader snapshot is captured once at Awake and restored by every Show.
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects);
    }

    public bool IsVisibleAndInteractive()
    {
        return (RootScreen.activeSelf) && (!RootScreen.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade());
    }
    public bool IsVisible()
    {
        return RootScreen.activeSelf;
    }

    public void Show(string text, Action yesAction = null, Action noAction = null, bool useBackButton = false, Action backAction = null)
    {
        // The two modes are exclusive: Back alone, or Yes with No.
        if (useBackButton)
        {
            BackButton.SetActive(true);
            YesButton.SetActive(false);
            NoButton.SetActive(false);            
        }
        else
        {
            BackButton.SetActive(false);
            YesButton.SetActive(true);
            NoButton.SetActive(true);
        }
        
        MessageText.text = text;
        // The font comes from the current language, so text in another script renders with
        // matching glyphs.
        MessageText.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        // All three callbacks are overwritten even when null, so no callback from an earlier
        // message can fire for this one.
        OnBackAction = backAction;
        OnYesAction = yesAction;
        OnNoAction = noAction;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        RootScreen.gameObject.SetActive(true);
        // Ends a fade-out still running from a Hide, so it can't close this message.
        RootScreen.GetComponent<UIScreenFader>().StopAllCoroutines();
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // The highlight restarts on the first active child. In Yes/No mode that is whichever
            // of the two comes first under ButtonsLayout.
            SelectorIndexForGamepad = 0;
            RefreshSelectors(SelectorIndexForGamepad, FindActiveChildren());

            CloseButton_X.SetActive(false);
        }
        else
        {
            CloseButton_X.SetActive(true);
        }
    }

    public void Hide(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        // Fades out only; no stored callback runs from here.
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
    }

    public void OnBack()
    {
        // The callback runs after Hide, so a callback that opens another dialog through Show
        // keeps it on screen.
        Hide();
        OnBackAction?.Invoke();
    }
    public void OnYes()
    {
        Hide();
        OnYesAction?.Invoke();
    }
    public void OnNo()
    {
        Hide();
        OnNoAction?.Invoke();
    }

    #region "Gamepad"

    public void HandleInputForGamepad(GamepadButtonId buttonId)
    {
        List<Transform> activeChildren = FindActiveChildren();

        switch (buttonId)
        {
            case GamepadButtonId.A_or_CROSS:
                activeChildren[SelectorIndexForGamepad].GetComponentInChildren<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
                break;

            case GamepadButtonId.B_or_CIRCLE:
            case GamepadButtonId.START:
                // B and START close the dialog through Hide alone, so neither the yes nor the no
                // callback runs.
                Hide();
                break;

            case GamepadButtonId.DPAD_UP:
            case GamepadButtonId.LEFTSTICK_UP:
                {
                    // With two buttons the index flips each press: (0-1+2)%2 = 1 and (1+1)%2 = 0.
                    SelectorIndexForGamepad = (SelectorIndexForGamepad - 1 + activeChildren.Count) % activeChildren.Count;
                    RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                }
                break;

            case GamepadButtonId.DPAD_DOWN:
            case GamepadButtonId.LEFTSTICK_DOWN:
                {
                    SelectorIndexForGamepad = (SelectorIndexForGamepad + 1) % activeChildren.Count;
                    RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                }
                break;
        }
    }

    /// <summary>
    /// Collects the children of ButtonsLayout whose own active flag is on, in hierarchy order.
    /// </summary>
    List<Transform> FindActiveChildren()
    {
        List<Transform> activeChildren = new List<Transform>();

        for (int i = 0; i < ButtonsLayout.childCount; i++)
        {
            if (ButtonsLayout.GetChild(i).gameObject.activeSelf)
            {
                activeChildren.Add(ButtonsLayout.GetChild(i));
            }
        }

        return activeChildren;
    }
    void RefreshSelectors(int index, List<Transform> activeChildren)
    {
        for (int i = 0; i < activeChildren.Count; i++)
        {
            // A button without a selector is skipped, but it still takes up its index.
            var selector = activeChildren[i].GetComponentInChildren<UIGamepadSelector>();

            if (selector != null)
            {
                selector.SetState(i == index);
            }
        }
    }

    #endregion
}
