/*
 * Teleports the owner to the target cell. It updates the map's position record, snaps the visuals
 * to the new grid position and plays the spawn fall. It then fires `OnMapObjectMovedOnMe` on every
 * object on each cell of the owner's new footprint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Wizard_TeleportPower : BasePower
{
    public override void Initialize()
    {
        
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // Comunicate the change on the backend
        Map.Instance.MapAreaRef.ChangeMapObjectPosition(OwnerRef, args.TargetPosition);

        // position animation
        OwnerRef.SetVisualPositionToGridPosition();
        OwnerRef.GetComponent<CreatureAnimations>().SpawnFall();

        MoveStepArgs moveArgs = new MoveStepArgs();
        moveArgs.CreatureRef = OwnerRef;
        // Walks the full footprint from the new grid position, e.g. a 2x2 owner checks four cells.
        for (int x = 0; x < OwnerRef.Size.x; x++)
        {
            for (int y = 0; y < OwnerRef.Size.y; y++)
            {
                List<MapObject> mapObjects = Map.Instance.MapAreaRef.TilesAt(OwnerRef.GridPosition + new Vector2Int(x, y));
                foreach (MapObject mo in mapObjects)
                {
                    mo.GetComponent<MapObject>().OnMapObjectMovedOnMe?.Invoke(moveArgs);
                }
            }
        }
        yield return null;
    }
}
