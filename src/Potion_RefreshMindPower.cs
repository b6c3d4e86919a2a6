/*
 * Resets the TimesUsedThisCombat counter of every power an allied creature has. VerifyCaRun
 * accepts the target only if it is an ally with at least one power already used this combat.
 * UseRoutine waits one frame, finds the ally again, zeroes each counter and plays the tinted drink
 * effect. No combat-exit handler exists, because there is nothing to undo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Potion_RefreshMindPower : BasePower
{
    public Color PotionColor = Color.white;
    private Creature TargetCreatureRef;

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        int badFunctionResultPlaceHolder = 0;

        Creature ally = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);
       
        if (ally == null)
        {
            errors.Add(FunctionResultId.BAD_NO_TARGET);
        }
        else
        {
            bool hasPowerUsed = false;
            // The loop stops at the first power with a use. A creature with no powers fails,
            // reporting the same BAD_NO_TARGET code as a missing ally.
            for (int i = 0; i < ally.Powers.Count; i++)
            {
                if(ally.Powers[i].TimesUsedThisCombat > 0)
                {
                    hasPowerUsed = true;
                    break;
                }
            }
            if (hasPowerUsed == false) 
            {
                errors.Add(FunctionResultId.BAD_NO_TARGET);
            }
        }

        if (badFunctionResultPlaceHolder != 0)
        {
            errors.Add(FunctionResultId.FAILED_TILE_BLOCKED_BY_MAP_OBJECT);
        }
    }

    public override void Initialize() { }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        yield return null;



        TargetCreatureRef = HelperIsCreatureAndAllyAt(args.Caster, args.TargetPosition);

        // Example: counters of 2, 0 and 1 all become 0; no other power state is touched.
        for (int i = 0; i < TargetCreatureRef.Powers.Count; i++)
        {
            TargetCreatureRef.Powers[i].TimesUsedThisCombat = 0;
        }



        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("DrinkPotionGeneric", TargetCreatureRef.AsMapObject.transform.position + new Vector3(0f,-0.1f, 0f)).GetComponentInChildren<SpriteRenderer>().color = PotionColor;

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
