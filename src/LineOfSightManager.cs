/*
 * Shows line of sight while the player picks targets for a power that needs vision from its cast
 * position to its target position. Each frame, Update chooses start and end cells from the power's
 * target-acquire mode, the cursor cell, the previously clicked cell and the collected targets.
 * DrawLineOfSight then colors a line renderer with the correct or wrong gradient, using the map's
 * vision query and, for moving casts, walk-path checks. In modes with a move, the walk path is
 * shown for the cursor cell and WalkPathWasUsed records that. When no such power is being
 * targeted, every line is disabled and a walk path shown here is hidden.
 */
using UnityEngine;

/// <summary>
/// This is mostly a visual test of Map.HasVisionFromTo
/// </summary>
public class LineOfSightManager : SingletonMonoBehaviour<LineOfSightManager>
{
    /// <summary>
    /// DrawLineOfSight writes each line into the entry at its index: collected target i uses entry
    /// i, and the other modes use entry 0. Only positions 0 and 1 are set.
    /// </summary>
    public LineRenderer[] LineRenderers;
    public Gradient ColorForCorrect;
    public Gradient ColorForWrong;
    
    [Header("Debug")]
    public bool WalkPathWasUsed = false;

    private void Update()
    {
        // Disable when not selecting target for position/area select:
        
        BasePower power = null;

        // power stays null, and every line is hidden, unless a power is being targeted and lists
        // line of sight from cast to target position among its required states.
        if (UIPowerManager.Instance.SelectingTargetForPowerSlot != null)
        {
            foreach (PowerCastingRequiredStateId state in UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.RequiredStates)
            {
                if (state == PowerCastingRequiredStateId.LineOfSightFromCastPositionToTargetPosition)
                {
                    power = UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef;
                    break;
                }
            }
        }

        // Unity's object bool check, which is false when the reference is null or destroyed.
        if (power)
        {
            switch (power.HowToTarget.TargetAcquire)
            {
                case PowerTargetAcquireId.NTargetsAndPositionToMove:
                    
                    // Lines appear only once the collected count equals the power's NTargets;
                    // until then all are hidden.
                    bool allTargetsSelected = PlayerInput.Instance.NTargetCollector.Count == UIPowerManager.Instance.SelectingTargetForPowerSlot.PowerRef.HowToTarget.NTargets;

                    if (PlayerInput.Instance.PlayerRef.CursorGridPosition.HasValue && allTargetsSelected)
                    {
                        // Line of sight from walk path position to all collected targets:
                        
                        Vector2Int potentialCharacterPosition = PlayerInput.Instance.PlayerRef.CursorGridPosition.Value;
                        WalkPath.Instance.ShowFor(potentialCharacterPosition, CharacterTurnSystem.Instance.ActiveTurnCharacter.AsMapObject);
                        
                        for (int i = 0; i < PlayerInput.Instance.NTargetCollector.Count; i++)
                        {
                            Vector2Int gridPos = PlayerInput.Instance.NTargetCollector[i];
                            // With checkWalkPath, a line turns green only if the cursor cell is
                            // inside the active character's footprint or is the walk path's X-mark
                            // cell.
                            DrawLineOfSight(fromGridPos:potentialCharacterPosition, toGridPos:gridPos, lineRendererIndex:i, checkWalkPath:true);
                        }

                        WalkPathWasUsed = true;
                    }
                    else
                    {
                        DisableAllLines();
                    }
                    
                    break;

                case PowerTargetAcquireId.NTargets:
                    
                    if (PlayerInput.Instance.PlayerRef.CursorGridPosition.HasValue)
                    {
                        // Only entry 0 is drawn here, from the power owner's cell to the cursor
                        // cell.
                        Vector2Int from = power.OwnerRef.GridPosition;
                        Vector2Int to = PlayerInput.Instance.PlayerRef.CursorGridPosition.Value;
                        DrawLineOfSight(fromGridPos:from, toGridPos:to, lineRendererIndex:0);
                    }
                    else
                    {
                        DisableAllLines();
                    }
                    
                    break;
                
                case PowerTargetAcquireId.CreatureAndTargetLocation:
                case PowerTargetAcquireId.TargetLocationAndPositionToMove:
                    
                    // When first cast during these states, enable line indicator from caster grid-pos to target location:
                    
                    if (PlayerInput.Instance.PreviousClickGridPosition.HasValue && PlayerInput.Instance.PlayerRef.CursorGridPosition.HasValue)
                    {
                        Vector2Int gridPositionMouseover = PlayerInput.Instance.PlayerRef.CursorGridPosition.Value;
                        Vector2Int gridPositionClickedThisTarget = PlayerInput.Instance.PreviousClickGridPosition.Value;

                        // Hovering the cell already clicked draws from the owner's cell instead,
                        // without the walk-path check. It also hides a walk path whose X-mark is
                        // visible, then returns.
                        if (gridPositionMouseover == gridPositionClickedThisTarget)
                        {
                            // No need to show intended walk path at this point:
                            gridPositionMouseover = power.OwnerRef.GridPosition;
                            DrawLineOfSight(fromGridPos:gridPositionMouseover, toGridPos:gridPositionClickedThisTarget, lineRendererIndex:0, checkWalkPath:false);

                            if (WalkPath.Instance.XMark.activeSelf)
                            {
                                WalkPath.Instance.Hide();
                            }

                            WalkPathWasUsed = false;

                            return;
                        }

                        // Line of sight from walk path position to all collected targets:
                        
                        Creature activeTurnCharacter = CharacterTurnSystem.Instance.ActiveTurnCharacter;
                        WalkPath.Instance.ShowFor(gridPositionMouseover, activeTurnCharacter.AsMapObject);
                        DrawLineOfSight(fromGridPos:gridPositionMouseover, toGridPos:gridPositionClickedThisTarget, lineRendererIndex:0, checkWalkPath:true);
                        WalkPathWasUsed = true;
                    }
                    else
                    {
                        DisableAllLines();
                    }
                    
                    break;

                default:
                    // Logs on every frame for other modes and leaves the lines as they were.
                    Debug.Log("Line of sight indicator not implemented for: " + power.HowToTarget.TargetAcquire.ToString() + " power: " + power.name);
                    break;
            }
        }
        else
        {
            DisableAllLines();
            
            // Hides the walk path only if this manager showed it.
            if (WalkPathWasUsed)
            {
                WalkPath.Instance.Hide();
                WalkPathWasUsed = false;
            }
        }
    }

