/*
 * Shows a floating damage number and keeps the turn system waiting while it plays. `Show` does
 * four things: it adds this object to `CharacterTurnSystem.Instance.ActiveEvents`, sets the text,
 * tweens the target between two local positions and restarts the animator state. A coroutine then
 * removes the object from `ActiveEvents` after the first `Helper.IsAnimatorPlaying` check with
 * 0.8f stops reporting play. It hides the animator object only after the plain check also stops
 * reporting play.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class DamageEffectAnimation : MonoBehaviour
{
    public Transform AnimationTarget;
    public Vector3 AnimationMovementStartPosition;
    public Vector3 AnimationMovementTargetPosition;
    public float AnimationLength;
    public Ease Interpolation;
    public AnimationCurve MovementCurveX;
    public AnimationCurve MovementCurveY;

    public Animator EffectAnimator;
    public TextMeshPro DamageText;

    public bool IsPlaying()
    {
        return EffectAnimator.gameObject.activeSelf;
    }
    
    public void Show(int amount, string prefix)
    {
        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        
        
        EffectAnimator.gameObject.SetActive(true);

        // Only positive amounts get the prefix; zero or negative amounts print bare, e.g. amount 5
        // with prefix "-" gives "-5" and amount 0 gives "0".
        if (amount > 0)
        {
            DamageText.text = prefix + amount.ToString();
        }
        else
        {
            DamageText.text = amount.ToString();
        }
        
        // Resetting the position first makes every call start from the same spot, even if an
        // earlier tween left the target elsewhere.
        AnimationTarget.localPosition = AnimationMovementStartPosition;
        AnimationTarget.DOLocalMove(AnimationMovementTargetPosition, AnimationLength).SetEase(Interpolation);

        EffectAnimator.Play("DamageReportAnimation", 0, 0);
        
        StartCoroutine(WaitAndDisableDamageReport(EffectAnimator.gameObject, "DamageReportAnimation"));
    }

    
    System.Collections.IEnumerator WaitAndDisableDamageReport(GameObject animationObject, string animationName)
    {
        // Waits one frame so the animator has entered the state from `Play` before it is queried.
        yield return null;
        while (Helper.IsAnimatorPlaying(animationObject, animationName, 0.8f) == true)
        {
            yield return null;
        }
        
        // The event is released while the animation's tail still runs; the second loop waits for
        // that tail before the object is hidden.
        CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
        
        while (Helper.IsAnimatorPlaying(animationObject, animationName) == true)
        {
            yield return null;
        }
        animationObject.SetActive(false);
    }
}
