/*
 * This power is a kick that pushes an adjacent single-cell creature away and removes all of its
 * primary actions. The owner lunges a fraction of the way toward the target while the camera
 * effect moves by the same offset and then returns. After the lunge, the target is knocked back
 * or, if it is not pushed, plays a hit reaction. The power holds the turn system's active events
 * for the whole sequence.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class Barbarian_KickPower : BasePower
{
    public override void VerifyCaRun(UsePowerArgs args, List<FunctionResultId> errors)
    {
        base.VerifyCaRun(args, errors);

        // A creature wider than one cell at the target gives a SizeMustBeOne error. An empty cell
        // adds no error here.
        Creature creatureFound = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);
        if (creatureFound != null)
        {
            if (creatureFound.AsMapObject.Size.x > 1)
            {
                errors.Add(FunctionResultId.SizeMustBeOne);
            }
        }
    }

    public override void Initialize()
    {

    }
    /// <summary>
    /// This is the fraction of the way from the owner to the next cell in the attack direction used
    /// for the lunge. For example, 0.1 moves the owner one tenth of a cell.
    /// </summary>
    public float ForwardMovementPercent = 0.1f;
    public int KnockbackDistance = 1;
    protected override IEnumerator UseRoutine(UsePowerArgs args)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);

        Creature ownerCreature = OwnerRef.GetComponent<Creature>();

        Component barbrianEnemyCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);

        Vector2Int attackDirection = Queries.GetDirectionSide(OwnerRef, args.TargetPosition);
        // The render position of the cell next to the owner in the attack direction sets the lunge
        // endpoint, not the target's own position.
        Vector3 offset = Queries.GetRenderCoordinatesFromGridCell(OwnerRef.GridPosition + attackDirection);

        CreatureAnimations attackerAnimations = ownerCreature.GetComponent<CreatureAnimations>();
        Vector3 startPos = OwnerRef.transform.position;
        Vector3 targetPosition = Vector3.Lerp(OwnerRef.transform.position, offset, ForwardMovementPercent);
        OwnerRef.GetComponent<CreaturePresentation>().LookAt(targetPosition);
        barbrianEnemyCreature.GetComponent<CreaturePresentation>().LookAt(startPos);
        // The camera effect is moved by the lunge offset over the attack time, and it is moved
        // back to zero during the retract.
        SingletonMonoBehaviour<WorldCameraDirectionEffect>.Instance.transform.DOLocalMove((targetPosition - startPos), attackerAnimations.AttackTimeLength).SetEase(Ease.OutQuad);
        yield return StartCoroutine(attackerAnimations.AttackForwardAnimation(attackDirection));

        Coroutine hitReactionRoutine = null;
        // The target is looked up again after the forward animation, and this second lookup is the
        // one that takes the knockback and the action loss.
        Creature TargetCreature = SingletonMonoBehaviour<Map>.Instance.MapAreaRef.TileAt<Creature>(args.TargetPosition, false);
        // A hit reaction plays only when ApplyKnockback returns false, and it is awaited after the
        // retract so that both animations overlap.
        if (!ApplyKnockback(OwnerRef, TargetCreature.GetComponent<MapObject>(), KnockbackDistance))
        {
            hitReactionRoutine = StartCoroutine(TargetCreature.GetComponent<CreatureAnimations>().HitReaction(attackDirection));
        }
        SingletonMonoBehaviour<WorldCameraDirectionEffect>.Instance.transform.DOLocalMove(new Vector3(0,0,0), attackerAnimations.AttackRetractTimeLength).SetEase(Ease.InQuad);

        yield return StartCoroutine(attackerAnimations.AttackRetractAnimation(attackDirection));

        if (hitReactionRoutine != null)
        {
            yield return hitReactionRoutine;
        }

        // The target's primary actions are set to zero whether or not it was knocked back.
        TargetCreature.PrimaryActions.SetToZero();

        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
    }
}
