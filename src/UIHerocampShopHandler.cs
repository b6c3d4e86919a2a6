/*
 * Runs a hero-camp shop panel where the player assigns equipment, potions, runes or hero cards
 * (per CardsToLookFor) to a selected hero's slots, and pays coins to unlock new ones. Show loads
 * the last selected hero's profile data, rebuilds the card list and opens the hero screen of
 * slots; a slot or the view button leads to the card screen. InteractWithCardByIndex then unlocks,
 * equips or rejects a card, writing straight into lists held by the active PlayerProfile.
 * SelectedHeroProfileData, CachedAllCards and SlotIndex are shared state that hero changes and
 * screen switches refresh.
 */
using Assets.SimpleLocalization;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIHerocampShopHandler : MonoBehaviour
{
    public GameObject Root;
    public Transform Root_Slots;
    public Transform Root_Cards;
    [Space]
    public GameObject Screen_Hero;
    public GameObject Screen_Cards;
    [Space]
    public GameObject Button_ReturnToHeroScreen;
    public GameObject Button_ShowCardsScreen;
    [Space]
    public GameObject Tip_ChooseCards;
    public UIPageController PageController;
    public UIHeroPickController PickHeroController;
    public TMP_Text GamepadButtonHelper;

    [Header("Settings")]
    public ShopItemType CardsToLookFor;

    [Header("Debug")]
    public List<GameObject> CachedAllCards = new List<GameObject>();
    /// <summary>
    /// This is the slot under Root_Slots that AddAssetToSlotAndShow fills. It is set by
    /// Show_CardsScreen or, when every slot is full, by CheckEmptySlotsAndAddAsset.
    /// </summary>
    public int SlotIndex;
    public int CardIndex;
    /// <summary>
    /// Show sets this and Refresh_Cards clears it at its end, so locked cards animate their lock
    /// only on the first card refresh after opening.
    /// </summary>
    public bool AnimateCardLockOnce;
    /// <summary>
    /// This is true while the card screen was opened only to browse: unlocked cards can't be
    /// equipped then, though locked ones can still be bought.
    /// </summary>
    public bool CardScreenIsInViewMode;
    /// <summary>
    /// Sibling index of the hero icon that Show reselects when the panel opens again.
    /// </summary>
    public int LastSelectedHeroIndex;
    public PlayerProfile.UnlockedCharacterData SelectedHeroProfileData;
    /// <summary>
    /// Snapshot of Root's objects taken in Start and handed to PrepareToFadeIn each time Show runs.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    public List<GameObject> AllCards
    {
        get
        {
            // An empty cache counts as not built, so a type with no cards regenerates on every
            // access.
            if (CachedAllCards.Count == 0)
            {
                CachedAllCards = GenerateAllCardsList();
            }
            return CachedAllCards;
        }
    }

    private List<GameObject> GenerateAllCardsList()
    {
        List<GameObject> result = new();
        // The HeroCard case depends on PickHeroController.CurrentSelectedHero, so it must run
        // after a hero is selected; Show and ChangeSelectedHeroByIndex rebuild the cache directly
        // for this reason.
        switch (CardsToLookFor)
        {
            case ShopItemType.Equipment:
                result.AddRange(PrefabLibrary.Instance.Equipment);
                break;
            case ShopItemType.Potion:
                result.AddRange(PrefabLibrary.Instance.Potions);
                break;
            case ShopItemType.Rune:
                result.AddRange(PrefabLibrary.Instance.Runes);
                break;
            case ShopItemType.HeroCard:
                CreatureClothes characterPrefab = PrefabLibrary.Instance.FindCharacter(PickHeroController.CurrentSelectedHero).GetComponent<CreatureClothes>();
                foreach (BasePower heroCard in UIHeroScreen.Instance.GetHeroStartingCardsData(characterPrefab).Item2)
                {
                    result.Add(heroCard.gameObject);
                }
                break;
        }
        return result;
    }

    public List<GameObject> UnlockedCards
    {
        get
        {
            // This list is built fresh on each access from the active profile, so unlocks made by
            // UnlockAssetAndPay show up on the next read.
            List<GameObject> result = new List<GameObject>();
            switch (CardsToLookFor)
            {
                case ShopItemType.Equipment:
                    for (int i = 0; i < PlayerProfile.Instance.ActiveProfile.UnlockedEquipments.Count; i++)
                    {
                        result.Add(PrefabLibrary.Instance.FindEquipment(PlayerProfile.Instance.ActiveProfile.UnlockedEquipments[i]));
                    }
                    break;
                case ShopItemType.Potion:
                    for (int i = 0; i < PlayerProfile.Instance.ActiveProfile.UnlockedPotions.Count; i++)
                    {
                        result.Add(PrefabLibrary.Instance.FindPotion(PlayerProfile.Instance.ActiveProfile.UnlockedPotions[i]));
                    }
                    break;
                case ShopItemType.Rune:
                    for (int i = 0; i < PlayerProfile.Instance.ActiveProfile.UnlockedRunes.Count; i++)
                    {
                        result.Add(PrefabLibrary.Instance.FindRune(PlayerProfile.Instance.ActiveProfile.UnlockedRunes[i]));
                    }
                    break;
                case ShopItemType.HeroCard:
                    CreatureClothes characterPrefab = PrefabLibrary.Instance.FindCharacter(PickHeroController.CurrentSelectedHero).GetComponent<CreatureClothes>();
                    List<BasePower> defaultHeroCards = UIHeroScreen.Instance.GetHeroStartingCardsData(characterPrefab).Item2;
                    // Only unlocked ids that match one of the hero's starting cards by Id.Id are
                    // kept, in the order of the unlocked list; an id with no match is dropped.
                    List<AssetId> allUnlockedCards = SelectedHeroProfileData.UnlockedHeroCards;
                    for (int i = 0; i < allUnlockedCards.Count; i++)
                    {
                        var hero_card = allUnlockedCards[i];
                        foreach (var card in defaultHeroCards)
                        {
                            if (card.GetComponent<GlobalAssetId>().Id.Id == hero_card.Id)
                            {
                                result.Add(card.gameObject);
                                break;
                            }
                        }
                    }
                    break;
            }
            return result;
        }
    }

    void Start()
    {
        PageController.MaxCardsPerPage = 5;
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
    }

    public void Show()
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        AnimateCardLockOnce = true;
        Root.gameObject.SetActive(true);
        PickHeroController.InitializeHeroIcons();
        // Order matters here. The hero must be selected before its profile data is looked up, the
        // card list needs the selected hero for hero cards, and Show_HeroScreen reads
        // SelectedHeroProfileData to fill the slots.
        PickHeroController.SelectHeroBySiblingIndex(LastSelectedHeroIndex, false);
        SelectedHeroProfileData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(PickHeroController.CurrentSelectedHero);
        CachedAllCards = GenerateAllCardsList();
        Show_HeroScreen();
        PickHeroController.AnimateIcons();
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        CanvasManager.SetToCameraSpace();
    }

    public void Show_PreviousScreen()
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        // Acts as a back button: from the hero screen it closes the panel, and from the card
        // screen it returns to the hero screen.
        if (Screen_Hero.activeSelf)
        {
            Hide();
        }
        else
        {
            Show_HeroScreen();
        }
    }

    public void Hide()
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        Root.GetComponent<UIScreenFader>().FadeOut(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        CanvasManager.SetToOverlaySpace();
        // Slot edits were written directly into the profile's lists while the panel was open, so
        // the profile is flagged as changed on close.
        PlayerProfile.Instance.MarkAsChanged();

        // In a lobby, the multiplayer character display is refreshed after these edits.
        if (SteamLobby.Instance.IsInLobby())
            UISteamLobby.Instance.UpdateMultiplayerCharacters();
    }

    public void RemoveCardFromSlotByIndex(int containerIndex)
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        UICardContainer UICCard = Root_Slots.GetChild(containerIndex).GetComponent<UICardContainer>();
        AssetId ToRemove = UICCard.StoredCardId;
        List<AssetId> acquiredAssetsRef = GetHeroAssetListRef(SelectedHeroProfileData);
        // Removes the first entry equal to the slot's id from the hero's live list; a duplicate id
        // would leave its other copies in place.
        acquiredAssetsRef.Remove(ToRemove);
        UICCard.Card.gameObject.SetActive(false);
        UICCard.StoredCardId = AssetId.Nill;
        PickHeroController.CheckSlots(CardsToLookFor);
    }

    public void InteractWithCardByIndex(int index)
    {
        UICardContainer uicCard = Root_Cards.GetChild(index).GetComponent<UICardContainer>();
        AssetId assetId = uicCard.StoredCardId;
        bool assetIsUnlocked = AssetIsUnlocked(assetId);
        List<AssetId> acquiredAssetsRef = GetHeroAssetListRef(SelectedHeroProfileData);
        bool alreadyContainsAsset = acquiredAssetsRef.Contains(assetId);

        PlayerProfile.UnlockedCharacterData otherHeroData = null;
        bool assetEquippedOnOther = false;

        // Hero cards are tracked per hero in SelectedHeroProfileData, so only the other types
        // check whether the asset sits on a different hero.
        if (CardsToLookFor != ShopItemType.HeroCard)
        {
            // Determine if we should cause the asset to be removed from another hero in the process of adding it to this one...
            // if for some reason the asset is equipped on another hero...
            AssetId otherHeroId = PickHeroController.FindHeroIdWithAsset(assetId);
            // An asset found on the current hero itself doesn't count as equipped elsewhere.
            assetEquippedOnOther = otherHeroId != AssetId.Nill && otherHeroId.Id != PickHeroController.CurrentSelectedHero.Id;
            if (assetEquippedOnOther)
                otherHeroData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(otherHeroId);
        }

        bool canEquipCards = assetIsUnlocked && !CardScreenIsInViewMode;
        // The cost is 0 when the id isn't among AllCards (see FindUnlockCost).
        int assetUnlockCost = FindUnlockCost(assetId);

        // CASE: we haven't unlocked this asset, but we can pay to unlock it...
        if (!assetIsUnlocked && PlayerProfile.Instance.ActiveProfile.CollectedCoins >= assetUnlockCost)
        {
            // Coins are paid first. The unlock screen then appears after the same 0.6 s the lock
            // graphic takes to clear, and the follow-up below runs only when that screen hides.
            UnlockAssetAndPay(assetId, assetUnlockCost);
            uicCard.ToggleLockedGraphics(false, 0.6f);
            SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.ShowWithDelay(FindPowerInfo(assetId), CardsToLookFor, 0.6f);
            // In view mode the new card only refreshes the grid; otherwise it is equipped at once,
            // into SlotIndex, or replacing the last slot if every slot is full.
            if (CardScreenIsInViewMode)
            {
                SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.OnHideExecuteAndUnsubscribe.AddListener(() => { Refresh_Cards(); });
            }
            else
            {
                SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.OnHideExecuteAndUnsubscribe.AddListener(() =>
                {
                    CheckEmptySlotsAndAddAsset(assetId, acquiredAssetsRef);
                });
            }
        }
        else
        {
            // CASE: asset already unlocked & we are in a screen that allows us to pick cards...
            if (canEquipCards)
            {
                // CASE: we already have this equipment on our hero...
                if (alreadyContainsAsset)
                {
                    // Picking a card the hero already holds just returns to the hero screen
                    // without changes.
                    Show_HeroScreen();
                    return;
                }
                else
                {
                    // CASE: asset is currently equipped on other hero...
                    if (assetEquippedOnOther)
                    {
                        // The asset is taken off the other hero before it is added here, so this
                        // path leaves it on only one of the two heroes.
                        GetHeroAssetListRef(otherHeroData).Remove(assetId);
                        CheckEmptySlotsAndAddAsset(assetId, acquiredAssetsRef);
                    }
                    // CASE: asset is currently unequipped...
                    else
                    {
                        CheckEmptySlotsAndAddAsset(assetId, acquiredAssetsRef);
                    }
                }
            }
            else
            {
                // This branch is reached for locked cards the player can't afford and for any
                // unlocked card clicked in view mode.
                AudioManager.Instance.PlaySfx(AudioFiles.Instance.UIErrorClip);
                // Cost is shaken only when the click failed for lack of coins, not when it failed
                // in view mode.
                if (!assetIsUnlocked && PlayerProfile.Instance.ActiveProfile.CollectedCoins < assetUnlockCost)
                {
                    uicCard.AnimateCostOnce();
                }
            }
        }
    }

    private void CheckEmptySlotsAndAddAsset(AssetId assetId, List<AssetId> acquiredAssetsRef)
    {
        // Item1 is the total slot count, bonus slots included. Example: with 3 slots and 3 assets
        // held, SlotIndex becomes 2, the last asset is dropped and the new one is added, so the
        // newest pick replaces the last slot. With room left, the SlotIndex chosen in
        // Show_CardsScreen is used.
        if (acquiredAssetsRef.Count < GetAvailableSlotCount(SelectedHeroProfileData).Item1)
        {
            AddAssetToSlotAndShow(assetId);
        }
        else
        {
            SlotIndex = acquiredAssetsRef.Count - 1;
            acquiredAssetsRef.RemoveAt(SlotIndex);
            AddAssetToSlotAndShow(assetId);
        }
    }

    public void Show_HeroScreen()
    {
        // Clearing the flag here is what lets Show_CardsScreen, which doesn't touch it, open in
        // equip mode.
        CardScreenIsInViewMode = false;
        Screen_Hero.SetActive(true);
        Screen_Cards.SetActive(false);
        PageController.ToggleButtons(false);
        Button_ReturnToHeroScreen.SetActive(false);
        // The return and cards-screen buttons are shown only outside gamepad and video builds.
        if (!GameBoot.Instance.IsGamepadVersion() && !GameBoot.Instance.IsVideoBuild)
            Button_ShowCardsScreen.SetActive(true);
        Refresh_Slots();
        PickHeroController.CheckSlots(CardsToLookFor);
    }

    public void Show_CardsScreenInViewMode()
    {
        CardScreenIsInViewMode = true;
        Screen_Cards.SetActive(true);
        Screen_Hero.SetActive(false);
        Tip_ChooseCards.SetActive(false);

        if (!GameBoot.Instance.IsGamepadVersion() && !GameBoot.Instance.IsVideoBuild)
            Button_ReturnToHeroScreen.SetActive(true);

        Button_ShowCardsScreen.SetActive(false);
        Refresh_Cards();
        AnimateScreen(Screen_Cards.transform, 1.1f, 1f);
    }

    public void Show_CardsScreen(int slotIndex)
    {
        // Remembers which slot was clicked; AddAssetToSlotAndShow fills that slot when a card is
        // picked.
        SlotIndex = slotIndex;
        Screen_Cards.SetActive(true);
        Screen_Hero.SetActive(false);
        Tip_ChooseCards.SetActive(true);

        if (!GameBoot.Instance.IsGamepadVersion() && !GameBoot.Instance.IsVideoBuild)
            Button_ReturnToHeroScreen.SetActive(true);

        Button_ShowCardsScreen.SetActive(false);
        Refresh_Cards();
        AnimateScreen(Screen_Cards.transform, 1.1f, 1f);
    }

    public void ChangeSelectedHeroByIndex(int indexOfNewHero)
    {
        LastSelectedHeroIndex = indexOfNewHero;
        PickHeroController.SelectHeroBySiblingIndex(indexOfNewHero, true);
        SelectedHeroProfileData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(PickHeroController.CurrentSelectedHero);
        CachedAllCards = GenerateAllCardsList();
        Refresh_Slots();
    }

    /* returns: max slots (including default), filled slots, slot capacity */
    public (int, int, int) GetAvailableSlotCount(PlayerProfile.UnlockedCharacterData heroData)
    {
        // The middle value counts bonus slots rather than used ones. It gets one for a matching
        // rune id (Equipment and Potion), plus one per matching equipment id (Potion only).
        // Example: for Potion, with two matching equipment entries, the rune and PotionSlots 2, it
        // returns (5, 3, 2).
        HeroAttributes attributes = PrefabLibrary.Instance.FindCharacter(heroData.Asset_Id).GetComponent<HeroAttributes>();
        int filledSlots = 0;
        int slotCapacity = 0;

        switch (CardsToLookFor)
        {
            case ShopItemType.Equipment:
                foreach (var item in heroData.Runes) // increase available equipment slot overall if magnet rune is present
                {
                    if (item.Id == 133964440059070547L)
                    {
                        filledSlots++;
                        // The break caps the rune bonus at one, even if the id appears more than
                        // once.
                        break;
                    }
                }
                slotCapacity = attributes.EquipmentSlots;
                break;
            case ShopItemType.Potion:
                foreach (var item in heroData.Equipment) // increase available potion slots for each glass ring present
                {
                    if (item.Id == 133881601753891665L)
                    {
                        // There is no break here, so each matching equipment entry adds its own
                        // slot.
                        filledSlots++;
                    }
                }
                foreach (var item in heroData.Runes) // also increase available potion slot by one if magnet rune is present
                {
                    if (item.Id == 133964440059070547L)
                    {
                        filledSlots++;
                        break;
                    }
                }
                slotCapacity = attributes.PotionSlots;
                break;
            case ShopItemType.Rune:
                slotCapacity = attributes.RuneSlots;
                break;
            case ShopItemType.HeroCard:
                slotCapacity = attributes.HeroCardSlots;
                break;
        }
        return (slotCapacity + filledSlots, filledSlots, slotCapacity);
    }

    private void Refresh_Cards()
    {
        List<GameObject> unlockedCards = UnlockedCards;
        List<GameObject> allCards = AllCards;
        // For non-hero types the list is regrouped in three parts. Cards held by some hero come
        // first (per FindHeroIdWithAsset, which can be the current hero), then unlocked free
        // cards, then locked ones.
        if (CardsToLookFor != ShopItemType.HeroCard) // special behavior for non-hero cards
        {
            List<GameObject> cardsCurrentlyInAnotherHero = new();
            List<GameObject> unlockedUnequippedCards = new();
            List<GameObject> lockedCards = new();

            foreach (var card in allCards)
            {
                if (unlockedCards.Contains(card))
                {
                    if (PickHeroController.FindHeroIdWithAsset(card.GetComponent<GlobalAssetId>().Id) == AssetId.Nill)
                        unlockedUnequippedCards.Add(card);
                    else
                        cardsCurrentlyInAnotherHero.Add(card);
                }
                else
                {
                    lockedCards.Add(card);
                }
            }

            // Reordering happens in the cached list itself, so the AllCards[i] read in
            // SetupLockedCard sees the same order as the containers.
            allCards.Clear();
            allCards.AddRange(cardsCurrentlyInAnotherHero);
            allCards.AddRange(unlockedUnequippedCards);
            allCards.AddRange(lockedCards);
        }

        for (int i = 0; i < allCards.Count; i++)
        {
            var assetId = allCards[i].GetComponent<GlobalAssetId>().Id;
            // Root_Cards must hold at least as many containers as there are cards, because
            // container i is bound to card i.
            UICardContainer card_container = Root_Cards.GetChild(i).GetComponent<UICardContainer>();
            card_container.StoredCardId = assetId;
            card_container.Card.SetupPowerCard(allCards[i].GetComponent<BasePower>());

            if (unlockedCards.Contains(allCards[i]))
            {
                SetupUnlockedCard(assetId, card_container);
            }
            else
            {
                SetupLockedCard(i, card_container);
            }
        }
        AnimateCardLockOnce = false;
        PageController.PrepareAndShow(Root_Cards, allCards.Count);
    }

    private void Refresh_Slots()
    {
        // Every slot is cleared and hidden first, so a hero with fewer slots or assets than the
        // previous one leaves nothing stale behind.
        for (int i = 0; i < Root_Slots.childCount; i++)
        {
            UICardContainer slot = Root_Slots.GetChild(i).GetComponent<UICardContainer>();
            slot.Card.gameObject.SetActive(false);
            slot.StoredCardId = AssetId.Nill;
            Root_Slots.GetChild(i).gameObject.SetActive(false);
        }

        var (MaxAvailableCards, _, BaseSlotCount) = GetAvailableSlotCount(SelectedHeroProfileData);

        for (int i = 0; i < MaxAvailableCards; i++)
        {
            UICardContainer slot = Root_Slots.GetChild(i).GetComponent<UICardContainer>();
            // Base slots stay white; bonus slots from the rune or equipment bonuses get a cyan
            // tint.
            if (i < BaseSlotCount)
            {
                slot.SetColorToSlot(Color.white);
            }
            else
            {
                slot.SetColorToSlot(new Color(0.4f, 1f, 1f, 1f));
            }
            Root_Slots.GetChild(i).gameObject.SetActive(true);
        }

        var heroAssetListRef = GetHeroAssetListRef(SelectedHeroProfileData);
        // Assets fill slots in list order from slot 0, so Root_Slots needs a child for every
        // listed asset.
        for (int i = 0; i < heroAssetListRef.Count; i++)
        {
            UICardContainer slot = Root_Slots.GetChild(i).GetComponent<UICardContainer>();
            slot.StoredCardId = heroAssetListRef[i];
            slot.Card.gameObject.SetActive(true);
            BasePower card_to_fill = FindPowerInfo(heroAssetListRef[i]);
            slot.Card.SetupPowerCard(card_to_fill);
            slot.Card.GlowBackground.SetActive(false);
        }

        AnimateScreen(Root_Slots, 1.6f, 1.5f);
    }

    private void SetupLockedCard(int i, UICardContainer cardContainer)
    {
        if (AnimateCardLockOnce)
        {
            cardContainer.ToggleLockedGraphics(true, 0.6f);
        }
        else
        {
            cardContainer.ToggleLockedGraphics(true, 0);
        }
        // Index i must match the current order of AllCards, which Refresh_Cards has just
        // regrouped.
        cardContainer.CostToUnlock = AllCards[i].GetComponent<BasePower>().UnlockCost;

        if (cardContainer.Card.StatusIcon)
        {
            cardContainer.Card.StatusIcon.gameObject.SetActive(false);
        }

        // Affordable locked cards show no glow; unaffordable ones get the negative glow.
        if (cardContainer.CostToUnlock <= PlayerProfile.Instance.ActiveProfile.CollectedCoins)
        {
            cardContainer.Card.GlowBackground.SetActive(false);
        }
        else
        {
            cardContainer.Card.SetNegativeGlow();
        }
        cardContainer.UpdateIsEquipped(false);
        cardContainer.UpdateEquippedByHeroIcon(AssetId.Nill);
    }

    private void SetupUnlockedCard(AssetId assetId, UICardContainer cardContainer)
    {
        cardContainer.ToggleLockedGraphics(false, 0);

        // Hero cards show an equipped mark for the selected hero. Other types instead show which
        // hero holds the asset, or none.
        if (CardsToLookFor == ShopItemType.HeroCard)
        {
            if (PickHeroController.SelectedHeroHasThis_HeroCard(assetId))
                cardContainer.UpdateIsEquipped(true);
            else
                cardContainer.UpdateIsEquipped(false);
        }
        else
        {
            AssetId heroId = PickHeroController.FindHeroIdWithAsset(assetId);
            if (heroId == AssetId.Nill)
                cardContainer.UpdateEquippedByHeroIcon(AssetId.Nill);
            else
                cardContainer.UpdateEquippedByHeroIcon(heroId);
        }

        cardContainer.Card.GlowBackground.SetActive(false);
    }

    private List<AssetId> GetHeroAssetListRef(PlayerProfile.UnlockedCharacterData heroData)
    {
        // This returns the hero's own list, not a copy, so adding or removing through it edits the
        // profile directly. An unmatched type gets a fresh empty list, and edits to it go nowhere.
        switch (CardsToLookFor)
        {
            case ShopItemType.Equipment:
                return heroData.Equipment;
            case ShopItemType.Potion:
                return heroData.Potions;
            case ShopItemType.Rune:
                return heroData.Runes;
            case ShopItemType.HeroCard:
                return heroData.HeroCards;
        }
        return new List<AssetId>();
    }

    private BasePower FindPowerInfo(AssetId cardId)
    {
        // Matches on Id.Id, and returns null when the id isn't among AllCards for the current type
        // and hero.
        foreach (var card in AllCards)
        {
            if (card.GetComponent<GlobalAssetId>().Id.Id == cardId.Id)
            {
                return card.GetComponent<BasePower>();
            }
        }
        return null;
    }

    private void AddAssetToSlotAndShow(AssetId assetId)
    {
        AudioManager.Instance.PlaySfx(AudioFiles.Instance.UISelectAcceptClip);
        GetHeroAssetListRef(SelectedHeroProfileData).Add(assetId);
        UICardContainer slot = Root_Slots.GetChild(SlotIndex).GetComponent<UICardContainer>();
        slot.StoredCardId = assetId;
        slot.Card.gameObject.SetActive(true);
        slot.Card.SetupPowerCard(FindPowerInfo(assetId));
        // Show_HeroScreen rebuilds every slot from the hero's list, and the move animation then
        // plays on slot SlotIndex.
        Show_HeroScreen();
        Root_Slots.GetChild(SlotIndex).GetComponent<UICardContainer>().AnimateCardMovingToSlot();
    }

    private void UnlockAssetAndPay(AssetId assetId, int cost)
    {
        switch (CardsToLookFor)
        {
            // Each Contains check keeps the unlock list free of duplicates; the coins below are
            // deducted in every case.
            case ShopItemType.Equipment:
                if (!PlayerProfile.Instance.ActiveProfile.UnlockedEquipments.Contains(assetId))
                {
                    PlayerProfile.Instance.ActiveProfile.UnlockedEquipments.Add(assetId);
                }
                break;
            case ShopItemType.Potion:
                if (!PlayerProfile.Instance.ActiveProfile.UnlockedPotions.Contains(assetId))
                {
                    PlayerProfile.Instance.ActiveProfile.UnlockedPotions.Add(assetId);
                }
                break;
            case ShopItemType.Rune:
                if (!PlayerProfile.Instance.ActiveProfile.UnlockedRunes.Contains(assetId))
                {
                    PlayerProfile.Instance.ActiveProfile.UnlockedRunes.Add(assetId);
                }
                break;
            case ShopItemType.HeroCard:
                var list = SelectedHeroProfileData.UnlockedHeroCards;
                if (!list.Contains(assetId))
                {
                    list.Add(assetId);
                }
                break;
        }
        // Coins are taken from both the profile and the in-game pouch.
        PlayerProfile.Instance.ModifyCollectedCoins(-cost);
        Pouch.Instance.RemoveCoins(cost);
    }

    private int FindUnlockCost(AssetId id)
    {
        foreach (var item in AllCards)
        {
            if (item.GetComponent<GlobalAssetId>().Id.Id == id.Id)
                return item.GetComponent<BasePower>().UnlockCost;
        }
        // Returns 0 when the id isn't among AllCards.
        return 0;
    }

    private bool AssetIsUnlocked(AssetId idtoCheck)
    {
        bool found = false;
        // Reading UnlockedCards rebuilds it, so the check reflects the profile as it is now.
        var list = UnlockedCards;
        foreach (var item in list)
        {
            if (item.GetComponent<GlobalAssetId>().Id.Id == idtoCheck.Id)
            {
                found = true;
                break;
            }
        }
        return found;
    }

    private void AnimateScreen(Transform root, float from, float to)
    {
        // The tween id is this handler's instance id, so a new animation kills the previous one,
        // even when that one targets a different root.
        int id = GetInstanceID();
        if (DOTween.IsTweening(id))
        {
            DOTween.Kill(id);
        }
        // Scales from `from` to `to` over 0.2 s with a circular ease-out.
        root.DOScale(to, 0.2f)
            .From(from)
            .SetId(id)
            .SetEase(Ease.OutCirc);
    }
}
