/*
 * Drives three DOTween animations for a map object: a drop from a random height back to its
 * resting local position, a rise with a fade that ends by deactivating the object, and a slide
 * along the grid. Each public method only starts a coroutine. While a CharacterTurnSystem instance
 * exists, the coroutine adds this component to its ActiveEvents list before tweening and removes
 * it afterwards, so other code can see that an animation is still running. Every coroutine waits
 * until its tween is either no longer active or complete.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class MapObjectAnimations : MonoBehaviour
{

    #region Spawn Fall

    public Ease SpawnFallSkinEase;
    public float SpawnFallSkinTimeLength;
    public Transform SpawnFallSkinTransformTarget;
    /// <summary>
    /// The x component is the minimum and y the maximum of the vertical offset, picked with the
    /// inclusive float Random.Range.
    /// </summary>
    public Vector2 SpawnFallSkinMinMaxDistance;

    public void SpawnFall(bool randomizeTimeLength = false)
    {
        StartCoroutine(SpawnFallSkinRoutine(randomizeTimeLength));
    }

    IEnumerator SpawnFallSkinRoutine(bool randomizeTimeLength)
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        float curSpawnFallSkinTimeLength = SpawnFallSkinTimeLength;
        // Stretches the duration by a factor from 1 to 1.4, so a 0.5 s setting plays for between
        // 0.5 and 0.7 s.
        if (randomizeTimeLength) { curSpawnFallSkinTimeLength *= Random.Range(1f, 1.4f); }

        Vector3 originalPos = SpawnFallSkinTransformTarget.localPosition;
        // Example: with MinMaxDistance (2, 4) and a resting y of 0, the object starts somewhere
        // from y 2 to y 4. Negative values would start it below its rest position instead.
        Vector3 overridePos = SpawnFallSkinTransformTarget.localPosition + new Vector3(0, Random.Range(SpawnFallSkinMinMaxDistance.x, SpawnFallSkinMinMaxDistance.y), 0);

        // The target is snapped to the offset position first, so the tween below moves it back
        // down to where it was placed.
        SpawnFallSkinTransformTarget.localPosition = overridePos;

        Tween outAnim = SpawnFallSkinTransformTarget.DOLocalMove(originalPos, curSpawnFallSkinTimeLength).SetEase(SpawnFallSkinEase);

        // Testing !active as well ends the wait when the tween is killed rather than completed.
        // That way the ActiveEvents entry is still removed.
        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }

    }
    #endregion Spawn Fall

    #region Move Up Fade

    public Ease MoveUpFade_Ease;
    public float MoveUpFade_TimeLength;
    public Transform MoveUpFade_TransformTarget;
    public Vector2 MoveUpFade_MinMaxDistance;
    public void MoveUpFade()
    {
        StartCoroutine(MoveUpFade_Routine());
    }

    IEnumerator MoveUpFade_Routine()
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        // Every child SpriteRenderer fades to alpha 0 over 90% of the move time, so for a 1 s move
        // they are invisible after 0.9 s, before the move ends.
        var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        for(int i = 0; i < spriteRenderers.Length; i ++)
        {
            var color = spriteRenderers[i].color;
            color.a = 0;
            spriteRenderers[i].DOColor(color, MoveUpFade_TimeLength * 0.9f).SetEase(Ease.Linear);
        }

        Vector3 originalPos = MoveUpFade_TransformTarget.localPosition;
        Vector3 overridePos = MoveUpFade_TransformTarget.localPosition + new Vector3(0, Random.Range(MoveUpFade_MinMaxDistance.x, MoveUpFade_MinMaxDistance.y), 0);

        // Unlike SpawnFall, this moves from the current position out to the offset, and the object
        // does not come back.
        Tween outAnim = MoveUpFade_TransformTarget.DOLocalMove(overridePos, MoveUpFade_TimeLength).SetEase(MoveUpFade_Ease);

        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }

        // The sprites stay at alpha 0 and the target stays moved, so reactivating the object shows
        // nothing until colors and position are restored.
        gameObject.SetActive(false);
    }
    #endregion Move Up Fade


    #region Move With Direction

    public Ease MoveWithDirection_Ease;
    public float MoveWithDirection_TimeLength;

    public void MoveWithDirection(Vector2Int direction, int distance)
    {
        StartCoroutine(MoveWithDirection_Routine(direction, distance));
    }

    /// <summary>
    /// The destination is the GridPosition plus direction times distance. For example, (3,5) +
    /// (1,0)·2 = (5,5), which is turned into render coordinates. GridPosition itself is not changed
    /// here, so only the visual position moves.
    /// </summary>
    IEnumerator MoveWithDirection_Routine(Vector2Int direction, int distance)
    {
        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        }

        var originalGridPos = GetComponent<MapObject>().GridPosition;
        var destinationGridPos = originalGridPos + direction * distance;
        var originalPos = Queries.GetRenderCoordinatesFromGridCell(originalGridPos.x, originalGridPos.y);
        var destinationPos = Queries.GetRenderCoordinatesFromGridCell(destinationGridPos.x, destinationGridPos.y);

        Tween outAnim = GetComponent<MapObject>().transform.DOLocalMove(destinationPos, MoveWithDirection_TimeLength).SetEase(MoveWithDirection_Ease);

        yield return new WaitUntil(() => !outAnim.active || outAnim.IsComplete());

        if (CharacterTurnSystem.Instance != null)
        {
            CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        }
    }
    #endregion Move With Direction
}
