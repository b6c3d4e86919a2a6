/*
 * Strikes back at a creature that hurts the owner. The handler is subscribed to
 * OnAfterReceiveDamageSource and ignores events where the owner is not the defender. UseRoutine
 * does nothing.
 */
using System.Collections;
using UnityEngine;

public class ReflectDamagePower : BasePower
{
    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnBeforeAttackerApplyDamageSourceToEnemy, this);
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield break;
    }

    private void OnBeforeAttackerApplyDamageSourceToEnemy(EventArguments args)
    {
        DamageSourceEventArgs dse = args as DamageSourceEventArgs;
        if (dse.Defender != OwnerRef)
        {
            return;
        }

        // Reflection needs real health loss and an attacker that is a Creature. The returned
        // amount is OriginalDamage + BonusDamage, so a 3 + 1 hit sends 4 back no matter how much
        // health was actually lost. The damage is dealt on the owner's team.
        if (dse.HealthLostAfterDamage > 0 && dse.Attacker != null && dse.Attacker.GetComponent<Creature>() != null)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
            dse.Attacker.GetComponent<Health>().ReceiveDamageSource(this, dse.OriginalDamage + dse.BonusDamage, OwnerRef, dse.AttackDamageId, OwnerRef.GetComponent<Creature>().Team);
        }
	}
}
