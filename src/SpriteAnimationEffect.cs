/*
 * Plays a frame-by-frame sprite animation from Sprites, with an optional random start frame,
 * framerate, scale and horizontal flip. Play sets these up and records the start time. Update
 * derives the frame from elapsed time, fires OnImpactFrameReached once when ImpactFrame is passed,
 * and either wraps when looping or stops on the last frame. Stop plays a fade-out clip when one is
 * configured and recycles the effect a frame later.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.U2D;

public class SpriteAnimationEffect : IVisualEffect
{
    public SpriteAtlas Atlas;
    public Sprite[] Sprites;
    public float MinFramerate;
    public float MaxFramerate;
    public float Framerate = 10;
    public bool RandomStartingFrame;
    public bool Loop;
    public bool RandomFlipX;
    public bool ManualPlay;
    public SpriteRenderer SpriteRenderer;
    [NonSerialized]
    public Action<GameObject, GameObject> OnImpactFrameReached;

    public Animator FadeInOutAnimator;
    public string FadeOutAnimation;
    public string FadeInAnimation;

    public Vector3 RandomMaxScale = Vector3.one;
    public Vector3 RandomMinScale = Vector3.one;

    private bool IsPlaying = false;
    private float CurrentTexture;
    private float StartTime;
    private int RandomOffset;
    private bool ImpactFrameReached;

    public int ImpactFrame;
    /// <summary>
    /// Fraction of one pass elapsed since Play, ignoring the random offset. For example, 8 sprites
    /// at 10 fps give 0.5 after 0.4 s; when looping, the value keeps growing past 1.
    /// </summary>
    public float PercentageFinished { get { return (Time.time - StartTime) * Framerate / Sprites.Length; } }

    void Start()
    {
        // With ManualPlay set, the effect waits for an explicit Play call instead of starting
        // here.
        if (!ManualPlay)
        {
            Play();
        }
    }

    public void SetLastFrame()
    {
        CurrentTexture = Sprites.Length - 1;
        SpriteRenderer.sprite = Sprites[(int)CurrentTexture];
    }

    public override void Play()
    {
        if (RandomStartingFrame)
        {
            RandomOffset = UnityEngine.Random.Range(0, Sprites.Length - 1);
            SpriteRenderer.sprite = Sprites[RandomOffset];
        }
        else
        {
            SpriteRenderer.sprite = Sprites[0];
        }
        if (MinFramerate != MaxFramerate)
        {
            // When the minimum and maximum are equal, Framerate keeps its inspector value.
            Framerate = UnityEngine.Random.Range(MinFramerate, MaxFramerate);
        }
        StartTime = Time.time;
        ImpactFrameReached = false;
        transform.localScale = new Vector3(transform.localScale.x * UnityEngine.Random.Range(RandomMinScale.x, RandomMaxScale.x), transform.localScale.y * UnityEngine.Random.Range(RandomMinScale.y, RandomMaxScale.y), transform.localScale.z * UnityEngine.Random.Range(RandomMinScale.z, RandomMaxScale.z));
        // Random.Range(0, 2) returns 0 or 1, giving an even chance of mirroring.
        if (RandomFlipX && UnityEngine.Random.Range(0, 2) == 0) transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        IsPlaying = true;
        if (FadeInOutAnimator != null && !string.IsNullOrEmpty(FadeInAnimation) && FadeInOutAnimator.gameObject.activeSelf)
        {
            FadeInOutAnimator.Play(FadeInAnimation);
        }
    }

    void Update()
    {
        if (IsPlaying)
        {

            // The frame index is a float. For example, 0.35 s at 10 fps with offset 2 gives 5.5,
            // which is drawn as frame 5.
            CurrentTexture = (Time.time - StartTime) * Framerate + (RandomStartingFrame ? RandomOffset : 0);
            // The impact callback fires only when there is no random start offset and ImpactFrame
            // is nonzero.
            if (!RandomStartingFrame)
            {
                if (ImpactFrame != 0)
                {
                    if (!ImpactFrameReached && CurrentTexture >= ImpactFrame)
                    {
                        ImpactFrameReached = true;
                        if (OnImpactFrameReached != null)
                        {
                            OnImpactFrameReached(this.gameObject, ActionGameObjectAffected);
                        }
                    }
                }
            }
            if (!Loop && CurrentTexture >= Sprites.Length)
            {
                CurrentTexture = Sprites.Length - 1;
                IsPlaying = false;
                Stop();
            }
            else
            {
                // When looping, the modulo wraps the index: 9.5 with 8 sprites becomes 1.5, which
                // is drawn as frame 1.
                CurrentTexture %= Sprites.Length;
            }
            SpriteRenderer.sprite = Sprites[(int)CurrentTexture];
        }
    }

    public override void Stop()
    {
        if (FadeInOutAnimator != null && FadeInOutAnimator.gameObject.activeSelf && !string.IsNullOrEmpty(FadeOutAnimation))
        {
            FadeInOutAnimator.Play(FadeOutAnimation);
            StartCoroutine(StopFxAfterAnimatorFadeOut());
        }
        else
        {
            base.Stop();
        }
    }

    /// <summary>
    /// Waits one frame after the fade-out clip starts before recycling.
    /// </summary>
    IEnumerator StopFxAfterAnimatorFadeOut()
    {
        yield return null;
        base.Stop();
    }
}
