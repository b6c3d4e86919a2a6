/*
 * Fades a UI screen in or out by scaling the alpha of every graphic below it and scaling the root,
 * with an optional separate fade of a background image. PrepareToFadeIn must run first: it records
 * the root and a snapshot of each descendant's alpha. FadeIn and FadeOut then start coroutines
 * that multiply each stored alpha by an interpolated factor, using unscaled time. IsFadingInOrOut
 * is set while the element coroutines run. The background coroutine clears it only on the instant
 * fade-out path.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIScreenFader : MonoBehaviour
{
    /// <summary>
    /// The root that gets scaled, activated and deactivated is RootFadeScreen, not this field.
    /// </summary>
    private GameObject StoredRootUIScreen = null;

    /// <summary>
    /// The screen starts a fade-in at FadeInFromScale and grows to 1. A fade-out shrinks it from 1
    /// to FadeOutToScale.
    /// </summary>
    public float FadeInFromScale;
    public float FadeOutToScale;

    public InterpolationTypeId FadeInInterpolation;
    public InterpolationTypeId FadeOutInterpolation;

    public float FadeInLength;
    public float FadeOutLength;

    private GameObject RootFadeScreen = null;

    public Image BackgroundImage;
    [Range(0,1)] public float MaxBackgroundImageAlpha;
    public float BackgroundImageAlphaLength;

    public bool IsFadingInOrOut { get; private set; } = false;

    public bool IsPerformingAnyKindOfFade()
    {
        return IsFadingInOrOut;
    }

    /// <summary>
    /// Takes a snapshot that can later go to PrepareToFadeIn. Taking it while the screen is fully
    /// visible matters: after a fade-out every alpha is 0, so a fresh scan would record zeros and a
    /// fade-in would stay invisible.
    /// </summary>
    public void GetStateOfObjectsNow(GameObject rootUIScreen, List<StoredUIObject> cachedUIObjects)
    {
        RecursiveFind(rootUIScreen.transform, cachedUIObjects);
    }

    /// <summary>
    /// Depth first: a child's descendants are recorded before the child itself, and the root passed
    /// in is never recorded. A GameObject with both an Image and a Text gets one entry per
    /// component, and each entry sets every graphic on that object.
    /// </summary>
    private void RecursiveFind(Transform root, List<StoredUIObject> lista)
    {
        for (int i = 0; i < root.transform.childCount; i++)
        {
            RecursiveFind(root.transform.GetChild(i), lista);

            float tmpShadowAlpha = 0;
            Shadow tmpShadow = root.transform.GetChild(i).GetComponent<Shadow>();
            
            if(tmpShadow != null)
            {
                tmpShadowAlpha = tmpShadow.effectColor.a;
            }

            RawImage tmpImage = root.transform.GetChild(i).GetComponent<RawImage>();
            if (tmpImage != null)
            {
                lista.Add(new StoredUIObject() { UIObject = tmpImage.gameObject, StoredAlpha = tmpImage.color.a, ShadowAlpha = tmpShadowAlpha });
            }
            Image tmpImage2 = root.transform.GetChild(i).GetComponent<Image>();
            if (tmpImage2 != null)
            {
                lista.Add(new StoredUIObject() { UIObject = tmpImage2.gameObject, StoredAlpha = tmpImage2.color.a, ShadowAlpha = tmpShadowAlpha });
            }
            Text tmpText = root.transform.GetChild(i).GetComponent<Text>();
            if(tmpText != null)
            {
                lista.Add(new StoredUIObject() { UIObject = tmpText.gameObject, StoredAlpha = tmpText.color.a, ShadowAlpha = tmpShadowAlpha });
            }
            TextMeshProUGUI tmpText2 = root.transform.GetChild(i).GetComponent<TextMeshProUGUI>();
            if (tmpText2 != null)
            {
                lista.Add(new StoredUIObject() { UIObject = tmpText2.gameObject, StoredAlpha = tmpText2.color.a, ShadowAlpha = tmpShadowAlpha });
            }
        }
    }

    /// <summary>
    /// PrepareToFadeIn refills this list, and every fade reads it.
    /// </summary>
    public List<StoredUIObject> StoredObjectsForAnimation = new();

    [Serializable]
    public class StoredUIObject
    {
        public GameObject UIObject;
        public float StoredAlpha;
        public float ShadowAlpha;

        /// <summary>
        /// The factor scales the alpha recorded at capture time: a stored alpha of 0.8 at factor
        /// 0.5 gives 0.4.
        /// </summary>
        public void SetAlpha(float alphaFactor)
        {
            SetAlpha(UIObject, alphaFactor * StoredAlpha);
        }

        /// <summary>
        /// The shadow and every supported graphic on the object get the same alpha.
        /// </summary>
        public static void SetAlpha(GameObject UIObject, float alpha)
        {
            Shadow tmpShadow = UIObject.GetComponent<Shadow>();
            if (tmpShadow != null)
            {
                tmpShadow.effectColor = new Color(tmpShadow.effectColor.r, tmpShadow.effectColor.g, tmpShadow.effectColor.b, alpha);
            }
            RawImage tmpImage2 = UIObject.GetComponent<RawImage>();
            if (tmpImage2 != null)
            {
                tmpImage2.color = new Color(tmpImage2.color.r, tmpImage2.color.g, tmpImage2.color.b, alpha);
            }
            Image tmpImage = UIObject.GetComponent<Image>();
            if (tmpImage != null)
            {
                tmpImage.color = new Color(tmpImage.color.r, tmpImage.color.g, tmpImage.color.b, alpha);
            }
            Text tmpText = UIObject.GetComponent<Text>();
            if (tmpText != null)
            {
                tmpText.color = new Color(tmpText.color.r, tmpText.color.g, tmpText.color.b, alpha);
            }
            TextMeshProUGUI tmpText2 = UIObject.GetComponent<TextMeshProUGUI>();
            if (tmpText2 != null) 
            {
                tmpText2.color = new Color(tmpText2.color.r, tmpText2.color.g, tmpText2.color.b, alpha);
            }
        }
    }

    public void PrepareToFadeIn(GameObject rootUIScreen, List<StoredUIObject> cachedUIObjects = null)
    {
        RootFadeScreen = rootUIScreen;
        StoredObjectsForAnimation.Clear();

        if (cachedUIObjects == null)
        {
            RecursiveFind(rootUIScreen.transform, StoredObjectsForAnimation);
        } 
        else
        {
            // The cached entries are added as the same objects, so later changes to them show in
            // both lists.
            StoredObjectsForAnimation.AddRange(cachedUIObjects);
        }
    }

    public void FadeOutNow(bool fadeBackground = true)
    {
        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        if (fadeBackground)
        {
            // With alsoDisableFader, the background coroutine ends by clearing the flag and
            // deactivating the root, but only when a BackgroundImage is assigned. Without a
            // background fade, the root stays active.
            StartCoroutine(AlphaFadeBackgroundImage(MaxBackgroundImageAlpha, 0f, BackgroundImageAlphaLength, true));
        }
    }

    public void FadeOut(bool fadeBackground = true)
    {
        if (fadeBackground)
        {
            StartCoroutine(AlphaFadeBackgroundImage(MaxBackgroundImageAlpha, 0f, BackgroundImageAlphaLength));
        }

        StartCoroutine(MakeFadeOut());
    }

    private IEnumerator MakeFadeOut()
    {
        IsFadingInOrOut = true;

        // Timing starts one frame later. The loop then runs until FadeOutLength of unscaled time
        // has passed, so the fade still runs when the time scale is 0.
        yield return null;

        float timeStarted = Time.unscaledTime;
        float timeLength = FadeOutLength;
        
        while (Time.unscaledTime - timeStarted < timeLength) 
        {
            float alphaFactor = Interpolations.GetValue(1f, 0f, FadeOutInterpolation, timeStarted, timeLength);

            for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
            {
                StoredObjectsForAnimation[i].SetAlpha(alphaFactor);
            }
            
            float scaleFactor = Interpolations.GetValue(1f, FadeOutToScale, FadeOutInterpolation, timeStarted, timeLength);
            RootFadeScreen.transform.localScale = new Vector3 (scaleFactor, scaleFactor, 1f);
            
            yield return null;
        }

        // The exact end values are written after the loop, because the last loop frame may stop
        // short of factor 0.
        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        RootFadeScreen.transform.localScale = new Vector3 (FadeOutToScale, FadeOutToScale, 1f);

        // The flag is cleared before the root is switched off.
        IsFadingInOrOut = false;

        RootFadeScreen.SetActive(false);
    }

    public void FadeIn(bool fadeBackground = true)
    {
        // Requires PrepareToFadeIn to have set RootFadeScreen. Alpha and scale are set to their
        // start values at once, because MakeFadeIn waits a frame before animating, and the screen
        // would otherwise show at its previous state for that frame.
        RootFadeScreen.SetActive(true);

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(0f);
        }

        RootFadeScreen.transform.localScale = new Vector3(FadeInFromScale, FadeInFromScale, 1f);

        if (fadeBackground)
        {
            StartCoroutine(AlphaFadeBackgroundImage(0f, MaxBackgroundImageAlpha, BackgroundImageAlphaLength));
        }

        StartCoroutine(MakeFadeIn());
    }

    private IEnumerator MakeFadeIn()
    {
        IsFadingInOrOut = true;

        yield return null;

        float timeStarted = Time.unscaledTime;
        float timeLength = FadeInLength;

        while (Time.unscaledTime - timeStarted < timeLength)
        {
            float alphaFactor = Interpolations.GetValue(0f, 1f, FadeInInterpolation, timeStarted, timeLength);

            for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
            {
                StoredObjectsForAnimation[i].SetAlpha(alphaFactor);
            }

            float scaleFactor = Interpolations.GetValue(FadeInFromScale, 1f, FadeInInterpolation, timeStarted, timeLength);
            RootFadeScreen.transform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);

            yield return null;
        }

        for (int i = 0; i < StoredObjectsForAnimation.Count; i++)
        {
            StoredObjectsForAnimation[i].SetAlpha(1f);
        }

        RootFadeScreen.transform.localScale = new Vector3(1f, 1f, 1f);

        IsFadingInOrOut = false;
    }

    private IEnumerator AlphaFadeBackgroundImage(float from, float to, float timeLength, bool alsoDisableFader = false)
    {
        // Unlike the element fades, this starts timing right away without waiting a frame. If
        // timeLength is 0 or less, the loop is skipped and the end alpha is written at once.
        if (BackgroundImage != null)
        {
            BackgroundImage.gameObject.SetActive(true);
            BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, from);
        }

        float timeStarted = Time.unscaledTime;
        while (Time.unscaledTime - timeStarted < timeLength)
        {
            float alphaFactor = Interpolations.GetValue(from, to, InterpolationTypeId.Linear, timeStarted, timeLength);

            if (BackgroundImage != null)
            {
                BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, alphaFactor);
            }

            yield return null;
        }

        if (BackgroundImage != null)
        {
            BackgroundImage.color = new Color(BackgroundImage.color.r, BackgroundImage.color.g, BackgroundImage.color.b, to);
        }

        // A fade to 0 hides the background object. Fades to any other value leave it active.
        if (to == 0f)
        {
            if (BackgroundImage != null)
            {
                BackgroundImage.gameObject.SetActive(false);
            }

            if (alsoDisableFader)
            {
                IsFadingInOrOut = false;

                if (BackgroundImage != null)
                {
                    RootFadeScreen.SetActive(false);
                }
            }
        }
    }
}
