/*
 * Lets a caster shield a creature on its own team so that the shield absorbs a fixed number of
 * hits. UseRoutine records one StackData per shielded creature, with a visual effect attached
 * above its health bar and a hit counter set from ShieldHealth. The OnBeforeApplyDamageSource
 * subscription blocks each hit on a shielded creature and counts it down, destroying that shield
 * when the count reaches zero. ExitCombat tears down every remaining shield, and Update keeps each
 * effect hidden while the creature is flagged as blocking behind.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class DivineShieldPower : BasePower
{
    /// <summary>
    /// Holds one entry per shielded creature. VerifyCaRun reports an error for a creature already
    /// in this list, and OnBeforeDefenderReceiveDamageSource removes entries once their shield is
    /// used up.
    /// </summary>
    private List<StackData> Stacks = new List<StackData>();

    /// <summary>
    /// Number of hits each new shield absorbs; it is also the {0} argument in the tooltip text.
    /// </summary>
    public int ShieldHealth;

    private class StackData
    {
        public Creature ShieldedCreature;
        public int HealthRemaining;
        public IVisualEffect ActiveFX;
        /// <summary>
        /// The effect's parent before it was moved under the creature; DestroyShield puts the
        /// effect back there.
        /// </summary>
        public Transform savedParent;
    }

    /// <summary>
    /// Errors are added rather than returned early, so several can be reported. An empty target
    /// tile adds Unusable, while a creature that is already shielded or is on another team than the
    /// caster adds InvalidTargetToUsePower.
    /// </summary>
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
        bool noValidTarget = false;

        //Something at this position
        Creature targetCreature = Queries.HasCreatureInTargetPosition(args.TargetPosition);
        noValidTarget = targetCreature == null;

        if (targetCreature != null)
        {
            for (int i = 0; i < Stacks.Count; i++) //Can't shield same target twice
            {
                if (Stacks[i].ShieldedCreature == targetCreature)
                {
                    errors.Add(FunctionResultId.InvalidTargetToUsePower);
                }
            }

            if (targetCreature.Team != args.Caster.GetComponent<Creature>().Team)
            {
                errors.Add(FunctionResultId.InvalidTargetToUsePower);
            }
        }

        if (noValidTarget)
        {
            errors.Add(FunctionResultId.Unusable);
        }
    }
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, ShieldHealth);
    }

    public override void Initialize()
    {
        MapEvents.Instance.Subscribe(GameServerObjectEventId.EnterCombat, EnterCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ExitCombat, this);
        MapEvents.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeDefenderReceiveDamageSource, this);
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // The power stays in ActiveEvents from here until after the one-frame yield at the end of
        // the routine.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        Creature target = Queries.HasCreatureInTargetPosition(args.TargetPosition);
        if (target != null)
        {
            StackData newData = new StackData();
            newData.ShieldedCreature = target;
            // The effect is spawned at the origin, re-parented to the target and placed at the
            // health bar root's local position. Its scale is multiplied by the creature's Size.x,
            // so a creature of size 2 gets an effect twice as large.
            newData.ActiveFX = VisualEffectsManagement.Instance.PlayEffect("DivineShield", Vector3.zero).GetComponent<IVisualEffect>();
            newData.savedParent = newData.ActiveFX.transform.parent;

            newData.ActiveFX.transform.SetParent(target.transform);
            newData.ActiveFX.transform.localPosition = target.GetComponent<CreaturePresentation>().HealthBarRoot.transform.localPosition; ;
            newData.ActiveFX.transform.localScale *= target.GetComponent<MapObject>().Size.x;
            newData.HealthRemaining = ShieldHealth;

            Stacks.Add(newData);
        }

        yield return null;
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
    /// <summary>
    /// Entries whose creature is null are left untouched; any other entry has its effect hidden
    /// while IsBlockingBehind is true and shown again otherwise.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < Stacks.Count; i++)
        {
            if(Stacks[i].ShieldedCreature != null &&
                Stacks[i].ShieldedCreature.GetComponent<GlowColorManager>().IsBlockingBehind)
            {
                if(Stacks[i].ActiveFX.gameObject.activeSelf)
                {
                    Stacks[i].ActiveFX.gameObject.SetActive(false);
                }
            }
            else if(Stacks[i].ShieldedCreature != null &&
                 !Stacks[i].ActiveFX.gameObject.activeSelf)
            {
                Stacks[i].ActiveFX.gameObject.SetActive(true);
            }
        }
    }
    private void EnterCombat(EventArguments args)
    {
    }
    /// <summary>
    /// DestroyShield is skipped for entries it has already nulled out, and the list is cleared
    /// afterwards in one step.
    /// </summary>
    private void ExitCombat(EventArguments args)
    {
        for (int i = 0; i < Stacks.Count; i++)
        {
            //if the target is already dead, this data will already be null and don't be called again there
            if (Stacks[i].ShieldedCreature != null)
            {
                DestroyShield(Stacks[i]);
            }
        }
        Stacks.Clear();
    }
    /// <summary>
    /// A hit costs one shield point whatever its size, and every hit is turned into NoDamage,
    /// including the last one. For example, with ShieldHealth 2 the second hit is still blocked,
    /// and then the shield is destroyed. After RemoveAt, i is stepped back so the entry that
    /// shifted into slot i is not skipped.
    /// </summary>
    private void OnBeforeDefenderReceiveDamageSource(EventArguments args)
    {
        DamageSourceEventArgs data = args as DamageSourceEventArgs;
        for (int i = 0; i < Stacks.Count; i++)
        {
            if (data.Defender == Stacks[i].ShieldedCreature.AsMapObject)
            {
                Stacks[i].HealthRemaining--;
                data.DamageModifiers.Add(DamageSourceModifierId.NoDamage);

                if(Stacks[i].HealthRemaining <= 0)
                {
                    DestroyShield(Stacks[i]);

                    Stacks.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    /// <summary>
    /// Stops the effect, returns it to its saved parent and clears both references; removing the
    /// entry from Stacks is left to the caller.
    /// </summary>
    private void DestroyShield(StackData stack)
    {
        stack.ActiveFX.Stop();
        stack.ActiveFX.transform.SetParent(stack.savedParent);
        stack.ActiveFX = null;
        stack.ShieldedCreature = null;
    }
}
