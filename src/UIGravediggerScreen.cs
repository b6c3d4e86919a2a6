/*
 * Runs the gravedigger overlay, which has a slot screen and a paged grid of rune cards. Show fades
 * in Root, turns on the Kawase blur and moves the canvas to camera space. Hide reverses both and
 * flags the profile as changed. Choosing a slot stores SlotSelectedIndex and opens the card grid.
 * Picking a card writes its AssetId into that slot's UICardContainer and sets up the card from the
 * matching BasePower in AllCards. CurrentPageIndex and MaxCardsPerPage decide which children of
 * Root_Cards are active.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static UIScreenFader;

public class UIGravediggerScreen : SingletonMonoBehaviour<UIGravediggerScreen>
{
    public GameObject Root;

    [Space]
    public GameObject Screen_Slots;
    public GameObject Screen_RuneCards;

    [Space]
    public Transform Root_Slots;
    public Transform Root_Cards;

    [Space]
    public GameObject Button_Next;
    public GameObject Button_Previous;
    public GameObject Button_OpenUpgradeScreen;

    /// <summary>
    /// Root_Cards needs at least AllCards.Count children, because pagination activates Root_Cards
    /// child i for each AllCards index i.
    /// </summary>
    public List<GameObject> AvailableCards = new List<GameObject>();
    public List<GameObject> AllCards = new List<GameObject>();

    List<StoredUIObject> CachedStoredObjects = new List<StoredUIObject>();

    [Header("Debug")]
    public int SlotSelectedIndex;
    public int CurrentPageIndex;

    /// <summary>
    /// Cards per page; pagination and the page count both divide by it.
    /// </summary>
    public readonly int MaxCardsPerPage = 6;

    void Start()
    {
        // The fader snapshot is taken in Start, so Show must not run before Start has.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
    }

    public void Show_SlotScreen(bool withRefresh)
    {
    }

    /// <summary>
    /// A fixed 2 slots, so Root_Slots needs at least two children.
    /// </summary>
    public static int AvailableSlotsCount
    {
        get
        {
            return 2;
        }
    }
    /// <summary>
    /// Empties and hides every slot, then shows only the first AvailableSlotsCount. With 3
    /// children, child 2 stays hidden.
    /// </summary>
    public void Refresh_Slots()
    {
        for (int i = 0; i < Root_Slots.childCount; i++)
        {
            var c = Root_Slots.GetChild(i).GetComponent<UICardContainer>();
            c.Card.gameObject.SetActive(false);
            c.StoredCardId = AssetId.Nill;

            Root_Slots.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < AvailableSlotsCount; i++)
        {
            Root_Slots.GetChild(i).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A linear search that compares the numeric Id of each card's GlobalAssetId. It returns the
    /// first match, or null if none matches.
    /// </summary>
    BasePower FindPowerInfo(AssetId cardId)
    {
        foreach (var card in AllCards)
        {
            if (card.GetComponent<GlobalAssetId>().Id.Id == cardId.Id)
            {
                return card.GetComponent<BasePower>();
            }
        }

        return null;
    }

    public void RemoveRuneCardFromSlotByIndex(int containerIndex)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        // containerIndex is a child index of Root_Slots. The slot is emptied by hiding its card
        // and setting its id back to AssetId.Nill.
        UICardContainer c = Root_Slots.GetChild(containerIndex).GetComponent<UICardContainer>();
        c.Card.gameObject.SetActive(false);
        c.StoredCardId = AssetId.Nill;
    }
    void AddRuneCardToSelectedSlotIndex(AssetId runeId)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        // Writes into the slot chosen in the most recent Show_RuneCardsScreen.
        Transform container = Root_Slots.GetChild(SlotSelectedIndex);
        UICardContainer c = container.GetComponent<UICardContainer>();
        c.StoredCardId = runeId;
        c.Card.gameObject.SetActive(true);

        BasePower powerInfo = FindPowerInfo(runeId);
        c.Card.SetupPowerCard(powerInfo);
    }

    int MaxNumberOfPages
    {
        get
        {
            // Rounds up, so a partial last page still counts. For 13 cards, 13/6 = 2.17, which
            // gives 3 pages.
            return Mathf.CeilToInt((float)AllCards.Count / (float)MaxCardsPerPage);
        }
    }
    public void Show_RuneCardsScreen(int slotIndex)
    {
        // Stores the slot before the grid opens, so a later pick lands in it.
        SlotSelectedIndex = slotIndex;
        Screen_RuneCards.SetActive(true);
        Screen_Slots.SetActive(false);

        Refresh_Cards();
    }

    public void Refresh_Cards()
    {
        ActivateCardsBasedOnPageIndex();
    }

    bool IsThisRuneActive(AssetId runeId)
    {
        // Returns false as written, so InteractWithRuneByIndex never takes its error-sound branch.
        return false;
    }

    public void InteractWithRuneByIndex(int index)
    {
        // index is an absolute child index of Root_Cards, not a position within the current page.
        AssetId id = Root_Cards.GetChild(index).GetComponent<UICardContainer>().StoredCardId;

        if (IsThisRuneActive(id))
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            return;
        }

        AddRuneCardToSelectedSlotIndex(id);
        Show_SlotScreen(false);   
    }

    void ActivateCardsBasedOnPageIndex()
    {
        // Make all cards invisible first
        for (int i = 0; i < Root_Cards.childCount; i++)
        {
            Root_Cards.GetChild(i).gameObject.SetActive(false);
        }

        // Calculate the start and end index, based on page number
        int start = CurrentPageIndex * MaxCardsPerPage;      
        // end is clamped to the last card. On page 2 of 13 cards: start = 12 and end = min(12+6-1,
        // 12) = 12, so only one card shows.
        int end = Mathf.Min(start + MaxCardsPerPage - 1, AllCards.Count - 1);

        // Activate cards in this page
        for (int i = start; i <= end; i++)
        {
            Root_Cards.GetChild(i).gameObject.SetActive(true);
        }

        // Button 'Previous':
        if (CurrentPageIndex == 0)
        {
            // The first page has no Previous button.
            Button_Previous.gameObject.SetActive(false);
        }
        else
        {
            Button_Previous.gameObject.SetActive(true);
        }

        // Button 'Next':
        if (MaxNumberOfPages <= 1)
        {
            // Next is hidden when everything fits on one page, and on the last page. With 3 pages
            // it shows on pages 0 and 1 only.
            Button_Next.gameObject.SetActive(false);
        }
        else
        {
            if (CurrentPageIndex == MaxNumberOfPages - 1)
            {
                Button_Next.gameObject.SetActive(false);
            }
            else
            {
                Button_Next.gameObject.SetActive(true);
            }
        }
    }

    public void NextPage()
    {
        CurrentPageIndex++;
        if (CurrentPageIndex >= MaxNumberOfPages)
        {
            // Clamped, so pressing Next on the last page redraws that same page.
            CurrentPageIndex = MaxNumberOfPages - 1;
        }

        ActivateCardsBasedOnPageIndex();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
    }
    public void PreviousPage()
    {
        CurrentPageIndex--;
        if (CurrentPageIndex < 0)
        {
            // Clamped, so pressing Previous on page 0 stays on page 0.
            CurrentPageIndex = 0;
        }

        ActivateCardsBasedOnPageIndex();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
    }

    public bool IsVisibleAndInteractive()
    {
        return (Root.activeSelf) && (!Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade());
    }
    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    [Button]
    public void Show(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }		

        Root.gameObject.SetActive(true);
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);

        Show_SlotScreen(true);

        // The blur and the camera-space canvas last until Hide turns both back.
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);

        CanvasManager.SetToCameraSpace();
    }

    [Button]
    public void Hide(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        Root.GetComponent<UIScreenFader>().FadeOut(true);

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        CanvasManager.SetToOverlaySpace();

        // Flags the profile after each visit, so slot changes made on this screen are marked for
        // persisting.
        PlayerProfile.Instance.MarkAsChanged();
    }

    /// <summary>
    /// The methods marked [Button] can be run from the inspector through NaughtyAttributes.
    /// </summary>
    [Button]
    void Debug_SaveNow()
    {
        PlayerProfile.Instance.MarkAsChanged();
    }
    [Button]
    private void Debug_GetTreasureCard_Coin()
    {
        PlayerProfile.Instance.ActiveProfile.TreasureCards.Add(new AssetId(133873257925959224));
    }

    [Button]
    void Debug_GetTreasureCard_XP()
    {
        PlayerProfile.Instance.ActiveProfile.TreasureCards.Add(new AssetId(133873257925856747));
    }

    [Button]
    void Debug_TreasureCards()
    {
        // Logs the prefab name for each owned treasure card, once per owned copy, by matching its
        // id against the PrefabLibrary list.
        foreach (var item in PlayerProfile.Instance.ActiveProfile.TreasureCards)
        {
            foreach (GameObject res in SingletonMonoBehaviour<PrefabLibrary>.Instance.TreasureCards)
            {
                if (res.GetComponent<GlobalAssetId>().Id.Id == item.Id)
                {
                    Debug.Log(res.name);
                }
            }
        }
    }
}
