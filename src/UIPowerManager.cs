/*
 * Shows the active hero's cards as a fanned hand and moves that hand on and off screen each frame.
 * Update checks the game state, builds the list of slots to show from the hero's powers plus the
 * party cards, and binds them in order to the pooled UIPower children of Layout. It hides the
 * unused children, lays the active ones out in an arc, and then offsets each card's inner effect
 * transforms for highlight or targeting. HighlightedSlot and SelectingTargetForPowerSlot are read
 * here but not assigned in this file, except through the gamepad OnPointerEnter/OnPointerExit
 * calls. Layout needs at least as many children as cards shown, because children are fetched by
 * list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerManager : SingletonMonoBehaviour<UIPowerManager>
{
    public Transform Layout;

    public float RotationPerCard;
    public float HorizontaDistanceBetweenCards;
    public float HorizontalDistanceToAddPerCard;
    public float AngleToYMultiplier;

    public UIPower HighlightedSlot;
    public UIPower SelectingTargetForPowerSlot;
    public float MaxScaleEffectOnHighlight = 1.2f;

    public Vector3 MoveDownOnSelectedPosition = new Vector3(0f, -200f, 0f);
    public Vector3 MoveUpOnHighlightedPosition = new Vector3(0f, 400f, 0f);
    public Vector3 MoveOnTargetedPosition = new Vector3(0f, -250f, 0f);

    public Vector2 LayoutAtLowPos_VisibleTitles;
    public Vector2 LayoutAtLowPos_Default;
    public Vector2 LayoutAtHiddenPos;
    
    public float LayoutMoveSpeed = 15f;

    [Header("Gamepad")]
    public float Gamepad_LayoutVisibleHeight = 90f;

    public float Gamepad_LayoutAtLowPos = -22f;
    public float Gamepad_LayoutScale = 1.07f;
    public float Gamepad_ScaleOfHighlightedCard = 1.2f;
    public bool CardsAreInVisiblePosition_Gamepad = true;

    [Header("Debug")]
    public int AvailableCardsCountForGamepad;
    public int HighlightedCardIndex;
    private float LastTimeChangedCharacter;
    private Creature LastCreatureCardsShowing;
    public bool? OverrideVisibility = null;

    /// <summary>
    /// The gamepad check comes before the settings check, so on gamepad the visibility-height
    /// option is ignored and only the y of Gamepad_LayoutAtLowPos is used.
    /// </summary>
    Vector2 LayoutLowPos { get
        {
            if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
            {
                return new Vector2(0f, Gamepad_LayoutAtLowPos);
            } else if(SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CardsVisibilityHeight == CardsVisibilityHeightMode.VisibleTitles)
            {
                return LayoutAtLowPos_VisibleTitles;
            } else
            {
                return LayoutAtLowPos_Default;
            }
        } 
    }

    /// <summary>
    /// Clicks the first child of Layout as a quick cast. It then picks the target at position only
    /// if that click left the manager in targeting mode; otherwise the click alone decides what
    /// happens.
    /// </summary>
    public void QuickCastAttackAt(Vector2Int position)
    {
        Layout.transform.GetChild(0).GetComponent<UIPower>().OnPointerClick();

        var uiPowerManager = SingletonMonoBehaviour<UIPowerManager>.Instance;
        if (uiPowerManager.SelectingTargetForPowerSlot != null)
        {
            SingletonMonoBehaviour<PlayerInput>.Instance.SelectTarget(position, true);
        }
    }

    void Start()
    {
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            // Scales the whole hand once at startup, so every card spacing and offset below is
            // multiplied on screen by Gamepad_LayoutScale.
            Layout.localScale = Vector3.one * Gamepad_LayoutScale;
        }
        MoveAllCardsToCenterNow();
        // Starts the layout at the hidden position, so the lerp in Update slides it into view
        // instead of it popping in.
        Layout.GetComponent<RectTransform>().anchoredPosition = LayoutAtHiddenPos;
    }

    void Update()
    {
        // Keeps the hand's active state in line with the global interface flag. Comparing first
        // avoids calling SetActive every frame.
        if (Layout.gameObject.activeSelf != SingletonMonoBehaviour<GameBoot>.Instance.ShouldInterfaceBeVisible)
        {
            Layout.gameObject.SetActive(SingletonMonoBehaviour<GameBoot>.Instance.ShouldInterfaceBeVisible);
        }

        // Cards show only while playing, with a non-monster character taking its turn, no
        // turn-order animation running and no hero held by the skull. Every one of these must
        // hold.
        var showCards = SingletonMonoBehaviour<Game>.Instance.State == Game.GameStateId.Playing &&
                        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter != null &&
                        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Team != CreatureTeamId.Monsters &&
                        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.IsAnimatingTurnOrder == false &&
                        (SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull == null);

        if (showCards)
        {
            // The list is copied so that removing or reordering entries below never changes the
            // hero's own Powers list.
            List<PowerSlot> showingPowers = new List<PowerSlot>(SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Powers);
            if (SingletonMonoBehaviour<Game>.Instance.PartyCards.Count > 0)
            {
                showingPowers.AddRange(SingletonMonoBehaviour<Game>.Instance.PartyCards);
            }

            // After each RemoveAt the index is stepped back, so the element that shifted into slot
            // i is checked too. Hidden cards and passive equipment or rune cards are dropped.
            for (int i = 0; i < showingPowers.Count; i++)
            {
                if (showingPowers[i].PowerPrefabInstance.ShouldBeVisibleAtHand() == false)
                {
                    showingPowers.RemoveAt(i);
                    i--;
                } else if(showingPowers[i].PowerPrefabInstance.Group == CardGroupId.EquipmentCard && showingPowers[i].PowerPrefabInstance.HowToTarget.CastType == PowerCastingTypeId.Passive)
                {
                    showingPowers.RemoveAt(i);
                    i--;
                } else if (showingPowers[i].PowerPrefabInstance.Group == CardGroupId.RuneCard && showingPowers[i].PowerPrefabInstance.HowToTarget.CastType == PowerCastingTypeId.Passive)
                {
                    showingPowers.RemoveAt(i);
                    i--;
                }
            }

            // Always put skip turn at the end
            for (int i = 0; i < showingPowers.Count; i++)
            {
                // Only the first slot holding a SkipTurnPower is moved to the end. The break stops
                // the loop once it has moved.
                var s = showingPowers[i];
                var skipPower = s.PowerPrefabInstance.GetComponent<SkipTurnPower>();
                if(skipPower != null)
                {
                    showingPowers.RemoveAt(i);
                    showingPowers.Add(s);
                    break;
                }
            }

            for (int i = 0; i < showingPowers.Count; i++)
            {
                // The child at index i always shows list entry i. It is rebound only when it is
                // inactive, unbound or holding a different power, so a card that stays the same is
                // not rebound each frame.
                var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
                if (ui.gameObject.activeSelf == false || ui.PowerSlotRef == null || ui.PowerRef != showingPowers[i].PowerPrefabInstance)
                {
                    ui.Bind(showingPowers[i]);
                    ui.gameObject.SetActive(true);
                }
                // Party cards are not in the hero's powers, so they get their index among the party
                // cards.
                ui.PowerIndex = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.GetPowerIndex(showingPowers[i]) ?? SingletonMonoBehaviour<Game>.Instance.PartyCards.IndexOf(showingPowers[i]);
            }

            // Disable non-used Layout cards
            for (int i = showingPowers.Count; i < Layout.transform.childCount; i++)
            {
                // Children past the number of shown cards are switched off. The fan layout below
                // skips them and parks them at the centre.
                var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
                if (ui.gameObject.activeSelf)
                {
                    ui.gameObject.SetActive(false);
                }
            }

            // A forced false override hides every card after binding. Because the hidden cards are
            // inactive, the next frame binds and activates them again before hiding them once
            // more.
            if(OverrideVisibility.HasValue && OverrideVisibility.Value == false)
            {
                for (int i = 0; i < Layout.transform.childCount; i++)
                {
                    var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
                    if (ui.gameObject.activeSelf)
                    {
                        ui.gameObject.SetActive(false);
                    }
                    if (ui.ActiveCard.Tooltip)
                    {
                        ui.ActiveCard.Tooltip.HideInstantly();
                    }
                }
            }
        } else
        {
            // When cards should not show, only the tooltips are hidden here. The cards stay active
            // while the layout slides to the hidden position.
            for (int i = 0; i < Layout.transform.childCount; i++)
            {
                var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
                if (ui.ActiveCard.Tooltip)
                {
                    ui.ActiveCard.Tooltip.HideInstantly();
                }
            }
        }

        // The fan placement runs first and the highlight and target offsets run second. The second
        // step reads each card's fan y and resets the raycast padding that the first step clears.
        MoveAllCardsToDefaultPosAndRot(true);
        UpdateTargetedAndHighlightedSlot(true);

        RectTransform layoutRect = Layout.GetComponent<RectTransform>();
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            UpdateAvailableCardsCount();
            HandleHighlightCardInteractionAndLayoutPosition(layoutRect, showCards);
        } else
        {
            Vector2 targetPos = LayoutAtHiddenPos;
            if (showCards)
            {
                targetPos = LayoutLowPos;
            }
            // Lerp with LayoutMoveSpeed times deltaTime moves a fixed share of the remaining gap
            // each frame. At 60 fps, 15 × 0.0167 ≈ 0.25, so the layout closes about a quarter of
            // the distance per frame.
            layoutRect.anchoredPosition = Vector2.Lerp(layoutRect.anchoredPosition, targetPos, LayoutMoveSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Snaps every child, active or not, to the layout centre with no rotation. There is no lerp
    /// here.
    /// </summary>
    public void MoveAllCardsToCenterNow()
    {
        for (int i = 0; i < Layout.childCount; i++)
        {
            var cardRect = Layout.GetChild(i).GetComponent<RectTransform>();
            cardRect.anchoredPosition = Vector2.zero;
            var ui = cardRect.GetComponent<UIPower>();
            ui.ActiveCard.RotationEffect.localRotation = Quaternion.identity;
        }
    }

    void HandleHighlightCardInteractionAndLayoutPosition(RectTransform layout, bool layoutShouldBeVisible)
    {
        // The index is clamped only when there are cards. For example, an index of 7 with 5 cards
        // becomes 4.
        if(AvailableCardsCountForGamepad > 0)
        {
            HighlightedCardIndex = Mathf.Clamp(HighlightedCardIndex, 0, AvailableCardsCountForGamepad - 1);
        }

        // With a visible hand this is the lowered gamepad position, not the raised one. The raised
        // height is used only while cards are set to the visible state.
        var targetPos = layoutShouldBeVisible? Gamepad_LayoutAtLowPos * Vector2.up : LayoutAtHiddenPos;
        if (CardsAreInVisiblePosition_Gamepad && layoutShouldBeVisible)
        {
            // The highlight is switched only when the selected child differs from the current one,
            // so enter and exit are not fired every frame.
            if (HighlightedSlot != Layout.GetChild(HighlightedCardIndex).GetComponent<UIPower>())
            {
                if(HighlightedSlot) HighlightedSlot.OnPointerExit();
                Layout.GetChild(HighlightedCardIndex).GetComponent<UIPower>().OnPointerEnter();
            }
            targetPos = Gamepad_LayoutVisibleHeight * Vector2.up;
        } else
        {
            // While the hand is lowered or hidden, any highlighted card is released.
            if(HighlightedSlot) HighlightedSlot.OnPointerExit();
        }

        layout.anchoredPosition = Vector2.Lerp(layout.anchoredPosition, targetPos, LayoutMoveSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Counts the active Layout children. The gamepad code uses this count as the upper bound for
    /// HighlightedCardIndex.
    /// </summary>
    void UpdateAvailableCardsCount()
    {
        List<RectTransform> availableCardRects = new List<RectTransform>();
        for(int i = 0; i < Layout.childCount; i++)
        {
            var cardRect = Layout.GetChild(i).GetComponent<RectTransform>();
            if(cardRect.gameObject.activeSelf)
            {
                availableCardRects.Add(cardRect);
            }
        }

        AvailableCardsCountForGamepad = availableCardRects.Count;
    }

    public void InvertCardVisibilityForGamepad()
    {
        CardsAreInVisiblePosition_Gamepad = !CardsAreInVisiblePosition_Gamepad;
    }

    /// <summary>
    /// Checks the first N children of Layout, where N is the number of powers the active character
    /// has. It returns the first child whose PowerRef matches, or null.
    /// </summary>
    public UIPower GetBoundUIPower(BasePower power)
    {
        var powers = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.Powers;
        for (int i = 0; i < powers.Count; i++)
        {
            var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
            if (ui.PowerRef == power)
                return ui;
        }
        return null;
    }

    /// <summary>
    /// Changes only each card's PositionEffect, ScaleEffect and RotationEffect, which sit on top of
    /// the fan placement of the card's own rect. The targeting state takes precedence over the
    /// highlight, and inactive children are skipped.
    /// </summary>
    public void UpdateTargetedAndHighlightedSlot(bool withLerp)
    {
        for (int i = 0; i < Layout.transform.childCount; i++)
        {
            var ui = Layout.transform.GetChild(i).GetComponent<UIPower>();
            if (ui.gameObject.activeSelf == false)
                continue;

            // The card's fan y is subtracted from the targets below, so a raised or targeted card
            // ends at the same height wherever it sits in the arc. For example, a card at y=12
            // gets an effect y of 388, for a total of 400.
            Vector3 layoutYOffset = ui.GetComponent<RectTransform>().anchoredPosition.y * Vector2.up;

            var card = ui.ActiveCard;
            if (SelectingTargetForPowerSlot != null)
            {
                // While a target is being chosen, every other card drops by
                // MoveDownOnSelectedPosition and only the selected card goes to
                // MoveOnTargetedPosition.
                Vector2 targetPos = MoveDownOnSelectedPosition;
                if(SelectingTargetForPowerSlot == ui)
                {
                    targetPos = MoveOnTargetedPosition - layoutYOffset;
                }

                if (withLerp)
                {
                    card.PositionEffect.anchoredPosition = Vector3.Lerp(card.PositionEffect.anchoredPosition, targetPos, Time.deltaTime * 10f);
                } else
                {
                    card.PositionEffect.anchoredPosition = targetPos;
                }

                continue;
            }

            if (ui == HighlightedSlot)
            {
                var isGamepad = SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion();

                float scale = Gamepad_ScaleOfHighlightedCard;
                if(isGamepad == false)
                {
                    scale = MaxScaleEffectOnHighlight;
                }
                Vector3 scaleVector = Vector3.one * scale;

                // The highlight scale is always lerped, even when withLerp is false. Only the
                // position honours the flag.
                card.ScaleEffect.localScale = Vector3.Lerp(card.ScaleEffect.localScale, scaleVector, Time.deltaTime * 10f);

                Vector2 targetPos = MoveUpOnHighlightedPosition - layoutYOffset;
                if (withLerp)
                {
                    card.PositionEffect.anchoredPosition = Vector3.Lerp(card.PositionEffect.anchoredPosition, targetPos, Time.deltaTime * 20f);
                } else
                {
                    card.PositionEffect.anchoredPosition = targetPos;
                }


                // The highlighted card is straightened at once, which overrides the fan rotation
                // set for this frame.
                card.RotationEffect.localRotation = Quaternion.identity;

                if (isGamepad==false && SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CardsVisibilityHeight == CardsVisibilityHeightMode.VisibleTitles)
                {
                    // A negative bottom padding extends the card's hit area 100 units down. This
                    // applies only to the mouse with visible titles, and the fan layout resets it
                    // to zero every frame.
                    ui.ActiveCard.CollisionImage.GetComponent<Image>().raycastPadding = new Vector4(0f, -100f, 0f, 0f);
                }

                continue;
            }

            if (withLerp)
            {
                // Cards that are neither highlighted nor targeted relax back to scale 1 and zero
                // offset.
                card.ScaleEffect.localScale = Vector3.Lerp(card.ScaleEffect.localScale, Vector3.one, Time.deltaTime * 10f);
                card.PositionEffect.anchoredPosition = Vector3.Lerp(card.PositionEffect.anchoredPosition, Vector3.zero, Time.deltaTime*10f);
            } else
            {
                card.ScaleEffect.localScale = Vector3.one;
                card.PositionEffect.anchoredPosition = Vector3.zero;
            }
        }
    }

    [ContextMenu("Test")]
    public void Test()
    {
        MoveAllCardsToDefaultPosAndRot();
    }

    /// <summary>
    /// Parks inactive cards half a width to the right and lays the active ones out in a symmetric
    /// arc. With 3 cards 100 wide, spacing 20, 5 added per card and 5° per card: the gap is 30, the
    /// total width is 2×(100+30)=260, x is -130, 0 and 130, z is -5, 0 and 5, and the outer cards
    /// rise 5×AngleToYMultiplier.
    /// </summary>
    void MoveAllCardsToDefaultPosAndRot(bool useLerp = false)
    {
        List<RectTransform> availableCardRects = new List<RectTransform>();
        for (int i = 0; i < Layout.childCount; i++)
        {
            var cardRect = Layout.GetChild(i).GetComponent<RectTransform>();
            if (cardRect.gameObject.activeSelf == false)
            {
                cardRect.anchoredPosition = new Vector2(cardRect.rect.width / 2f, 0f);
                var ui = cardRect.GetComponent<UIPower>();
                ui.ActiveCard.RotationEffect.localRotation = Quaternion.identity;
            } else
            {
                availableCardRects.Add(cardRect);
            }
        }

        // The gap between cards grows with the card count. With a single card, (1-1) adds nothing.
        float horizontaDistanceToAdd = HorizontaDistanceBetweenCards + ((availableCardRects.Count - 1) * HorizontalDistanceToAddPerCard);
        float totalWidth = 0f;
        // The last card's width is left out of the total, so the centres of the outer cards, not
        // their edges, sit symmetric around x=0.
        for (int i = 0; i < availableCardRects.Count - 1; i++)
        {
            var cardRect = availableCardRects[i];
            totalWidth += cardRect.rect.width;
            totalWidth += horizontaDistanceToAdd;
        }

        float totalRotation = ((availableCardRects.Count - 1) * RotationPerCard);

        float xStart = -totalWidth / 2f;

        for (int i = 0; i < availableCardRects.Count; i++)
        {
            var cardRect = availableCardRects[i];

            var rotEffect = cardRect.GetComponent<UIPower>().ActiveCard.RotationEffect;

            // The rotation is mirrored when applied, so the left cards tilt one way and the right
            // cards the other. The centre card stays at 0° only when the count is odd.
            float zRotation = -(totalRotation / 2f) + (RotationPerCard * (float)i);
            float invertedZRotation = zRotation * -1f;

            Vector2 pos;
            pos.x = xStart + (i * (cardRect.rect.width + horizontaDistanceToAdd));
            pos.y = Mathf.Abs(zRotation) * AngleToYMultiplier;

            // Position eases at 8 per second and rotation at 6, so the two do not settle together.
            float speed = 8f;
            if (useLerp == false)
            {
                cardRect.anchoredPosition = pos;
                rotEffect.localRotation = Quaternion.Euler(0, 0, invertedZRotation);
            } else
            {
                cardRect.anchoredPosition = Vector2.Lerp(cardRect.anchoredPosition, pos, Time.deltaTime*speed);
                rotEffect.localRotation = Quaternion.Lerp(rotEffect.localRotation, Quaternion.Euler(0, 0, invertedZRotation), Time.deltaTime * 6f);
            }

            // Resets the hit-area padding of every active card each frame. The highlight step then
            // sets it again for the highlighted card only.
            cardRect.GetComponent<UIPower>().ActiveCard.CollisionImage.GetComponent<Image>().raycastPadding = Vector4.zero;
        }
    }
}
