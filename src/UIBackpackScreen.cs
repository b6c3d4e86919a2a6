/*
 * Shows the player's treasure cards as a paged grid inside a backpack screen that fades in over a
 * blur. Start records the initial state of the screen's objects, and Show reuses that state when
 * preparing the fade-in. Show fills one child of Root_TreasureCards per card, then
 * ActivateCardsBasedOnPageIndex displays the current page of six. NextPage and PreviousPage move
 * between pages. Hide fades the screen out, hides the pouch and switches the blur and canvas back.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using NaughtyAttributes;

public class UIBackpackScreen : MonoBehaviour
{
    public GameObject Root;

    [Space]
    public GameObject Screen_TreasureCards;

    [Space]
    public Transform Root_TreasureCards;

    [Space]
    public GameObject Button_ShowBackpack;
    public GameObject EmptyText;
    public GameObject Button_Next;
    public GameObject Button_Previous;

    [Header("Debug")]
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();
    public int CurrentPageIndex = 0;
    public readonly int MaxCardsPerPage = 6;

    // Start is called before the first frame update
    void Start()
    {
        // Must run before the first Show, since PrepareToFadeIn restores objects from this cached
        // state.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
    }

    // Update is called once per frame
    void Update()
    {
        //I can only access the backpack from the herocamp.

        if (SingletonMonoBehaviour<Creator>.Instance)
        {
            // The backpack button is hidden whenever a Creator instance exists.
            Button_ShowBackpack.SetActive(false);
        }
        else
        {
            Button_ShowBackpack.SetActive(true);
        }
    }

    int MaxNumberOfPages
    {
        get
        {
            // Page count rounded up: 13 cards give ceil(13/6) = 3 pages, and no cards give 0.
            return Mathf.CeilToInt((float)SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TreasureCards.Count / (float)MaxCardsPerPage);
        }
    }

    void ActivateCardsBasedOnPageIndex()
    {
        //Hide all cards first.
        for (int i = 0; i < Root_TreasureCards.childCount; i++)
        {
            Root_TreasureCards.GetChild(i).gameObject.SetActive(false);
        }

        int firstCard = CurrentPageIndex * MaxCardsPerPage;
        // The last index is capped at the final card, so page 2 with 13 cards gives first 12 and
        // last min(17, 12) = 12, a single card. Card indexes map directly to child indexes, so
        // Root_TreasureCards must have at least as many children as the profile has cards.
        int lastCard = Mathf.Min(firstCard + MaxCardsPerPage - 1, SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TreasureCards.Count - 1);

        for (int i = firstCard; i <= lastCard; i++)
        {
            Root_TreasureCards.GetChild(i).gameObject.SetActive(true);
        }

        Button_Previous.gameObject.SetActive(CurrentPageIndex != 0);
        Button_Next.gameObject.SetActive(MaxNumberOfPages > 1 && !(CurrentPageIndex == MaxNumberOfPages - 1)); //Show next button in cases when we have more than a page and we aren't on the last one.
    }

    public void NextPage()
    {
        CurrentPageIndex++;
        // Clamped to the last page, so pressing next on the final page redraws the same page.
        if (CurrentPageIndex >= MaxNumberOfPages)
        {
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
            CurrentPageIndex = 0;
        }

        ActivateCardsBasedOnPageIndex();
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
    }

    void Show_TreasureCards()
    {
        EmptyText.SetActive(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TreasureCards.Count == 0);

        for (int i = 0; i < SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TreasureCards.Count; i++)
        {
            var iter = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TreasureCards[i];

            // Each stored card entry is resolved to its prefab through PrefabLibrary, and that
            // prefab's TreasureCard is handed to the UICard on the child with the same index.
            var prefab = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindTreasure(iter);
            TreasureCard cardData = prefab.GetComponent<TreasureCard>();

            Root_TreasureCards.GetChild(i).GetComponent<UICard>().SetupTreasureCard(cardData);
        }

        ActivateCardsBasedOnPageIndex();
    }

    public bool IsVisibleAndInteractive()
    {
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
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

        // The root is activated before the cards are filled and the fader is prepared.
        // CurrentPageIndex is not reset, so the screen reopens on the page last viewed.
        Root.gameObject.SetActive(true);
        Show_TreasureCards();

        SingletonMonoBehaviour<Pouch>.Instance.Show();

        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);

        // Hide turns the blur off again and moves the canvas back to overlay space.
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);

        CanvasManager.SetToCameraSpace();
    }

    [Button]
    public void Hide(bool withSound = true)
    {
        if(withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        SingletonMonoBehaviour<Pouch>.Instance.Hide();

        Root.GetComponent<UIScreenFader>().FadeOut(true);

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);

        CanvasManager.SetToOverlaySpace();
    }
}
