/*
 * Binds one power instance to its owning map object, counts its uses in the current combat and
 * decides whether it can be cast right now. Initialize must run after PowerPrefabInstance and
 * Owner are set, because it hands this slot and the owner to the power before calling the power's
 * own Initialize.
 */
using UnityEngine;
using NaughtyAttributes;

public class PowerSlot
{
    public GameObject OriginalPrefabRef { get; set; }
    public BasePower PowerPrefabInstance { get; set; }
    public MapObject Owner { get; set; }
    public int TimesUsedThisCombat { get; set; }
    public int Charges = 1;

    public void Initialize()
    {
        PowerPrefabInstance.OwnerRef = Owner;
        PowerPrefabInstance.PowerSlotRef = this;
        PowerPrefabInstance.Initialize();
    }

    /// <summary>
    /// The checks are tried in order and the first failing one returns false; a null Owner skips
    /// only the primary-action test.
    /// </summary>
    public bool IsAvailableToUseRightNow()
    {
        if (PowerPrefabInstance.IsOncePerBattle &&  TimesUsedThisCombat > 0)
        {
            return false;
        }

        // Attack cards need the owner to have a primary action left
        if (PowerPrefabInstance.Group == CardGroupId.AttackCard && Owner != null && Owner.GetComponent<Creature>().PrimaryActions.Amount <= 0)
        {
            return false;
        }

        // If the player's hero is trapped in the Skull of Fate, only Powers usable from inside it are available
        if (SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull != null
            && SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull.GetComponent<Creature>().PlayerOwnerRef == SingletonMonoBehaviour<PlayerInput>.Instance.PlayerRef
            && !PowerPrefabInstance.HowToTarget.HasRequiredState(PowerCastingRequiredStateId.MustBeSummonedInSkullOfFate))
        {
            return false;
        }

        // Powers that require combat are unavailable whenever the turn system is in any other
        // state.
        if (PowerPrefabInstance.HowToTarget.HasRequiredState(PowerCastingRequiredStateId.MustBeInCombat) && 
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.State != CharacterTurnSystem.TurnBasedStateId.Combat)
        {
            return false;
        }

        return true;
    }
}
