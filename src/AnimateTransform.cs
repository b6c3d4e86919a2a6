/*
 * Moves a transform's local rotation, position and scale between an At0 pose and an At1 pose. Each
 * channel maps a 0–1 progress onto its pair of poses. When a channel's Repeat flag is set, Update
 * makes that progress from a time-based ping-pong shaped by the channel's curve. OnValidate lets
 * the Debug toggles apply the Progress sliders in the editor without playing.
 * ScaleUpDownForIterations runs a separate one-off DOTween yoyo on scale.
 */
using UnityEngine;
using DG.Tweening;

public class AnimateTransform : MonoBehaviour
{
    [Header("Rotation")]
    public Vector3 LocalRotationAt0;
    public Vector3 LocalRotationAt1;
    public float RotationSpeed;
    public AnimationCurve RotationCurve;
    public bool RotationRepeat;

    [Header("Position")]
    public Vector3 LocalPositionAt0;
    public Vector3 LocalPositionAt1;
    public float MovementSpeed;
    public AnimationCurve MovementCurve;
    public bool MovementRepeat;

    [Header("Scale")]
    public Vector3 LocalScaleAt0;
    public Vector3 LocalScaleAt1;
    public float ScaleSpeed;
    public AnimationCurve ScaleCurve;
    public bool ScaleRepeat;

    [Header("Debug")]
    public bool Debug_SetRotationNow;
    public bool Debug_SetPositionNow;
    public bool Debug_SetScaleNow;

    [Range(0, 1)]
    public float RotationProgress;
    [Range(0, 1)]
    public float MovementProgress;
    [Range(0, 1)]
    public float ScaleProgress;

    void OnValidate()
    {
        // Runs when inspector values change, so ticking a Debug flag and dragging the matching
        // slider previews that pose.
        if (Debug_SetRotationNow)
        {
            Quaternion from = Quaternion.Euler(LocalRotationAt0);
            Quaternion to = Quaternion.Euler(LocalRotationAt1);

            transform.localRotation = Quaternion.Lerp(from, to, RotationProgress);
        }

        if (Debug_SetPositionNow)
        {
            // UI elements move by anchoredPosition, and the Vector2 conversion drops the z of the
            // stored positions. Other objects use localPosition.
            var rectTrans = GetComponent<RectTransform>();
            if (rectTrans)
            {
                rectTrans.anchoredPosition = Vector2.Lerp(LocalPositionAt0, LocalPositionAt1, MovementProgress);
            }
            else
            {
                //Even if rectTrans is null, here should go some fallback to the regular Transform.
                transform.localPosition = Vector3.Lerp(LocalPositionAt0, LocalPositionAt1, MovementProgress);
            }
        }

        if (Debug_SetScaleNow)
        {
            transform.localScale = Vector3.Lerp(LocalScaleAt0, LocalScaleAt1, ScaleProgress);
        }
    }

    void Update()
    {
        if (RotationRepeat)
        {
            // PingPong gives a 0→1→0 triangle wave with a period of 2/RotationSpeed, so at speed
            // 0.5 a full swing lasts 4 seconds. The curve then reshapes it, and RotationProgress
            // is overwritten every frame.
            float time = Mathf.PingPong(Time.time * RotationSpeed, 1);
            RotationProgress = RotationCurve.Evaluate(time);

            Quaternion from = Quaternion.Euler(LocalRotationAt0);
            Quaternion to = Quaternion.Euler(LocalRotationAt1);

            transform.localRotation = Quaternion.Lerp(from, to, RotationProgress);
        }

        if (MovementRepeat)
        {
            float time = Mathf.PingPong(Time.time * MovementSpeed, 1);
            MovementProgress = MovementCurve.Evaluate(time);

            var rectTrans = GetComponent<RectTransform>();
            if (rectTrans)
            {
                rectTrans.anchoredPosition = Vector2.Lerp(LocalPositionAt0, LocalPositionAt1, MovementProgress);
            }
            else
            {
                //Even if rectTrans is null, here should go some fallback to the regular Transform.
                transform.localPosition = Vector3.Lerp(LocalPositionAt0, LocalPositionAt1, MovementProgress);
            }
        }

        if (ScaleRepeat)
        {
            float time = Mathf.PingPong(Time.time * ScaleSpeed, 1);
            ScaleProgress = ScaleCurve.Evaluate(time);

            transform.localScale = Vector3.Lerp(LocalScaleAt0, LocalScaleAt1, ScaleProgress);
        }
    }

    public void ScaleUpDownForIterations(int iterations)
    {
        // The tween is tagged with this component as its id, so a call made while one is still
        // running is ignored and nothing stacks.
        if (DOTween.IsTweening(this))
            return;
        
        // SetSpeedBased makes ScaleSpeed a rate rather than a duration. Yoyo runs iterations + 1
        // loops: iterations 1 goes up then down and ends at LocalScaleAt0, while iterations 2 ends
        // at LocalScaleAt1.
        transform.DOScale(LocalScaleAt1, ScaleSpeed).SetSpeedBased(true).From(LocalScaleAt0).SetEase(ScaleCurve).SetLoops(iterations + 1, LoopType.Yoyo).SetId(this);
    }
}
