/*
 * This power adds a lightning strike to the owner's hits. When the owner deals damage with a
 * default normal weapon card, the handler queues a waiting event instead of acting at once. When
 * that event runs, the power picks a random enemy that can be targeted indirectly and spawns a
 * lightning effect on it. The effect's impact frame deals this power's damage. The power stays in
 * the turn system's active events until every spawned effect has finished, and the shared
 * CreaturesCalled list tracks the strikes still pending.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Artifact_LightingOrbPower : BasePower
{
    public GameObject EffectPrefab;
    public int MinTargets;
    public int MaxTargets;
    public float DelayPerLighting;
    /// <summary>
    /// The tooltip format argument comes from the Damage component on this same object, so the
    /// prefab must carry one.
    /// </summary>
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat());
    }
    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnAfterReceiveDamageSource, OnAfterReceiveDamageSource, this);
    }

    /// <summary>
    /// This filters damage events down to the owner's own hits with a default normal weapon card.
    /// Hits with no card used never qualify. The event arguments are passed on unchanged to the
    /// queued callback.
    /// </summary>
    private void OnAfterReceiveDamageSource(EventArguments args)
    {
        DamageSourceEventArgs damageSourceEventArgs = (DamageSourceEventArgs)args;
        if (damageSourceEventArgs.Attacker == OwnerRef)
        {
            if (damageSourceEventArgs.CardUsed!=null && damageSourceEventArgs.CardUsed.IsDefaultNormalWeaponCard())
            {
                SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData() { ActionRef = OnWaitingEventExecuted, Args = args });
            }
        }
    }

    /// <summary>
    /// Candidates are the creatures that are enemies of the attacker's team as it was during the
    /// damage event. Each candidate must also allow indirect targeting, and the owner's own
    /// creature is left out.
    /// </summary>
    List<Creature> GetAllIndirectEnemyTargets(EventArguments sourceArgs)
    {
        DamageSourceEventArgs args = (DamageSourceEventArgs)sourceArgs;
        List<Creature> targets = new List<Creature>();
        List<Creature> allCreaturesOnDamageEvent = Queries.GetAllCreaturesWithAlignment(args.AttackerTeamDuringDamageEvent, Queries.TeamAlignmentId.Enemies);
        for (int i = 0; i < allCreaturesOnDamageEvent.Count; i++)
        {
            if (allCreaturesOnDamageEvent[i].CanBeTargetedIndirectly() && allCreaturesOnDamageEvent[i] != OwnerRef.GetComponent<Creature>())
            {
                targets.Add(allCreaturesOnDamageEvent[i]);
            }
        }
        return targets;
    }

    /// <summary>
    /// This holds the creatures whose lightning effect is still playing. OnCompleted removes each
    /// one, and the power leaves the active events only when the list is empty.
    /// </summary>
    List<GameObject> CreaturesCalled = new List<GameObject>();

    /// <summary>
    /// The power joins the active events only when at least one target exists, so the removal in
    /// OnCompleted always has a matching add. With no targets, nothing is spawned and the turn
    /// system is not held.
    /// </summary>
    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        List<Creature> targets = GetAllIndirectEnemyTargets(sourceArgs);

        if (targets.Count > 0)
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        }
        int range = 1;
        // The loop runs once because range is 1. With x equal to 0 the delay passed is 0 seconds,
        // so SpawnLighting starts without waiting.
        for (int x = 0; x < range; x++)
        {
            if (targets.Count == 0)
            {
                break;
            }
            int index = RNG.Next(0, targets.Count);
            Creature creature = targets[index];
            // Removing the picked creature from the local list stops it from being picked twice in
            // the same call.
            targets.Remove(creature);

            CreaturesCalled.Add(creature.gameObject);

            StartCoroutine(SpawnLighting(creature, x * DelayPerLighting));
        }
    }

    /// <summary>
    /// Using the power directly does nothing beyond waiting one frame, because all of its effect
    /// runs through the damage event subscription.
    /// </summary>
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield return null;
    }

    IEnumerator SpawnLighting(Creature target, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        if (SingletonMonoBehaviour<VisualEffectsManagement>.Instance != null)
        {
            SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DefaultShakeEffect", Vector2.zero);
        }

        // The effect sits at the creature's local position. If the creature has a damage report
        // root, that root's local offset is added on top.
        var spawnPosition = target.transform.localPosition;
        if (target.GetComponent<CreaturePresentation>().DamageReportRoot != null)
        {
            spawnPosition = spawnPosition + target.GetComponent<CreaturePresentation>().DamageReportRoot.transform.localPosition;
        }
        GameObject fx = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect(EffectPrefab, spawnPosition);
        // The effect keeps the affected creature and calls back into this power twice: once at its
        // impact frame to deal damage, and once at the end to clean up.
        fx.GetComponent<VisualEffectClientObject>().ActionGameObjectAffected = target.gameObject;
        fx.GetComponent<VisualEffectClientObject>().OnImpactFrameReached = OnImpact;
        fx.GetComponent<VisualEffectClientObject>().OnCompleted = OnCompleted;


    }

    void OnImpact(GameObject fx, GameObject creature)
    {
        // This power is passed as the damage source, so the amount comes from this object's Damage
        // component. The owner is recorded as the attacker.
        creature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef, null);
    }

    /// <summary>
    /// Both callbacks are cleared before the creature is removed, so a reused effect object cannot
    /// call back into this power again.
    /// </summary>
    void OnCompleted(IVisualEffect fx, GameObject creature)
    {
        ((Component)fx).GetComponent<VisualEffectClientObject>().OnImpactFrameReached = null;
        ((Component)fx).GetComponent<VisualEffectClientObject>().OnCompleted = null;
        CreaturesCalled.Remove(creature);
        if (CreaturesCalled.Count == 0)
        {
            SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        }
    }
}
