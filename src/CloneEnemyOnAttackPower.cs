/*
 * After each completed weapon hit by the owner, may create copies of the hit creatures on the
 * owner's side, each with 1 health. The hit only queues a waiting event. When that event runs, the
 * active check and the dice roll decide whether OnWaitingEventExecutedRoutine starts.
 */
using System.Collections;
using UnityEngine;

public class CloneEnemyOnAttackPower : BasePower
{
    public int TriggerEveryXRolls = 1;

    RandomDiceRollerTrueOrFalse Dice;

    public override void Initialize()
    {
        Dice = new RandomDiceRollerTrueOrFalse(TriggerEveryXRolls);

        OwnerRef.OnWeaponHitCompleted_Attacker += OnWeaponHit;
    }

    private void OnWeaponHit(WeaponAttackArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.WaitingEvents.Add(new WaitingEventData()
        {
            ActionRef = OnWaitingEventExecuted,
            Args = args
        });
    }

    public void OnWaitingEventExecuted(EventArguments sourceArgs)
    {
        if(gameObject.activeInHierarchy && Dice.Roll())
            StartCoroutine(OnWaitingEventExecutedRoutine(sourceArgs));
    }
    IEnumerator OnWaitingEventExecutedRoutine(EventArguments sourceArgs)
    {
        WeaponAttackArgs args = sourceArgs as WeaponAttackArgs;
        // Kept in ActiveEvents for the whole routine so the turn system waits until every copy is
        // made; it is removed at the end.
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);
        for (int i = 0; i < args.Defenders.Count; i++)
        {
            // don't clone friendlies, don't clone boss, adjacent only
            if (args.Defenders[i].Team != OwnerRef.GetComponent<Creature>().Team 
                && args.Defenders[i].GetComponentInChildren<CreatureClothes>().Category != CreatureCategoryId.Dummy
                && Queries.IsAdjacentTo(OwnerRef, args.Defenders[i].AsMapObject))
            {
                // Each copy is given the owner's player and team.
                var mirroredImage = Rune_MirrorPower.Duplicate(args.Defenders[i].GetComponent<Creature>(), OwnerRef.GetComponent<Creature>().PlayerOwnerRef, OwnerRef.GetComponent<Creature>().Team,false);
                // Duplicate returns null when no cell is free.
                if (mirroredImage != null)
                    mirroredImage.GetComponent<Health>().Set(1);

                // One frame passes between copies.
                yield return null;
            }
        }
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
