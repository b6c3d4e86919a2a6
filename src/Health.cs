/*
 * Tracks a creature's hit points and resolves incoming damage and healing. Damage requests come
 * either from a power's Damage component or given directly. Each passes through a world event
 * before resolution and may be blocked or resisted by hero skill rolls. It then either changes
 * Amount or only shows an effect, and finishes with a second world event. Reduce and Increase
 * change Amount and notify listeners, with a death save between the reduce and zero-health
 * notifications.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Health : MonoBehaviour
{
    public HealthType Type;

    [ShowNativeProperty]
    public int Amount { get; private set; }

    public Action<HealthChangedEventArgs> OnHealthReachedZero;
    public Action<HealthChangedEventArgs> OnHealthReduced;
    public Action<HealthChangedEventArgs> OnHealthIncreased;


    /// <summary>
    /// Amount starts at zero, so the component counts as dead until Set gives it health.
    /// </summary>
    public bool IsDead { get => Amount <= 0; }

    /// <summary>
    /// Sets Amount directly without raising any health event.
    /// </summary>
    public void Set(int health)
    {
        Amount = health;
    }

    /// <summary>
    /// The power must carry a Damage component; its damage is rolled here, so each call advances
    /// that component's next roll.
    /// </summary>
    public DamageSourceEventArgs ReceiveDamageSource(BasePower cardUsed, MapObject attacker, CreatureTeamId team, List<DamageSourceModifierId> attackModifiers = null)
    {
        Damage dmg = cardUsed.GetComponent<Damage>();
        return ReceiveDamageSource(cardUsed, dmg.GetNextDamageAndRoll(), attacker, dmg.Id, team, attackModifiers);
    }

    public DamageSourceEventArgs ReceiveDamageSource(BasePower cardUsed, MapObject attacker, List<DamageSourceModifierId> attackModifiers = null)
    {
        Damage dmg = cardUsed.GetComponent<Damage>();
        // With no attacker the team is Neutral; otherwise the attacker must carry a Creature.
        CreatureTeamId activeTeam = CreatureTeamId.Neutral;
        if (attacker != null) activeTeam = attacker.GetComponent<Creature>().Team;

        return ReceiveDamageSource(cardUsed, dmg.GetNextDamageAndRoll(), attacker, dmg.Id, activeTeam, attackModifiers);
    }

    public DamageSourceEventArgs ReceiveDamageSource(BasePower cardUsed, int damage, MapObject attacker, DamageId DamageId, CreatureTeamId attackerTeam, List<DamageSourceModifierId> attackModifiers = null)
    {
        DamageSourceEventArgs request = new DamageSourceEventArgs(damage);
        // A supplied modifier list is used itself, not copied, so modifiers added during
        // resolution also appear in the caller's list.
        if (attackModifiers != null) request.DamageModifiers = attackModifiers;
        request.AttackerTeamDuringDamageEvent = attackerTeam;
        request.Attacker = attacker;
        request.Defender = GetComponent<MapObject>();
        request.CardUsed = cardUsed;
        request.AttackDamageId = DamageId;

        ReceiveDamageSource(request);
        return request;
    }

    public DamageSourceEventArgs ReceiveDamageSource(DamageSourceEventArgs args)
    {
        // Damage to the dead resolves to a fresh zero-damage result; no events fire and the passed
        // args are left untouched.
        if (IsDead)
        {
            return new DamageSourceEventArgs(0);
        }

        CreaturePresentation presentation = GetComponent<CreaturePresentation>();

        // Raised before the skill rolls, so listeners can still change modifiers, bonus or
        // reduction.
        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnBeforeApplyDamageSource, args);

        bool animates = true; //show hit

        switch (args.AttackDamageId)
        {
            // Body damage is blocked on a successful BaseDefence roll unless it pierces block;
            // magic damage is resisted on a BaseMagicResistance roll with no pierce exception.
            // Objects without HeroAttributes never pass these rolls.
            case DamageId.Body:
                if (args.DamageModifiers.Contains(DamageSourceModifierId.PiercesBlock) == false && HeroAttributes.HelpeCheckSkill(GetComponent<MapObject>(), HeroSkillId.BaseDefence))
                    args.DamageModifiers.Add(DamageSourceModifierId.Blocked);

                break;
            case DamageId.Magic:
                if (HeroAttributes.HelpeCheckSkill(GetComponent<MapObject>(), HeroSkillId.BaseMagicResistance))
                    args.DamageModifiers.Add(DamageSourceModifierId.MagicResist);
                break;
        }

       

        // Only the first matching modifier counts, in the order NoDamage, Missed, Evasion,
        // Blocked, MagicResist, and only the last branch changes Amount. NoDamage still plays the
        // hit reaction, while Missed and Evasion suppress it.
        if (args.DamageModifiers.Contains(DamageSourceModifierId.NoDamage))
        {
            presentation.ShowDamage(0);
        }
        else if (args.DamageModifiers.Contains(DamageSourceModifierId.Missed))
        {
            animates = false;
        }
        else if (args.DamageModifiers.Contains(DamageSourceModifierId.Evasion))
        {
            animates = false;
        }
        else if (args.DamageModifiers.Contains(DamageSourceModifierId.Blocked))
        {
         
            VisualEffectsManagement.Instance.PlayEffect("ShieldBlockEffect", GetComponent<Creature>().GetHorizontalCenter());
        }
        else if (args.DamageModifiers.Contains(DamageSourceModifierId.MagicResist))
        {
           
            VisualEffectsManagement.Instance.PlayEffect("SpellBlockEffect", GetComponent<Creature>().GetHorizontalCenter());
        }
        else
        {
            int damageToApply = args.FinalDamageToApply;

            // Hit-based health loses exactly one point per landed hit, whatever the damage.
            if (Type == HealthType.HitBased)
            {
                damageToApply = 1;
            }

            Reduce(damageToApply, args.Attacker != null ? args.Attacker.gameObject : null);
            args.HealthLostAfterDamage = damageToApply;
            // Overkill is left out of the health lost: with Amount 3 and 5 damage, Amount becomes
            // -2 and HealthLostAfterDamage is 5 + (-2) = 3. If the death save set Amount to 1, the
            // full damage stays.
            if (this.Amount < 0)
            {
                args.HealthLostAfterDamage += this.Amount;
            }
            presentation.ShowDamage(damageToApply);
            presentation.UpdateVisuals();
        }

        // The hit reaction faces from attacker to defender and needs an attacker and
        // AutoHitEffect.
        if (animates == true && args.Attacker != null && args.AutoHitEffect == true)
        {
            Vector2Int dir = Queries.GetDirection(args.Attacker.GridPosition, GetComponent<MapObject>().GridPosition);
            StartCoroutine(GetComponent<CreatureAnimations>().HitReaction(dir));
        }

        MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.OnAfterReceiveDamageSource, args);
        return args;
    }

    public void ReceiveHealSource(int heal, MapObject healer = null, BasePower cardUsed = null)
    {
        // Healing the dead does nothing.
        if (IsDead) return;

        CreaturePresentation presentation = GetComponent<CreaturePresentation>();

        HealSourceEventArgs eventRequest = new HealSourceEventArgs(heal);
        eventRequest.Healer = healer;
        eventRequest.Target = GetComponent<Creature>();
        eventRequest.CardUsed = cardUsed;

        // The heal effect plays at the local position, offset by DamageReportRoot's local position
        // when that root exists.
        Vector3 worldPos = transform.localPosition;
        if (GetComponent<CreaturePresentation>().DamageReportRoot != null) worldPos += GetComponent<CreaturePresentation>().DamageReportRoot.transform.localPosition;

        VisualEffectsManagement.Instance.PlayEffect("Healing", worldPos);


        // No upper bound is applied here, so Amount can exceed its starting value.
        Increase(eventRequest.FinalHealToApply, healer != null ? healer.gameObject : null);
        presentation.ShowHeal(eventRequest.FinalHealToApply);
        presentation.UpdateVisuals();
    }

    public void Reduce(int amount, GameObject whoChangedIt)
    {
        Amount -= amount;

        var request = new HealthChangedEventArgs()
        {
            HealthRef = this,
            AmountChanged = amount,
            WhoChangedIt = whoChangedIt,
        };

        // Important: notify reduce change events before dead event change
        OnHealthReduced?.Invoke(request);


        //Perk: CheatDeath
        if (IsDead)
        {
            // A successful SaveVsDeath roll shows the cheat-death effect and leaves the creature
            // at 1, so the zero-health notification that follows is skipped.
            if (HeroAttributes.HelpeCheckSkill(GetComponent<MapObject>(), HeroSkillId.SaveVsDeath))
            {
                HeroAttributes.HelpePlay("CheatDeathTest", GetComponent<MapObject>(), true);
                Amount = 1;
            }
        }

        //Only notify dead event when all listeners processed the health reduce change
        if (IsDead)
        {
            OnHealthReachedZero.Invoke(request);
        }
    }

    public void Increase(int amount, GameObject whoChangedIt)
    {
        Amount += amount;
        var request = new HealthChangedEventArgs()
        {
            HealthRef = this,
            AmountChanged = amount,
            WhoChangedIt = whoChangedIt,
        };
        OnHealthIncreased?.Invoke(request);
    }

    /// <summary>
    /// Raises no event, unlike Increase.
    /// </summary>
    public void IncreaseNoEvents(int amount)
    {
        Amount += amount;
    }

   
}

public class HealthChangedEventArgs
{
    public Health HealthRef;
    public GameObject WhoChangedIt;
    public int AmountChanged;
    public List<HealthEventModifierId> Modifiers = new List<HealthEventModifierId>();   
}

public class DamageSourceEventArgs : EventArguments
{
    public int OriginalDamage { get; private set; }
    public CreatureTeamId AttackerTeamDuringDamageEvent;
    public MapObject Attacker;
    public bool WasKilledByThisAttack;

    public MapObject Defender;
    public int FinalDamageToApply
    {
        get
        {
            // For example, OriginalDamage 6, BonusDamage 3 and DamageReduction 2 give 7, which is
            // returned as 5 when LimitDamage is 5.
            int final = OriginalDamage;
            final += BonusDamage;
            final -= DamageReduction;

            // Capped above by LimitDamage and below at zero, so a reduction larger than the damage
            // takes nothing and never heals.
            if (final < 0) final = 0;
            if (final > LimitDamage) return LimitDamage;
            return final;
        }
    }
    public int BonusDamage;
    public int DamageReduction;
    public int LimitDamage = int.MaxValue;
    public List<DamageSourceModifierId> DamageModifiers = new List<DamageSourceModifierId>();

    public DamageId AttackDamageId;

    public BasePower CardUsed;

    public bool AutoHitEffect = true;
    public int HealthLostAfterDamage;
    public bool IsCriticalEffect;

    public int ArmorLostInAttack;
    public int MagicResistanceLostInAttack;

    public DamageSourceEventArgs(int damage)
    {
        OriginalDamage = damage;
    }
}

public class HealSourceEventArgs : EventArguments
{
    public int OriginalHeal { get; private set; }
    public MapObject Healer;
    public Creature Target;
    public BasePower CardUsed;

    public int ExtraHealAdjust;
    public int FinalHealToApply
    {
        get
        {
            // The heal is OriginalHeal plus ExtraHealAdjust with no clamp, so a negative adjust
            // larger than the heal gives a negative result.
            int final = OriginalHeal;
            final += ExtraHealAdjust;
           

            return final;
        }
    }

    public HealSourceEventArgs(int healAmount)
    {
        OriginalHeal = healAmount;
    }
}
