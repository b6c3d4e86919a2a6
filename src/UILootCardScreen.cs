/*
 * Shows a set of treasure cards that the player can pick up, and records each picked card in the
 * active profile's session. Awake captures Root's UI state for the fader and hooks each card's
 * pointer events once. Populate fills the slots before Show fades the screen in with blur and a
 * camera-space canvas. While open, the screen sits in CharacterTurnSystem's ActiveEvents, which
 * other sequences wait on, and Close takes it out of that list half a second after the fade-out
 * starts.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NaughtyAttributes;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

public class UILootCardScreen : SingletonMonoBehaviour<UILootCardScreen>
{
    /// <summary>
    /// The cached reference.
    /// </summary>
    public GameObject Root;
    /// <summary>
    /// The cached reference.
    /// </summary>
    public GameObject CardsRoot;

    /// <summary>
    /// The stored reference.
    /// </summary>
    private UICard HighlightedCardRef;

    /// <summary>
    /// The list with cached stored states, to avoid memory alloc.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        //--- 1. Prepare Recollector: ---
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);


        // Each child of CardsRoot is a slot whose first child holds the UICard; every slot is
        // wired here once, so Populate only changes the data shown.
        for(int i = 0; i < CardsRoot.transform.childCount; i++)
        {
            UICard c = CardsRoot.transform.GetChild(i).transform.GetChild(0).GetComponent<UICard>();
            UITreasureCard t = c.GetComponent<UITreasureCard>();
            // apply all generic events:
            c.OnEntered += OnCardPointerEnter;
            c.OnExited += OnCardPointerExit;
            c.OnClicked += OnCardPointerClick;
        }
    }

    private void OnCardPointerEnter(UICard cardRef)
    {
        HighlightedCardRef = cardRef;
    }

    private void OnCardPointerExit(UICard cardRef)
    {
        // Cleared on any exit without checking which card left.
        HighlightedCardRef = null;
    }

    private void OnCardPointerClick(UICard cardRef)
    {
        // The card needs a UITreasureCard whose TreasureCardRef carries a GlobalAssetId; that Id
        // is added to the session's found list, and the slot is then hidden, so the same card
        // cannot be clicked again until Populate re-enables it.
        GlobalAssetId globalId = cardRef.GetComponent<UITreasureCard>().TreasureCardRef.GetComponent<GlobalAssetId>();
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.TreasureCardsFound.Add(globalId.Id);

        //Remove card
        cardRef.transform.parent.gameObject.SetActive(false);
    }

    private void Update()
    {
    }

    public bool IsVisibleAndInteractive()
    {
        // False while any fade is running, so callers can hold input until a fade in or out has
        // finished.
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    public void Close()
    {
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        Root.GetComponent<UIScreenFader>().FadeOutNow(true);
        CanvasManager.SetToOverlaySpace();
        // Removal from ActiveEvents waits 0.5 s, so sequences polling that list, such as the
        // victory screen, keep waiting while the fade-out runs.
        StartCoroutine(DelayRemove(0.5f));
    }

    /// <summary>
    /// Delays the remove.
    /// </summary>
    /// <param name="delay">The delay.</param>
    /// <returns>The enumerator.</returns>
    private IEnumerator DelayRemove(float delay)
    {
        yield return new WaitForSeconds(delay);

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    public void Populate(List<TreasureCard> cards)
    {
        // Every slot is hidden first, so slots beyond the given list stay off; with 2 cards and 5
        // slots, only slots 0 and 1 are shown.
        for(int i = 0; i < CardsRoot.transform.childCount; i++)
        {
            CardsRoot.transform.GetChild(i).gameObject.SetActive(false);
        }

        // cards must have no more entries than CardsRoot has slots, because GetChild throws past
        // the last child.
        for(int i = 0; i < cards.Count; i++)
        {
            Transform hitFXDisplayer = CardsRoot.transform.GetChild(i);
            hitFXDisplayer.gameObject.SetActive(true);
            UICard c = hitFXDisplayer.transform.GetChild(0).GetComponent<UICard>();
            UITreasureCard t = c.GetComponent<UITreasureCard>();
            t.TreasureCardRef = cards[i];
            // Title is used as a localization key, and each card's font is set for the current
            // language.
            string name = LocalizationManager.Localize(cards[i].Title);
            c.CardName.text = name;
            c.CardName.font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);
            c.CardFrontSprite.sprite = cards[i].Icon;
        }
    }

    public void Show()
    {
        Root.SetActive(true);
        // Hands the state captured in Awake to the fader before fading in.
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        // Listed as an active event, so sequences that wait on ActiveEvents hold until Close
        // removes it.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        CanvasManager.SetToCameraSpace();
    }
}
