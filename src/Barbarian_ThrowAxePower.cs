/*
 * This power throws an axe as a projectile from the owner's cell to a target creature. The
 * creature takes this power's damage when the projectile arrives. UseRoutine keeps the target in a
 * field and ends right after the launch. The arrival callback then deals the damage, releases the
 * turn system's active events and plays a shake effect.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Barbarian_ThrowAxePower : BasePower
{
    public GameObject ProjectilePrefab;
    UsePowerArgs UsePowerArgsStored;
    /// <summary>
    /// The arrival callback reads this field, so it damages whichever creature the most recent use
    /// stored.
    /// </summary>
    Creature TargetCreature;
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
    }

    public override void Initialize()
    {

    }
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat());
    }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        UsePowerArgsStored = args;
        TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);
        // With no creature at the target cell, the owner plays an error shake, and the power never
        // joins the active events.
        if (TargetCreature == null)
        {
            OwnerRef.GetComponent<CreatureAnimations>().PlayErrorShake();
            yield break;
        }
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        GameObject prefabInstance = Instantiate(ProjectilePrefab);
        // The coroutine ends right after the launch, but the power stays in the active events
        // until OnReachedTarget removes it.
        prefabInstance.GetComponent<Projectile>().ShootFromTo(OwnerRef.GridPosition, args.TargetPosition, OnReachedTarget);

        yield break;
    }

    void OnReachedTarget(Projectile projectile)
    {
        Destroy(projectile.gameObject);

        TargetCreature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef, null);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DefaultShakeEffect", Vector2.zero);
    }
}
