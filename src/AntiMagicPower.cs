/*
 * Running this power only registers it in the turn system's active events for one frame and then
 * removes it. Its checks defer to the base class, and its setup is empty.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AntiMagicPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
    }

    public override void Initialize()
    {
        
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        yield return null;
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
