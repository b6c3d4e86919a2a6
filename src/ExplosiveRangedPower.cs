/*
 * A weapon power that fires a projectile at a creature and explodes on impact. The explosion
 * damages every creature in the 3x3 block around the target. UseRoutine checks the target,
 * registers in ActiveEvents, and launches the projectile, then returns at once. OnReachedTarget
 * deals the damage and removes the registration. The power therefore stays in ActiveEvents for the
 * whole flight, and TargetCreature is shared state between the two methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class ExplosiveRangedPower : BaseWeaponPower
{
    public GameObject ProjectilePrefab;
    UsePowerArgs UseWeaponPowerArgsStored;
    Creature TargetCreature;
    public override void Initialize() { }
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // Stored for this use, but nothing else in this class reads it.
        UseWeaponPowerArgsStored = args;

        TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition);
        if (TargetCreature == null)
        {
            // With no creature at the target tile, the routine ends before registering in
            // ActiveEvents and before any projectile is spawned.
            OwnerRef.GetComponent<CreatureAnimations>().PlayErrorShake();
            yield break;
        }

        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        GameObject ProjectileGO = Instantiate(ProjectilePrefab);
        var mapObj = GetComponentInParent<MapObject>();
        // The spawn point is the horizontal midpoint of the owner's bottom row of cells. For
        // Size.x 3, point B is two grid widths right of A, so the projectile starts one grid width
        // right of A.
        Vector3 localCenterA = Queries.GetRenderCoordinatesFromGridCell(mapObj.GridPosition);
        Vector3 localCenterB = localCenterA + (Vector3.right * Queries.GridWidth * (mapObj.Size.x - 1));
        Vector3 SpawnPosition = Vector3.Lerp(localCenterA, localCenterB, 0.5f);
        ProjectileGO.GetComponent<Projectile>()
            .ShootFromTo(SpawnPosition, args.TargetPosition, OnReachedTarget);
        yield break;
    }
    /// <summary>
    /// The blast is centred on the target creature's grid position when the projectile lands. If
    /// the target has moved during the flight, the blast follows it.
    /// </summary>
    void OnReachedTarget(Projectile projectile)
    {
        Destroy(projectile.gameObject);
        SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("Shake1", Vector2.zero);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SoundFxGroup1);

        var go = SingletonMonoBehaviour<VisualEffectsManagement>.Instance.PlayEffect("BarrelExplosion", Vector3.zero);
        go.GetComponent<IVisualEffect>().transform.localPosition = TargetCreature.AsMapObject.transform.localPosition;
        // A new list for each impact, so a creature spanning several of the nine cells takes
        // damage once per shot.
        List<Creature> AlreadyDamagedList = new List<Creature>();

        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                var square = TargetCreature.AsMapObject.GridPosition + new Vector2Int(x, y);
                var hasCreature = Queries.HasCreatureInTargetPosition(square);
                if (hasCreature != null && AlreadyDamagedList.Contains(hasCreature) == false) 
                {
                    hasCreature.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);
                    AlreadyDamagedList.Add(hasCreature);
                }
            }
        }
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }
}
