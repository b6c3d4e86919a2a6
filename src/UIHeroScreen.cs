/*
 * Runs the hero screen: a portrait, the name, a description and stats for one selected hero, plus
 * tab pages of that hero's cards, potions, equipment and runes. Show stores the hero, fades the
 * root in and opens the description tab. It also blurs the scene, switches the canvas to camera
 * space and hides the first visible Herocamp shop; Hide undoes these steps and brings that shop
 * back. Each frame, Update slides a selector toward the active tab's button, and LateUpdate keeps
 * the rename button at the end of the name text. While a HeroCamp instance exists, equipment
 * bonuses and owned cards come from the active player profile; otherwise cards come from the
 * hero's live Creature.
 */
using System;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using static Equipment;
using KawaseBlur;
using NaughtyAttributes;
using Spine.Unity;
using TMPro;
using Steamworks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class UIHeroScreen : SingletonMonoBehaviour<UIHeroScreen>
{
    /// <summary>
    /// Added to the local point inside TextAreaInputField that LateUpdate computes, so the rename
    /// button sits just past the last character of the name.
    /// </summary>
    public Vector2 ButtonInputFieldOffset = new Vector2(50, 50);
    /// <summary>
    /// SetupUICharacterSpine divides this by the portrait's fitted height to get its scale, so a
    /// portrait 600 units tall would get 1.5 before the cap below is applied.
    /// </summary>
    public float MaxHeightAllowedForCharacterUISpine = 900;
    /// <summary>
    /// Upper limit on that scale. With 600 units the 1.5 becomes 1.25, but a portrait 1000 units
    /// tall still scales down to 0.9 because only growth is capped.
    /// </summary>
    public float MaxScaleUpRatioAllowed = 1.25f;

    /// <summary>
    /// Filled from Root's current object states in Start and handed to
    /// UIScreenFader.PrepareToFadeIn on every Show.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    /// <summary>
    /// IsVisible only checks whether this object is active, and LateUpdate and
    /// UpdateNameAndDescription do nothing while it is inactive.
    /// </summary>
    public GameObject Root;

    [Space]
    public GameObject Screen_Description;
    public GameObject Screen_Cards;
    public GameObject Screen_Help;

    [Space]
    public Transform Root_Skills;
    /// <summary>
    /// Pool of card slots. Each slot has one child per DisplayCardType, in enum order, and
    /// Refresh_Cards uses at most one slot per card shown.
    /// </summary>
    public Transform Root_Cards;
    /// <summary>
    /// Children 0 to 4 are the tab buttons, in this order: description, then hero, potion,
    /// equipment and rune cards. Update moves ButtonSelector onto their positions.
    /// </summary>
    public Transform Root_Buttons;

    [Space]
    public TMP_InputField Name;
    public RectTransform ButtonInputField;
    public RectTransform TextAreaInputField;
    public LocalizeTextTMP Description;
    public SkeletonGraphic HeroSpineUI;
    public GameObject NoPotionsText;
    public GameObject NoEquipmentText;
    public GameObject NoRunesText;
    public RectTransform ButtonSelector;
    /// <summary>
    /// A stat value is drawn in this color when it equals its base value, and in SkillModifiedValue
    /// when it differs.
    /// </summary>
    public Color SkillBaseValue;
    public Color SkillModifiedValue;

    public TMP_Text GamepadButtonsHelper;
    public UIPageController PageController;

    public GameObject TutorialInstruction;
    public GameObject[] ObjectsToHideForGamepad;
    public GameObject[] ObjectsToShowForGamepad;

    [Header("Debug")]
    public DisplayCardType DisplayedCardsType;

    /// <summary>
    /// Assigned in Show. Most methods here dereference it without a check, so it must be set before
    /// any tab is shown or the language changes.
    /// </summary>
    public CreatureClothes SelectedHero;
    /// <summary>
    /// Gamepad prompt strings, rebuilt on each language change so Update can swap them each frame
    /// without lookups.
    /// </summary>
    public string CachedLocal_Help;
    public string CachedLocal_Back;

    /// <summary>
    /// The shop that Show hid, which Hide shows again. It is null when no shop was hidden.
    /// </summary>
    public UIHerocampShopHandler Herocamp_ShopHandler;


    private void Start()
    {
        // Records object states while the screen is still in its scene setup, so later fade-ins
        // start from them.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);

        // Both handlers are removed again in OnDestroy.
        LocalizationManager.OnLocalizationChanged += UpdateNameAndDescription;

        // Fills the prompts once now, because the event only fires on later language changes.
        UpdateCachedLocals();
        LocalizationManager.OnLocalizationChanged += UpdateCachedLocals;
    }

    private void Update()
    {
        // Starts at the selector's own position, so if the cards tab has an unmatched type the
        // selector stays where it is.
        Vector2 pos = ButtonSelector.anchoredPosition;
        // Turned back on every frame. The else branch hides it again while the help tab (or no
        // tab) is showing.
        Root_Buttons.parent.gameObject.SetActive(true);
        if (Screen_Description.activeSelf)
        {
            // Child 0 is the description button; children 1 to 4 follow the DisplayCardType order.
            pos = Root_Buttons.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        }
        else if (Screen_Cards.activeSelf)
        {
            switch (DisplayedCardsType)
            {
                case DisplayCardType.Hero:
                    pos = Root_Buttons.GetChild(1).GetComponent<RectTransform>().anchoredPosition;
                    break;
                case DisplayCardType.Potion:
                    pos = Root_Buttons.GetChild(2).GetComponent<RectTransform>().anchoredPosition;
                    break;
                case DisplayCardType.Equipment:
                    pos = Root_Buttons.GetChild(3).GetComponent<RectTransform>().anchoredPosition;
                    break;
                case DisplayCardType.Rune:
                    pos = Root_Buttons.GetChild(4).GetComponent<RectTransform>().anchoredPosition;
                    break;
            }
        }
        else
        {
            Root_Buttons.parent.gameObject.SetActive(false);
        }

        // Vector2.Lerp clamps its factor to 1. At 60 fps the factor is about 0.17, moving a sixth
        // of the remaining gap per frame; below 10 fps it snaps straight to the target.
        ButtonSelector.anchoredPosition = Vector2.Lerp(ButtonSelector.anchoredPosition, pos, Time.deltaTime * 10);

        // Shows the back prompt while help is open and the help prompt otherwise.
        GamepadButtonsHelper.text = Screen_Help.activeSelf ? CachedLocal_Back : CachedLocal_Help;
    }

    private void LateUpdate()
    {
        // Runs after layout, so the text mesh used below reflects this frame's text.
        if (!IsVisible())
            return;

        // Rebuilds the mesh now so textInfo matches the current text, including characters typed
        // this frame.
        Name.textComponent.ForceMeshUpdate();
        TMP_TextInfo textInfo = Name.textComponent.textInfo;
        int characterCount = textInfo.characterCount;
        // With an empty name, the button keeps its last position.
        if (characterCount == 0)
            return;

        // Takes the bottom-right corner of the last character in the text's local space and
        // converts it to world space, then to a screen point (a null camera means overlay), then
        // into TextAreaInputField's local space.
        TMP_CharacterInfo charInfo = textInfo.characterInfo[characterCount - 1];
        Vector3 localPos = Name.textComponent.transform.TransformPoint(charInfo.bottomRight);
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, localPos);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(TextAreaInputField, screenPos, null, out Vector2 canvasPos);
        ButtonInputField.anchoredPosition = canvasPos + ButtonInputFieldOffset;
    }

    protected override void OnDestroy()
    {
        LocalizationManager.OnLocalizationChanged -= UpdateNameAndDescription;
        LocalizationManager.OnLocalizationChanged -= UpdateCachedLocals;

        base.OnDestroy();
    }

    private void UpdateCachedLocals()
    {
        // Make sure battle screen is also updated
        TMP_FontAsset monsterScreenFont = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);
        // Also sets the font of UIMonsterScreen's prompt, so that instance must exist whenever
        // this runs.
        UIMonsterScreen.Instance.GamepadButtonsHelper.font = monsterScreenFont;
        GamepadButtonsHelper.font = monsterScreenFont;

        // Builds each prompt from a localization key and a gamepad button id.
        CachedLocal_Help = HeroCampGamepadInput.GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Help", GamepadButtonId.X_or_SQUARE);
        CachedLocal_Back = HeroCampGamepadInput.GetLocalWithButtons("HeroCamp.GamepadButtonHelper.Back", GamepadButtonId.B_or_CIRCLE);
    }

    public void SelectInputFieldFromButton()
    {
        // Called from the rename button; focusing the field then triggers
        // OnSelectInputFieldForName.
        Name.ActivateInputField();
    }
    
    public void OnDeselect()
    {
    }

    public void OnSelectInputFieldForName()
    {
        // The field normally shows name plus class, so selecting it swaps in the bare name, which
        // is the only part the player edits.
        Name.text = GetCurrentHeroName();
    }

    public void OnEditNameEnded(string newName)
    {
        // Clears UI selection so the field stops taking input once editing ends.
        EventSystem.current.SetSelectedGameObject(null);

        if (!string.IsNullOrEmpty(newName))
        {
            newName = newName.TrimStart().TrimEnd();
            // Only names of three or more characters after trimming are stored; "  Al " trims to
            // "Al" and is dropped. A dropped or empty entry falls through to
            // UpdateNameAndDescription, which restores the previous name.
            if (newName.Length > 2)
            {
                PlayerProfile.UnlockedCharacterData characterData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(SelectedHero.GetComponent<GlobalAssetId>().Id);
                if (characterData != null)
                {
                    // Stored only when the active profile has unlocked data for this hero; Hide
                    // later marks the profile as changed.
                    characterData.CustomName = newName;
                }
            }
        }

        UpdateNameAndDescription();
    }

    private void UpdateNameAndDescription()
    {
        // Also runs from the localization event, which can fire while the screen is hidden.
        if (!IsVisible())
            return;
        
        string name = GetCurrentHeroName();


        // Every "Class" in the class key is replaced with "ClassWithPrefix", so the prefixed
        // localization key must follow that naming.
        string classWithPrefix = SelectedHero.HeroClass.Replace("Class", "ClassWithPrefix");
        string createdName = name + " " + LocalizationManager.Localize(classWithPrefix);
        Name.text = createdName;
        Name.fontAsset = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Primary);

        // The description is rebuilt with the hero's current name, so it follows renames and
        // language changes.
        Description.UpdateTextAndApply(new TextData(SelectedHero.Description, FontType.Primary, name));
    }

    private string GetCurrentHeroName()
    {
        PlayerProfile.UnlockedCharacterData characterData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(SelectedHero.GetComponent<GlobalAssetId>().Id);
        // A custom name wins only when it is set and non-empty; otherwise the localized default
        // name is used.
        if (characterData != null && !string.IsNullOrEmpty(characterData.CustomName))
        {
            return characterData.CustomName;
        }
        else
        {
            return LocalizationManager.Localize(SelectedHero.DefaultName);
        }
    }


    public void Show_DescriptionScreen()
    {
        // Portrait and text are set first. Then every stat row is hidden, and DisplaySkill turns
        // rows back on one by one, advancing index through its ref parameter.
        Screen_Description.SetActive(true);
        Screen_Cards.SetActive(false);
        Screen_Help.SetActive(false);

        SkeletonAnimation worldSpine = SelectedHero.GetComponentInChildren<SkeletonAnimation>(true);
        SetupUICharacterSpine(HeroSpineUI, worldSpine, SelectedHero);
        UpdateNameAndDescription();

        for (int i = 0; i < Root_Skills.childCount; i++)
        {
            Root_Skills.GetChild(i).gameObject.SetActive(false);
        }

        int index = 0;

        int baseValue = SelectedHero.MaxStartingHealth;
        // Health compares the hero's starting maximum with the live Creature's current amount, so
        // any change from that maximum shows the modified color. This requires a Creature above
        // the hero.
        int value = SelectedHero.GetComponentInParent<Creature>().HealthRef.Amount;
        DisplaySkill(Root_Skills.GetChild(index), "Health", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue));

        baseValue = SelectedHero.MaxSquaresToMovePerTurn;
        value = SelectedHero.MaxSquaresToMovePerTurn;
        // Outside a Game instance, value stays equal to base, so speed always shows the base
        // color.
        if (SingletonMonoBehaviour<Game>.Instance)
        {
            value = SelectedHero.GetComponentInParent<Creature>().PrimaryActions.MaxSquaresToMovePerAction;
        }
        DisplaySkill(Root_Skills.GetChild(index), "Speed", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue));

        // The base stats come from the library prefab for this hero id, and the current stats from
        // the selected hero's own HeroAttributes, so differences between them show the modified
        // color.
        HeroAttributes baseHeroValue = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(SelectedHero.GetComponent<GlobalAssetId>().Id).GetComponent<HeroAttributes>();
        HeroAttributes currentHeroValue = SelectedHero.GetComponent<HeroAttributes>();

        baseValue = baseHeroValue.BaseDefence;
        value = currentHeroValue.BaseDefence;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            // Equipment bonuses are added only while a HeroCamp instance exists, and each one is
            // recomputed from the profile's equipped items.
            value += GetModifier(EquipmentAttributeId.BodyBlock);
        }
        // The trailing true displays the value as a percent times ten, so a defence of 2 shows as
        // 20%.
        DisplaySkill(Root_Skills.GetChild(index), "Defence", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue), true);

        baseValue = baseHeroValue.BaseMagicResistance;
        value = currentHeroValue.BaseMagicResistance;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            value += GetModifier(EquipmentAttributeId.MagicBlock);
        }
        DisplaySkill(Root_Skills.GetChild(index), "MagicResistance", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue), true);

        baseValue = baseHeroValue.Sanity;
        value = currentHeroValue.Sanity;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            value += GetModifier(EquipmentAttributeId.Sanity);
        }
        DisplaySkill(Root_Skills.GetChild(index), "Sanity", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue), true);

        baseValue = baseHeroValue.SaveVsDeath;
        value = currentHeroValue.SaveVsDeath;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            value += GetModifier(EquipmentAttributeId.SaveVsDeath);
        }
        DisplaySkill(Root_Skills.GetChild(index), "SaveVsDeath", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue), true);

        baseValue = baseHeroValue.SaveVsTraps;
        value = currentHeroValue.SaveVsTraps;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            value += GetModifier(EquipmentAttributeId.Traps);
        }
        DisplaySkill(Root_Skills.GetChild(index), "SaveVsTraps", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue), true);

        baseValue = baseHeroValue.Initiative;
        value = currentHeroValue.Initiative;
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            value += GetModifier(EquipmentAttributeId.Initiative);
        }
        DisplaySkill(Root_Skills.GetChild(index), "Initiative", value, ref index, (value != baseValue ? SkillModifiedValue : SkillBaseValue));
    }

    private int GetModifier(EquipmentAttributeId equipmentId)
    {
        // Sums Amount from every attribute entry with a matching id across all equipped items,
        // repeats included. Two items granting BodyBlock 1 each give 2.
        int value = 0;

        // Grab stored hero data, to access the equipment list.
        PlayerProfile.UnlockedCharacterData unlockedHeroData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(SelectedHero.GetComponent<GlobalAssetId>().Id);
        // A hero with no profile data adds nothing, and a message is logged.
        if (unlockedHeroData == null)
        {
            Debug.Log("Hero data not found. Probably hero is locked");
            return value;
        }

        // Read equipped equipment and add to the modier.
        foreach (var equipmentAssetId in unlockedHeroData.Equipment)
        {
            GameObject equipmentInLibrary = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindEquipment(equipmentAssetId);
            // Library entries without an Equipment component add nothing.
            if (equipmentInLibrary.GetComponent<Equipment>() != null)
            {
                foreach (Equipment.EquipmentAttributeBonusData equipmentStat in equipmentInLibrary.GetComponent<Equipment>().Attributes)
                {
                    if (equipmentStat.Id == equipmentId)
                    {
                        value += equipmentStat.Amount;
                    }
                }
            }
        }
        return value;
    }

    public void SetupUICharacterSpine(SkeletonGraphic heroSpineUI, SkeletonAnimation worldSpine, CreatureClothes selectedCreature)
    {
        // Copies the world skeleton's data, skin and flip to the UI graphic before Initialize, so
        // the first drawn frame already matches.
        heroSpineUI.skeletonDataAsset = worldSpine.skeletonDataAsset;

        //Save the skins so we can start it the right anim perspective from the very first frame (reduce popping)
        heroSpineUI.initialSkinName = "default";
        if (worldSpine.Skeleton != null)
        {
            if (worldSpine.Skeleton.Skin != null)
            {
                heroSpineUI.initialSkinName = worldSpine.Skeleton.Skin.Name;
            }
        }
        heroSpineUI.initialFlipX = worldSpine.Skeleton.ScaleX < 0;
        heroSpineUI.initialFlipY = worldSpine.Skeleton.ScaleY < 0;

        heroSpineUI.Initialize(true);

        // Applies the world skin again after Initialize, and the setup pose refreshes slot
        // attachments to match it.
        heroSpineUI.Skeleton.SetSkin(worldSpine.Skeleton.Skin);
        heroSpineUI.Skeleton.SetSlotsToSetupPose();

        string idleName = selectedCreature.GetComponentInChildren<SpineAnimation>().StandAnimation;
        heroSpineUI.AnimationState.SetAnimation(0, idleName, true);

        // Resizes the rect to the skeleton's bounds, so the sizeDelta used below is the portrait's
        // real size.
        heroSpineUI.MatchRectTransformWithBounds();

        Vector2 pos = heroSpineUI.rectTransform.anchoredPosition;

        // The height limit is read from the singleton instance, but the cap is read from the
        // object the method runs on.
        float scaleUpValue = Instance.MaxHeightAllowedForCharacterUISpine / heroSpineUI.rectTransform.sizeDelta.y;
        if (scaleUpValue > MaxScaleUpRatioAllowed)
        {
            scaleUpValue = MaxScaleUpRatioAllowed;
        }
        // The math places the portrait's centre at (650, 0) whatever its pivot. Example: size
        // 400x600, pivot (0.5, 0) and scale 1.25 give offsetX 0 and y -375, so the 750-unit-tall
        // image is centred at 0.
        float offsetY = heroSpineUI.rectTransform.pivot.y * heroSpineUI.rectTransform.sizeDelta.y * scaleUpValue;
        float offsetX = heroSpineUI.rectTransform.sizeDelta.x * scaleUpValue * 0.5f - heroSpineUI.rectTransform.pivot.x * heroSpineUI.rectTransform.sizeDelta.x * scaleUpValue;
        
        heroSpineUI.transform.localScale = new Vector3(scaleUpValue, scaleUpValue, 1);
        
        float transformPosAdjustY = -heroSpineUI.rectTransform.sizeDelta.y * 0.5f * scaleUpValue + offsetY;
        
        heroSpineUI.rectTransform.anchoredPosition = new Vector2(650 - offsetX, transformPosAdjustY);
    }

    private void DisplaySkill(Transform skillRoot, string tooltip, int value, ref int index, Color valueColor, bool isPercent = false)
    {
        skillRoot.gameObject.SetActive(true);

        // Setup baseText.
        skillRoot.GetComponentInChildren<UIAttributeTooltip>().SetText("Attribute.Description." + tooltip, "Attribute.Name." + tooltip);

        // Values of 150 or more show infinity. The check runs before percent scaling, so a percent
        // stat of 15 still shows 150%.
        if (value >= 150)
        {
            // Unlimited.
            skillRoot.GetChild(3).GetComponent<TMP_Text>().text = "∞";
        }
        else
        {
            // Percent stats are multiplied by ten and get a smaller percent sign; 3 becomes "30%".
            if (isPercent)
                skillRoot.GetChild(3).GetComponent<TMP_Text>().text = (value * 10).ToString() + "<size=80%>%</size>";
            else
                skillRoot.GetChild(3).GetComponent<TMP_Text>().text = value.ToString();
        }

        // Child 3 of each stat row is the value text; the tooltip keys are built from the tooltip
        // argument.
        skillRoot.GetChild(3).GetComponent<TMP_Text>().color = valueColor;

        // The caller passes the row for the current index before this increment, so rows fill in
        // call order.
        index++;
    }

    public (List<BasePower>, List<BasePower>) GetHeroStartingCardsData(CreatureClothes hero)
    {
        // Item1 holds the starting powers and Item2 the hero cards, each in the hero's list order.
        List<BasePower> startingPowersList = new List<BasePower>();
        foreach (var power in hero.StartingPowers)
        {
            BasePower powerComponent = power.GetComponent<BasePower>();
            startingPowersList.Add(powerComponent);
        }

        List<BasePower> heroCardsList = new List<BasePower>();
        foreach (var power in hero.HeroCards)
        {
            BasePower powerComponent = power.GetComponent<BasePower>();
            heroCardsList.Add(powerComponent);
        }

        return (startingPowersList, heroCardsList);
    }

    public void Show_CardsScreen(int cardTypeAsIndex)
    {
        Screen_Cards.SetActive(true);
        Screen_Description.SetActive(false);
        Screen_Help.SetActive(false);

        // Must be set before Refresh_Cards, which reads it to pick slot variants and cards.
        DisplayedCardsType = (DisplayCardType)cardTypeAsIndex;
        
        Refresh_Cards();
        
        int id = GetInstanceID();
        // The help tab uses the same instance id, so switching tabs quickly stops the previous pop
        // before starting a new one.
        if (DOTween.IsTweening(id))
        {
            DOTween.Kill(id);
        }

        // Pops the page from 110% down to full size in 0.2 seconds.
        Screen_Cards.transform.DOScale(1, 0.2f).From(1.1f).SetEase(Ease.OutCirc).SetId(id);
    }

    private void Refresh_Cards()
    {
        NoPotionsText.SetActive(false);
        NoEquipmentText.SetActive(false);
        NoRunesText.SetActive(false);

        // Hides every slot and, inside each one, turns on only the child whose index matches the
        // card type.
        for (int i = 0; i < Root_Cards.childCount; i++)
        {
            Transform child = Root_Cards.GetChild(i);
            child.gameObject.SetActive(false);
            for (int j = 0; j < child.childCount; j++)
                child.GetChild(j).gameObject.SetActive(j == (int)DisplayedCardsType);
        }

        List<BasePower> list = FindCardsToDisplay();
        for (int i = 0; i < list.Count; i++)
        {
            // Fills the first list.Count slots, so Root_Cards must have at least that many
            // children. The slots stay inactive here; Root_Cards and the count go to
            // PageController.PrepareAndShow.
            Root_Cards.GetChild(i).GetComponentInChildren<UICard>().SetupPowerCard(list[i]);
        }

        switch (DisplayedCardsType)
        {
            case DisplayCardType.Potion:
                // Only the potion, equipment and rune tabs have an empty message; an empty hero
                // tab shows nothing extra.
                NoPotionsText.SetActive(list.Count == 0);
                break;
            case DisplayCardType.Equipment:
                NoEquipmentText.SetActive(list.Count == 0);
                break;
            case DisplayCardType.Rune:
                NoRunesText.SetActive(list.Count == 0);
                break;
            case DisplayCardType.Hero:
                break;
        }

        PageController.PrepareAndShow(Root_Cards, list.Count);
    }
    
    private List<BasePower> FindCardsToDisplay()
    {
        List<BasePower> powerList = new List<BasePower>();

        // Inside Herocamp, ownership comes from the profile; elsewhere it comes from the powers
        // the live Creature holds.
        if (SingletonMonoBehaviour<HeroCamp>.Instance)
        {
            List<AssetId> assetList = new List<AssetId>();

            List<GameObject> cardsInLibrary = new List<GameObject>();

            PlayerProfile.UnlockedCharacterData heroData = PlayerProfile.Instance.ActiveProfile.FindUnlockedHeroData(SelectedHero.GetComponent<GlobalAssetId>().Id);

            switch (DisplayedCardsType)
            {
                case DisplayCardType.Hero:
                    GameObject hero = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(SelectedHero.GetComponent<GlobalAssetId>().Id);
                    // Starting powers are always listed first. Hero cards are then added only if
                    // the profile owns them. A hero with no unlocked data shows no owned cards.
                    foreach (var power in hero.GetComponent<CreatureClothes>().StartingPowers)
                    {
                        powerList.Add(power.GetComponent<BasePower>());
                    }
                    cardsInLibrary.AddRange(hero.GetComponent<CreatureClothes>().HeroCards);
                    if (heroData != null) assetList.AddRange(heroData.HeroCards);
                    break;
                case DisplayCardType.Potion:
                    cardsInLibrary.AddRange(SingletonMonoBehaviour<PrefabLibrary>.Instance.Potions);
                    if (heroData != null) assetList.AddRange(heroData.Potions);
                    break;
                case DisplayCardType.Equipment:
                    cardsInLibrary.AddRange(SingletonMonoBehaviour<PrefabLibrary>.Instance.Equipment);
                    if (heroData != null) assetList.AddRange(heroData.Equipment);
                    break;
                case DisplayCardType.Rune:
                    cardsInLibrary.AddRange(SingletonMonoBehaviour<PrefabLibrary>.Instance.Runes);
                    if (heroData != null) assetList.AddRange(heroData.Runes);
                    break;
            }

            // Walks the library list rather than the owned ids, so results follow library order
            // and each library entry appears at most once, even if owned twice.
            for (int i = 0; i < cardsInLibrary.Count; i++)
            {
                var assetId = cardsInLibrary[i].GetComponent<GlobalAssetId>().Id;
                var hasThisAssetIdInList = HeroHasThisAsset(assetId, assetList);
                if (hasThisAssetIdInList)
                {
                    powerList.Add(cardsInLibrary[i].GetComponent<BasePower>());
                }
            }
        }
        else
        {
            List<AssetId> assetList = new List<AssetId>();

            switch (DisplayedCardsType)
            {
                case DisplayCardType.Hero:

                    // Each call rebuilds both lists; only the ids are kept here, as the allowed
                    // set.
                    foreach (var power in GetHeroStartingCardsData(SelectedHero).Item1)
                    {
                        assetList.Add(power.GetComponent<GlobalAssetId>().Id);
                    }
                    foreach (var power in GetHeroStartingCardsData(SelectedHero).Item2)
                    {
                        assetList.Add(power.GetComponent<GlobalAssetId>().Id);
                    }
                    break;
                case DisplayCardType.Potion:
                    foreach (var card in SingletonMonoBehaviour<PrefabLibrary>.Instance.Potions)
                    {
                        assetList.Add(card.GetComponent<GlobalAssetId>().Id);
                    }
                    break;
                case DisplayCardType.Equipment:
                    foreach (var card in SingletonMonoBehaviour<PrefabLibrary>.Instance.Equipment)
                    {
                        assetList.Add(card.GetComponent<GlobalAssetId>().Id);
                    }
                    break;
                case DisplayCardType.Rune:
                    foreach (var card in SingletonMonoBehaviour<PrefabLibrary>.Instance.Runes)
                    {
                        assetList.Add(card.GetComponent<GlobalAssetId>().Id);
                    }
                    break;
            }

            // Keeps each power slot whose prefab id is in the allowed set, in slot order, so a
            // power held in two slots appears twice.
            List<PowerSlot> heroPowers = SelectedHero.GetComponentInParent<Creature>(true).Powers;
            
            for (int i = 0; i < heroPowers.Count; i++)
            {
                var assetId = heroPowers[i].PowerPrefabInstance.GetComponent<GlobalAssetId>().Id;
                foreach (var asset in assetList)
                {
                    if (asset.Id == assetId.Id)
                    {
                        powerList.Add(heroPowers[i].PowerPrefabInstance);
                        break;
                    }
                }
            }
        }

        return powerList;
    }

    public bool HeroHasThisAsset(AssetId assetToCheck, List<AssetId> heroAssets)
    {
        bool hasThisAsset = false;
        // Compares by the Id field; an empty list always returns false.
        foreach (var heroAsset in heroAssets)
        {
            if (heroAsset.Id == assetToCheck.Id)
            {
                hasThisAsset = true;
                break;
            }
        }

        return hasThisAsset;
    }

    public void Show_HelpScreen()
    {
        Screen_Help.SetActive(true);
        Screen_Cards.SetActive(false);
        Screen_Description.SetActive(false);

        // Shares the id with Show_CardsScreen, so a running card-page pop is stopped before this
        // one starts.
        int id = GetInstanceID();
        if (DOTween.IsTweening(id))
        {
            DOTween.Kill(id);
        }

        Screen_Help.transform.DOScale(1, 0.2f).From(1.1f).SetEase(Ease.OutCirc).SetId(id);
    }

    public bool IsVisibleAndInteractive()
    {
        // False while the root fader is running any fade, even though the root is active.
        return Root.activeSelf && !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
    }

    public bool IsVisible()
    {
        return Root.activeSelf;
    }

    public void Show(CreatureClothes hero, bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        // Must be set before Show_DescriptionScreen, which reads it throughout.
        SelectedHero = hero;
        // Snaps the selector to the description button so it does not slide over from the last tab
        // used.
        ButtonSelector.anchoredPosition = Root_Buttons.GetChild(0).GetComponent<RectTransform>().anchoredPosition;

        // Fade in hero description screen.
        Root.gameObject.SetActive(true);
        // The root is activated before the fader is prepared from the stored states.
        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn();

        Show_DescriptionScreen();

        // Blur out the other camera layers.
        KawaseBlurEffect.SetActiveStatus(true);

        CanvasManager.SetToCameraSpace();

        // Fade out Herocamp shops to make space for hero screen
        if (SingletonMonoBehaviour<UIAlchemistScreen>.Instance && SingletonMonoBehaviour<UIAlchemistScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIAlchemistScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UITrainerScreen>.Instance && SingletonMonoBehaviour<UITrainerScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UITrainerScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UIBlacksmithScreen>.Instance && SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIBlacksmithScreen>.Instance);
        }
        else if (SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance && SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.IsVisible())
        {
            RegisterAndHideShopScreen(SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance);
        }
    }

    private void RegisterAndHideShopScreen(MonoBehaviour shop)
    {
        // The shop must carry a UIHerocampShopHandler; its root fades out right away.
        Herocamp_ShopHandler = shop.GetComponent<UIHerocampShopHandler>();
        Herocamp_ShopHandler.Root.GetComponent<UIScreenFader>().FadeOutNow();
    }

    public void Hide(bool withSound = true)
    {
        if (withSound)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }

        TutorialInstruction.SetActive(false);
        Root.GetComponent<UIScreenFader>().FadeOut();

        CanvasManager.SetToOverlaySpace();

        // Flags the profile as changed, since a custom name may have been written while the screen
        // was open.
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();

        //Fade in shop screens again, if they were registered when the screen was shown
        if (Herocamp_ShopHandler)
        {
            Herocamp_ShopHandler.Show();
        }
        else
        {
            KawaseBlurEffect.SetActiveStatus(false);
        }

        // Cleared so a later Show without a visible shop leaves no stale shop for the next Hide.
        Herocamp_ShopHandler = null;
    }

    /// <summary>
    /// The order matters: Show_CardsScreen casts ints to it, Refresh_Cards picks slot children by
    /// its index, and Update maps it to tab buttons 1 to 4.
    /// </summary>
    public enum DisplayCardType
    {
        Hero,
        Potion,
        Equipment,
        Rune
    }
}
