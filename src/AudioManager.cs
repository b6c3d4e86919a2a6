/*
 * Plays one-shot sound effects through a single AudioSource whose volume follows the sound volume
 * setting every frame. The array overloads pick a random clip and pass it to the single-clip
 * PlaySfx, optionally with a volume scale or after a delay through a coroutine. Null clips and
 * null or empty arrays are ignored at each entry.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

public class AudioManager : SingletonMonoBehaviour<AudioManager>
{
    public AudioSource OneOffSource;
    public AudioClip[] UIMagicClick;
    public AudioClip[] UISelectorMoveClip;
    public AudioClip[] UISelectAcceptClip;
    public AudioClip[] UIErrorClip;
    public AudioClip[] MiniatureMovementSfx;
    public AudioClip[] MiniatureAttackSfx;
    public AudioClip[] MiniatureDestroyedSfx;
    public AudioClip[] ExploreationHealSingle;
    public AudioClip[] ExploreationHealParty;
    public AudioClip[] ExploreationGold;
    public AudioClip[] ExploreationGainCard;
    public AudioClip[] ExploreationLoseCard;
    public AudioClip[] ExploreationDrawCard;
    public AudioClip[] ExploreationGenericContinue;
    public AudioClip[] ExploreationReceiveGroupDamage;
    public AudioClip[] ExploreationReceiveSingleDamage;
    public AudioClip[] ExploreationRevive;
    public AudioClip[] ExploreationWinBattle;
    public AudioClip[] ExploreationLevelUp;
    public AudioClip[] EnterBattle;
    public AudioClip[] BattleDefeat;
    public AudioClip[] HeroSelected;
    public AudioClip[] ThievesGuildUpgrade;
    public AudioClip[] BattleRoundCompleted;
    public AudioClip[] HeroDeath;
    public AudioClip[] MonsterDeath;
    public AudioClip[] ExploreationAcquireRune;
    public AudioClip[] ExploreationAcquirePartyCard;
    public AudioClip[] ExploreationAcquireEquipment;
    public AudioClip[] ExploreationBless;
    public AudioClip[] ExploreationCurse;
    public AudioClip[] ExploreationDiceRoll;
    public AudioClip[] ExploreationGainDiceRoll;
    public AudioClip[] ExploreationUnlockHero;
    public AudioClip[] PickupCrystals;

    private void Update()
    {
        // The volume is read from GameSettings every frame, so a change to the sound option
        // reaches the source within a frame.
        OneOffSource.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume;
    }

    public void PlaySfx(AudioClip clip, float volumeScale = 1.0f)
    {
        if (clip != null)
        {
            OneOffSource.clip = clip;
            // PlayOneShot scales by the source volume, which Update keeps at the sound volume.
            OneOffSource.PlayOneShot(clip, volumeScale);
        }
    }

    public void PlaySfx(AudioClip[] clipArray)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            // Random.Range with int bounds excludes the upper one, so any index from 0 to Length -
            // 1 can be picked; a one-element array always plays that clip.
            AudioClip newClip = clipArray[Random.Range(0, clipArray.Length)];
            PlaySfx(newClip);
        }
    }

    /// <summary>
    /// A float before the array means a volume scale, while the overload with the float after the
    /// array means a delay, so argument order picks the behavior.
    /// </summary>
    public void PlaySfx(float volumeScale, AudioClip[] clipArray)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            AudioClip newClip = clipArray[Random.Range(0, clipArray.Length)];
            PlaySfx(newClip, volumeScale);
        }
    }

    public void PlaySfx(AudioClip[] clipArray, float delay)
    {
        if (clipArray != null && clipArray.Length > 0)
        {
            // The clip is chosen now but played later. The delay runs in scaled game time because
            // WaitForSeconds uses it.
            AudioClip newClip = clipArray[Random.Range(0, clipArray.Length)];
            StartCoroutine(PlaySfxWithDelay(newClip, delay));
        }
    }

    /// <summary>
    /// Waits, then goes through the single-clip PlaySfx at full volume scale, so the clip plays at
    /// the sound volume current when the delay ends.
    /// </summary>
    IEnumerator PlaySfxWithDelay(AudioClip newClip, float delayToStart)
    {
        yield return new WaitForSeconds(delayToStart);

        PlaySfx(newClip);
    }
}
