/*
 * Drives one power slot's card in the player's hand UI. Bind picks which of the three card visuals
 * (hero, equipment or rune) is active, and ActiveCard then returns that one. Update refreshes
 * visibility, glow and grayscale every frame from the shared UIPowerManager highlight and
 * target-selection state and from CharacterTurnSystem events. Pointer handlers write that same
 * shared state. A click either sends a UsePower command straight away or puts the manager into
 * ground-target selection for this slot. Bind must run before the pointer handlers, because they
 * read PowerSlotRef without a null check.
 */
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.EventSystems;



public class UIPower : MonoBehaviour
{
    public UICard UIHeroCardRef;

    public UICard UIEquipmentCardRef;
    public UICard UIRuneCardRef;

    /// <summary>
    /// Falls through hero, then equipment, and otherwise returns the rune card, even when none is
    /// active. Bind keeps exactly one active so the choice is unambiguous.
    /// </summary>
    public UICard ActiveCard => UIHeroCardRef.gameObject.activeSelf ? UIHeroCardRef : UIEquipmentCardRef.gameObject.activeSelf ? UIEquipmentCardRef : UIRuneCardRef;
    public PowerSlot PowerSlotRef { get; private set; }
    public BasePower PowerRef
    {
        get
        {
            // Returns the slot's live instance. Bind, by contrast, reads the group from
            // OriginalPrefabRef.
            return PowerSlotRef.PowerPrefabInstance;
        }
    }
    public int PowerIndex { get; set; }
    public void Bind(PowerSlot power)
    {
        PowerSlotRef = power;

        // Equipment and artifact cards share the equipment visual, rune cards use the rune visual,
        // and every other group uses the hero visual. Each branch also deactivates the other two.
        if (power.OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.EquipmentCard || power.OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.ArtifactCard)
        {
            if (!UIEquipmentCardRef.gameObject.activeSelf) UIEquipmentCardRef.gameObject.SetActive(true);
            if (UIHeroCardRef.gameObject.activeSelf) UIHeroCardRef.gameObject.SetActive(false);
            if (UIRuneCardRef.gameObject.activeSelf) UIRuneCardRef.gameObject.SetActive(false);

        }
        else if (power.OriginalPrefabRef.GetComponent<BasePower>().Group == CardGroupId.RuneCard)
        {
            if (!UIRuneCardRef.gameObject.activeSelf) UIRuneCardRef.gameObject.SetActive(true);
            if (UIHeroCardRef.gameObject.activeSelf) UIHeroCardRef.gameObject.SetActive(false);
            if (UIEquipmentCardRef.gameObject.activeSelf) UIEquipmentCardRef.gameObject.SetActive(false);

        }
        else
        {
            if (!UIHeroCardRef.gameObject.activeSelf) UIHeroCardRef.gameObject.SetActive(true);
            if (UIEquipmentCardRef.gameObject.activeSelf) UIEquipmentCardRef.gameObject.SetActive(false);
            if (UIRuneCardRef.gameObject.activeSelf) UIRuneCardRef.gameObject.SetActive(false);
        }

        // An empty title or description is only logged, and setup still goes ahead.
        if (string.IsNullOrEmpty(PowerRef.Title))
        {
            Debug.Log("Null title for: " + PowerRef.name);
        }
        if (string.IsNullOrEmpty(PowerRef.Description))
        {
            Debug.Log("Null Description for: " + PowerRef.name);
        }
        ActiveCard.SetupPowerCard(PowerRef);
    }


    private void Update()
    {
        if (PowerSlotRef == null) return;

        // The card canvas shows only while this slot is hovered or is the one picking a target.
        if (SingletonMonoBehaviour<UIPowerManager>.Instance.HighlightedSlot == this
            || SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot == this) ActiveCard.SetCanvasVisibility(true);
        else ActiveCard.SetCanvasVisibility(false);

        bool available = false;

        if (PowerSlotRef.PowerPrefabInstance.HowToTarget.CastType == PowerCastingTypeId.Passive)
        {
            // A passive power glows only when IsPositiveEffect returns false. Other powers glow
            // when the slot reports it is usable now.
            if (!PowerSlotRef.PowerPrefabInstance.IsPositiveEffect())
            {
                available = true;
            }
        }
        else
        {
            //determine glow
            if (PowerSlotRef.IsAvailableToUseRightNow()) available = true;
        }

        // Any active or waiting turn event turns the glow off, whatever was decided above.
        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Count > 0 || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Count > 0)
        {
            available = false;
        }


        if(available)
        {
            ActiveCard.SetActiveGlow(PowerRef);
        }
        else
        {
            ActiveCard.SetInactiveGlow();
        }


