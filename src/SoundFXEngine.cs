/*
 * Keeps a pool of AudioSource objects created in Awake and hands them to clip descriptions.
 * SoundFXEngineAudioClipData.Play applies a cooldown and an optional delay, then calls
 * SoundFXEngine.Play, which moves an available item into Used and starts a random clip at a random
 * pitch. Each Update recomputes every used item's volume and returns finished or timed-out items
 * to Available. The loop variant keeps its pool item and runs fade coroutines on the engine.
 * SoundFXSelfManagedSource drives its own AudioSource separately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using NaughtyAttributes;
using UnityEngine.Audio;
using UnityEngine.Rendering;

public class SoundFXEngine : SingletonMonoBehaviour<SoundFXEngine>
{
	/// <summary>
	/// Used for calculating distance volume based on audio splashtionality
	/// </summary>
	public Vector3 GetPlayerPosition()
	{
		// The player position is always the origin, so distance depends on the sound's x alone.
		return Vector3.zero;
	}

	public int PoolSize = 100;
	public GameObject Prefab;
	public AudioClip[] TestSounds;
	
	[NonSerialized]
	public List<AudioSourcePoolItemData> Available = new List<AudioSourcePoolItemData>();
	[NonSerialized]
	public List<AudioSourcePoolItemData> Used = new List<AudioSourcePoolItemData>();
	/// <summary>
	/// With the float.MaxValue default the time-up test never passes, so items are recycled only
	/// when playback stops.
	/// </summary>
	public float AutoRecycleAfterTime = float.MaxValue;

	protected override void Awake()
	{
		base.Awake();
		// PoolSize is read only here, so changing it later does not resize the pool. The Prefab
		// needs an AudioSource, or AudioSourceRef stays null.
		for (int i = 0; i < PoolSize; i++)
		{
			//Instantiate
			GameObject go = Instantiate(Prefab, transform);

			//Store audiosource, add to available pool, disable item
			AudioSourcePoolItemData poolItem = new AudioSourcePoolItemData();
			poolItem.AudioSourceRef = go.GetComponent<AudioSource>();
			Available.Add(poolItem);
			go.SetActive(false);
		}
	}

    public void RecycleAllNow()
    {
		// The increment clause i--, i++ leaves i at 0, so each pass handles the front item and
		// removes it until Used is empty.
		for (int i = 0; i < Used.Count; i--, i++)
		{
			Used[i].AudioSourceRef.Stop();
			Used[i].AudioSourceRef.gameObject.SetActive(false);
			Available.Add(Used[i]);
			Used.RemoveAt(i);
		}
    }

	void Update()
	{
		// Check used sounds for ready to be recycled
		for (int i = 0; i < Used.Count; i++)
		{
			Used[i].SetFinalVolume();

			bool timeUp = Time.time - Used[i].TimeSpawned >= AutoRecycleAfterTime;
			if (timeUp || !Used[i].AudioSourceRef.isPlaying)
			{

				// Recycle
				Used[i].AudioSourceRef.gameObject.SetActive(false);
				Available.Add(Used[i]);
				Used.RemoveAt(i);
				// Steps back so the item that shifted into slot i after RemoveAt is not skipped.
				i--;
			}
		}
	}

    public float DistanceToVolumeCalculator(float position, float minDistance, float maxDistance)
	{
		float distance = Mathf.Abs(position - GetPlayerPosition().x);

		// Linear falloff: with min 0, max 10 and a sound at x=4, the result is 1 - 4/10 = 0.6. The
		// result is not clamped here.
		return 1f - ((distance - minDistance) / (maxDistance - minDistance));
	}

	// inactive, not using
	public float DistanceToStereoPanCalculator(float position, float volumeToPlay)
	{
		return 1;
	}

	public AudioSourcePoolItemData Play(SoundFXEngineAudioClipData clipData)
	{
		// Return if there are no clips to play
		if (clipData.Clips == null || clipData.Clips.Length == 0){
			return null;
		}

		// Get pools to assign
		List<AudioSourcePoolItemData> poolAvailableRef = Available, poolUsedRef= Used;

		// Get item out of available pool
		if (poolAvailableRef.Count > 0)
		{
			// Taking the last item means RemoveAt shifts no elements.
			AudioSourcePoolItemData item = poolAvailableRef[poolAvailableRef.Count - 1];
			poolAvailableRef.RemoveAt(poolAvailableRef.Count - 1);

			// Assign to used pool
			poolUsedRef.Add(item);

			// Enable item's gameobject
			item.AudioSourceRef.gameObject.SetActive(true);

			// Assign settings
			item.AudioSourceRef.panStereo = 0;
			// The integer Random.Range excludes its maximum, so every index in Clips can be
			// chosen. The float overload for pitch includes both ends.
			item.AudioSourceRef.clip = clipData.Clips[UnityEngine.Random.Range(0, clipData.Clips.Length)];
			item.AudioSourceRef.pitch = UnityEngine.Random.Range(clipData.MinPitch, clipData.MaxPitch);
			item.ClipRef = clipData;
			item.TimeSpawned = Time.time;

			// Play sound
			item.AudioSourceRef.loop = clipData.Loop;
			item.AudioSourceRef.Play();

			// Return this
			item.FadingVolume = 1;
			item.DesiredVolume = clipData.MaxVolume;
			item.SetFinalVolume();

			return item;
		}
		else
		{
			Debug.LogWarning("no more sound slots available to play sound");
		}

		// When the pool is empty, callers receive null and no sound plays.
		return null;
	}

	public class AudioSourcePoolItemData
	{
		public AudioSource AudioSourceRef;
		public float TimeSpawned;

		public float DesiredVolume, FadingVolume, DistanceVolume;

		public SoundFXEngineAudioClipData ClipRef;

		public void SetFinalVolume()
		{
            if (ClipRef.ClampToMinMaxDistance)
			{
				DistanceVolume = SingletonMonoBehaviour<SoundFXEngine>.Instance.DistanceToVolumeCalculator(ClipRef.SoundPosition.x, ClipRef.MinDistance, ClipRef.MaxDistance);
			}
			else
			{
				DistanceVolume = 1;
			}

			// Multiplies five factors. For example, fade 0.5, distance 0.6, desired 1, setting 0.8
			// and time scale 1 give 0.24. A time scale of 0 silences every pooled sound.
			AudioSourceRef.volume = FadingVolume * DistanceVolume * DesiredVolume * SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume * Time.timeScale;
		}
	}
}

[Serializable]
public class SoundFXEngineAudioClipData
{
	public bool PlayWithinScreenViewOnly;
	public bool ClampToMinMaxDistance;
	
	public float MaxDistance = 10;
	
	public float MinDistance=0;

	[NonSerialized]
	public Vector3 SoundPosition;

	public float MinPitch = 1;
	public float MaxPitch = 1;

	[Range(0f,1f)]
	public float MaxVolume = 1;

	public float MinimumTimeForNextPlay = 0;
	public AudioClip[] Clips;

	/// <summary>
	/// Starts at 0, so the first play passes the cooldown once Time.time reaches
	/// MinimumTimeForNextPlay.
	/// </summary>
	private float LastTimePlayed;

	public bool Loop;
	public float Delay;

	public bool IsValid(){
		return Clips != null;
	}

	public virtual void Play()
	{
		if (Clips == null || Clips.Length == 0)
		{
			return;
		}

		// Cooldown example: with a minimum of 0.5, last played at 2.0 and now at 2.3, the call is
		// ignored. At 2.5 it plays.
		if (Time.time - LastTimePlayed >= MinimumTimeForNextPlay)
		{
			// The timestamp is taken at request time, so a delayed play counts its cooldown from
			// the request, not from when it sounds.
			LastTimePlayed = Time.time;

			// Add slight delay with the play
			if (Delay > 0)
			{
				// This is a plain serializable class, not a MonoBehaviour, so its coroutine has to
				// run on the engine.
				SingletonMonoBehaviour<SoundFXEngine>.Instance.StartCoroutine(DelayPlay());
			}
			else
			{
				SoundFXEngine.Instance.Play(this);
			}
			
		}
	}

	public virtual void Play(Vector3 soundPosition)
	{
        if (Clips == null || Clips.Length == 0)
        {
            return;
        }

        if (Time.time - LastTimePlayed >= MinimumTimeForNextPlay)
        {
            LastTimePlayed = Time.time;
            // The position is stored on the shared data and read by SetFinalVolume every frame. A
            // later call therefore also moves sounds already playing from this data.
            SoundPosition = soundPosition;

            // Add slight delay with the play
            if (Delay > 0)
            {
                SingletonMonoBehaviour<SoundFXEngine>.Instance.StartCoroutine(DelayPlay());
            }
            else
            {
                SoundFXEngine.Instance.Play(this);
            }

        }
    }

	IEnumerator DelayPlay()
	{
		yield return new WaitForSeconds(Delay);
        SoundFXEngine.Instance.Play(this);
	}
}

[Serializable]
public class SoundFXEngineAudioClipLoopData:SoundFXEngineAudioClipData
{
	private SoundFXEngine.AudioSourcePoolItemData PoolItemRef;
	public float FadeInDuration, FadeOutDuration;

	private Coroutine VolumeRoutine;

	public override void Play()
	{
		// Reuses the last stored position.
		Play(SoundPosition);
	}

	public override void Play(Vector3 soundPosition)
	{
		// Restarting during a fade stops the old source. Update then recycles it because it is no
		// longer playing.
		if (VolumeRoutine != null)
		{
			SoundFXEngine.Instance.StopCoroutine(VolumeRoutine);
			VolumeRoutine = null;

			if (PoolItemRef != null)
			{
				PoolItemRef.AudioSourceRef.Stop();
			}
		}

		SoundPosition = soundPosition;

		PoolItemRef = SoundFXEngine.Instance.Play(this);

		if (PoolItemRef != null)
		{
			// Applied at once so the first frame is not heard at full volume before VolumeUp runs.
			PoolItemRef.FadingVolume = 0;
			PoolItemRef.SetFinalVolume();

			VolumeRoutine = SoundFXEngine.Instance.StartCoroutine(VolumeUp());
		}
	}

	public void Stop()
	{
		if (VolumeRoutine != null)
		{
			SoundFXEngine.Instance.StopCoroutine(VolumeRoutine);
			VolumeRoutine = null;
		}

		if (PoolItemRef != null)
		{
			// Does nothing when no item is held, including after a completed fade-out.
			VolumeRoutine = SoundFXEngine.Instance.StartCoroutine(VolumeDown());
		}
	}

	IEnumerator VolumeUp()
	{
		// A FadeInDuration of 2 gives a speed of 0.5 per second. A duration of 0 gives infinity,
		// so the first step jumps straight past 1.
		float speed = 1.0f / FadeInDuration;

		while (PoolItemRef.FadingVolume < 1f)
		{
			PoolItemRef.FadingVolume += Time.deltaTime * speed;
			yield return null;
			}
		// Removes the overshoot left by the last step.
		PoolItemRef.FadingVolume = 1;
	}

	IEnumerator VolumeDown()
	{
		float speed = 1.0f / FadeOutDuration;

		while (PoolItemRef.FadingVolume > 0f)
		{
			PoolItemRef.FadingVolume -= Time.deltaTime * speed;
			yield return null;
			}
		PoolItemRef.FadingVolume = 0;
		// Stopping makes isPlaying false, so the engine's Update returns the item to the pool.
		PoolItemRef.AudioSourceRef.Stop();

		PoolItemRef = null;
	}
}

[RequireComponent(typeof(AudioSource))]
public class SoundFXSelfManagedSource : MonoBehaviour
{
	public AudioSource AudioSource;

	[NonSerialized]
	public bool ApplicationWantsToBePlaying = true;

	[Range(0,1f)]
	public float MaxVolume = 1;

	public float MinDistance=1;
	public float MaxDistance=10;

	private bool IsPlaying;

	/// <summary>
	/// Volume is only ever 1 or 0 here. IsPlaying records whether Play was issued, so Play and Stop
	/// are called only on transitions.
	/// </summary>
	void Update()
	{
		float volume = 1;

		if (!ApplicationWantsToBePlaying)
		{
			volume = 0;
		}

		if (volume<=0)
		{
			if (IsPlaying)
			{
				AudioSource.Stop();
			}

			IsPlaying = false;
		}
		else
		{
			if (!IsPlaying)
			{
				AudioSource.Play();
			}

			IsPlaying = true;
		}

		// Applies the same global sound setting and time scale scaling as pooled sounds.
		AudioSource.volume = volume *MaxVolume * SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume * Time.timeScale;
	}
}
