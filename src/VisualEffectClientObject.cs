/*
 * Plays a frame-by-frame sprite animation by working out the current frame from elapsed time and
 * framerate on each Update, rather than stepping a counter. Play resets the timing and applies
 * per-instance randomness (start frame, framerate, scale, horizontal flip) and an optional
 * fade-in. Update then advances frames, fires a one-shot impact callback and, for non-looping
 * effects, calls Stop after the last frame. Stop either hands over to the base class at once or
 * first starts a fade-out animation. Update does nothing until Play has set isPlaying.
 */
using System;
using System.Collections;
using UnityEngine;

public class VisualEffectClientObject : IVisualEffect
{
    public Sprite[] Sprites;
    public Texture2D[] Textures;
    public float Framerate = 10;
    private float CurrentTexture;
    public bool RandomStartingFrame = false;
    public bool Loop = false;
    private float StartTime;
    private int RandomOffset;
    public bool RandomFlipX = false;

    public Vector3 RandomMaxScale = Vector3.one;
    public Vector3 RandomMinScale = Vector3.one;

    public bool ManualPlay = false;

    private bool isPlaying = false;

    public float MinFramerate = 0;
    public float MaxFramerate = 0;

    public SpriteRenderer SpriteRenderer;

    public Action<GameObject, GameObject> OnImpactFrameReached;
    /// <summary>
    /// Frame count, taken from Textures when it has entries, otherwise from Sprites, and 0 when
    /// both are empty or null.
    /// </summary>
    public int TexturesLength
    {
        get
        {
            if (Textures != null && Textures.Length > 0)
            {
                return Textures.Length;
            }
            else if (Sprites != null && Sprites.Length > 0)
            {
                return Sprites.Length;
            }
            else { 
                return 0;
            }
        }
    }

    public Animator FadeInOutAnimator;
    public string FadeOutAnimation;
    public string FadeInAnimation;

    public int ImpactFrame;
    private bool impactFrameDone = false;

    /// <summary>
    /// Fraction of the animation elapsed since Play, ignoring any random starting offset; e.g. 1
    /// second at 10 fps over 20 frames gives 0.5, and it passes 1 once the frames run out.
    /// </summary>
    public float PercentageFinished
    {
        get
        {
            return ((Time.time - StartTime) * Framerate)/TexturesLength;
        }
    }

    private void Start()
    {
        if (!ManualPlay) {
            Play();
        }
    }

    public void SetLastFrame()
    {
        CurrentTexture = TexturesLength-1;
        if (SpriteRenderer != null)
        {
            SpriteRenderer.sprite = Sprites[(int)CurrentTexture];
        }
    }

    /// <summary>
    /// Pooling usally does not call this
    /// </summary>
    public override void Play()
    {
        impactFrameDone = false;

        if (RandomStartingFrame)
        {
            // Unity's integer Range excludes its maximum, so with 8 frames the offset is 0 to 6.
            RandomOffset = UnityEngine.Random.Range(0, TexturesLength - 1);

            if (SpriteRenderer != null)
            {
                SpriteRenderer.sprite = Sprites[RandomOffset];
            }
        }
        else
        {
            if (SpriteRenderer != null)
            {
                SpriteRenderer.sprite = Sprites[0];
            }
        }

        // Equal bounds, such as the default 0 and 0, keep the inspector Framerate.
        if (MinFramerate != MaxFramerate)
        {
            Framerate = UnityEngine.Random.Range(MinFramerate, MaxFramerate);
        }

        StartTime = Time.time;

        if (Loop)
        {
            // Shifts the start back by up to TexturesLength/60 seconds so looping copies spawned
            // together are out of phase; the jitter below multiplies the stored Framerate, so
            // repeated Play calls compound it unless the Min/Max branch above resets it.
            StartTime -= UnityEngine.Random.Range(0, TexturesLength)/60f;
            Framerate *= UnityEngine.Random.Range(0.9f, 1.1f);
        }

        // Multiplies the current scale; the manager resets it to the prefab's scale on Recycle.
        transform.localScale = new Vector3(transform.localScale.x * UnityEngine.Random.Range(RandomMinScale.x, RandomMaxScale.x),
                                                transform.localScale.y * UnityEngine.Random.Range(RandomMinScale.y, RandomMaxScale.y),
                                                transform.localScale.z* UnityEngine.Random.Range(RandomMinScale.z, RandomMaxScale.z));

        if (RandomFlipX)
        {
            // Integer Range(0,2) yields 0 or 1, so the flip happens half the time.
            if (UnityEngine.Random.Range(0,2) == 0)
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }

        isPlaying = true;

        if (FadeInOutAnimator != null)
        {
            if (!string.IsNullOrEmpty(FadeInAnimation))
            {
                if (FadeInOutAnimator.gameObject.activeSelf)
                    FadeInOutAnimator.Play(FadeInAnimation, 0);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (isPlaying)
        {
            CurrentTexture = (Time.time-StartTime) * Framerate + (RandomStartingFrame ? RandomOffset : 0);

            // Skipped for random start frames; impactFrameDone is set only when a listener exists,
            // so a callback attached later can still fire once.
            if (!RandomStartingFrame && ImpactFrame != 0 && CurrentTexture >= ImpactFrame && !impactFrameDone)
            { 
                if (OnImpactFrameReached != null)
                {
                    impactFrameDone = true;
                    OnImpactFrameReached(gameObject, ActionGameObjectAffected);
                }
            }

            // A looping effect wraps with modulo instead, e.g. frame 12.4 of 10 frames becomes
            // 2.4.
            if (!Loop && (int)CurrentTexture >= TexturesLength) {
                CurrentTexture = TexturesLength - 1;

                isPlaying = false;
                Stop();
            }
            else
            {
                CurrentTexture = CurrentTexture % TexturesLength;
            }

            if (SpriteRenderer != null) {
                SpriteRenderer.sprite = Sprites[(int)CurrentTexture];
            }
        }
    }


    public override bool IsPlaying()
    {
        return isPlaying;
    }

    public override void Stop()
    {
        if (FadeInOutAnimator != null)
        {
            if (FadeInOutAnimator.gameObject.activeSelf)
            {
                if (!string.IsNullOrEmpty(FadeOutAnimation))
                {
                    FadeInOutAnimator.Play(FadeOutAnimation, 0);
                    // The coroutine waits a single frame, not the length of the fade-out clip,
                    // before the base stop.
                    StartCoroutine(StopFxAfterAnimatorFadeOut());
                    return;
                }
            }
        }
        base.Stop();
    }

    IEnumerator StopFxAfterAnimatorFadeOut()
    {
        yield return null;
        base.Stop();
    }
}
