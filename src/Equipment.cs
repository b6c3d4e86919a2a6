/*
 * Applies an item's list of stat bonuses to its owner and formats the item's tooltip from those
 * bonuses. Initialize walks the Attributes array in order and adds each Amount to one target. Most
 * targets are fields on the HeroAttributes found under the owner. Damage and healing bonuses go
 * onto the Damage or Healing components of every power the owner's Creature holds. The Health
 * bonus goes through Health.IncreaseNoEvents, and movement goes onto the creature's
 * PrimaryActions.
 */
using System;
using System.Collections.Generic;using UnityEngine;

public class Equipment : BasePower
{
    /// <summary>
    /// One bonus entry: the stat to raise and how much to add to it. Serializable so Unity stores
    /// the Attributes array with the object.
    /// </summary>
    [Serializable]
    public class EquipmentAttributeBonusData
    {
        public EquipmentAttributeId Id;
        public int Amount;
    }
    public EquipmentAttributeBonusData[] Attributes;

    /// <summary>
    /// Every entry adds onto the owner's current values, so two entries with the same Id stack, and
    /// each further call adds the bonuses again. An entry with Id None matches no case and changes
    /// nothing.
    /// </summary>
    public override void Initialize()
    {
        // HeroAttributes is searched in the owner's children, while Creature must sit on the owner
        // object itself.
        HeroAttributes Attr = OwnerRef.GetComponentInChildren<HeroAttributes>();
        Creature creature = OwnerRef.GetComponent<Creature>();

        for (int i = 0; i < Attributes.Length; i++)
        {
            switch(Attributes[i].Id)
            {
                case EquipmentAttributeId.Initiative:
                    Attr.Initiative += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.Courage:
                    Attr.Courage += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.Sanity:
                    Attr.Sanity += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.MagicBlock:
                    Attr.BaseMagicResistance += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.BodyBlock:
                    Attr.BaseDefence += Attributes[i].Amount;
                    break;

                // Raises both MinAmount and MaxAmount by Amount, so the whole range shifts. For
                // example, a 2–4 body hit with Amount 1 becomes 3–5. Only powers whose Damage
                // component has Id Body are changed.
                case EquipmentAttributeId.BodyDamage:

                    for (int ii = 0; ii < creature.Powers.Count; ii++)
                    {
                        Damage comp = creature.Powers[ii].PowerPrefabInstance.GetComponent<Damage>();
                        if (comp != null && comp.Id == DamageId.Body)
                        {
                            comp.MinAmount += Attributes[i].Amount;
                            comp.MaxAmount += Attributes[i].Amount;
                        }
                    }
                    break;

                case EquipmentAttributeId.MagicDamage:

                    for (int ii = 0; ii < creature.Powers.Count; ii++)
                    {
                        Damage comp = creature.Powers[ii].PowerPrefabInstance.GetComponent<Damage>();
                        if (comp != null && comp.Id == DamageId.Magic)
                        {
                            comp.MinAmount += Attributes[i].Amount;
                            comp.MaxAmount += Attributes[i].Amount;
                        }
                    }
                    break;

                    // Unlike the damage cases, no Id is checked, so every power that has a Healing
                    // component gets the bonus.
                    case EquipmentAttributeId.Healing:

                    for (int ii = 0; ii < creature.Powers.Count; ii++)
                    {
                        Healing comp = creature.Powers[ii].PowerPrefabInstance.GetComponent<Healing>();
                        if (comp != null)
                        {
                            comp.MinAmount += Attributes[i].Amount;
                            comp.MaxAmount += Attributes[i].Amount;
                        }
                    }
                    break;

                // Uses IncreaseNoEvents on the Creature's Health component rather than the
                // event-raising path.
                case EquipmentAttributeId.Health:
                    creature.GetComponent<Health>().IncreaseNoEvents(Attributes[i].Amount);
                    break;

                case EquipmentAttributeId.Traps:
                    Attr.SaveVsTraps += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.SaveVsDeath:
                    Attr.SaveVsDeath += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.MovementSpeed:
                    creature.PrimaryActions.MaxSquaresToMovePerAction += Attributes[i].Amount;
                    break;

                case EquipmentAttributeId.OverwhelmDamage:
                    Attr.BonusOverwhelmDamage += Attributes[i].Amount;
                    break;
            }
        }
    }

    public enum EquipmentAttributeId
    {
        None,
        BodyDamage,
        MovementSpeed,
        Health,
        BodyBlock,
        MagicBlock,
        Healing,
        Sanity,
        Courage,
        Traps,
        Initiative,
        MagicDamage,
        SaveVsDeath,
        OverwhelmDamage,
    }

    /// <summary>
    /// Supplies format arguments for the tooltip only for one or two entries; any other count
    /// defers to the base description.
    /// </summary>
    public override string GetTooltipDescription(string baseText)
    {
        if (Attributes.Length == 1)
        {
            int value = Attributes[0].Amount;
            // For these six Ids the displayed number is Amount times 10, so an Amount of 3 prints
            // as 30. Other Ids print Amount unchanged.
            if (Attributes[0].Id == EquipmentAttributeId.Traps ||
                Attributes[0].Id == EquipmentAttributeId.Courage ||
                Attributes[0].Id == EquipmentAttributeId.Sanity ||
                Attributes[0].Id == EquipmentAttributeId.BodyBlock ||
                Attributes[0].Id == EquipmentAttributeId.SaveVsDeath ||
                Attributes[0].Id == EquipmentAttributeId.MagicBlock)
            {
                value = value * 10;
            }
            return string.Format(baseText, value);
        }
        else if (Attributes.Length == 2)
        {
            // With two entries both raw Amounts are passed, with no scaling by Id.
            return string.Format(baseText, Attributes[0].Amount, Attributes[1].Amount);
        }
        return base.GetTooltipDescription(baseText);
	}
}
