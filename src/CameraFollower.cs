/*
 * Moves the camera rig to a target position plus Offset. ResetTo jumps there at once.
 * BlendTowardsTarget tweens there with Interpolation, and its duration grows with distance: 6
 * units at a SpeedPerMovement of 3 takes 2 seconds.
 */
using DG.Tweening;
using UnityEngine;


public class CameraFollower : SingletonMonoBehaviour<CameraFollower>
{
    public float LerpSpeed;
    public Vector3 Offset;
    public float SpeedPerMovement;
    public Ease Interpolation;

    public void ResetTo(Vector3 position)
    {
        transform.localPosition = new Vector3(position.x + Offset.x, position.y + Offset.y, position.z + Offset.z);
    }

    public void BlendTowardsTarget(Vector3 position)
    {
        var positionBefore = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
        var target = new Vector3(position.x + Offset.x, position.y + Offset.y, position.z + Offset.z);
        float dist = Vector3.Distance(positionBefore, target);
        // Converts distance into seconds, so the glide speed stays the same however far the target
        // is; a target at the current position gives a zero-length tween.
        dist = dist / SpeedPerMovement;

        // Each call stops a tween that is still running before starting a new one.
        DOTween.Kill(transform);
        transform.DOLocalMove(target, dist).SetEase(Interpolation);
    }
}
