/*
 * Applies a combat-long bonus to Monsters whose parent transform has the same sibling index as the
 * owner's parent. EnterCombat activates the bonus and ExitCombat deactivates it. If the owner's
 * health reaches zero, the bonus is deactivated and both subscriptions are dropped.
 * IncreaseEnemyDamage adds to damage while an attack is being resolved. The two armor types add to
 * HeroAttributes directly and record each changed creature in MonstersWithModifiedAttributes. That
 * list lets the exact same amounts be subtracted later. It also stops a creature from being buffed
 * twice.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomModifierPower : BasePower
{
	public enum ModifierType
    {
        IncreaseEnemyDamage = 0,
        IncreasePhysicalArmor = 1,
        IncreaseMagicArmor = 2,
    }

    [Header("Room Modifier Settings")]
    public ModifierType RoomModifierType = ModifierType.IncreaseEnemyDamage;

    [ShowIf(nameof(RoomModifierType), ModifierType.IncreaseEnemyDamage)]
    public int DamageBuff = 1;

    [ShowIf(nameof(RoomModifierType), ModifierType.IncreasePhysicalArmor)]
    public int PhysicalDefenseBuff = 1;

    [ShowIf(nameof(RoomModifierType), ModifierType.IncreaseMagicArmor)]
    public int MagicalDefenseBuff = 1;

    [Header("Debug")]
    public List<Creature> MonstersWithModifiedAttributes = new List<Creature>();

    public override bool IsPositiveEffect() => false;

    /// <summary>
    /// The armor values are shown times 10, so a PhysicalDefenseBuff of 1 appears as 10 in the
    /// tooltip. Damage is shown as is.
    /// </summary>
    public override string GetTooltipDescription(string baseText)
    {
        switch (RoomModifierType)
        {
            case ModifierType.IncreaseEnemyDamage:
                return string.Format(baseText, DamageBuff);
            case ModifierType.IncreasePhysicalArmor:
                return string.Format(baseText, PhysicalDefenseBuff * 10);
            case ModifierType.IncreaseMagicArmor:
                return string.Format(baseText, MagicalDefenseBuff * 10);
        }
        return baseText;
    }

    public override void Initialize()
    {
        OwnerRef.GetComponent<Health>().OnHealthReachedZero += OwnerDied;
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.EnterCombat, ActivateRoomModifier, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, DeactivateRoomModifier, this);
    }

    /// <summary>
    /// Runs once: it unhooks itself, reverts the bonus and drops the combat subscriptions, so a
    /// dead owner no longer reacts to combat.
    /// </summary>
    private void OwnerDied(HealthChangedEventArgs args)
    {
        OwnerRef.GetComponent<Health>().OnHealthReachedZero -= OwnerDied;
        DeactivateRoomModifier(null);
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.EnterCombat, ActivateRoomModifier, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.ExitCombat, DeactivateRoomModifier, this);
    }

    private void ActivateRoomModifier(EventArguments args)
    {
        Debug.Log("Room Modifier enabled: " + gameObject.name);
        // Damage mode hooks each attack. Armor modes buff the creatures present now, then rescan
        // whenever a creature is summoned or recruited or a room is revealed.
        switch (RoomModifierType)
        {
            case ModifierType.IncreaseEnemyDamage:
                SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
                break;
            case ModifierType.IncreasePhysicalArmor:
            case ModifierType.IncreaseMagicArmor:
                ModifyAttributesOfEnemies(null);
                SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnSummoned, ModifyAttributesOfEnemies, this);
                SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnRecruited, ModifyAttributesOfEnemies, this);
                SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnRoomRevealed, ModifyAttributesOfEnemies, this);
                break;
        }
    }

    private void DeactivateRoomModifier(EventArguments args)
    {
		Debug.Log("Room Modifier disabled: " + gameObject.name);
		// Each branch mirrors ActivateRoomModifier. Armor modes subtract every recorded bonus
		// before unhooking.
		switch (RoomModifierType)
        {
            case ModifierType.IncreaseEnemyDamage:
                SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
                break;
            case ModifierType.IncreasePhysicalArmor:
            case ModifierType.IncreaseMagicArmor:
                RevertAttributesOfActiveCreatures(null);
                SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnSummoned, ModifyAttributesOfEnemies, this);
                SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnRecruited, ModifyAttributesOfEnemies, this);
                SingletonMonoBehaviour<MapEvents>.Instance.Unsubscribe(GameServerObjectEventId.OnRoomRevealed, ModifyAttributesOfEnemies, this);
                break;
        }
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        yield break;
    }

    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs dse = args as DamageSourceEventArgs;
        
        // The sibling index of the parent transform decides which attackers share the owner's
        // group. Only attackers with a matching index get the bonus.
        int siblingIndex = OwnerRef.transform.parent.GetSiblingIndex();
        // The bonus applies only while this object is active, and only to a Creature attacker
        // using its default normal weapon card.
        if (gameObject.activeInHierarchy && dse.Attacker != null && dse.Attacker.GetComponent<Creature>() != null && dse.CardUsed != null && dse.CardUsed.IsDefaultNormalWeaponCard())
        {
            if (dse.Attacker.GetComponent<Creature>().Team == CreatureTeamId.Monsters
                && siblingIndex == dse.Attacker.transform.parent.GetSiblingIndex())
            {
                // With DamageBuff 1, a monster hit with BonusDamage 0 leaves with BonusDamage 1.
                dse.BonusDamage += DamageBuff;
                Debug.Log(gameObject.name + " - Extra damage added from Room Modifier to:" + dse.Attacker.gameObject.name);
            }
        }
    }

    private void ModifyAttributesOfEnemies(EventArguments args)
    {
        // Null args, or args from summons and room reveals, skip this block. A recruit event
        // instead takes the bonus back from a listed creature that is now on Heroes.
        if (args != null && args is CreatureRecruitedEventData)
        {
            Creature activatedCreature = (args as CreatureRecruitedEventData).CreatureRef;

			// Prince_RecruitPower sets Team before raising OnRecruited, so a recruited monster
			// already reads as Heroes here.
			if (activatedCreature.Team == CreatureTeamId.Heroes && MonstersWithModifiedAttributes.Contains(activatedCreature))
			{
				HeroAttributes activatedCreatureAttributes = activatedCreature.GetComponentInChildren<HeroAttributes>();
				if (activatedCreatureAttributes != null)
				{
					switch (RoomModifierType)
					{
						case ModifierType.IncreasePhysicalArmor:
							activatedCreatureAttributes.BaseDefence -= PhysicalDefenseBuff;
							MonstersWithModifiedAttributes.Remove(activatedCreature);
							break;
						case ModifierType.IncreaseMagicArmor:
							activatedCreatureAttributes.BaseMagicResistance -= MagicalDefenseBuff;
							MonstersWithModifiedAttributes.Remove(activatedCreature);
							break;
					}
				}
			}
		}

        // The scan walks BattleTurnOrder. Listed creatures are skipped, so repeated events never
        // stack the bonus on one creature.
        int siblingIndex = OwnerRef.transform.parent.GetSiblingIndex();
        var turnOrder = SingletonMonoBehaviour<CharacterTurnSystem>.Instance.BattleTurnOrder;
        for (int i = 0; i < turnOrder.Count; i++)
        {
            Creature creature = turnOrder[i];
            // A creature is buffed only when it is non-null, a Monster, not yet listed, in the
            // owner's sibling group, and active, and only while this object is active.
            if (creature != null 
                && creature.Team == CreatureTeamId.Monsters
                && !MonstersWithModifiedAttributes.Contains(creature) 
                && siblingIndex == creature.transform.parent.GetSiblingIndex()
                && creature.gameObject.activeInHierarchy
                && gameObject.activeInHierarchy)
            {
                HeroAttributes heroAttributes = creature.GetComponentInChildren<HeroAttributes>();
                if (heroAttributes != null)
                {
                    switch (RoomModifierType)
                    {
                        case ModifierType.IncreasePhysicalArmor:
                            heroAttributes.BaseDefence += PhysicalDefenseBuff;
                            MonstersWithModifiedAttributes.Add(creature);
                            break;
                        case ModifierType.IncreaseMagicArmor:
                            heroAttributes.BaseMagicResistance += MagicalDefenseBuff;
                            MonstersWithModifiedAttributes.Add(creature);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The args parameter is not read. The method undoes each listed bonus, skipping destroyed
    /// creatures or ones with no HeroAttributes, then empties the list.
    /// </summary>
    private void RevertAttributesOfActiveCreatures(EventArguments args)
    {
        for (int i = 0; i < MonstersWithModifiedAttributes.Count; i++)
        {
            Creature affectedCreature = MonstersWithModifiedAttributes[i];
            if (affectedCreature != null)
            {
                HeroAttributes heroAttributes = affectedCreature.GetComponentInChildren<HeroAttributes>();
                if (heroAttributes != null)
                {
                    switch (RoomModifierType)
                    {
                        case ModifierType.IncreasePhysicalArmor:
                            heroAttributes.BaseDefence -= PhysicalDefenseBuff;
                            break;
                        case ModifierType.IncreaseMagicArmor:
                            heroAttributes.BaseMagicResistance -= MagicalDefenseBuff;
                            break;
                    }
                }
            }
        }
        MonstersWithModifiedAttributes.Clear();
    }

}
