/*
 * Curse that cuts the owner's movement for the rest of the combat. Initialize subtracts
 * MovementDebuff from MaxSquaresToMovePerAction at once, so 5 squares become 3 with the default 2.
 * On ExitCombat the same amount is added back, the status is cleared and the power's slot is
 * removed from the owner's Powers.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curse_ReducedMovementPower : BasePower
{
    public int MovementDebuff = 2;

    public override void Initialize()
    {
        AddAsActiveStatusPower();
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        // Apply debuff immediately
        OwnerRef.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction -= MovementDebuff;
    }

    public override bool IsPositiveEffect()
    {
        return false;
    }
    void ExitCombat(EventArguments args)
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        // Restore debuff
        OwnerRef.GetComponent<Creature>().PrimaryActions.MaxSquaresToMovePerAction += MovementDebuff;
        RemoveAsActiveStatusPower();
        OwnerRef.GetComponent<Creature>().Powers.Remove(PowerSlotRef);
    }
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, MovementDebuff);
    }
}
