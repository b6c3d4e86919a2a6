/*
 * Fires a projectile at the creature on the target cell and damages it on arrival. `UseRoutine`
 * shakes the owner when the cell has no creature. Otherwise it adds itself to `ActiveEvents` and
 * launches the projectile, then returns without waiting. `OnReachedTarget` is the callback that
 * destroys the projectile, applies damage with the stored arguments' team and releases the event.
 * `TargetCreature` and the stored arguments link these two calls, so a new use before arrival
 * replaces them.
 */
using System.Collections;
using UnityEngine;

public class WeaponRangedPower : BaseWeaponPower
{
    public GameObject ProjectilePrefab;
    UsePowerArgs UseWeaponPowerArgsStored;
    [Header("Debug")] [SerializeField] protected Creature TargetCreature;

    public override void Initialize()
    {
        
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        UseWeaponPowerArgsStored = args;
        TargetCreature = Map.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        if (TargetCreature == null)
        {
            OwnerRef.GetComponent<CreatureAnimations>().PlayErrorShake();
            yield break;
        }
        
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        
        var projectile = Instantiate(ProjectilePrefab);
        MapObject o = GetComponentInParent<MapObject>();
        Vector3 startPos = Queries.GetRenderCoordinatesFromGridCell(o.GridPosition);
        // The shot starts at the horizontal middle of the owner's footprint, e.g. a 3-wide owner
        // fires from one cell right of its grid position.
        Vector3 endPos = startPos + Vector3.right * Queries.GridWidth * (o.Size.x - 1);
        Vector3 realistisStartingPosition = (Vector3.Lerp(startPos, endPos, 0.5f));
        projectile.GetComponent<Projectile>().ShootFromTo(realistisStartingPosition, args.TargetPosition, OnReachedTarget);
    }

    protected virtual void OnReachedTarget(Projectile projectile)
    {
        Destroy(projectile.gameObject);
        
        CreatureAnimations anims = TargetCreature.GetComponent<CreatureAnimations>();
        Vector2Int direction = Queries.GetDirection(OwnerRef.GridPosition, TargetCreature.AsMapObject.GridPosition);
        Health hp = TargetCreature.GetComponent<Health>();
        hp.ReceiveDamageSource(this, OwnerRef,UseWeaponPowerArgsStored.TeamDuringDamageEvent);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}
