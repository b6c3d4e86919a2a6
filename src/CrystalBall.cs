/*
 * Pulses a 2D light's intensity up to 1 and back when asked. Requests are ignored while a pulse is
 * running or while SkullOfFate.Instance.HeroTrappedInsideSkull is set, and a coroutine holds the
 * busy flag for the pulse length plus 0.1 s.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CrystalBall : SingletonMonoBehaviour<CrystalBall>
{
    public Light2D Light2DRef;
    
    public float GlowDuration = 1.5f;

    private bool isAnimating = false;

    public void PlayAnimation()
    {
        if (isAnimating == false
            && SingletonMonoBehaviour<SkullOfFate>.Instance.HeroTrappedInsideSkull == null)
        {
            StartCoroutine(ResetAnimationFlagAfter());
        }
    }

    private IEnumerator ResetAnimationFlagAfter()
    {
        isAnimating = true;

        // Yoyo with two loops spends half of GlowDuration rising to 1 and half returning, so the
        // default 1.5 gives 0.75 s each way.
        DOTween.To(() => Light2DRef.intensity, 
                x => Light2DRef.intensity = x, 
                1, 
                GlowDuration * 0.5f)
            .SetEase(Ease.OutBack)
            .SetLoops(2, LoopType.Yoyo);
        
        yield return new WaitForSeconds(GlowDuration + 0.1f);
    
        isAnimating = false;
    }
}
