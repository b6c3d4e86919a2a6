/*
 * Wraps a UICard as either an empty slot or a card offered in one of four shop screens, chosen by
 * MyType. It listens to the card's enter, exit and click callbacks. Hover becomes a scale-up and a
 * tooltip, and clicks go to the matching screen's ShopHandler, using the container's sibling index
 * as the position. Every frame Update refreshes the unlock cost text and eases its color by
 * whether the profile's coins cover CostToUnlock. On gamepad builds Update also takes the
 * highlight from the active selector instead of the mouse. The lock state changes only through
 * ToggleLockedGraphics, which either snaps the two lock halves into place or tweens them under a
 * tween id unique to this instance.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UICardContainer : MonoBehaviour
{    
    /// <summary>
    /// Values come in Slot/Card pairs, one pair per screen. OnCardClicked handles every value
    /// except None and the artifact pair, and OnSlotClicked handles only the non-artifact Slot
    /// values.
    /// </summary>
    public enum ContainerType
    {
        None,
        PotionSlot, PotionCard, 
        EquipmentSlot, EquipmentCard,
        ArtifactSlot, ArtifactCard,
        HeroCard_Slot, HeroCard_Card,
        RuneSlot, RuneCard
    }
    
    public ContainerType MyType;
    /// <summary>
    /// Set by InitializeAllGreyScaleMaterials so the materials are cloned only once.
    /// </summary>
    public bool HasInit { get; private set; } = false;
    public UICard Card;
    public GameObject EquippedIcon;
    public Image Slot;
    public GameObject LockedGraphics;
    public RectTransform LockedGraphics_Up;
    public RectTransform LockedGraphics_Down;
    public TMP_Text CostText;
    public Transform CostTypeRoot;
    public Image[] GrayscaleImages;
    public Color CostTextColorFor_PlayerCanCoverTheCost;
    public Color CostTextColorFor_InsufficientFunds;
    public UIGamepadSelector[] GamepadSelectors;
    public GameObject HeroIconEquippedBy;
    
    [Header("Debug")]
    public int CostToUnlock;
    public bool IsLocked { get; private set; }
    public bool IsHighlighted = false;
    public AssetId StoredCardId;
    public Vector3 ScaleOnHighlighted = new Vector3(1.05f, 1.05f, 1.0f);
    public float ScaleSpeed = 4;
    
    /// <summary>
    /// A container counts as a slot while its Slot image object is active. This flag, not MyType,
    /// decides which gamepad selector is used and whether the tooltip is handled.
    /// </summary>
    public bool IsSlot
    {
        get { return Slot.gameObject.activeSelf; }
    }
    
    private List<Material> AllSlotGrayscaleMaterials = new List<Material>();
    /// <summary>
    /// The resting positions of the two lock halves, captured in Awake; the lock tweens move the
    /// halves relative to these.
    /// </summary>
    public Vector2 LockedPosition_Up;
    public Vector2 LockedPosition_Down;
    /// <summary>
    /// The instance ID serves as the DOTween id, so IsTweening and Kill affect only this
    /// container's lock tweens.
    /// </summary>
    public int LockAnimationId;
    /// <summary>
    /// Blocks overlapping cost pulses; only the cost text tween's completion callback clears it.
    /// </summary>
    public bool IsAnimatingCost = false;

    private void Awake()
    {
        // Card must be assigned before Awake, and OnDestroy removes these same handlers.
        Card.OnClicked += OnCardClicked;
        Card.OnEntered += OnMouseEntered;
        Card.OnExited += OnMouseExited;
        
        InitializeAllGreyScaleMaterials();

        // The layout positions read here are treated as the locked positions, so
        // ToggleLockedGraphics gives correct results only after Awake has run.
        LockedPosition_Up = LockedGraphics_Up.anchoredPosition;
        LockedPosition_Down = LockedGraphics_Down.anchoredPosition;
        
        LockAnimationId = this.GetInstanceID();
    }

    private void OnEnable()
    {
        UpdateActiveGamepadSelector();
    }

    private void OnDisable()
    {
        // Clearing the highlight means that, once re-enabled, Update eases the container back
        // toward normal scale and hides the tooltip.
        IsHighlighted = false;
    }

    private void OnDestroy()
    {
        Card.OnClicked -= OnCardClicked;
        Card.OnEntered -= OnMouseEntered;
        Card.OnExited -= OnMouseExited;
    }

    private void Update()
    {
        CostText.text = CostToUnlock.ToString();

        // Uses >=, so 50 coins against a cost of 50 gives the can-cover color.
        Color costColor = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CollectedCoins >= CostToUnlock
            ? CostTextColorFor_PlayerCanCoverTheCost
            : CostTextColorFor_InsufficientFunds;

        // Lerp by deltaTime × 4 closes about 4 × dt of the remaining gap each frame, roughly 6.7%
        // per frame at 60 fps, so the color fades instead of snapping.
        CostText.color = Color.Lerp(CostText.color, costColor, Time.deltaTime * 4);

        // On gamepad builds the scale is not eased here and stays where it is.
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == false)
        {
            Vector3 expectedScale = IsHighlighted ? ScaleOnHighlighted : Vector3.one;
            transform.localScale = Vector3.Lerp(transform.localScale, expectedScale, Time.deltaTime * ScaleSpeed);
        }

        if (ShouldHandleCardTooltip())
        {
            if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            {
                // Gamepad highlight is true when any active selector reports selected, and it
                // overwrites whatever the mouse handlers set.
                bool isSelected = false;
                for (int i = 0; i < GamepadSelectors.Length; i++)
                {
                    if (GamepadSelectors[i].gameObject.activeSelf)
                    {
                        if (GamepadSelectors[i].IsSelected())
                        {
                            isSelected = true;
                            break;
                        }
                    }
                }

                IsHighlighted = isSelected;

                // While the unlock screen has been called, the highlight is forced off, which also
                // hides the tooltip.
                if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance)
                    if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.HasBeenCalled)
                    {
                        IsHighlighted = false;
                    }
            }
            
            
            // Show or Hide is called every frame that the tooltip is handled, not only when the
            // highlight changes.
            if (IsHighlighted)
            {
                Card.Tooltip.Show();
            }
            else
            {
                Card.Tooltip.Hide();
            }
        }
    }

    /// <summary>
    /// Turns every selector off, then on gamepad builds turns exactly one back on: index 0 for
    /// slots, 1 for locked cards, 2 otherwise. This requires at least three entries.
    /// ToggleLockedGraphics does not call this method, so the selector reflects the lock state at
    /// the last call.
    /// </summary>
    public void UpdateActiveGamepadSelector()
    {
        for (int i = 0; i < GamepadSelectors.Length; i++)
        {
            GamepadSelectors[i].gameObject.SetActive(false);
        }
        
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == false)
            return;

        if (IsSlot)
        {
            GamepadSelectors[0].gameObject.SetActive(true);
            return;
        }

        if (IsLocked)
        {
            GamepadSelectors[1].gameObject.SetActive(true);
            return;
        }

        GamepadSelectors[2].gameObject.SetActive(true);
    }

    /// <summary>
    /// Applies the same state to every selector, including inactive ones.
    /// </summary>
    public void SetSelectorState(bool isSelected)
    {
        for (int i = 0; i < GamepadSelectors.Length; i++)
        {
            GamepadSelectors[i].SetState(isSelected);
        }
    }

    private bool ShouldHandleCardTooltip()
    {
        if (Card == null)
            return false;

        if (Card.Tooltip == null)
            return false;

        if (IsSlot)
            return false;

        return true;
    }

    /// <summary>
    /// The UICard overloads match the card's callbacks; the parameterless overloads set the same
    /// flag for callers that have no card.
    /// </summary>
    public void OnMouseEntered(UICard card)
    {
        IsHighlighted = true;
    }

    public void OnMouseEntered()
    {
        IsHighlighted = true;
    }

    public void OnMouseExited(UICard card)
    {
        IsHighlighted = false;
    }

    public void OnMouseExited()
    {
        IsHighlighted = false;
    }
    
    public void InitializeAllGreyScaleMaterials()
    {
        if (HasInit)
            return;
        
        HasInit = true;
        AllSlotGrayscaleMaterials.Clear();

        for (int i = 0; i < GrayscaleImages.Length; i++)
        {
            Material mat = Instantiate(GrayscaleImages[i].material);
            mat.name = GrayscaleImages[i].name;
            mat.SetFloat("_EffectAmount", 0.0f);
            GrayscaleImages[i].material = mat;
            
            AllSlotGrayscaleMaterials.Add(mat);
        }
    }

    public void SetColorToSlot(Color color)
    {
        Slot.color = color;
    }

    public void ToggleLockedGraphics(bool value, float duration = 0.0f)
    {
        IsLocked = value;

        // A positive duration animates the change; zero or a negative value applies it at once.
        if (duration > 0f)
        {
            // Running lock tweens are killed first so a new animation does not compete with an
            // unfinished one.
            if (DG.Tweening.DOTween.IsTweening(LockAnimationId))
            {
                DG.Tweening.DOTween.Kill(LockAnimationId);
            }
            
            // The lock object is activated even when unlocking, so the halves can be seen sliding
            // away.
            LockedGraphics.gameObject.SetActive(true);

            // The start and end points lie 200 units above and below the resting positions.
            Vector2 upperStartingPosition = LockedPosition_Up + (Vector2.up * 200);
            Vector2 lowerStartingPosition = LockedPosition_Down + (Vector2.down * 200);
            
            if (IsLocked)
            {
                // Locking slides the halves from 200 units out back to rest with an InBack ease
                // and sets alpha to 1 immediately.
                LockedGraphics_Up.DOAnchorPos(LockedPosition_Up, duration).From(upperStartingPosition).SetId(LockAnimationId).SetEase(Ease.InBack);
                LockedGraphics_Down.DOAnchorPos(LockedPosition_Down, duration).From(lowerStartingPosition).SetId(LockAnimationId).SetEase(Ease.InBack);
                LockedGraphics.GetComponent<CanvasGroup>().alpha = 1;
            }
            else
            {
                // Unlocking slides the halves out and fades the group over the last 30% of the
                // duration. With a duration of 1, the fade starts at 0.7 and lasts 0.3. The card
                // also grows to 1.1, and the lock object stays active at alpha 0.
                LockedGraphics_Up.DOAnchorPos(upperStartingPosition, duration).From(LockedPosition_Up).SetEase(Ease.OutCubic).SetId(LockAnimationId);
                LockedGraphics_Down.DOAnchorPos(lowerStartingPosition, duration).From(LockedPosition_Down).SetEase(Ease.OutCubic).SetId(LockAnimationId);
                LockedGraphics.GetComponent<CanvasGroup>().DOFade(0F, duration * 0.3f).SetDelay(duration * 0.7f).SetEase(Ease.OutSine).SetId(LockAnimationId);
                Card.transform.DOScale(Vector3.one * 1.1f, duration).SetEase(Ease.OutCubic).SetId(LockAnimationId);
            }
        }
        else
        {
            // The immediate path stops any lock tweens, shows or hides the lock object, snaps the
            // halves and alpha when locked, and resets the card to scale 1.
            if (DG.Tweening.DOTween.IsTweening(LockAnimationId))
            {
                DG.Tweening.DOTween.Kill(LockAnimationId);
            }
            
            LockedGraphics.gameObject.SetActive(IsLocked);

            if (IsLocked)
            {
                LockedGraphics_Up.anchoredPosition = LockedPosition_Up;
                LockedGraphics_Down.anchoredPosition = LockedPosition_Down;
                LockedGraphics.GetComponent<CanvasGroup>().alpha = 1;
            }

            if (Card)
            {
                Card.transform.localScale = Vector3.one;
            }
        }

    }
    
    /// <summary>
    /// AssetId.Nill marks a slot with no stored card.
    /// </summary>
    public bool SlotIsEmpty()
    {
        return StoredCardId == AssetId.Nill;
    }

    /// <summary>
    /// Only empty slots react. The accept sound plays before the switch, so ArtifactSlot and the
    /// card types play it but open nothing.
    /// </summary>
    public void OnSlotClicked()
    {
        if (SlotIsEmpty())
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
            switch (MyType)
            {
                case ContainerType.PotionSlot:
                    // Passing the sibling index means the container's order under its parent must
                    // match the handler's slot indexing.
                    SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.Show_CardsScreen(transform.GetSiblingIndex());
                    break;
                case ContainerType.EquipmentSlot:
                    SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.Show_CardsScreen(transform.GetSiblingIndex());
                    break;
                case ContainerType.HeroCard_Slot:
                    SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.Show_CardsScreen(transform.GetSiblingIndex());
                    break;
                case ContainerType.RuneSlot:
                    SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.Show_CardsScreen(transform.GetSiblingIndex());
                    break;
            }
        }
    }
    
    public void OnCardClicked(UICard card)
    {
        // Clicks are ignored while the unlock screen has been called.
        if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance)
            if (SingletonMonoBehaviour<UIUnlockCardScreen>.Instance.HasBeenCalled)
            {
                Debug.Log("Is animating, interaction is canceled!");
                return;
            }

        // Slot types remove the card at this index and card types interact with it; None and the
        // artifact types do nothing.
        switch (MyType)
        {
            case ContainerType.PotionSlot:
                SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.RemoveCardFromSlotByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.PotionCard:
                SingletonMonoBehaviour<UIAlchemistScreen>.Instance.ShopHandler.InteractWithCardByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.EquipmentSlot:
                SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.RemoveCardFromSlotByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.EquipmentCard:
                SingletonMonoBehaviour<UIBlacksmithScreen>.Instance.ShopHandler.InteractWithCardByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.HeroCard_Slot:
                SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.RemoveCardFromSlotByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.HeroCard_Card:
                SingletonMonoBehaviour<UITrainerScreen>.Instance.ShopHandler.InteractWithCardByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.RuneSlot:
                SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.RemoveCardFromSlotByIndex(transform.GetSiblingIndex());
                break;
            case ContainerType.RuneCard:
                SingletonMonoBehaviour<UIWagonMerchantScreen>.Instance.ShopHandler.InteractWithCardByIndex(transform.GetSiblingIndex());
                break;
        }
    }

    public void AnimateCostOnce()
    {
        if (IsAnimatingCost)
            return;
        
        IsAnimatingCost = true;

        float duration = 0.25f;
        // Two yoyo loops scale the text up by 1.3 in x and y over 0.25 s and back, 0.5 s in total.
        // Only this tween's completion clears IsAnimatingCost, and the cost icon pulses to 1.2
        // alongside it.
        CostText.transform.DOScale(Vector2.one * 1.3f, duration).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo).OnComplete(() => { IsAnimatingCost = false; });
        CostTypeRoot.transform.DOScale(Vector2.one * 1.2f, duration).SetEase(Ease.OutCubic).SetLoops(2, LoopType.Yoyo);
    }
    
    public void AnimateCardMovingToSlot()
    {
        // The card pops from 1.15 times its current scale back to the current scale in 0.2 s; a
        // scale of 1 starts at 1.15.
        Vector3 expectedScale = Card.transform.localScale;
        expectedScale *= 1.15f;
        
        Card.transform.DOScale(Card.transform.localScale, 0.2f).From(expectedScale).SetEase(Ease.OutCubic);
    }

    public void UpdateIsEquipped(bool isEquipped)
    {
        EquippedIcon.SetActive(isEquipped);
    }

    /// <summary>
    /// Nill hides the icon. Any other id looks up that character's prefab and copies its HeadIcon
    /// into the first child image, so the prefab must have a CreatureClothes component.
    /// </summary>
    public void UpdateEquippedByHeroIcon(AssetId hero)
    {
        if (hero == AssetId.Nill)
        {
            HeroIconEquippedBy.SetActive(false);
            return;
        }
        
        CreatureClothes equippedHero = SingletonMonoBehaviour<PrefabLibrary>.Instance.FindCharacter(hero).GetComponent<CreatureClothes>();
        HeroIconEquippedBy.transform.GetChild(0).GetComponent<Image>().sprite = equippedHero.HeadIcon;
        HeroIconEquippedBy.SetActive(true);
    }
}
