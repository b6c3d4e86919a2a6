/*
 * Moves a creature along a grid path one cell at a time, animating each step and letting objects
 * on the cells it enters react. Move starts the WalkRoutine coroutine. That routine first checks
 * through VerifyCaRun that a player-driven move still has an action left. It then reuses a
 * supplied search query or runs a fresh pathfinding search, clamps the path to the creature's
 * per-action square limit and walks it. While walking, the component is listed in
 * CharacterTurnSystem's ActiveEvents and IsMoving is true. Both are cleared on every exit after
 * that registration, whether the walk finishes, is interrupted or finds no path.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridMovement : MonoBehaviour
{
    /// <summary>
    /// Seconds each single-cell slide takes; the slide is timed with unscaled time, so it ignores
    /// Time.timeScale.
    /// </summary>
    public float MovementAnimationLength = 0.1f;
    /// <summary>
    /// Pause after each slide before the grid position is committed; it is waited with
    /// WaitForSeconds, so unlike the slide it follows scaled time.
    /// </summary>
    public float DelayBetweenGridMoves = 0.1f;
    public InterpolationTypeId MovementInterplation = InterpolationTypeId.ExpotentialEaseOut;
    /// <summary>
    /// Easing for the first step of a path of two or more steps; a one-step path uses
    /// MovementLastStep instead.
    /// </summary>
    public InterpolationTypeId MovementFirstStep = InterpolationTypeId.ExpotentialEaseOut;
    /// <summary>
    /// Easing for the final step, including a path of only one step.
    /// </summary>
    public InterpolationTypeId MovementLastStep = InterpolationTypeId.ExpotentialEaseOut;
    public bool IsMoving { get; private set; }

    /// <summary>
    /// Returns at once; the outcome arrives later through the OnCompletedSuccesfully or
    /// OnCompletedFailed callbacks in args.
    /// </summary>
    public void Move(MovePowerArgs args)
    {
        StartCoroutine(WalkRoutine(args));
    }

    /// <summary>
    /// Moves that are not player actions always pass; player actions pass only while the creature's
    /// PrimaryActions still has actions left.
    /// </summary>
    public bool VerifyCaRun(MovePowerArgs args)
    {
        Creature c = GetComponent<Creature>();
        if (args.IsPlayerAction && !c.PrimaryActions.HasActionsLeft) return false;
        return true;
    }

    IEnumerator WalkRoutine(MovePowerArgs args)
    {
        Creature iAmCreature = GetComponent<Creature>();

        // A refused move plays the UI error sound and shake and exits before registering in
        // ActiveEvents, so no cleanup is needed and no completion callback runs.
        if (!VerifyCaRun(args))
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
            iAmCreature.GetComponent<CreatureAnimations>().PlayErrorShake();
            yield break;
        }

        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        MapObject myMapObject = GetComponent<MapObject>();
        IsMoving = true;

        AStarSearchQuery query = null;
        // A query supplied by the caller is used as is, skipping the blocker refresh and
        // walkability check below.
        if (args.UseExistingQuery != null)
        {
            query = args.UseExistingQuery;
        }
        else
        {
            // The mover is left out of the blockers so its own footprint does not block its path;
            // heroes ask for blockers filtered by their own team, other teams pass no filter.
            var mapObjectsWeDontConsiderBlockers = new List<MapObject>();
            mapObjectsWeDontConsiderBlockers.Add(myMapObject);
            CreatureTeamId? filterTeam = null;
            if (iAmCreature.Team == CreatureTeamId.Heroes) filterTeam = CreatureTeamId.Heroes;
            PathfindingEngine.Instance.UpdateDynamicBlockers(Map.Instance.MapAreaRef.GetAllDynamicBlockers(filterTeam, mapObjectsWeDontConsiderBlockers));
            // Only Size.x is passed as the footprint size for the search.
            query = PathfindingEngine.Instance.Search(myMapObject.GridPosition, args.TargetPoint, myMapObject.Size.x);

            // When the path is not walkable for this creature, a move allowed to walk over allies
            // searches again with the blockers filtered by the mover's own team; otherwise the
            // move fails.
            if (!Queries.IsQueryWalkable(query, iAmCreature))
            {
                if (args.WalkOverAllies)
                {
                    PathfindingEngine.Instance.UpdateDynamicBlockers(Map.Instance.MapAreaRef.GetAllDynamicBlockers(iAmCreature.Team, mapObjectsWeDontConsiderBlockers));
                    query = PathfindingEngine.Instance.Search(myMapObject.GridPosition, args.TargetPoint, myMapObject.Size.x);
                }
                else
                {
                    query = null;
                }
            }
        }


        bool pathFound = true;
        if (query == null)
        {
            pathFound = false;
        }
        else
        {
            // The path is cut to MaxSquaresToMovePerAction, and the move fails when the cell it
            // now ends on cannot be stood on.
            query.ClampToDistance(iAmCreature.PrimaryActions.MaxSquaresToMovePerAction);

            if (Queries.CanCreatureStandOnTile(myMapObject, query.LastCell) == false)
            {
                pathFound = false;
            }
        }

        if (pathFound)
        {
            List<Vector2Int> finalPath = new List<Vector2Int>();
            finalPath.AddRange(query.CalculatedPath);

            int index = 0;

            List<float> distWhileWalking = new List<float>();
            distWhileWalking.Add(0);
            float lastDist = 0;
            for (int i = 0; i < finalPath.Count - 1; i++)
            {
                lastDist += Vector2.Distance(
                    new Vector2(finalPath[i].x, finalPath[i].y),
                    new Vector2(finalPath[i + 1].x, finalPath[i + 1].y));

                distWhileWalking.Add(lastDist);
            }

            int squaresMoved = 0;
            // The walk also stops after MaxSquaresToMovePerAction steps even if the path is
            // longer.
            while (index < finalPath.Count - 1 && squaresMoved < iAmCreature.PrimaryActions.MaxSquaresToMovePerAction)
            {
                squaresMoved++;

                var request = new MoveStepArgs()
                {
                    CreatureRef = myMapObject,
                };

                // Every object on each cell the footprint will cover is told before the step; for
                // Size (2,2) stepping to (5,3) that is cells (5,3), (5,4), (6,3) and (6,4).
                // Listeners can add routines to the request, which are awaited in order before the
                // creature moves.
                for (int w = 0; w < myMapObject.Size.x; w++)
                {
                    for (int h = 0; h < myMapObject.Size.y; h++)
                    {
                        var otherMos = Map.Instance.MapAreaRef.TilesAt(finalPath[index + 1] + new Vector2Int(w, h));
                        for (int i = 0; i < otherMos.Count; i++)
                        {
                            otherMos[i].GetComponent<MapObject>().OnMapObject_IsAboutToMoveOnMyTile?.Invoke(request);
                        }
                    }
                }


                for (int i = 0; i < request.WaitForRoutineToCompleteBeforeContinue.Count; i++)
                {
                    yield return request.WaitForRoutineToCompleteBeforeContinue[i];
                }

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                    SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.Footsteps,
                    SingletonMonoBehaviour<AudioFiles>.Instance.MiniatureMovementSfx
                    );
                myMapObject.GetComponent<CreaturePresentation>().LookAt(Queries.GetRenderCoordinatesFromGridCell(finalPath[index + 1]));

                // The slide runs from the render position of the current cell to the next with
                // this step's easing, then snaps to b so the last frame lands exactly on the cell.
                Vector3 a = Queries.GetRenderCoordinatesFromGridCell(finalPath[index].x, finalPath[index].y);
                Vector3 b = Queries.GetRenderCoordinatesFromGridCell(finalPath[index + 1].x, finalPath[index + 1].y);

                float timeStarted = Time.unscaledTime;
                var inter = MovementInterplation;
                if (index + 1 == finalPath.Count - 1) inter = MovementLastStep;
                else if (index == 0) inter = MovementFirstStep;

                while (Time.unscaledTime < timeStarted + MovementAnimationLength)
                {
                    myMapObject.transform.localPosition = Interpolations.GetValue(a, b,
                            inter,
                            timeStarted,
                            MovementAnimationLength);

                    yield return null;
                }

                myMapObject.transform.localPosition = b;

                yield return new WaitForSeconds(DelayBetweenGridMoves);

                // The map position changes only after the slide and delay, so listeners told
                // before the step still see the creature on its old cell.
                Map.Instance.MapAreaRef.ChangeMapObjectPosition(myMapObject, finalPath[index + 1]);

                index++;

                var requestAfter = new MoveStepArgs();
                requestAfter.CreatureRef = myMapObject;

               

                // Objects under the new footprint are told the creature arrived; any of them can
                // set InterruptMovement to end the walk here.
                for (int w = 0; w < myMapObject.Size.x; w++)
                {
                    for (int h = 0; h < myMapObject.Size.y; h++)
                    {
                        var otherMos = Map.Instance.MapAreaRef.TilesAt(myMapObject.GridPosition + new Vector2Int(w, h));
                        for (int i = 0; i < otherMos.Count; i++)
                        {
                            otherMos[i].GetComponent<MapObject>().OnMapObjectMovedOnMe?.Invoke(requestAfter);
                        }
                    }
                }

                // An interrupted walk reports failure and completes an action on PrimaryActions
                // whether or not the move was a player action.
                if (requestAfter.InterruptMovement)
                {
                    IsMoving = false;
                    CharacterTurnSystem.Instance.ActiveEvents.Remove(this);

                    args.OnCompletedFailed?.Invoke();

                    GetComponent<Creature>().PrimaryActions.OnActionCompleted();

                    yield break;
                }
            }

            IsMoving = false;
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);

            // Success is reported before objects under the final footprint receive
            // OnMapObjectMovedToActionCell.
            args.OnCompletedSuccesfully?.Invoke();


            for (int w = 0; w < myMapObject.Size.x; w++)
            {
                for (int h = 0; h < myMapObject.Size.y; h++)
                {
                    var otherMos = Map.Instance.MapAreaRef.TilesAt(myMapObject.GridPosition + new Vector2Int(w, h));
                    for (int i = 0; i < otherMos.Count; i++)
                    {
                        otherMos[i].GetComponent<MapObject>().OnMapObjectMovedToActionCell?.Invoke(myMapObject);
                    }
                }
            }

            // Only player actions consume an action.
            if (args.IsPlayerAction) GetComponent<Creature>().PrimaryActions.OnActionCompleted();
        }
        else
        {
            // No path, an unwalkable path without WalkOverAllies, or an end cell that cannot be
            // stood on all land here; the creature shakes without the error sound played for a
            // refused move.
            Debug.Log("FAiLED TO MOVE");
            IsMoving = false;
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);

            GetComponent<CreatureAnimations>().PlayErrorShake();
            args.OnCompletedFailed?.Invoke();
        }
    }
}
