/*
 * Drives a Spine SkeletonAnimation on track 0 through a small set of named animations: a looping
 * idle, a looping secondary action, and two one-off animations. Play methods only queue a request;
 * LateUpdate applies it once, and Spine's Complete event sends one-off animations back to idle.
 * Time-based queries compare Time.time with TimeStartedAnimation. The component also swaps the
 * atlas's primary material through CustomMaterialOverride, and can change or combine skins.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class SpineAnimation : MonoBehaviour
{
    public SkeletonAnimation SpineRef;
    public string StandAnimation = "idle";
    public string AlternativeOneOffIdleAnimation;
    public string CastSpellAnimation;
    public string SecondaryActionLoopable;

    /// <summary>
    /// Fraction of the cast-spell duration at which IsCastSpellTrigger starts returning true.
    /// </summary>
    [Range(0, 1)]
    public float CastSpellAnimationTriggerTime = 0.5f;

    [System.NonSerialized]
    public float TimeStartedIdle;

    public Spine.Animation AlternativeIdleAnimationData { get; private set; }
    public Spine.Animation CastSpellAnimationData { get; private set; }
    public float TimeStartedAnimation { get; private set; }
    public bool IsPlayingOneOffAnimation { get; private set; }

    /// <summary>
    /// Pending request consumed by LateUpdate; an empty name means nothing is queued.
    /// </summary>
    private string NextAnimationToPlay;
    private bool NextAnimationLoops;
    private float NextTimeScaleToPlay;

    [Header("Material Replacement")]
    public Material CustomOriginalMaterial;
    public Material SecondaryMaterial;

    public Material PrimaryMaterialRef => SpineRef.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial;

    void Start()
    {
        SpineRef.state.Complete += OnAnimationCompleted;
        SpineRef.state.End += OnAnimationEnded;

        // Animation data is looked up only for names that are set; a missing name leaves the
        // property null.
        if (string.IsNullOrEmpty(AlternativeOneOffIdleAnimation) == false)
        {
            AlternativeIdleAnimationData = SpineRef.skeleton.Data.FindAnimation(AlternativeOneOffIdleAnimation);
        }

        if (string.IsNullOrEmpty(CastSpellAnimation) == false)
        {
            CastSpellAnimationData = SpineRef.skeleton.Data.FindAnimation(CastSpellAnimation);
        }

        PlayIdle();

        // With no custom material assigned, the atlas primary material is stored as the original,
        // so RestoreToOriginalMaterial maps it back to itself.
        if (CustomOriginalMaterial != null)
        {
            SpineRef.CustomMaterialOverride[PrimaryMaterialRef] = CustomOriginalMaterial;
        }
        else
        {
            SetOriginalMaterial(PrimaryMaterialRef);
        }
    }

    public void SetOriginalMaterial(Material mat)
    {
        CustomOriginalMaterial = mat;
    }

    public void SetSecondaryMaterialAndReplace(Material newMat)
    {
        SecondaryMaterial = newMat;
        SpineRef.CustomMaterialOverride[PrimaryMaterialRef] = SecondaryMaterial;
    }

    public void RestoreToOriginalMaterial()
    {
        SpineRef.CustomMaterialOverride[PrimaryMaterialRef] = CustomOriginalMaterial;
    }

    void LateUpdate()
    {
        if (string.IsNullOrEmpty(NextAnimationToPlay) == false)
        {
            // A request for the animation that is already playing is dropped without restarting
            // it, so repeated PlayIdle calls do not reset the loop.
            if (SpineRef.AnimationName != NextAnimationToPlay)
            {
                SpineRef.timeScale = NextTimeScaleToPlay;
                SpineRef.state.SetAnimation(0, NextAnimationToPlay, NextAnimationLoops);

                // TimeStartedAnimation is set again when the request is applied, after the Play
                // method already set it.
                TimeStartedAnimation = Time.time;
            }

            NextAnimationToPlay = string.Empty;
        }
    }

    public void SetNextAnimationToPlay(string animName, bool loop, float timeScale = 1f)
    {
        NextAnimationToPlay = animName;
        NextAnimationLoops = loop;
        NextTimeScaleToPlay = timeScale;
    }

    public bool IsAlternativeIdleComplete()
    {
        if (AlternativeIdleAnimationData == null)
            return false;

        // For example, a start time of 10 s and a 1.5 s animation count as complete from 11.5 s,
        // but only while that animation is still the current one.
        float timeComplete = TimeStartedAnimation + AlternativeIdleAnimationData.Duration;

        if (SpineRef.AnimationName == AlternativeOneOffIdleAnimation && Time.time >= timeComplete)
        {
            return true;
        }

        return false;
    }

    public bool IsCastSpellTrigger()
    {
        // With a 2 s animation and a trigger of 0.5, this is true from 1 s after
        // TimeStartedAnimation. CastSpellAnimationData must not be null, which means
        // CastSpellAnimation must be set.
        if (Time.time >= TimeStartedAnimation + (CastSpellAnimationData.Duration * CastSpellAnimationTriggerTime))
        {
            return true;
        }

        return false;
    }

    public bool IsCastSpellTrigger(float ovverideTrigger)
    {
        if (Time.time >= TimeStartedAnimation + (CastSpellAnimationData.Duration * ovverideTrigger))
        {
            return true;
        }

        return false;
    }
    public void PlayIdle()
    {
        // Looping animations get a random speed between 0.95 and 1.05, so several instances do not
        // play in step.
        SetNextAnimationToPlay(StandAnimation, true, UnityEngine.Random.Range(0.95f, 1.05f));
        IsPlayingOneOffAnimation = false;
        TimeStartedAnimation = Time.time;
    }

    public void PlaySecondaryAction()
    {
        SetNextAnimationToPlay(SecondaryActionLoopable, true, UnityEngine.Random.Range(0.95f, 1.05f));
        IsPlayingOneOffAnimation = false;
        TimeStartedAnimation = Time.time;
    }

    public void PlayAlternativeIdle()
    {
        SetNextAnimationToPlay(AlternativeOneOffIdleAnimation, false);
        IsPlayingOneOffAnimation = true;
        TimeStartedAnimation = Time.time;
    }

    public void PlayCastSpell()
    {
        SetNextAnimationToPlay(CastSpellAnimation, false);
        IsPlayingOneOffAnimation = true;
        TimeStartedAnimation = Time.time;
    }

    public bool IsPlayingAlternativeIdle()
    {
        return SpineRef.AnimationName == AlternativeOneOffIdleAnimation;
    }

    public bool IsPlayingCastSpell()
    {
        return SpineRef.AnimationName == CastSpellAnimation;
    }

    public bool IsIdle()
    {
        return SpineRef.AnimationName == StandAnimation;
    }

    private void OnAnimationEnded(TrackEntry trackEntry)
    {
    }

    private void OnAnimationCompleted(TrackEntry trackEntry)
    {
        // Complete fires when a one-off animation reaches its end, and either one-off returns to
        // idle.
        if (trackEntry.Animation.Name == AlternativeOneOffIdleAnimation)
        {
            IsPlayingOneOffAnimation = false;
            PlayIdle();
        }
        else if (trackEntry.Animation.Name == CastSpellAnimation)
        {
            IsPlayingOneOffAnimation = false;
            PlayIdle();
        }
    }

    public float GetProgressOfCurrentEntry()
    {
        TrackEntry current = SpineRef.AnimationState.GetCurrent(0);
        float durationProgress = 0f;

        if (current != null)
        {
            // For example, a TrackTime of 0.75 on a 1.5 s animation gives 0.5. Looping entries
            // keep adding TrackTime, so they stay clamped at 1 after their first cycle.
            durationProgress = current.TrackTime / current.Animation.Duration;
            durationProgress = Mathf.Clamp01(durationProgress);
        }

        return durationProgress;
    }

    public void ChangeSkin(string skin)
    {
        SetActiveSkin(SpineRef, skin);
    }

    public bool IsSkin(string skin)
    {
        return SpineRef.skeleton.Skin.Name == skin;
    }

    public static void SetActiveSkin(SkeletonAnimation spine, string skin)
    {
        spine.skeleton.SetSkin(skin);
        // Slots are reset to the setup pose, then the current animation is reapplied so the new
        // skin's attachments show at once.
        spine.skeleton.SetSlotsToSetupPose();
        spine.AnimationState.Apply(spine.skeleton);
    }

    public void MixSkins(string[] skins) // Creates a new skin, mixing parts of other skins.
    {
        Skeleton skeleton = SpineRef.Skeleton;
        SkeletonData skeletonData = skeleton.Data;

        // Create a new skin, mixing parts of other skins.
        Skin customSkin = new Skin("custom");
        for (int i = 0; i < skins.Length; i++)
        {
            // Skins are added in array order into a new skin named "custom".
            customSkin.AddSkin(skeletonData.FindSkin(skins[i]));
        }

        skeleton.SetSkin(customSkin);
        skeleton.SetSlotsToSetupPose();
    }
}
