/*
 * Shows a card-unlock popup for a power. ShowWithDelay hides every card under Root_AllCards,
 * waits, then activates the card prefab that matches the shop item type, sets it up, and fades the
 * screen in with a sound. Fading relies on object states cached in Start, which PrepareToFadeIn
 * restores before each fade-in. Hide runs the one-shot listeners on OnHideExecuteAndUnsubscribe
 * and then clears them.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIUnlockCardScreen : SingletonMonoBehaviour<UIUnlockCardScreen>
{
    public GameObject Root;
    public Transform Root_AllCards;
    public GameObject PotionCard;
    public GameObject HeroCard;
    public GameObject EquipmentCard;
    public GameObject RuneCard;
    public Image Glow;
    public UnityEvent OnHideExecuteAndUnsubscribe;

    public AudioClip[] UnlockSfx;

    /// <summary>
    /// HasBeenCalled is set when a delayed show starts and cleared on Hide, so it is already true
    /// during the delay, before the card is visible.
    /// </summary>
    [Header("Debug")]
    public bool HasBeenCalled = false;

    /// <summary>
    /// Snapshot of Root's child states taken once in Start and restored by PrepareToFadeIn before
    /// every fade-in.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    private void Start()
    {
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
        // Pulses the glow's fish-eye amount to 0.18 and back every 2 seconds, looping forever.
        Glow.material.DOFloat(0.18f, "_FishEyeUvAmount", 2.0f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutSine);
    }

    public void ShowWithDelay(BasePower power, ShopItemType shopId, float delay = .6f)
    {
        // First turn off all visible cards
        for (int i = 0; i < Root_AllCards.childCount; i++)
        {
            Root_AllCards.GetChild(i).gameObject.SetActive(false);
        }

        // Any shop type other than these four shows nothing, though the cards above have already
        // been hidden.
        switch (shopId)
        {
            case ShopItemType.Equipment:
                StartCoroutine(ShowWithDelay(delay, () => SetupEquimentAndDisplay(power)));
                break;
            case ShopItemType.Potion:
                StartCoroutine(ShowWithDelay(delay, () => SetupPotionAndDisplay(power)));
                break;
            case ShopItemType.Rune:
                StartCoroutine(ShowWithDelay(delay, () => SetupRuneCardAndDisplay(power)));
                break;
            case ShopItemType.HeroCard:
                StartCoroutine(ShowWithDelay(delay, () => SetupHeroCardAndDisplay(power)));
                break;
        }
    }

    void SetupRuneCardAndDisplay(BasePower power)
    {
        RuneCard.gameObject.SetActive(true);
        var uiCard = RuneCard.GetComponentInChildren<UICard>();
        uiCard.SetupPowerCard(power);
        Display();
    }

    void SetupEquimentAndDisplay(BasePower power)
    {
        EquipmentCard.gameObject.SetActive(true);
        var uiCard = EquipmentCard.GetComponentInChildren<UICard>();
        uiCard.SetupPowerCard(power);
        Display();
    }

    void SetupPotionAndDisplay(BasePower power)
    {
        PotionCard.gameObject.SetActive(true);
        var uiCard = PotionCard.GetComponentInChildren<UICard>();
        uiCard.SetupPowerCard(power);
        Display();
    }

    void SetupHeroCardAndDisplay(BasePower power)
    {
        HeroCard.gameObject.SetActive(true);
        var uiCard = HeroCard.GetComponentInChildren<UICard>();
        uiCard.SetupPowerCard(power);
        Display();
    }

    /// <summary>
    /// Sets HasBeenCalled before waiting; the setup callback runs after delay seconds, 0.6 by
    /// default.
    /// </summary>
    private IEnumerator ShowWithDelay(float delay, Action onComplete)
    {
        HasBeenCalled = true;
        yield return new WaitForSeconds(delay);
        onComplete();
    }

    public bool IsVisibleAndInteractive()
    {
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    void Display()
    {
        Root.gameObject.SetActive(true);
        AudioManager.Instance.PlaySfx(UnlockSfx);
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
    }

    /// <summary>
    /// Listeners are invoked once and then removed, so a callback added for one unlock does not
    /// fire on later hides.
    /// </summary>
    public void Hide()
    {
        OnHideExecuteAndUnsubscribe?.Invoke();
        OnHideExecuteAndUnsubscribe.RemoveAllListeners();
        Root.GetComponent<UIScreenFader>().FadeOut(false);
        HasBeenCalled = false;
    }
}
