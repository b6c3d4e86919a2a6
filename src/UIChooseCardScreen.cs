/*
 * Shows a card-choice overlay. Show enables and binds one child of Root_Cards per PowerSlot and
 * hides the rest. It then fades Root in through UIScreenFader, using the state captured in Start,
 * turns on the Kawase blur and switches the canvas to camera space; Hide fades out, turns the blur
 * off and returns the canvas to overlay space. The result leaves through OnCompleted: the chosen
 * card's PowerRef, or null when the screen is closed. On gamepad builds, HandleInputForGamepad
 * steps SelectorIndexForGamepad through the active cards and clicks the selected one, while Update
 * eases HighlightedCard to 1.1 scale and every other card back to 1.
 */
using System;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UIChooseCardScreen : SingletonMonoBehaviour<UIChooseCardScreen>
{
    public GameObject Root;
    /// <summary>
    /// Snapshot of Root's objects, taken once in Start and handed to PrepareToFadeIn on every Show
    /// so each fade-in starts from the same captured state.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new();
    
    [Space]
    public Transform Root_Cards;

    public GameObject CloseButton_X;

    public TMP_Text GamepadHelper;
    
    [Header("Debug")] 
    public Transform HighlightedCard;
    /// <summary>
    /// Indexes the list returned by FindActiveChildren, not all children of Root_Cards; Show resets
    /// it to 0 on gamepad builds.
    /// </summary>
    public int SelectorIndexForGamepad;

    /// <summary>
    /// Receives the chosen card's BasePower from OnCardSelected, or null from CloseFromUI.
    /// </summary>
    public Action<BasePower> OnCompleted;

    private void Start()
    {
        // Capture runs once, before any Show, so it records Root as it is at startup.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == true)
        {
            UpdateLocal();
            GamepadHelper.gameObject.SetActive(true);
            // Subscribed only on gamepad builds; OnDestroy unsubscribes under the same gamepad
            // check.
            LocalizationManager.OnLocalizationChanged += UpdateLocal;
        }
        else
        {
            GamepadHelper.gameObject.SetActive(false);
        }
    }
    
    private void Update()
    {
        for (int i = 0; i < Root_Cards.childCount; i++)
        {
            var card = Root_Cards.GetChild(i);
            var targetScale = Vector3.one;
            if (card == HighlightedCard)
            {
                targetScale = Vector3.one * 1.1f;
            }
            // Frame-rate scaled easing: at 60 fps the factor is about 0.133, so each frame closes
            // roughly 13% of the remaining gap to the target scale.
            card.localScale = Vector3.Lerp(card.localScale, targetScale, Time.deltaTime * 8);
        }
    }

    protected override void OnDestroy()
    {
        // The null check on the GameBoot instance covers the case where it no longer exists when
        // this object is destroyed.
        if (SingletonMonoBehaviour<GameBoot>.Instance != null && SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == true)
        {
            LocalizationManager.OnLocalizationChanged -= UpdateLocal;
        }
        base.OnDestroy();
    }
    
    private void UpdateLocal()
    {
        string result = "";
        // The formatted sprite tag is passed to Localize as an argument; TextMeshPro draws
        // <sprite=N/> as the inline sprite N chosen by GetButtonImageForHotkey.
        result += LocalizationManager.Localize("HeroCamp.GamepadButtonHelper.Shop.SelectCard", string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.A_or_CROSS)));
        result += LocalizationManager.Localize("HeroCamp.GamepadButtonHelper.Back", string.Format(" <sprite={0}/> ", GameBoot.GetButtonImageForHotkey(GamepadButtonId.B_or_CIRCLE)));
        GamepadHelper.text = result;
    }

    public void OnCardSelected(int index)
    {
        // index is a child index of Root_Cards, and that child must carry a UIPower.
        var power = Root_Cards.transform.GetChild(index).GetComponent<UIPower>();
       
        OnCompleted?.Invoke(power.PowerRef);
    }

    public bool IsVisibleAndInteractive()
    {
        // Returns false while any fade is running, even though Root is already active.
        return Root.activeSelf == true && Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade() == false;
    }

    public bool IsVisible()
    {
        return Root.gameObject.activeSelf;
    }
    
    public void Show(List<PowerSlot> powers, bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        // All cards are disabled first, so cards left over from an earlier, longer list do not
        // stay on screen.
        for (int i = 0; i < Root_Cards.transform.childCount; i++)
        {
            Root_Cards.transform.GetChild(i).gameObject.SetActive(false);
        }

        // The first powers.Count children are enabled in order, so Root_Cards needs at least that
        // many children.
        for (int i = 0; i < powers.Count; i++)
        {
            Root_Cards.transform.GetChild(i).gameObject.SetActive(true);
            
            var uiCard = Root_Cards.transform.GetChild(i).GetComponent<UIPower>();
            uiCard.Bind(powers[i]);
            // Each bound card's tooltip is hidden at once, so none is left open from an earlier
            // showing.
            uiCard.ActiveCard.Tooltip.HideInstantly();
        }
        
        Root.gameObject.SetActive(true);
        // PrepareToFadeIn runs after Root is activated and before FadeIn starts.
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
        
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        
        CanvasManager.SetToCameraSpace();

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == true)
        {
            SelectorIndexForGamepad = 0;
            // Only the first active card's selector is switched on.
            RefreshSelectors(SelectorIndexForGamepad, FindActiveChildren());
            
            // The close button is hidden on gamepad builds, where B closes the screen instead.
            CloseButton_X.SetActive(false);
        }
        else
        {
            CloseButton_X.SetActive(true);
        }
    }

    public void CloseFromUI()
    {
        OnCompleted?.Invoke(null);
    }
    
    public void Hide(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        Root.GetComponent<UIScreenFader>().FadeOut(true);
        
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        
        CanvasManager.SetToOverlaySpace();
    }
    
    public void HandleInputForGamepad(GamepadButtonId buttonId)
    {
        var activeChildren = FindActiveChildren();

        switch (buttonId)
        {
            case GamepadButtonId.B_or_CIRCLE: 
                CloseFromUI();
                break;
            
            case GamepadButtonId.A_or_CROSS: 
                // Sends a new PointerEventData to the EventTrigger under the selected card, so the
                // same click handlers as a mouse click run.
                activeChildren[SelectorIndexForGamepad].GetComponentInChildren<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
                break;

            case GamepadButtonId.DPAD_LEFT:
            case GamepadButtonId.LEFTBUMPER:
            case GamepadButtonId.LEFTSTICK_LEFT: 
                // Adding Count before the modulo keeps the result non-negative: with 3 cards at
                // index 0, (0 - 1 + 3) % 3 = 2, which wraps to the last card.
                SelectorIndexForGamepad = (SelectorIndexForGamepad - 1 + activeChildren.Count) % activeChildren.Count;
                RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                break;
            
            case GamepadButtonId.DPAD_RIGHT:
            case GamepadButtonId.RIGHTBUMPER:
            case GamepadButtonId.LEFTSTICK_RIGHT: 
                // With 3 cards at index 2, (2 + 1) % 3 = 0, which wraps to the first card.
                SelectorIndexForGamepad = (SelectorIndexForGamepad + 1) % activeChildren.Count;
                RefreshSelectors(SelectorIndexForGamepad, activeChildren);
                break;
        }
    }

    /// <summary>
    /// Keeps sibling order and only active children, which after Show are exactly the bound cards.
    /// </summary>
    private List<Transform> FindActiveChildren()
    {
        var activeChildren = new List<Transform>();
        for (int i = 0; i < Root_Cards.childCount; i++)
        {
            if (Root_Cards.GetChild(i).gameObject.activeSelf == true)
            {
                activeChildren.Add(Root_Cards.GetChild(i));
            }
        }
        return activeChildren;
    }

    private void RefreshSelectors(int index, List<Transform> activeChildren)
    {
        for (int i = 0; i < activeChildren.Count; i++)
        {
            var gamepadSelector = activeChildren[i].GetComponentInChildren<UIGamepadSelector>();
            if (gamepadSelector != null)
            {
                // Exactly one selector is switched on; cards without a UIGamepadSelector are
                // skipped.
                gamepadSelector.SetState(i == index);
            }
        }
    }
}
