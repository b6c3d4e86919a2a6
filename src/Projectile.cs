/*
 * Flies a projectile from a start point to a grid cell with a DOTween move, then plays the impact
 * sound and calls back the caller. Each shot adds itself to CharacterTurnSystem's ActiveEvents for
 * its flight and removes itself before the callback runs. One overload starts from a grid cell,
 * the other from a world position.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float Speed;
    public Ease EaseMove;
    public AudioClip[] ImpactSFX;
    public Transform Omnidirectional;

    /// <summary>
    /// The cell passed to ShootFromTo, set before the flight starts so the callback can read it.
    /// </summary>
    public Vector2Int TargetTile { get; private set; }

    public void ShootFromTo(Vector2Int from, Vector2Int to, System.Action<Projectile> OnReachedTarget)
    {
        TargetTile = to;
        StartCoroutine(Play(from, to, OnReachedTarget));
    }

    IEnumerator Play(Vector2Int from, Vector2Int to, System.Action<Projectile> OnReachedTarget)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        Vector3 start = Queries.GetRenderCoordinatesFromGridCell(from);
        Vector3 target = Queries.GetRenderCoordinatesFromGridCell(to);

        // use omnidirectional rotation
        if (Omnidirectional)
        {
            // Both ends are lifted one unit, and the sprite turns to the angle of the line between
            // them; a direction of (1,1) gives 45 degrees.
            Vector3 yOffset = Vector3.up;
            start += yOffset;
            target += yOffset;
            Vector3 toTarget = target - start;
            Vector2 dir = toTarget;
            var angZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Omnidirectional.rotation = Quaternion.Euler(0f, 0f, angZ);
        }
        else
        // use four direction
        {
            // Without an Omnidirectional transform, the FourDirections component, if there is one,
            // sets the facing.
            var yourFourDirections = GetComponent<FourDirections>();
            if (yourFourDirections != null)
            {
                yourFourDirections.Shoot(from, to);
            }
        }

        // transform
        var delay = Vector3.Distance(start, target) / Speed;

        // Flight time is distance divided by Speed, so 6 units at Speed 12 take 0.5 seconds; the
        // wait uses the same value, so the callback fires when the move ends.
        transform.position = start;
        transform.DOMove(target, delay).SetEase(EaseMove);
        yield return new WaitForSeconds(delay);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ImpactSFX);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        OnReachedTarget.Invoke(this);
    }

    public void ShootFromTo(Vector2 fromReal, Vector2Int to, System.Action<Projectile> OnReachedTarget)
    {
        TargetTile = to;
        StartCoroutine(Play(fromReal, to, OnReachedTarget));
    }

    /// <summary>
    /// Same flight as the grid version but starting from a world position; a Vector2 start arrives
    /// with a z of 0, and there is no FourDirections fallback.
    /// </summary>
    IEnumerator Play(Vector3 fromReal, Vector2Int to, System.Action<Projectile> OnReachedTarget)
    {
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Add(this);
        Vector3 target = Queries.GetRenderCoordinatesFromGridCell(to);

        // use omnidirectional rotation
        if (Omnidirectional)
        {
            Vector3 yOffset = Vector3.up;
            fromReal += yOffset;
            target += yOffset;
            Vector3 toTarget = target - fromReal;
            Vector2 dir = toTarget;
            var angZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            Omnidirectional.rotation = Quaternion.Euler(0f, 0f, angZ);
        }

        // transform
        var delay = Vector3.Distance(fromReal, target) / Speed;

        transform.position = fromReal;
        transform.DOMove(target, delay).SetEase(EaseMove);
        yield return new WaitForSeconds(delay);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ImpactSFX);
        SingletonMonoBehaviour<CharacterTurnSystem>.Instance.ActiveEvents.Remove(this);
        OnReachedTarget.Invoke(this);
    }
}
