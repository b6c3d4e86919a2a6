/*
 * Shows a details panel for one monster, with three sub-screens that exclude each other: a
 * description, its starting cards and a help page. Show stores the monster in SelectedMonster,
 * fades Root in and builds the description screen, so every other builder must run after Show. The
 * description screen combines localized text, a Spine or sprite portrait and eight stat rows,
 * comparing the monster's values with its prefab. The cards screen fills slots with weapon cards
 * first, then main cards, and hands paging to UIPageController. Update slides the tab selector
 * each frame toward the active tab's button, and the tab builders share one scale tween id.
 */
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using KawaseBlur;
using NaughtyAttributes;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterScreen : SingletonMonoBehaviour<UIMonsterScreen>
{
	[Header("Debug")]
	public CreatureClothes SelectedMonster;

	public int CurrentPageIndex;

	public GameObject Root;

	[Space]
	public GameObject Screen_Description;

	public GameObject Screen_Cards;

	public GameObject Screen_Help;

	[Space]
	public Transform Root_Skills;

	public Transform Root_Cards;

	public Transform Root_Buttons;

	[Space]
	public LocalizeTextTMP Name;

	public LocalizeTextTMP Description;

	public SkeletonGraphic HeroSpineUI;

	public Image HeroSpriteUI;

	public TMP_Text GamepadButtonsHelper;

	public UIPageController PageController;

	public RectTransform ButtonSelector;

	public GameObject TutorialInstruction;

	public readonly int MaxCardsPerPage = 6;

	/// <summary>
	/// Filled once in Start with the state of Root's objects, then passed back to PrepareToFadeIn
	/// on every Show.
	/// </summary>
	private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

	public GameObject[] ObjectsToHideForGamepad;

	public GameObject[] ObjectsToShowForGamepad;

	/// <summary>
	/// Rebuilds both card lists on every read and sums them, so 2 weapon cards and 5 main cards
	/// give 7.
	/// </summary>
	private int TotalNumberOfCards
	{
		get
		{
			(List<BasePower>, List<BasePower>) tuple = GetCurrentMonsterStartingCardsData();
			return tuple.Item1.Count + tuple.Item2.Count;
		}
	}

	private void Start()
	{
		Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
	}

	private void Update()
	{
		// Starting from the current position means the lerp below leaves the selector where it is
		// when no tab target applies.
		Vector2 anchoredPosition = ButtonSelector.anchoredPosition;
		// Enabled again every frame and switched off only when neither the description nor the
		// cards screen is active.
		ButtonSelector.parent.gameObject.SetActive(value: true);
		if (Screen_Description.activeSelf)
		{
			// Root_Buttons child 0 is the description tab target and child 1 is the cards tab
			// target.
			anchoredPosition = Root_Buttons.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
		}
		else if (Screen_Cards.activeSelf)
		{
			anchoredPosition = Root_Buttons.GetChild(1).GetComponent<RectTransform>().anchoredPosition;
		}
		else
		{
			ButtonSelector.parent.gameObject.SetActive(value: false);
		}
		// Moves a fraction deltaTime*10 of the remaining distance each frame, about a sixth at 60
		// fps, so the selector eases in and never quite overshoots.
		ButtonSelector.anchoredPosition = Vector2.Lerp(ButtonSelector.anchoredPosition, anchoredPosition, Time.deltaTime * 10f);
		// The gamepad hint reads the Back label while help is open and the Help label otherwise,
		// both taken from UIHeroScreen.
		GamepadButtonsHelper.text = (Screen_Help.activeSelf ? SingletonMonoBehaviour<UIHeroScreen>.Instance.CachedLocal_Back : SingletonMonoBehaviour<UIHeroScreen>.Instance.CachedLocal_Help);
	}

	public void Show_DescriptionScreen()
	{
		Screen_Description.SetActive(value: true);
		Screen_Cards.SetActive(value: false);
		Screen_Help.SetActive(value: false);
		// Both fields are cleared first because the found-character branch only appends to Name
		// rather than replacing it.
		Name.Clear();
		Description.Clear();
		// When the asset id resolves to a character, the name shows the localized hero class and
		// the description is formatted with the localized default name. Otherwise the raw name and
		// description are passed through TextData.
		if (SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(SelectedMonster.GetComponent<GlobalAssetId>().Id))
		{
			Name.AppendAdditionalText(LocalizationManager.Localize(SelectedMonster.HeroClass));
			Description.UpdateTextAndApply(new TextData(SelectedMonster.Description, FontType.Primary, LocalizationManager.Localize(SelectedMonster.DefaultName)));
		}
		else
		{
			Name.UpdateTextAndApply(new TextData(SelectedMonster.DefaultName, FontType.Primary));
			Description.UpdateTextAndApply(new TextData(SelectedMonster.Description, FontType.Primary));
		}
		// The AI targeting line goes on a new line in a coloured span. A strategy not listed below
		// leaves the span empty.
		string text = "\n<color=#05CECE>";
		switch (SelectedMonster.AIStrategy)
		{
		case AIAttackStrategyId.AttackClosestEnemy:
			text += LocalizationManager.Localize("Monster.AI.Closest");
			break;
		case AIAttackStrategyId.AttackClosestEnemyInLine:
			text += LocalizationManager.Localize("Monster.AI.ClosestInLine");
			break;
		case AIAttackStrategyId.AttackRandomEnemy:
			text += LocalizationManager.Localize("Monster.AI.Unpredictable");
			break;
		case AIAttackStrategyId.AttackLowerstHealthEnemy:
			text += LocalizationManager.Localize("Monster.AI.Weakest");
			break;
		case AIAttackStrategyId.AttackHighestHealthEnemy:
			text += LocalizationManager.Localize("Monster.AI.Strongest");
			break;
		}
		text += "</color>";
		Description.AppendAdditionalText(text);
		UpdateHeroUI();
		// Hides every stat row. The DisplaySkill calls below then turn on rows 0 to 7 in call
		// order, so Root_Skills needs at least eight children.
		for (int i = 0; i < Root_Skills.childCount; i++)
		{
			Root_Skills.GetChild(i).gameObject.SetActive(value: false);
		}
		// The prefab looked up by the monster's asset id supplies the baseline attributes, and a
		// stat that differs from that baseline is coloured as modified.
		HeroAttributes baseAttributes = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(SelectedMonster.GetComponent<GlobalAssetId>().Id).GetComponent<HeroAttributes>();
		HeroAttributes monsterAttributes = SelectedMonster.GetComponent<HeroAttributes>();
		int index = 0;
		// Health and speed take their baselines from the CreatureClothes fields, not from the
		// prefab, and their current values from the parent Health and Creature.
		int baseValue = SelectedMonster.MaxStartingHealth;
		int currentValue = monsterAttributes.GetComponentInParent<Health>().Amount;
		// index is passed by ref and incremented in DisplaySkill, so each following
		// GetChild(index) picks the next row.
		DisplaySkill(Root_Skills.GetChild(index), "Health", currentValue, ref index, isPercent: false, baseValue != currentValue);
		baseValue = SelectedMonster.MaxSquaresToMovePerTurn;
		currentValue = monsterAttributes.GetComponentInParent<Creature>().PrimaryActions.MaxSquaresToMovePerAction;
		DisplaySkill(Root_Skills.GetChild(index), "Speed", currentValue, ref index, isPercent: false, baseValue != currentValue);
		baseValue = baseAttributes.BaseDefence;
		currentValue = monsterAttributes.BaseDefence;
		DisplaySkill(Root_Skills.GetChild(index), "Defence", currentValue, ref index, isPercent: true, baseValue != currentValue);
		baseValue = baseAttributes.BaseMagicResistance;
		currentValue = monsterAttributes.BaseMagicResistance;
		DisplaySkill(Root_Skills.GetChild(index), "MagicResistance", currentValue, ref index, isPercent: true, baseValue != currentValue);
		baseValue = baseAttributes.Sanity;
		currentValue = monsterAttributes.Sanity;
		DisplaySkill(Root_Skills.GetChild(index), "Sanity", currentValue, ref index, isPercent: true, baseValue != currentValue);
		baseValue = baseAttributes.SaveVsDeath;
		currentValue = monsterAttributes.SaveVsDeath;
		DisplaySkill(Root_Skills.GetChild(index), "SaveVsDeath", currentValue, ref index, isPercent: true, baseValue != currentValue);
		baseValue = baseAttributes.SaveVsTraps;
		currentValue = monsterAttributes.SaveVsTraps;
		DisplaySkill(Root_Skills.GetChild(index), "SaveVsTraps", currentValue, ref index, isPercent: true, baseValue != currentValue);
		baseValue = baseAttributes.Initiative;
		currentValue = monsterAttributes.Initiative;
		DisplaySkill(Root_Skills.GetChild(index), "Initiative", currentValue, ref index, isPercent: false, baseValue != currentValue);
	}

	private void UpdateHeroUI()
	{
		SkeletonAnimation skeleton = SelectedMonster.GetComponentInChildren<SkeletonAnimation>(includeInactive: true);
		HeroSpineUI.gameObject.SetActive(skeleton);
		HeroSpriteUI.gameObject.SetActive(!skeleton);
		if (skeleton)
		{
			SingletonMonoBehaviour<UIHeroScreen>.Instance.SetupUICharacterSpine(HeroSpineUI, skeleton, SelectedMonster);
			return;
		}
		HeroSpriteUI.sprite = SelectedMonster.DrawSprites[0].sprite;
		HeroSpriteUI.SetNativeSize();
	}

	/// <summary>
	/// Child 3 of each row holds the value text. Percent stats are stored in tenths, so a value of
	/// 4 shows as "40%".
	/// </summary>
	private void DisplaySkill(Transform skillRoot, string tooltip, int value, ref int index, bool isPercent, bool isModified)
	{
		skillRoot.gameObject.SetActive(value: true);
		skillRoot.GetComponentInChildren<UIAttributeTooltip>().SetText("Attribute.Description." + tooltip, "Attribute.Name." + tooltip);
		if (isPercent)
		{
			skillRoot.GetChild(3).GetComponent<TMP_Text>().text = (value * 10) + "<size=80%>%</size>";
		}
		else
		{
			skillRoot.GetChild(3).GetComponent<TMP_Text>().text = value.ToString();
		}
		if (isModified)
		{
			skillRoot.GetChild(3).GetComponent<TMP_Text>().color = SingletonMonoBehaviour<UIHeroScreen>.Instance.SkillModifiedValue;
		}
		else
		{
			skillRoot.GetChild(3).GetComponent<TMP_Text>().color = SingletonMonoBehaviour<UIHeroScreen>.Instance.SkillBaseValue;
		}
		index++;
	}

	/// <summary>
	/// Walks the parent Creature's power slots, including inactive ones, and splits them by
	/// IsWeaponCard while keeping their order. Weapons come first in the tuple.
	/// </summary>
	private (List<BasePower> weaponCards, List<BasePower> mainCards) GetCurrentMonsterStartingCardsData()
	{
		List<BasePower> mainCards = new List<BasePower>();
		List<BasePower> weaponCards = new List<BasePower>();
		foreach (PowerSlot power in SelectedMonster.GetComponentInParent<Creature>(includeInactive: true).Powers)
		{
			BasePower card = power.PowerPrefabInstance.GetComponent<BasePower>();
			if (card.IsWeaponCard())
			{
				weaponCards.Add(card);
			}
			else
			{
				mainCards.Add(card);
			}
		}
		return (weaponCards: weaponCards, mainCards: mainCards);
	}

	public void Show_CardsScreen()
	{
		Screen_Cards.SetActive(value: true);
		Screen_Description.SetActive(value: false);
		Screen_Help.SetActive(value: false);
		TutorialInstruction.SetActive(value: false);
		// Resets every slot to hidden, with no stored card and unequipped, so cards from a
		// previously shown monster don't linger.
		for (int i = 0; i < Root_Cards.childCount; i++)
		{
			UICardContainer slot = Root_Cards.GetChild(i).GetComponent<UICardContainer>();
			slot.Card.gameObject.SetActive(value: false);
			slot.StoredCardId = AssetId.Nill;
			slot.UpdateIsEquipped(isEquipped: false);
		}
		(List<BasePower>, List<BasePower>) currentMonsterStartingCardsData = GetCurrentMonsterStartingCardsData();
		// With 2 weapons and 3 main cards, weapons fill slots 0 and 1, and main cards fill slots 2
		// to 4 through mainCardIndex 0 to 2. Root_Cards needs at least that many children.
		int groupStart = 0;
		int count = currentMonsterStartingCardsData.Item1.Count;
		for (int j = groupStart; j < count; j++)
		{
			UICardContainer weaponSlot = Root_Cards.GetChild(j).GetComponent<UICardContainer>();
			weaponSlot.Card.gameObject.SetActive(value: true);
			weaponSlot.Card.SetupPowerCard(currentMonsterStartingCardsData.Item1[j]);
			weaponSlot.Card.SetGrayscaleFactor(0f);
		}
		int mainCardIndex = 0;
		groupStart += currentMonsterStartingCardsData.Item1.Count;
		// count becomes the end index of the main group: the weapon count plus the main count.
		count += currentMonsterStartingCardsData.Item2.Count;
		for (int k = groupStart; k < count; k++)
		{
			UICardContainer mainSlot = Root_Cards.GetChild(k).GetComponent<UICardContainer>();
			mainSlot.Card.gameObject.SetActive(value: true);
			mainSlot.Card.SetupPowerCard(currentMonsterStartingCardsData.Item2[mainCardIndex]);
			mainSlot.Card.SetGrayscaleFactor(0f);
			mainCardIndex++;
		}
		// The page controller then hides every slot outside the first page, so cards past
		// MaxCardsPerPage only appear after paging.
		PageController.PrepareAndShow(Root_Cards, TotalNumberOfCards);
		// The tween id is this object's instance id, which the help screen also uses, so switching
		// tabs kills the running pop-in before starting a new one.
		int instanceID = GetInstanceID();
		if (DOTween.IsTweening(instanceID))
		{
			DOTween.Kill(instanceID);
		}
		// Pops the screen in from 1.1 scale down to 1 over 0.2 seconds.
		Screen_Cards.transform.DOScale(1f, 0.2f).From(1.1f).SetEase(Ease.OutCirc)
			.SetId(instanceID);
	}

	public void Show_HelpScreen()
	{
		Screen_Help.SetActive(value: true);
		Screen_Cards.SetActive(value: false);
		Screen_Description.SetActive(value: false);
		int instanceID = GetInstanceID();
		if (DOTween.IsTweening(instanceID))
		{
			DOTween.Kill(instanceID);
		}
		Screen_Help.transform.DOScale(1f, 0.2f).From(1.1f).SetEase(Ease.OutCirc)
			.SetId(instanceID);
	}

	/// <summary>
	/// True only while Root is active and its fader is not fading.
	/// </summary>
	public bool IsVisibleAndInteractive()
	{
		if (Root.activeSelf)
		{
			return !Root.GetComponent<UIScreenFader>().IsPerformingAnyKindOfFade();
		}
		return false;
	}

	public bool IsVisible()
	{
		return Root.activeSelf;
	}

	public void Show(CreatureClothes monster, bool withSound = true)
	{
		if (withSound)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
		}
		SelectedMonster = monster;
		// Snaps the selector to the description tab so it doesn't glide in from where it was last
		// time.
		ButtonSelector.anchoredPosition = Root_Buttons.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
		Root.gameObject.SetActive(value: true);
		// The fader is prepared with the cached object states before FadeIn starts.
		Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
		Root.GetComponent<UIScreenFader>().FadeIn(true);
		Show_DescriptionScreen();
		// Blur and camera-space canvas stay on while the panel is open, and Hide switches them
		// back.
		KawaseBlurEffect.SetActiveStatus(active: true);
		CanvasManager.SetToCameraSpace();
	}

	public void Hide(bool withSound = true)
	{
		if (withSound)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
		}
		TutorialInstruction.SetActive(value: false);
		Root.GetComponent<UIScreenFader>().FadeOut(true);
		KawaseBlurEffect.SetActiveStatus(active: false);
		CanvasManager.SetToOverlaySpace();
		SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
	}
}
