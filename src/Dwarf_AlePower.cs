/*
 * Turns the owner's next damage source into a stronger, block-piercing hit. Using the power
 * subscribes the damage handler and shows the status marker, since Initialize subscribes nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Dwarf_AlePower : BasePower
{
    public int BonusDamage = 5;

    public override void Initialize()
    {
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, BonusDamage);
    }

    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        return string.Format(baseText, BonusDamage);
    }

    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        if (data.Attacker == OwnerRef)
        {
            data.DamageModifiers.Add(DamageSourceModifierId.PiercesBlock);
            data.BonusDamage += BonusDamage;
            // The handler unsubscribes itself and removes the marker on the first matching hit, so
            // the bonus applies only once per use.
            MapEvents.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
            RemoveAsActiveStatusPower();
        }
    }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield return null;

        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        VisualEffectsManagement.Instance.PlayEffect("AleEffect", Vector2.zero);

        AddAsActiveStatusPower();
    }
}
