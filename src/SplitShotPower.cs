/*
 * Fires one projectile at each targeted creature and applies this power's damage when each lands.
 * VerifyCaRun first removes repeated cells, then rejects the request if any cell overlaps the
 * owner, reaches an untargetable creature or reaches the same creature twice, or if no creature is
 * hit at all. UseRoutine keeps the turn system blocked through ActiveEvents while projectiles fly.
 * PendingProjectiles counts the routine itself plus each launched projectile, and ReleasePending
 * lifts the block when that count reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SplitShotPower : BasePower
{
    private List<GameObject> ProjectileInstances = new List<GameObject>();
    /// <summary>
    /// Starts at 1 for the launching routine, gains one per launched projectile, and drops by one
    /// per landing and once more when launching ends.
    /// </summary>
    private int PendingProjectiles;
    public AudioClip[] Impact;
    public GameObject ProjectilePrefab;


    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        //Cleanup
        var oldTargetPositions = new List<Vector2Int>(args.NTargets);
        args.NTargets.Clear();
        for (int i = 0;i< oldTargetPositions.Count; i++)
        {
            if (!args.NTargets.Contains(oldTargetPositions[i]))
            {
                args.NTargets.Add(oldTargetPositions[i]);
            }
        }

        base.VerifyCaRun(args, errors);

        //Another targets not in are INvalid
        List<Creature> filledEnemyTargets = new List<Creature>();
        for (int i = 0; i < args.NTargets.Count; i++)
        {
            if (Queries.IsCellWithinArea(args.NTargets[i], OwnerRef.GridPosition.x, OwnerRef.GridPosition.y, OwnerRef.Size.x, OwnerRef.Size.y))
            {
                errors.Add(FunctionResultId.InvalidTargetAttackingYourself); //Fail so the motion doesnt happen
                break;
            }

            Creature target = Queries.HasCreatureInTargetPosition(args.NTargets[i]);
            if (target != null)
            {
                if (!target.CanBeTargetedDirectly())
                {
                    errors.Add(FunctionResultId.InvalidAttackToSoulboxedOrUntargetable); //Fail so the motion doesnt happen
                    break;
                }
                // A creature covering several cells can be reached through two different target
                // cells, and the cell cleanup above does not catch that case.
                if (filledEnemyTargets.Contains(target))
                {
                    errors.Add(FunctionResultId.TryToAttackMoreThanOncePerTarget); //Fail so the motion doesnt happen
                    break;
                }
                filledEnemyTargets.Add(target);
            }
        }

        // Empty cells pass the loop above, but at least one creature must be hit.
        if (filledEnemyTargets.Count == 0)
        {
            errors.Add(FunctionResultId.NoTargets); //Fail so the motion doesnt happen
        }
    }

    public override void Initialize()
    {
    }

    public override string GetTooltipDescription(string baseText)
    {
        // Fills {0} with the target count from HowToTarget and {1} with the Damage component's
        // tooltip text.
        return string.Format( baseText, HowToTarget.NTargets, GetComponent<Damage>().GetTooltipFormat());
    }

    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        // This entry is removed again once every fired projectile has landed.
        CharacterTurnSystem.Instance.ActiveEvents.Add(this); //This will block new actions while the attacking chain is going
        // The routine holds one count itself, so a projectile that lands before the loop ends
        // cannot drop the count to zero early. With two valid targets the count reaches 3, and two
        // landings plus the ReleasePending after the loop bring it back to 0.
        PendingProjectiles = 1;

        Creature target;
        GameObject projectileGO;
        Projectile ProjectileRef;
        for (int i = 0; i < args.NTargets.Count; i++)
        {
            target = Queries.HasCreatureInTargetPosition(args.NTargets[i]);
            // Cells with no creature, or holding the owner, get no projectile.
            if (target != null && target.AsMapObject != OwnerRef)
            {
                projectileGO = Instantiate(ProjectilePrefab) as GameObject;

                ProjectileRef = projectileGO.GetComponent<Projectile>();
                PendingProjectiles++;
                ProjectileRef.ShootFromTo( OwnerRef.GridPosition, args.NTargets[i], OnReachedTarget);

                ProjectileInstances.Add(projectileGO);

                // Waits one frame per launch so the shots leave one after another.
                yield return null;
            }
        }
        ReleasePending();
    }
    void OnReachedTarget(Projectile projectile)
    {
        // Looks the tile up again at landing, so a creature that moved away or died in flight
        // takes no damage. The projectile is still destroyed and its count still released.
        Creature target = Queries.HasCreatureInTargetPosition(projectile.TargetTile);
        if (target != null)
        {
            target.GetComponent<Health>().ReceiveDamageSource(this, OwnerRef);

            VisualEffectsManagement.Instance.PlayEffect("DefaultShakeEffect", Vector2.zero);
        }

        Destroy(projectile.gameObject);
        ReleasePending();
    }

    private void ReleasePending()
    {
        PendingProjectiles--;
        if (PendingProjectiles == 0)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }
}
