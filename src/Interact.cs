/*
 * Performs a creature's interaction with the interactable on a target tile, as a coroutine started
 * by Perform. When the creature already stands adjacent, OnInteract fires at once. Otherwise the
 * creature walks to the command's UseFromPosition, and OnMoveSuccess finishes the interaction
 * using LatestInteractArgs, which each new call overwrites. For player actions one primary action
 * is spent on the adjacent path or when the walk succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Interact : MonoBehaviour
{
	private InteractArgs LatestInteractArgs;
	public void Perform(InteractArgs args)
	{
		StartCoroutine(InteractiveRoutine(args));
	}

	/// <summary>
	/// Non-player interactions always pass. Player interactions pass only while primary actions
	/// remain.
	/// </summary>
	public bool VerifyCaRun(InteractArgs args)
	{
		Creature creature = GetComponent<Creature>();

		if (args.IsPlayerAction)
		{
			if (creature.PrimaryActions.HasActionsLeft == false)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Candidate cells are either points around the interactable's map object or cells adjacent to
	/// targetPoint. Each candidate with a found path is kept, and the shortest of those is
	/// returned.
	/// </summary>
	public AStarSearchQuery FindBestPathToInteractWith(InteractableMapObject interactable, Vector2Int targetPoint)
	{
		Creature creature = GetComponent<Creature>();

		List<AStarSearchQuery> queries = new List<AStarSearchQuery>();
		List<Vector2Int> possibleTargets;

		if (interactable.GoToClosestPoint)
		{
			possibleTargets = Queries.CreatePointsAroundMapObjectCreatureCanStandOn(creature.AsMapObject, interactable.GetComponent<MapObject>(), true, 1);
		}
		else
		{
			possibleTargets = Queries.CreatePointsAroundTargetThatICanMove(creature.AsMapObject, targetPoint, Queries.AdjacentCells);
		}

		for (int t = 0; t < possibleTargets.Count; t++)
		{
			var q = Queries.FindPathTo(GetComponent<MapObject>(), possibleTargets[t], PathSearchStyleId.NoWalkingOverAllies, new List<Vector2Int>() { targetPoint }, null, true);
			if (q != null)
			{
				queries.Add(q);
			}
		}
		return Queries.GetShortestPath(queries);
	}

	private IEnumerator InteractiveRoutine(InteractArgs args)
	{
		Creature creature = GetComponent<Creature>();

		if (VerifyCaRun(args) == false)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
			GetComponent<Creature>().GetComponent<CreatureAnimations>().PlayErrorShake();
			yield break;
		}

		// OnMoveSuccess reads these args later, since the move callback carries no arguments.
		LatestInteractArgs = args;

		// ActiveEvents holds this component only while the routine body runs. It is removed right
		// after the move is requested, before either move callback fires.
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

		MapObject mo = GetComponent<MapObject>();

		InteractableMapObject interactable = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<InteractableMapObject>(args.TargetPoint, true);
		if (interactable != null)
		{
			if (Queries.IsTargetAdjacentTo(creature.GetComponent<MapObject>(), interactable.GetComponent<MapObject>()) == true) //already next to target)
			{
				// When already adjacent, the action is spent here on the interaction.
				if (interactable.OnInteract != null)
				{
					interactable.OnInteract(creature);
				}
				if (args.IsPlayerAction)
				{
					creature.PrimaryActions.OnActionCompleted();
				}
			}
			else
			{
				var location = args.UseFromPosition;
				var target = interactable.GetComponent<MapObject>();

				MovePowerArgs moveArgs = new MovePowerArgs();
				// The approach move is not a player action. For player interactions the action is
				// spent in OnMoveSuccess instead.
				moveArgs.IsPlayerAction = false;
				moveArgs.TargetPoint = location;
				moveArgs.UseExistingQuery = null;
				moveArgs.WalkOverAllies = true;
				moveArgs.OnCompletedFailed = OnMoveFailed;
				moveArgs.OnCompletedSuccesfully = OnMoveSuccess;
				moveArgs.Args = args;
				creature.GetComponent<GridMovement>().Move(moveArgs);
			}
		}
		else
		{
			Debug.LogError("Should have never got here");
		}
		SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
		yield break;
	}

	private void OnMoveFailed()
	{
		Debug.Log("OnMoveFailed");
	}

	private void OnMoveSuccess()
	{
		Creature creature = GetComponent<Creature>();

		InteractableMapObject interactable = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<InteractableMapObject>(LatestInteractArgs.TargetPoint, true);
		if (interactable != null)
		{
			if (Queries.IsTargetAdjacentTo(creature.GetComponent<MapObject>(), interactable.GetComponent<MapObject>()) == true) //already next to target)
			{
				if (interactable.OnInteract != null)
				{
					interactable.OnInteract(creature);
				}
			}
		}

		// The action is spent once the move succeeds, even if the creature did not end up adjacent
		// and no interaction fired.
		if (LatestInteractArgs.IsPlayerAction)
		{
			GetComponent<Creature>().PrimaryActions.OnActionCompleted();
		}
	}
}
