/*
 * Lowers the base defence of creatures the owner hits during combat, and gives it back to heroes
 * when combat ends. A hit counts only when it uses a default normal weapon card and deals body
 * damage. OnBeforeApplyDamageSource keeps one StackData per hit creature in Stacks. Each entry
 * counts the hits, sums the defence actually taken away and shows the power as an active status on
 * that creature. ReverseAllDebuffsForHeroes runs on ExitCombat, adds the sum back and drops the
 * entry. The hover tooltip reads the same list to scale its number by hit count.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakArmorPower : BasePower
{
    /// <summary>
    /// Defence removed per qualifying hit; both tooltips show it times 10, so the default 2 shows
    /// as 20.
    /// </summary>
    public int PenaltyAmount = 2;

    List<StackData> Stacks = new List<StackData>();

    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.OnBeforeApplyDamageSource, OnBeforeApplyDamageSource, this);
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, ReverseAllDebuffsForHeroes, this);
    }

    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, PenaltyAmount * 10);
    }
    public override string GetHoverTooltipDescription(string baseText, Creature affectedUnit)
    {
        for (int i = 0; i < Stacks.Count; i++)
        {
            if (Stacks[i].CreatureRef == affectedUnit)
            {
                // Scales by hit count, not by defence actually removed: 3 hits at 2 show 60 even
                // if clamping took less.
                return string.Format(baseText, PenaltyAmount * Stacks[i].Count * 10);
            }
        }
        // Creatures with no entry in Stacks show 0.
        return string.Format(baseText, 0);
    }

    void ReverseAllDebuffsForHeroes(EventArguments args)
    {
        for (int i = 0; i < Stacks.Count; i++)
        {
            // A destroyed creature tests false in Unity and is skipped, so its entry stays in the
            // list.
            if (!Stacks[i].CreatureRef)
                continue;
            if (Stacks[i].CreatureRef.Team == CreatureTeamId.Heroes)
            {
                // Adds back only the defence that the stacks actually removed, so any part that
                // was clamped away at zero is not added back.
                Stacks[i].CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence += Stacks[i].Removed;
                RemoveAsActiveStatusPower(Stacks[i].CreatureRef);
                Stacks.RemoveAt(i);
                // Step back after RemoveAt so the entry that shifted into index i is still
                // checked; non-hero entries are left in Stacks.
                i--;
            }
        }
    }

    private void OnBeforeApplyDamageSource(EventArguments args)
    {
        DamageSourceEventArgs source = args as DamageSourceEventArgs;

        if (SingletonMonoBehaviour<CharacterTurnSystem>.Instance.State != CharacterTurnSystem.TurnBasedStateId.Combat)
        {
            return;
        }

        // If owner attacks
        if (source.Attacker == OwnerRef &&
            source.CardUsed != null &&
            source.CardUsed.IsDefaultNormalWeaponCard() &&
            source.AttackDamageId == DamageId.Body) // we don't want double damage on these
        {
            // Check if this defender is already debuffed
            StackData foundStack = null;
            // The loop does not break, so if several entries match, the last one is used.
            for(int i = 0; i < Stacks.Count; i++)
            {
                if(source.Defender == Stacks[i].CreatureRef.AsMapObject)
                {
                    foundStack = Stacks[i];
                }
            }
            if (foundStack == null)
            {
                foundStack = new StackData();
                foundStack.CreatureRef = source.Defender.GetComponent<Creature>();
                AddAsActiveStatusPower(foundStack.CreatureRef);

                Stacks.Add(foundStack);
            }
            foundStack.Count++;

            var defenceBefore = foundStack.CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence;
            foundStack.CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence -= PenaltyAmount;

            // Defence is clamped at zero; only the amount actually removed is recorded for the
            // later restore.
            if (foundStack.CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence < 0)
            {
                foundStack.CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence = 0;
            }
            // Example: defence 3 with penalty 2 drops to 1 and records 2; the next hit goes to -1,
            // clamps to 0 and records 1, so 3 is restored at combat end.
            foundStack.Removed += defenceBefore - foundStack.CreatureRef.GetComponentInChildren<HeroAttributes>().BaseDefence;

            // Play sound
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        }
    }

    /// <summary>
    /// Per-creature record: Count is the number of qualifying hits, Removed the total defence
    /// actually subtracted.
    /// </summary>
    private class StackData
    {
        public Creature CreatureRef;
        public int Count;
        public int Removed;
    }
}