        bool pastMaxUses = false;

        // Only once-per-battle powers can go fully grey (factor 1) after one use this combat.
        // Every other card stays at 0.1.
        if (PowerSlotRef.PowerPrefabInstance.IsOncePerBattle)
        {
            if (PowerSlotRef.TimesUsedThisCombat > 0)
            {
                pastMaxUses = true;
            }
        }

        if (pastMaxUses)
        {
            ActiveCard.SetGrayscaleFactor(1);
        }
        else
        {
            ActiveCard.SetGrayscaleFactor(.1f);
        }


        // Runs last, so in a video build it overrides the glow and grayscale set above on every
        // frame.
        if(SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild)
        {
            ActiveCard.DisableGlow();
            ActiveCard.SetGrayscaleFactor(0);
        }
    }

    public void OnPointerEnter()
    {
        // Hovering is ignored while any slot is picking a target, so the highlight cannot move
        // away mid-selection.
        if (SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot != null) return;

        if (ActiveCard.Tooltip)
            ActiveCard.Tooltip.Show();

        // While the choose-card screen is visible, hover goes to that screen's highlight instead
        // of the power manager.
        if(SingletonMonoBehaviour<UIChooseCardScreen>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<UIChooseCardScreen>.Instance.HighlightedCard = transform;
        }
        else
            SingletonMonoBehaviour<UIPowerManager>.Instance.HighlightedSlot = this;
    }

    public void OnPointerExit()
    {
        // Clears the manager highlight without checking that it points at this slot.
        SingletonMonoBehaviour<UIPowerManager>.Instance.HighlightedSlot = null;
        if (SingletonMonoBehaviour<UIChooseCardScreen>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<UIChooseCardScreen>.Instance.HighlightedCard = null;

        }

        if (ActiveCard.Tooltip)
        {
            ActiveCard.Tooltip.Hide();
        }
    }
    /// <summary>
    /// The checks run in a fixed order. Wrong turn, too few frames without blockers, an attack card
    /// with no primary actions left, or an unusable slot each play the error sound and stop. An
    /// ongoing target selection stops silently, but only after the turn and frame checks.
    /// </summary>
    public void OnPointerClick()
    {
        //Can only click on my own cards if it's my turn
        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter == null
            || SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveTurnCharacter.PlayerOwnerRef != SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            return;
        }

        if (!SingletonMonoBehaviour<PlayerInput>.Instance.HasEnoughFramesWithoutBlockers())
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            return;
        }
        if (SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot != null) return;

        if (PowerSlotRef.PowerPrefabInstance.Group == CardGroupId.AttackCard)
        {
            if (PowerSlotRef.Owner.GetComponent<Creature>().PrimaryActions.Amount <= 0)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                return;
            }
        }

        if (!PowerSlotRef.IsAvailableToUseRightNow())
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            return;
        }
        SingletonMonoBehaviour<WalkPath>.Instance.Hide();
        // The walk preview is hidden and the stored grid click is cleared before the power takes
        // over input.
        SingletonMonoBehaviour<PlayerInput>.Instance.PreviousClickGridPosition = null;

        switch (PowerRef.HowToTarget.CastType)
        {
            case PowerCastingTypeId.NoTarget:
                SingletonMonoBehaviour<UIPowerManager>.Instance.HighlightedSlot = null;
                InputActions.InputCommand c = new InputActions.UsePower_InputCommand
                {
                    PlayerId = (byte)SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef.Id,
                    PowerIndex = (byte)PowerIndex,
                    UseFromPosition = null,
                    TargetSquare = new Vector2Int(0, 0),
                };
                SingletonMonoBehaviour<PlayerInput>.Instance.PerformCommand(
                     c
                    );

                break;
            case PowerCastingTypeId.CastOnGround:
                // From here on, hovers and further card clicks are ignored until the manager
                // clears this field. The target collector starts empty for the new selection.
                SingletonMonoBehaviour<UIPowerManager>.Instance.SelectingTargetForPowerSlot = this;
                SingletonMonoBehaviour<PlayerInput>.Instance.NTargetCollector.Clear();
                break;
            // Passive powers, and any cast type not listed, do nothing on click apart from the
            // tooltip check below.
            case PowerCastingTypeId.Passive:
                break;

        }

        if (ActiveCard.Tooltip)
        {
            // The `if (ActiveCard.Tooltip)` test uses Unity's object truth check, which is false
            // for a missing or destroyed tooltip.
            if (PowerRef.IsConsumable || PowerRef.HowToTarget.CastType == PowerCastingTypeId.NoTarget)
            {
                //Hide it right away, since we're using a no target power
                ActiveCard.Tooltip.Hide();
            }
        }
    }





}
