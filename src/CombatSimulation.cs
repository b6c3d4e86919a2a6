/*
 * A scene test bench that plays a melee exchange between the Attacker and Defender objects using
 * DOTween. Pressing Space starts the hit-sound timer and the attacker's lunge together. When the
 * lunge arrives, the defender's pushback starts while the attacker retracts. Lift and UnLift raise
 * and lower both creatures' CreatureClothes transforms, and Lift then starts the same attack. Both
 * objects need a MapObject, a first child to animate and a CreatureClothes somewhere below them;
 * all timings, ratios and eases come from the inspector fields.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CombatSimulation : MonoBehaviour
{
    public GameObject Attacker;
    public GameObject Defender;
    /// <summary>
    /// Fraction of AttackTimeLength after which the hit sound plays; with the defaults, 0.5 × 0.5 s
    /// gives 0.25 s.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float AttackSoundPlayAt = 0.5f;
    public float AttackTimeLength = 0.5f;
    public Ease AttackEase;
    /// <summary>
    /// Lerp weight toward the attacker's own cell: 0 lunges all the way into the next cell, 1 does
    /// not move, and 0.5 stops halfway.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float AttackDistanceRatio = 0.5f;
    public Ease AttackRetractEase;
    public float AttackRetractTimeLength = 0.5f;

    /// <summary>
    /// Same weighting for the defender: 0.8 pushes it 20% of a cell toward the neighbouring cell.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float HitPushbackDistanceRatio;

    public float HitPushbackTimeLength;
    public Ease HitPushbackEase;
    public float HitRetractTimeLength;
    public Ease HitRetractEase;

    private void Start()
    {
    }

    private void Update()
    {
        // Each press starts an independent run, so a second press during a run starts more tweens
        // on the same transforms.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(Simulate());
        }
    }

    /// <summary>
    /// Does not wait for either coroutine; it starts both in the same frame and ends after one
    /// frame.
    /// </summary>
    private IEnumerator Simulate()
    {
        StartCoroutine(PlaySound());
        StartCoroutine(AttackForwardAnimation(new Vector2Int(1, 0)));
        yield return null;
    }

    public float LiftHeight = 0.1f;
    public float LiftLength = 0.1f;
    public Ease LiftEase = Ease.Linear;
    /// <summary>
    /// Raises both clothes by LiftHeight relative to their current local position, so repeated
    /// calls stack the height.
    /// </summary>
    public IEnumerator Lift()
    {
        MapObject attackerMapObject = Attacker.GetComponent<MapObject>();
        CreatureClothes clothAttacker = Attacker.GetComponentInChildren<CreatureClothes>();

        MapObject defenderMapObject = Defender.GetComponent<MapObject>();
        CreatureClothes clothDefender = Defender.GetComponentInChildren<CreatureClothes>();

        var AttackerLift = clothAttacker.transform.DOLocalMove(clothAttacker.transform.localPosition + new Vector3(0f, LiftHeight, 0f), LiftLength).SetEase(LiftEase);
        var DefenderLift = clothDefender.transform.DOLocalMove(clothDefender.transform.localPosition + new Vector3(0f, LiftHeight, 0f), LiftLength).SetEase(LiftEase);

        // Both lifts were started before the first wait, so they run in parallel. Checking active
        // as well as IsComplete lets the coroutine continue if a tween is killed rather than
        // finished.
        yield return new WaitUntil(() => AttackerLift.active == false || AttackerLift.IsComplete());
        yield return new WaitUntil(() => DefenderLift.active == false || DefenderLift.IsComplete());

        StartCoroutine(PlaySound());
        StartCoroutine(AttackForwardAnimation(new Vector2Int(1, 0)));
    }   
    
    /// <summary>
    /// Tweens the clothes back to local origin, not to the position they had before Lift.
    /// </summary>
    public IEnumerator UnLift()
    {
        MapObject attackerMapObject = Attacker.GetComponent<MapObject>();
        CreatureClothes clothAttacker = Attacker.GetComponentInChildren<CreatureClothes>();

        MapObject defenderMapObject = Defender.GetComponent<MapObject>();
        CreatureClothes clothDefender = Defender.GetComponentInChildren<CreatureClothes>();

        var AttackerLift = clothAttacker.transform.DOLocalMove(new Vector3(0,0,0), LiftLength).SetEase(LiftEase);
        var DefenderLift = clothDefender.transform.DOLocalMove(new Vector3(0, 0, 0), LiftLength).SetEase(LiftEase);

        yield return new WaitUntil(() => AttackerLift.active == false || AttackerLift.IsComplete());
        yield return new WaitUntil(() => DefenderLift.active == false || DefenderLift.IsComplete());
    }   

    /// <summary>
    /// Waits the fraction of the attack duration so the sound lines up with the lunge's impact
    /// point.
    /// </summary>
    private IEnumerator PlaySound()
    {
        yield return new WaitForSeconds(AttackTimeLength * AttackSoundPlayAt);

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.MiniatureAttackSfx);
    }

    /// <summary>
    /// directionToAttack is in grid cells; (1, 0) targets the cell one step along x. Cell positions
    /// from Queries are applied with DOLocalMove to the attacker's first child.
    /// </summary>
    public IEnumerator AttackForwardAnimation(Vector2Int directionToAttack)
    {
        MapObject attackerMapObject = Attacker.GetComponent<MapObject>();
        CreatureClothes cloth = Attacker.GetComponentInChildren<CreatureClothes>();

        Transform AttackTransformTarget = attackerMapObject.transform.GetChild(0);

        Vector3 AttackerPosition = Queries.GetRenderCoordinatesFromGridCell(Attacker.GetComponent<MapObject>().GridPosition);

        Vector3 AttackTargetPosition = Vector3.Lerp(Queries.GetRenderCoordinatesFromGridCell(attackerMapObject.GridPosition + directionToAttack), AttackerPosition, AttackDistanceRatio);

        var attackTweenForward = AttackTransformTarget.DOLocalMove(AttackTargetPosition, AttackTimeLength).SetEase(AttackEase);
       
        yield return new WaitUntil(() => attackTweenForward.active == false || attackTweenForward.IsComplete());

        // Started without waiting, so the defender's pushback and the attacker's retract play at
        // the same time.
        StartCoroutine(HitReaction(directionToAttack));

        var attackTweenRetract = AttackTransformTarget.DOLocalMove(AttackerPosition, AttackRetractTimeLength).SetEase(AttackRetractEase);

        yield return new WaitUntil(() => attackTweenRetract.active == false || attackTweenRetract.IsComplete());       
    }

    /// <summary>
    /// The target cell is the defender's position plus the given direction, so an attack along (1,
    /// 0) pushes the defender further along +x before it returns to its own cell.
    /// </summary>
    public IEnumerator HitReaction(Vector2Int attackerDirectionToMe)
    {
        MapObject defenderMapObject = Defender.GetComponent<MapObject>();
        Transform defenderTransform = Defender.transform.GetChild(0);

        Vector3 myPosition = Queries.GetRenderCoordinatesFromGridCell(Defender.GetComponent<MapObject>().GridPosition);

        Vector3 targetPosition = Vector3.Lerp(Queries.GetRenderCoordinatesFromGridCell(defenderMapObject.GridPosition + attackerDirectionToMe), myPosition, HitPushbackDistanceRatio);

        var tween1 = defenderTransform.DOLocalMove(targetPosition, HitPushbackTimeLength).SetEase(HitPushbackEase);

        yield return new WaitUntil(() => tween1.active == false || tween1.IsComplete());

        var tween2 = defenderTransform.DOLocalMove(myPosition, HitRetractTimeLength).SetEase(HitRetractEase);

        yield return new WaitUntil(() => tween2.active == false || tween2.IsComplete());
    }
}
