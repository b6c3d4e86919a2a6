/*
 * Pulses the post-processing chromatic aberration. A coroutine raises intensity from 0 to Amount
 * over InLength and lowers it back over OutLength. It then zeroes the intensity, calls Stop and
 * deactivates the override.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ChromaticAbberationEffect : IVisualEffect
{
    public float InLength;
    public InterpolationTypeId InInterpolation;
    public float OutLength;
    public InterpolationTypeId OutInterpolation;
    public float Amount;

    [ContextMenu("Play")]
    public override void Play()
    {
        StartCoroutine(DoAnimation());
    }

    protected IEnumerator DoAnimation()
    {
        OptionsManager.Instance.PostProcessor.profile.TryGet(out ChromaticAberration chromaticAberration);
        chromaticAberration.active = true;
        float pointA = 0.0f;
        float pointB = Amount;

        // Unscaled time keeps the pulse at the same speed when Time.timeScale is changed or set to
        // zero.
        float timeStarted = Time.unscaledTime;
        while (Time.unscaledTime <= timeStarted + InLength)
        {
            chromaticAberration.intensity.value = Interpolations.GetValue(pointA, pointB, InInterpolation, timeStarted, InLength);
            yield return null;
        }
        timeStarted = Time.unscaledTime;

        while (Time.unscaledTime <= timeStarted + OutLength)
        {
            chromaticAberration.intensity.value = Interpolations.GetValue(pointB, pointA, OutInterpolation, timeStarted, OutLength);
            yield return null;
        }

        // The loops can stop on a value short of the target, so intensity is set to exactly 0
        // here.
        chromaticAberration.intensity.value = 0f;
        Stop();
        chromaticAberration.active = false;
    }
}