    /// <summary>
    /// Draws a line between two grid cells, colored by whether Map.HasVisionFromTo finds the vision unblocked.
    /// </summary>
    private void DrawLineOfSight(Vector2Int fromGridPos, Vector2Int toGridPos, int lineRendererIndex, bool checkWalkPath = false)
    {
        // A line is red by default. It turns green when the map reports vision and, with
        // checkWalkPath, the start cell also passes one of the two walk-path tests.
        Gradient gradient = ColorForWrong;
        // Taken from the active turn character, whatever the power's owner.
        MapObject mover = CharacterTurnSystem.Instance.ActiveTurnCharacter.AsMapObject;
        
        if (Map.Instance.MapAreaRef.HasVisionFromTo(fromGridPos, toGridPos, out Vector2Int hitPosition))
        {
            // Set color for when line of sight is correct:

            if (checkWalkPath)
            {
                // Tests fromGridPos against the rectangle at the mover's X and Y with its Size, so
                // any cell a multi-cell creature covers counts.
                if (Queries.IsCellWithinArea(fromGridPos, mover.X, mover.Y, mover.Size.x, mover.Size.y))
                {
                    // Target is within walk path that spans with the creature size, good!
                    gradient = ColorForCorrect;
                }
                else if (WalkPath.Instance.XMark.activeSelf && WalkPath.Instance.XMarkCellPosition == fromGridPos)
                {
                    // Target cell is the destination X-mark on the walk path, good!
                    gradient = ColorForCorrect;
                }
            }
            else
            {
                // Target is unblocked by map objects:
                gradient = ColorForCorrect;
            }
        }
        
        // Draw line no matter what:

        Vector3 from = Queries.GetRenderCoordinatesFromGridCell(fromGridPos);
        Vector3 to = Queries.GetRenderCoordinatesFromGridCell(toGridPos);

        // Inspect if target tile is a Creature that is bigger than 1x1 
        // so vision will go to its horizontal center rather than edge...
        Creature c = Map.Instance.MapAreaRef.TileAt<Creature>(toGridPos, true);

        // Only the end point moves: for a creature larger than 1x1 the line ends at
        // GetHorizontalCenter instead of the cell's render position, while the start stays on its
        // cell.
        if (c && c.AsMapObject.Size != Vector2Int.one)
        {
            // Recalculate target position:
            to = c.GetHorizontalCenter();
        }

        SetPositionAndColor(lineRendererIndex, gradient, from, to);

        ToggleLineRenderer(lineRendererIndex, true);
    }

    private void SetPositionAndColor(int lineRendererIndex, Gradient gradient, Vector3 from, Vector3 to)
    {
        // Indexes outside LineRenderers are skipped without touching any renderer.
        if (lineRendererIndex < 0 || lineRendererIndex >= LineRenderers.Length)
            return;

        LineRenderer lr = LineRenderers[lineRendererIndex];

        lr.colorGradient = gradient;
        lr.SetPosition(0, from);
        lr.SetPosition(1, to);
    }

    private void DisableAllLines()
    {
        for (int i = 0; i < LineRenderers.Length; i++)
        {
            ToggleLineRenderer(i, false);
        }
    }

    private void ToggleLineRenderer(int lineRendererIndex, bool isOn)
    {
        LineRenderer lineRenderer = LineRenderers[lineRendererIndex];

        if (isOn)
        {
            // SetActive is called only when the active state actually changes.
            if (!lineRenderer.gameObject.activeSelf)
                lineRenderer.gameObject.SetActive(true);
        }
        else if (lineRenderer.gameObject.activeSelf)
            lineRenderer.gameObject.SetActive(false);
    }
}
