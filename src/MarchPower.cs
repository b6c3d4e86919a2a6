/*
 * Moves one single-tile creature to a chosen destination. The targets come in a fixed order: the
 * creature's tile first, then the destination. VerifyCaRun rejects a missing creature, one wider
 * than a tile, a dummy, a destination the caster could not stand on, or a destination with no
 * path. UseRoutine then orders a non-player move through the creature's GridMovement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarchPower : BasePower
{
	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
		base.VerifyCaRun(args, errors);
		
		// Any number of targets other than exactly two is reported as invalid targets.
		if (args.NTargets.Count == 2)
		{
			Vector2Int firstTarget = args.NTargets[0]; // Characters moved.
			Vector2Int secondTarget = args.NTargets[1]; // Destination.
			
			Creature creatureToMove = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(firstTarget, false);
			
			if (creatureToMove == null)
			{
				errors.Add(FunctionResultId.PowerVerificationFailed_PresentationFailed);
				return;
			}
			
			// Only the width (Size.x) is checked here, so any creature more than one tile wide is
			// refused.
			if (creatureToMove != null && creatureToMove.AsMapObject.Size.x > 1)
			{
				errors.Add(FunctionResultId.PowerVerificationFailed_InvalidTargets);
				return;
			}
			
			if (creatureToMove != null && creatureToMove.GetComponentInChildren<CreatureClothes>().Category == CreatureCategoryId.Dummy)
			{
				errors.Add(FunctionResultId.PowerVerificationFailed_InvalidTargets);
				return;
			}
			
			// The standing check uses OwnerRef, the caster, rather than the creature being moved.
			if (Queries.CanCreatureStandOnTile(OwnerRef, secondTarget, true))
			{
				// Hero creatures may path through allies, and every other team must path around
				// them.
				PathSearchStyleId pathStyle = (creatureToMove.Team == CreatureTeamId.Heroes) ? PathSearchStyleId.WalkOverAllies : PathSearchStyleId.NoWalkingOverAllies;
				
				// The null-conditional means a missing path query and a missing path both count as
				// no path.
				List<Vector2Int> pathExists = Queries.FindPathTo(creatureToMove.GetComponent<MapObject>(), secondTarget, pathStyle)?.CalculatedPath;
				
				if (pathExists == null)
				{
					errors.Add(FunctionResultId.PowerVerificationFailed_TargetIsOutOfRange); // Link failed.
					return;
				}
			}
			else
			{
				errors.Add(FunctionResultId.PowerVerificationFailed_PresentationFailed);
				return;
			}
		}
		else
		{
			errors.Add(FunctionResultId.PowerVerificationFailed_InvalidTargets);
		}
	}

	public override void Initialize()
    {
    }
    
	protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this); // Without this we encounter issues with the master reordering the events.
		
		Vector2Int firstTarget = args.NTargets[0]; // Characters moved.
		Vector2Int secondTarget = args.NTargets[1]; // Destination.
			
		Creature creatureToMove = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(firstTarget, false);
		
		// The move itself passes WalkOverAllies as false, whatever path style verification used.
		MovePowerArgs moveArgs = new MovePowerArgs()
		{
			IsPlayerAction = false,
				TargetPoint = secondTarget,
				UseExistingQuery = null,
				WalkOverAllies = false,
				OnCompletedFailed = OnMoveFailed,
			OnCompletedSuccesfully = OnMoveSuccess,
		};
		
		creatureToMove.GetComponent<GridMovement>().Move(moveArgs);
		
		// The routine leaves ActiveEvents one frame after ordering the move. It does not wait for
		// the move callbacks, which only log.
		yield return null;
		
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
	}
	
	void OnMoveFailed()
	{
		Debug.Log("OnMoveFailed");
	}
	
	void OnMoveSuccess()
	{
		Debug.Log("OnMoveSuccess");
	}
}
