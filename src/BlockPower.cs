/*
 * Blocking power with no effect of its own: its check defers to the base and its effect only
 * registers itself in ActiveEvents for one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents blocking.
/// </summary>
public class BlockPower : BasePower
{

    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);
    }

    public override void Initialize()
    {
    }

    /// <summary>
    /// The base cast coroutine waits on this single frame before finishing.
    /// </summary>
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        yield return null;
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}
