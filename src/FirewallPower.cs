/*
 * Spawns a line of Firewall objects through the target tile and stops all of them when combat
 * ends. UseRoutine builds the list of cells outward in two opposite directions from the target,
 * then spawns one Firewall per cell. Each spawned Firewall is linked back to this power and kept
 * in Spawned. The ExitCombat handler subscribed in Initialize later stops every Firewall in
 * Spawned and clears the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FirewallPower : BasePower
{
	public GameObject FirewallPrefab;
	public List<GameObject> Spawned = new List<GameObject>();
	public int MaxSteps = 4;

	public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
	{
        base.VerifyCaRun(args, errors);
        int errCount = 0;

        // The target must be explored floor that is not statically blocked. Otherwise CannotMove
        // is reported.
        if (!SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(args.TargetPosition))
        {
            errors.Add(FunctionResultId.CannotMove);
        }

        if (errCount != 0)
        {
            errors.Add(FunctionResultId.CannotUseThePowerMora);
        }
    }
    public override void Initialize()
    {
        SingletonMonoBehaviour<MapEvents>.Instance.Subscribe(GameServerObjectEventId.ExitCombat, OnCombatExit, this);
    }

    /// <summary>
    /// Calls Stop on each tracked Firewall, then clears the list so they are not stopped again on
    /// the next combat exit.
    /// </summary>
    void OnCombatExit(EventArguments eventArgs)
    {
        for (int i = 0; i < Spawned.Count; i++)
		{
			Spawned[i].GetComponent<Firewall>().Stop();
		}
		Spawned.Clear();
	}
    public override string GetTooltipDescription(string baseText)
    {
        return string.Format(baseText, FirewallPrefab.GetComponent<Damage>().GetTooltipFormat());
    }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
	{
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        // Direction must have a value. A right or left direction selects the TopRight_orRIGHT /
        // BottomLeft_orLEFT pair, and any other direction selects the TopLeft_orTOP /
        // BottomRight_orBOTTOM pair.
        bool diagonal = true;
        if (args.Direction.Value == Vector2Int.right || args.Direction.Value == Vector2Int.left) diagonal = false;

        List<Vector2Int> targets = new List<Vector2Int>();
        // The target cell is always added, even if a Firewall already stands there.
        targets.Add(args.TargetPosition);
        var dir = (diagonal ? Queries.TopLeft_orTOP : Queries.TopRight_orRIGHT);

        int i = 1;
        do
		{
            var pos = args.TargetPosition + (dir * i);
            i++;
            // A dynamic non-creature blocker, missing or blocked floor, or a blocking door ends
            // this side of the line. Cells beyond that point are never reached.
            if (IsBlockedByDynamicNonCreature(pos) || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(pos) == false || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasBlockingDoor(pos) == true) break;

            // A cell that already has a Firewall is skipped, but the walk continues past it.
            if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Firewall>(pos) == null)
            {
                targets.Add(pos);
            }
        } while (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild || i <= MaxSteps);

        dir = (diagonal ? Queries.BottomRight_orBOTTOM : Queries.BottomLeft_orLEFT);
        i = 1;
        do
        {
            var pos = args.TargetPosition + (dir * i);
            i++;
			if (IsBlockedByDynamicNonCreature(pos) || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasFloorThatIsNotStaticBlockedAndIsExplored(pos) == false || SingletonMonoBehaviour<Map>.Instance.MapAreaRef.HasBlockingDoor(pos) == true) break;

            if (SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Firewall>(pos) == null)
            {
                targets.Add(pos);
            }
        } while (SingletonMonoBehaviour<GameBoot>.Instance.IsVideoBuild || i <= MaxSteps);

        for (int t = 0; t < targets.Count; t++)
        {
            // Spawns one per frame. PowerUsed links each Firewall to this power, and Spawned lets
            // the combat-exit handler stop it later.
            var go = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Spawn(FirewallPrefab, targets[t].x, targets[t].y);
			go.GetComponent<Firewall>().PowerUsed = this;
			Spawned.Add(go);
            yield return null;
        }

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

	/// <summary>
	/// Positions outside the map's width and height return false here. Inside the map, the result
	/// is true when any object on the tile is a dynamic path blocker with no Creature component.
	/// </summary>
	private bool IsBlockedByDynamicNonCreature(Vector2Int position)
	{
		if (position.x < 0) return false;
		if (position.y < 0) return false;
		if (position.x >= SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Width) return false;
		if (position.y >= SingletonMonoBehaviour<Map>.Instance.MapAreaRef.Height) return false;
		var things = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TilesAt(position);
		for (int j = 0; j < things.Count; j++)
		{
			var isBlocker = things[j].IsPathBlocker == PathBlockingType.Dynamic;
			var isCreature = things[j].GetComponent<Creature>() != null;
			if (isBlocker == true && isCreature == false)
			{
				return true;
			}
		}
        return false;
	}
}
