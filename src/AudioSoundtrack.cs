/*
 * Plays background music with fades and keeps a track going when the current one ends.
 * PlayMenuHeroCamp, Play and PlayDungeon choose a clip and hand it to PlayMusic, which restarts a
 * single FadeAndPlay coroutine that fades the local level out, swaps the clip and fades back in.
 * Update multiplies three factors into the source volume: the music setting, the fade level, and a
 * pause level that Pause and Unpause ramp down and up. When no fade runs and the last track has
 * stopped, Update picks a different random track to play once.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

public class AudioSoundtrack : SingletonMonoBehaviour<AudioSoundtrack>
{
    public AudioClip MenuAndHeroCampTrack;

    public AudioSource MusicSource;
    public AudioClip[] Tracks;

    private AudioClip LastTrack;

    /// <summary>
    /// This fade level is driven only by FadeAndPlay: it is 1 at full volume and 0 during the swap
    /// between clips.
    /// </summary>
    private float LocalMusicVolume = 1.0f;
    /// <summary>
    /// This pause ramp level starts at 0, so music fades in over about a second on the first
    /// frames, even before any Pause call.
    /// </summary>
    private float PausedMusicVolume;
    private bool WasPaused;
    private bool isAppPaused;
    public bool IsTemporaryPaused { get; private set; }
    private Coroutine MusicRoutine;

    private void OnApplicationPause(bool pauseStatus)
    {
        isAppPaused = pauseStatus;
    }

    private void Start()
    {
        PlayMenuHeroCamp();
    }

    public void PlayMenuHeroCamp()
    {
        // Skipped when the menu track is already the last one, so returning to the menu does not
        // restart it.
        if (LastTrack != MenuAndHeroCampTrack)
        {
            LastTrack = MenuAndHeroCampTrack;
            PlayMusic(LastTrack, 0, true);
        }
    }

    public void Play(AudioClip newClip)
    {
        if (LastTrack != newClip)
        {
            LastTrack = newClip;
            PlayMusic(LastTrack, 0, true);
        }
    }

    public void PlayDungeon()
    {
        // Always restarts the music, even when the random pick equals the current track.
        LastTrack = Tracks[UnityEngine.Random.Range(0, Tracks.Length)];
        PlayMusic(LastTrack, 0, true);
    }

    private void Update()
    {
        MusicSource.volume = SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolume * LocalMusicVolume * PausedMusicVolume;

        // While paused, the level drops by 1 per second. Once it reaches 0 the source is paused,
        // and WasPaused records this so unpausing resumes from the same spot.
        if (IsTemporaryPaused == true)
        {
            PausedMusicVolume -= Time.deltaTime;
            if (PausedMusicVolume <= 0)
            {
                PausedMusicVolume = 0;
                if (MusicSource.clip != null)
                {
                    MusicSource.Pause();
                }
                WasPaused = true;
            }
        }
        else if (IsTemporaryPaused == false)
        {
            if (WasPaused == true)
            {
                WasPaused = false;
                if (MusicSource.clip != null)
                {
                    MusicSource.UnPause();
                }
            }
            // After unpausing, the level climbs back to 1 over about a second; for example, from 0
            // it reaches 0.5 after half a second.
            PausedMusicVolume += Time.deltaTime;
            if (PausedMusicVolume >= 1)
            {
                PausedMusicVolume = 1;
            }
        }

        // The automatic track change is held back while the app or the music is paused.
        // IsMusicTrackPlaying also reports true while a fade coroutine runs, so no new track is
        // picked mid-fade.
        if (isAppPaused == false && IsTemporaryPaused == false)
        {
            if (LastTrack == null || IsMusicTrackPlaying(LastTrack) == false)
            {
                PausedMusicVolume += Time.deltaTime;
                if (PausedMusicVolume >= 1)
                {
                    PausedMusicVolume = 1;
                }
                AudioClip newClip;
                do
                {
                    newClip = Tracks[UnityEngine.Random.Range(0, Tracks.Length)];
                } while (newClip == LastTrack);

                LastTrack = newClip;
                // The track is played without looping, so when it ends this check fires again and
                // chooses another track different from it.
                PlayMusic(LastTrack, 0, false);
            }
        }
    }

    public void Pause()
    {
        IsTemporaryPaused = true;
    }
    
    public void Unpause()
    {
        IsTemporaryPaused = false;
    }

	public void PlayMusic(AudioClip clip, float delayToStart = 0, bool loop = false)
	{
		if (MusicRoutine != null)
		{
			StopCoroutine(MusicRoutine);
		}
		// Stopping the old routine first keeps only one fade active. The new one fades out from
		// the current level, so a call at level 0.4 finishes its fade-out in 0.4 seconds.
		MusicRoutine = StartCoroutine(FadeAndPlay(clip, delayToStart, loop));
	}
	
	public bool IsMusicTrackPlaying(AudioClip clip)
	{
		if (MusicSource.clip == clip && MusicSource.isPlaying == true)
		{
			return true;
		}
		// Any running fade counts as playing, whatever clip it is fading to.
		return MusicRoutine != null;
	}

	public void StopMusic()
	{
		if (MusicRoutine != null)
		{
			StopCoroutine(MusicRoutine);
			MusicRoutine = null;
		}
		MusicSource.Stop();
		MusicSource.clip = null;
	}

    IEnumerator FadeAndPlay(AudioClip newClip, float delayToStart, bool loop)
    {
        // Fade Out
        while (LocalMusicVolume > 0)
        {
            // Fades out at 1 per second. When the level hits 0, the source is stopped and cleared
            // in the same frame, and with no new clip the routine ends there, leaving silence.
            LocalMusicVolume -= Time.deltaTime;
            if (LocalMusicVolume <= 0)
            {
                LocalMusicVolume = 0;
                MusicSource.Stop();
                MusicSource.clip = null;
                if (newClip == null)
                {
                    // Remain Stopped

					yield break;
                }
            }
            else
            {
                yield return null;
            }
        }

        if (delayToStart > 0)
        {
            yield return new WaitForSeconds(delayToStart);
        }

        MusicSource.loop = loop;
        MusicSource.clip = newClip;
        MusicSource.Play();

        // Fade In
        while (LocalMusicVolume <= 1)
        {
            // Fades in at 1.2 per second, so from 0 full volume comes after about 0.83 seconds.
            // Clearing MusicRoutine at the end lets IsMusicTrackPlaying fall back to the clip
            // check.
            LocalMusicVolume += Time.deltaTime * 1.2f;
            if (LocalMusicVolume >= 1)
            {
                LocalMusicVolume = 1;
                break;
            }
            yield return null;
        }
        MusicRoutine = null;
    }
}
