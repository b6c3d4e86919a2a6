/*
 * Builds up bonus damage for the owner each time it is hit by a default weapon attack, and adds
 * that bonus to its own default weapon attacks. For example, with BonusDamage 1, three hits taken
 * give +3 on every later weapon attack until combat ends. At combat end, ExitCombat resets the
 * total and removes the status marker.
 */
using UnityEngine;

public class EnragePower : BasePower
{
    public int BonusDamage = 1;
    /// <summary>
    /// Running total of gained bonus; the status marker is added when this first leaves zero.
    /// </summary>
    private int BonusDamageToApply;
    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, BonusDamage);
    }

    /// <summary>
    /// The hover text shows the current accumulated total, while the plain tooltip shows the
    /// per-hit increment.
    /// </summary>
    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, BonusDamageToApply);
    }

    private void EnterCombat(EventArguments args)
    {
    }
    private void ExitCombat(EventArguments args)
    {
        BonusDamageToApply = 0;
        RemoveAsActiveStatusPower();
    }
    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        if (data.Attacker == OwnerRef)
        {
            if (data.CardUsed != null && data.CardUsed.IsDefaultNormalWeaponCard())
            {
                data.BonusDamage += BonusDamageToApply;
            }
        }
    }
    private void OnAfterReceiveDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        if (data.Defender == OwnerRef)
        {
            if (data.CardUsed != null && data.CardUsed.IsDefaultNormalWeaponCard())
            {
                // The check happens before the increment, so the marker is added only on the first
                // qualifying hit of a build-up.
                if(BonusDamageToApply == 0)
                {
                    AddAsActiveStatusPower();
                }
                BonusDamageToApply += BonusDamage;
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
            }
        }
    }
}
