/*
 * Eases this object's scale toward TargetScaleUp after PointerEnter_ScaleUp and back to
 * TargetScaleDown after PointerExit_ScaleDown, stepping the scale every frame in Update.
 */
using UnityEngine;

public class UIElementAnimation : MonoBehaviour
{
    public RectTransform TargetRef;

    public float TargetScaleUp = 1.05f;
    public float TargetScaleDown = 1f;

    private float TargetScale = 1f;
    private float TargetScaleNext = 1f;
    public const float LerpSpeed = 20f;

    private void Start()
    {
        TargetScaleNext = TargetScaleDown;
        TargetScale = TargetScaleDown;
    }

    private void Update()
    {
        // Mathf.SmoothStep clamps t to the 0 to 1 range. At 60 fps t is about 0.33, which moves
        // the scale roughly 26% of the remaining gap each frame.
        TargetScale = Mathf.SmoothStep(TargetScale, TargetScaleNext, Time.deltaTime * LerpSpeed);
        transform.localScale = new Vector3(TargetScale, TargetScale, 1);
    }

    public void PointerEnter_ScaleUp()
    {
        TargetScaleNext = TargetScaleUp;
    }

    public void PointerExit_ScaleDown()
    {
        TargetScaleNext = TargetScaleDown;
    }
}
