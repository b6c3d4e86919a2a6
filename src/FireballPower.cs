/*
 * Deals this power's Damage to every creature in the 3x3 block around the chosen tile. It shows an
 * explosion there and stays in ActiveEvents until all hits are applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireballPower : BasePower
{
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
        base.VerifyCaRun(args, errors);
	}
    public override void Initialize()
    {

    }
    public override string GetTooltipDescription(string baseText)
    {
        // The tooltip reads the Damage component on this same object.
        return string.Format(baseText, GetComponent<Damage>().GetTooltipFormat());
    }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("Shake1", Vector2.zero);
        var go = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("BarrelExplosion", Vector3.zero);
        // The effect is placed at the target tile's render position, so no creature needs to be on
        // that tile.
        go.GetComponent<IVisualEffect>().transform.localPosition = Queries.GetRenderCoordinatesFromGridCell(args.TargetPosition);
        List<Creature> AlreadyDamagedList = new List<Creature>();
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                var square = args.TargetPosition + new Vector2Int(x, y);
                // A creature covering several of the nine cells is recorded on its first hit and
                // skipped after that.
                var hasCreature = Queries.HasCreatureInTargetPosition(square);
                if (hasCreature != null && AlreadyDamagedList.Contains(hasCreature) == false)
                {
                    hasCreature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);
                    AlreadyDamagedList.Add(hasCreature);
                    // Waits one frame after each creature is hit, so hits land on successive
                    // frames.
                    yield return null;
                }
            }
        }
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}
