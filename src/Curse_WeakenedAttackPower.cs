/*
 * Curse that weakens the owner's weapon damage until combat ends. OnBeforeApplyDamageSource adds
 * DamageDebuff as damage reduction on the owner's default normal weapon attacks. ExitCombat
 * unsubscribes both handlers, clears the status and removes the slot from the owner's Powers.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curse_WeakenedAttackPower : BasePower
{
    public int DamageDebuff = 5;
    public override void Initialize()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        AddAsActiveStatusPower();
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    void ExitCombat(EventArguments args)
    {
        RemoveAsActiveStatusPower();
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        OwnerRef.GetComponent<Creature>().Powers.Remove(PowerSlotRef);
    }

    public override bool IsPositiveEffect()
    {
        return false;
    }
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, DamageDebuff);
    }

    void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs source = args as DamageSourceEventArgs;

        if (source.Attacker != null 
            && source.Attacker.GetComponent<Creature>() != null
            && source.CardUsed != null 
            && source.CardUsed.IsDefaultNormalWeaponCard()
            && source.Attacker == OwnerRef)
        {
            // Only damage above DamageDebuff + 1 is reduced: with 5, a final damage of 7 gets the
            // reduction, while 6 or less does not.
            if(source.FinalDamageToApply > DamageDebuff + 1)
                source.DamageReduction += DamageDebuff;
        }
    }

}
