/*
 * Plays narrator voice lines through one AudioSource, picking clips at random from arrays filled
 * in the inspector. Every public Play overload funnels into the single-clip Play, which starts a
 * clip only when the source is idle or the clip now playing was marked interruptible. Delayed and
 * sequenced requests run as coroutines on this component. A sequence rolls each entry's chance,
 * waits that entry's delay, plays it, then waits for the source to stop before going on. Volume
 * follows the voice setting every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class WizardCardVoiceData
{
    public float Delay;

    /// <summary>
    /// Compared with a roll from RNG.Next(1, 11); a larger value lets more rolls pass.
    /// </summary>
    [Range(1f, 10f)]
    public int ChanceToTrigger = 10;

    public bool IsInteruptable = true;

    public AudioClip[] Clips;

    public bool PlayOncePerPlay;
}

public class WizardVoice : SingletonMonoBehaviour<WizardVoice>
{
    public AudioSource SourceRef;

    public AudioClip[] WhoDaresChallengeMe;

    public AudioClip[] DiceNumber_1;

    public AudioClip[] DiceNumber_2;

    public AudioClip[] DiceNumber_3;

    public AudioClip[] DiceNumber_4;

    public AudioClip[] DiceNumber_5;

    public AudioClip[] DiceNumber_6;

    public AudioClip[] DiceNumber_7;

    public AudioClip[] DiceNumber_8;

    public AudioClip[] DiceNumber_9;

    public AudioClip[] DiceNumber_10;

    public AudioClip[] ChooseRune;

    public AudioClip[] ChooseEquipment;

    public AudioClip[] ChoosePartyCard;

    public AudioClip[] SelectCharacter;

    public WizardCardVoiceData[] FirstBattle;

    public AudioClip[] TestStrength;

    public AudioClip[] TestAgility;

    public AudioClip[] TestIntelligence;

    public AudioClip[] TestPerception;

    public AudioClip[] TestPartyStrength;

    public AudioClip[] TestPartyAgility;

    public AudioClip[] TestPartyIntelligence;

    public AudioClip[] TestPartyPerception;

    public AudioClip[] DangerAhead;

    public AudioClip[] PrepareToDie;

    public WizardCardVoiceData[] StrongEnough;

    public WizardCardVoiceData[] HeroDeathAtExplorationMode;

    public WizardCardVoiceData[] GameOver;

    public WizardCardVoiceData[] EpicFail;

    public AudioClip[] RollSkullFate;

    /// <summary>
    /// Describes the clip now playing; it changes only when a new clip actually starts.
    /// </summary>
    private bool IsCurrentClipInteruptable;

    private void Update()
    {
        SourceRef.volume = GameSettings.Instance.Options.Audio.Voice;
    }

    public void Play(AudioClip clip, bool isInterrupable)
    {
        // A refused request is dropped, not queued.
        if (clip != null && (!SourceRef.isPlaying || (IsCurrentClipInteruptable && SourceRef.isPlaying)))
        {
            IsCurrentClipInteruptable = isInterrupable;
            SourceRef.Stop();
            SourceRef.clip = clip;
            SourceRef.Play();
        }
    }

    public void Play(AudioClip[] clipArray, bool isInterrupable = true)
    {
        if (clipArray != null && clipArray.Length != 0)
        {
            // The index comes from RNG.Next(0, Length).
            AudioClip clip = clipArray[RNG.Next(0, clipArray.Length)];
            Play(clip, isInterrupable);
        }
    }

    public void Play(AudioClip[] clipArray, float delay, bool isInterrupable = true)
    {
        if (clipArray != null && clipArray.Length != 0)
        {
            // The array is checked before the wait; which clip plays is chosen only after the
            // delay.
            StartCoroutine(PlayDelay(clipArray, delay, isInterrupable));
        }
    }

    public void Play(WizardCardVoiceData[] sequence)
    {
        if (sequence != null && sequence.Length != 0)
        {
            StartCoroutine(PlaySequenceDelayed(sequence));
        }
    }

    private IEnumerator PlayDelay(AudioClip[] clipArray, float delay, bool isInterrupable = true)
    {
        yield return new WaitForSeconds(delay);
        Play(clipArray, isInterrupable);
    }

    private IEnumerator PlaySequenceDelayed(WizardCardVoiceData[] sequence)
    {
        for (int i = 0; i < sequence.Length; i++)
        {
            // An entry that fails its roll is skipped together with its delay.
            if (RNG.Next(1, 11) <= sequence[i].ChanceToTrigger)
            {
                yield return new WaitForSeconds(sequence[i].Delay);
                Play(sequence[i].Clips[RNG.Next(0, sequence[i].Clips.Length)], sequence[i].IsInteruptable);
                // Lets one frame pass before polling. If the entry's clip was refused because a
                // non-interruptible one was playing, the loop waits for that clip instead.
                yield return null;
                while (SourceRef.isPlaying)
                {
                    yield return null;
                }
            }
        }
    }

    private IEnumerator SayDelayed(AudioClip[] clipArray, float delay)
    {
        yield return new WaitForSeconds(delay);
        Play(clipArray);
    }
}
