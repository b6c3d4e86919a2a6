/*
 * Hits back once at the first weapon attacker that strikes the owner. Initialize hooks
 * OnWeaponHitCompleted_IAmDefender, and OnWeaponHit unhooks it on the first hit. The return strike
 * is queued as a waiting event, and OnWaitingEventExecuted checks the attacker again before
 * dealing damage.
 */
using System.Collections;
using UnityEngine;

public class ReturnDamagePower : BasePower
{
    public override void Initialize()
    {
        OwnerRef.OnWeaponHitCompleted_IAmDefender += OnWeaponHit;
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield break;
    }

    private void OnWeaponHit(WeaponAttackArgs args)
    {
        // Unhooking here makes the effect fire only once per Initialize.
        OwnerRef.OnWeaponHitCompleted_IAmDefender -= OnWeaponHit;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents
            .Add(new WaitingEventData {ActionRef = OnWaitingEventExecuted, Args = args });
    }

    /// <summary>
    /// At the time the queued event runs, the attacker must exist, have a Health component and have
    /// more than 0 health.
    /// </summary>
    public bool VerifyCanRun(WeaponAttackArgs args)
    {
        if (args.Attacker == null)
        {
            return false;
        }

        if (args.Attacker.GetComponent<Health>() == null)
        {
            return false;
        }

        if (args.Attacker.GetComponent<Health>().Amount <= 0)
        {
            return false;
        }
        
        return true;
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = sourceArgs as WeaponAttackArgs;
        if (!VerifyCanRun(args))
        {
            return;
        }
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.MiniatureAttackSfx);
        // This ReceiveDamageSource overload is given only the power and the owner. The amount is
        // left to Health.
        args.Attacker.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);
    }
}
