/*
 * Plays tween-based animations for a grid creature: an error shake, a double scale punch when its
 * turn is signalled, an attack lunge and retract, an idle hop, a fall on spawn, a pushback when
 * hit, and a rise-and-fade despawn. Most routines add this component to
 * CharacterTurnSystem.Instance.ActiveEvents while they run and remove it at the end. The spawn,
 * hit and despawn routines do this only when that instance exists. The attack routines never
 * register. The two attack routines and HitReaction are returned as enumerators for the caller to
 * run. AttackRetractAnimation undoes the offset that AttackForwardAnimation applies to
 * AttackTransformTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CreatureAnimations : MonoBehaviour
{
    public Creature CreatureRef;

    /// <summary>
    /// ErrorShakeTimeLength is used both as the shake duration and as the wait before this
    /// component is removed from ActiveEvents.
    /// </summary>
    [Header("Error Shake")]
    public float ErrorShakeTimeLength;

    public float ErrorShakeStrength;

    /// <summary>
    /// The same PunchScale amount is applied to all three axes. The punch is played twice in a row.
    /// </summary>
    [Header("Signal Character Turn")] 
    public float PunchScale = 0.15f;

    public float PunchScaleTimeLength = 0.3f;

    public int PunchScaleVibration = 10;

    public float PunchScaleElastic = 1;

    [Header("Attack")]
    public Ease AttackEase;

    public float AttackTimeLength;

    public Ease AttackRetractEase;

    public float AttackRetractTimeLength;

    /// <summary>
    /// This is the Lerp factor from the target cell back toward the creature's own cell. At 0 the
    /// lunge reaches the target cell's centre; at 1 the creature does not move. At 0.25 it covers
    /// three quarters of the distance.
    /// </summary>
    [Range(0, 1f)]
    public float AttackDistanceRatio;

    public Transform AttackTransformTarget;

    [Header("Jumb")]
    public Ease JumbUpEase;

    public float JumbUpTimeLength;

    public Ease JumbDownEase;

    public float JumbDownTimeLength;

    /// <summary>
    /// x is the minimum and y the maximum upward offset, in local units, picked at random for each
    /// hop.
    /// </summary>
    public Vector2 JumbDistanceMinMax;

    public Transform JumbTransformTarget;

    [Header("Spawn Fall")]
    public Ease SpawnFallBaseEase;

    public float SpawnFallBaseTimeLength;

    public Transform SpawnFallBaseTransformTarget;

    /// <summary>
    /// The base starts this random height (between x and y) above its current local position, then
    /// falls to the local origin.
    /// </summary>
    public Vector2 SpawnFallBaseMinMaxDistance;

    public Ease SpawnFallSkinEase;

    public float SpawnFallSkinTimeLength;

    public Transform SpawnFallSkinTransformTarget;

    public Vector2 SpawnFallSkinMinMaxDistance;

    /// <summary>
    /// HitPushbackDistanceRatio works like AttackDistanceRatio, but it interpolates from the
    /// attacker-direction point back toward local zero.
    /// </summary>
    [Header("Hit Reaction")]
    [Range(0, 1f)]
    public float HitPushbackDistanceRatio;

    public float HitPushbackTimeLength;

    public Ease HitPushbackEase;

    public float HitRetractTimeLength;

    public Ease HitRetractEase;

    [Header("De-Spawn")] 
    public Ease DespawnBaseEase;
    
    public Ease DespawnSkinEase;
    /// <summary>
    /// The alpha fade runs for 90% of this time, so the creature is fully transparent before the
    /// upward move ends.
    /// </summary>
    public float DespawnSkinTimeLength;
    public Transform DespawnSkinTransformTarget;
    public Vector2 DespawnSkinMinMaxDistance;

    public void PlayErrorShake()
    {
        // This runs as a coroutine on this component's own GameObject, so it stops if the object
        // is deactivated.
        StartCoroutine(PlayErrorShakeRoutine(gameObject));
    }

    IEnumerator PlayErrorShakeRoutine(GameObject character)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        character.transform.DOShakePosition(ErrorShakeTimeLength, ErrorShakeStrength);

        // The wait uses a fixed time rather than a tween callback. Registration ends when the
        // configured shake duration has passed.
        yield return new WaitForSeconds(ErrorShakeTimeLength);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    public void PlaySignalCharacter(Action onCompleted)
    {
        StartCoroutine(SignalCharacterRoutine(CreatureRef, onCompleted));
    }

    /// <summary>
    /// Two punches play back to back, each followed by a wait of PunchScaleTimeLength. The whole
    /// signal takes twice that time, and onCompleted runs only after this component has left
    /// ActiveEvents.
    /// </summary>
    IEnumerator SignalCharacterRoutine(Creature c, Action onCompleted)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        c.transform.DOPunchScale(new Vector3(PunchScale, PunchScale, PunchScale), PunchScaleTimeLength, PunchScaleVibration, PunchScaleElastic);
        yield return new WaitForSeconds(PunchScaleTimeLength);
        c.transform.DOPunchScale(new Vector3(PunchScale, PunchScale, PunchScale), PunchScaleTimeLength, PunchScaleVibration, PunchScaleElastic);
        yield return new WaitForSeconds(PunchScaleTimeLength);
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        onCompleted?.Invoke();
    }

    /// <summary>
    /// Character will forward to one of the nodes around its origin point.
    /// </summary>
    public IEnumerator AttackForwardAnimation(Vector2Int directionToAttack)
    {
        // The grid position comes from this object's MapObject. The start render position comes
        // from CreatureRef's MapObject, so the two are expected to be the same object.
        var parent = GetComponent<MapObject>();
        var me = GetComponentInChildren<CreatureClothes>();
        var parentPos = Queries.GetRenderCoordinatesFromGridCell(CreatureRef.GetComponent<MapObject>().GridPosition);
        var parentGridPos = parent.GridPosition;
        // The target is the neighbouring cell: grid (3,4) with direction (1,0) gives cell (4,4),
        // converted to render coordinates.
        var attackTargetPos = Queries.GetRenderCoordinatesFromGridCell(parent.GridPosition + directionToAttack);
        var finalAttackPos = Vector3.Lerp(attackTargetPos, parentPos, AttackDistanceRatio);
        var attackTweenForward = AttackTransformTarget.DOLocalMove(finalAttackPos, AttackTimeLength).SetEase(AttackEase);
        // The attack sound is timed to 80% of the lunge, e.g. 0.4 s into a 0.5 s AttackTimeLength,
        // rather than to the tween's end.
        yield return new WaitForSeconds(AttackTimeLength * 0.8f);

        // A creature-specific clip set is used only when it is non-null and has at least one
        // entry; otherwise the shared miniature attack sound plays.
        if (me.CustomAttackSound is { Length: > 0 })
        {
            AudioManager.Instance.PlaySfx(me.CustomAttackSound);
        }
        else
        {
            AudioManager.Instance.PlaySfx(AudioFiles.Instance.MiniatureAttackSfx);
        }

        // The check on !active also ends the wait if the tween was killed elsewhere before it
        // completed.
        yield return new WaitUntil(() => !attackTweenForward.active || attackTweenForward.IsComplete());
        attackTweenForward.Kill();
    }

    /// <summary>
    /// Character will retract right after attacking on adjacent space.
    /// </summary>
    public IEnumerator AttackRetractAnimation(Vector2Int directionToAttack)
    {
        var parent = GetComponent<MapObject>();
        var me = GetComponent<CreatureClothes>();
        var parentPos = Queries.GetRenderCoordinatesFromGridCell(CreatureRef.GetComponent<MapObject>().GridPosition);
        var parentGridPos = parent.GridPosition;
        var attackTargetPos = Queries.GetRenderCoordinatesFromGridCell(parent.GridPosition + directionToAttack);
        var finalAttackPos = Vector3.Lerp(attackTargetPos, parentPos, AttackDistanceRatio);
        // The retract moves back to the render position of the creature's own cell. This returns
        // AttackTransformTarget to where the forward lunge started.
        var attackTweenRetract = AttackTransformTarget.DOLocalMove(parentPos, AttackRetractTimeLength).SetEase(AttackRetractEase);
        yield return new WaitUntil(() => !attackTweenRetract.active || attackTweenRetract.IsComplete());
    }

    /// <summary>
    /// Character will up and then back down. Used for relaxed animations when non-turn.
    /// </summary>
    public void Jumb()
    {
        StartCoroutine(JumbRoutine());
    }

    /// <summary>
    /// Routine for the Jumb();
    /// </summary>
    IEnumerator JumbRoutine()
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);

        var pointA = JumbTransformTarget.localPosition;
        // The hop height is a random offset along local Y, added to the position at the start of
        // the hop.
        var pointB = JumbTransformTarget.localPosition + new Vector3(0, Random.Range(JumbDistanceMinMax.x, JumbDistanceMinMax.y), 0);

        var outAnim = JumbTransformTarget.DOLocalMove(pointB, JumbUpTimeLength).SetEase(JumbUpEase);
        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        // The creature comes down to pointA, captured before the hop, so each hop lands where it
        // began.
        var inAnim = JumbTransformTarget.DOLocalMove(pointA, JumbDownTimeLength).SetEase(JumbDownEase);
        yield return new WaitUntil(() => !inAnim.active || inAnim.IsComplete());

        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
    }

    /// <summary>
    /// Call this to spawn fall the current creature and base.
    /// </summary>
    public void SpawnFall()
    {
        // The base and skin falls run in parallel, each with its own height, ease and duration.
        // Each one registers in ActiveEvents on its own.
        StartCoroutine(SpawnFallBaseRoutine());
        StartCoroutine(SpawnFallSkinRoutine());
    }

    /// <summary>
    /// This code will handle the base fall on spawning.
    /// </summary>
    IEnumerator SpawnFallBaseRoutine()
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        // The fall always ends at the local origin, whatever the target's local position was
        // before the call.
        var pointA = Vector3.zero;
        var pointB = SpawnFallBaseTransformTarget.localPosition + new Vector3(0, Random.Range(SpawnFallBaseMinMaxDistance.x, SpawnFallBaseMinMaxDistance.y), 0);
        // The target is moved up at once, so the tween below animates the drop back down.
        SpawnFallBaseTransformTarget.localPosition = pointB;

        var outAnim = SpawnFallBaseTransformTarget.DOLocalMove(pointA, SpawnFallBaseTimeLength).SetEase(SpawnFallBaseEase);
        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }

    /// <summary>
    /// This code will handle the skin (or whatever is on top of the base) fall on spawning.
    /// </summary>
    IEnumerator SpawnFallSkinRoutine()
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        var pointA = Vector3.zero;
        var pointB = SpawnFallSkinTransformTarget.localPosition + new Vector3(0, Random.Range(SpawnFallSkinMinMaxDistance.x, SpawnFallSkinMinMaxDistance.y), 0);
        SpawnFallSkinTransformTarget.localPosition = pointB;

        var outAnim = SpawnFallSkinTransformTarget.DOLocalMove(pointA, SpawnFallSkinTimeLength).SetEase(SpawnFallSkinEase);
        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());
        
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }

    /// <summary>
    /// You can do a slight pushback animation if the creature gets hit.
    /// </summary>
    public IEnumerator HitReaction(Vector2Int attackerDirectionToMe)
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        var parent = CreatureRef.GetComponent<MapObject>();
        // Only the creature's first child is pushed, so the creature root and its grid position
        // stay in place.
        var defenderTransform = CreatureRef.transform.GetChild(0);
        var myPosition = Vector3.zero;
        // The direction vector itself is converted to render coordinates as a point relative to
        // the creature's local origin.
        var attackTargetPos = Queries.GetRenderCoordinatesFromGridCell(attackerDirectionToMe);
        // With a ratio of 0.8 the defender moves 20% of the way from local zero toward that point
        // before it springs back.
        var finalAttackPos = Vector3.Lerp(attackTargetPos, myPosition, HitPushbackDistanceRatio);
        var tween1 = defenderTransform.DOLocalMove(finalAttackPos, HitPushbackTimeLength).SetEase(HitPushbackEase);
        yield return new WaitUntil(() => !tween1.active || tween1.IsComplete());

        var tween2 = defenderTransform.DOLocalMove(myPosition, HitRetractTimeLength).SetEase(HitRetractEase);
        yield return new WaitUntil(() => !tween2.active || tween2.IsComplete());

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }

    /// <summary>
    /// Call this to execute the de-spawn animation of the character. It will move up while fading to alpha, so it would seem as the character just floats and disappear.
    /// </summary>
    public void Despawn()
    {
        StartCoroutine(DespawnSkinRoutine());
    }

    /// <summary>
    /// Handling of the skin de-spawn.
    /// </summary>
    IEnumerator DespawnSkinRoutine()
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        SkeletonAnimation skinSpine = GetComponentInChildren<SkeletonAnimation>();
        if (skinSpine != null)
        {
            var skel = skinSpine.skeleton;
            float colorAlpha = 1;
            // The alpha value is tweened in a local variable, and OnUpdate copies it to the Spine
            // skeleton's alpha on every step.
            DOTween.To(() => colorAlpha, (x) => colorAlpha = x, 0, DespawnSkinTimeLength * 0.9f).SetEase(Ease.Linear).OnUpdate(() =>
            {
                skel.A = colorAlpha;
            });
        }
        else
        {
            // When there is no Spine skeleton, each sprite in DrawSprites gets its own fade tween.
            // Each tween holds its own alpha variable and sprite through the closure.
            var clothes = GetComponentInChildren<CreatureClothes>();
            for (int i = 0; i < clothes.DrawSprites.Length; i++) {
                var sprite = clothes.DrawSprites[i];
                float colorAlpha = 1;
                DOTween.To(() => colorAlpha, (x) => colorAlpha = x, 0, DespawnSkinTimeLength * 0.9f).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    var c = sprite.color;
                    c.a = colorAlpha;
                    sprite.color = c;
                });
            }
        }

        var pointA = DespawnSkinTransformTarget.localPosition;
        var pointB = DespawnSkinTransformTarget.localPosition + new Vector3(0, Random.Range(DespawnSkinMinMaxDistance.x, DespawnSkinMinMaxDistance.y), 0);

        var outAnim = DespawnSkinTransformTarget.DOLocalMove(pointB, DespawnSkinTimeLength).SetEase(DespawnSkinEase);
        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        // The object is deactivated only after the rise finishes. This runs before this component
        // is removed from ActiveEvents.
        this.gameObject.SetActive(false);

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }
}
