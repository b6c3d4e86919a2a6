/*
 * Drives a full-screen RawImage as a fade overlay. Show brings its alpha to 1 and Hide brings it
 * to 0, either at once or through a coroutine that eases alpha over a set length in unscaled time.
 * IsAnimating is set only by the animated paths and cleared when a fade coroutine ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : SingletonMonoBehaviour<LoadingManager>
{
    public RawImage FadeScreen;

    public float FadeInLength = 0.5f;

    public float FadeOutLength = 0.5f;
    
    public InterpolationTypeId FadeInInterpolation;
    public InterpolationTypeId FadeOutInterpolation;

    public bool IsAnimating { get; private set; }

    public void Show(bool immediate)
    {
        if (immediate)
        {
            // The immediate path leaves IsAnimating unchanged and does not stop a fade coroutine
            // that is already running.
            FadeScreen.gameObject.SetActive(true);
            FadeScreen.color = new Color(FadeScreen.color.r, FadeScreen.color.g, FadeScreen.color.b, 1.0f);
        }
        else
        {
            IsAnimating = true;
            StartCoroutine(AlphaFadeBackgroundImage(0.0f, 1.0f, FadeInLength, FadeInInterpolation));
        }
    }

    public void Hide(bool immediate = false)
    {
        if (immediate)
        {
            // Only deactivates the overlay and keeps its alpha. An animated Show starts from 0
            // anyway, so the leftover alpha has no effect there.
            FadeScreen.gameObject.SetActive(false);
        }
        else
        {
            IsAnimating = true;
            StartCoroutine(AlphaFadeBackgroundImage(1.0f, 0.0f, FadeOutLength, FadeOutInterpolation));
        }
    }

    IEnumerator AlphaFadeBackgroundImage(float from, float to, float timeLength, InterpolationTypeId id)
    {
        var button = FadeScreen;

        button.gameObject.SetActive(true);

        button.color = new Color(button.color.r, button.color.g, button.color.b, from);

        float timeStarted = Time.unscaledTime;

        // Unscaled time keeps fades running when the time scale is zero. A zero length skips the
        // loop and snaps straight to the target alpha.
        while (Time.unscaledTime - timeStarted < timeLength)
        {
            float t = Interpolations.GetValue(from, to, id, timeStarted, timeLength);
            button.color = new Color(button.color.r, button.color.g, button.color.b, t);
            yield return null;
        }

        button.color = new Color(button.color.r, button.color.g, button.color.b, to);

        // After a fade-out the fully transparent overlay is also deactivated.
        if (to == 0.0f)
        {
            button.gameObject.SetActive(false);
        }

        IsAnimating = false;
    }
}
