// Stand-in for UnityEngine.AudioSource: no sound output; it records what was played and plays for clip.length seconds of stand-in (unscaled) time.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float panStereo;

        private bool m_Playing;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedPosition;
        private float m_OneShotEnd = float.NegativeInfinity;

        public AudioClip LastPlayedClip { get; private set; }
        public float LastPlayedVolume { get; private set; }

        /// <summary>
        /// Playback position comes from Time.unscaledTime here, not from an audio clock as in
        /// Unity, so it moves only as the stubbed time moves. Pitch only scales elapsed time: at
        /// pitch 2, 1.5 seconds after Play the position is 3.
        /// </summary>
        private static float Now => Time.unscaledTime;
        private float ClipLength => clip != null ? clip.length : 0f;
        private float Position => m_Paused ? m_PausedPosition : (Now - m_StartTime) * Mathf.Abs(pitch);

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                bool main = m_Playing && !m_Paused && clip != null && (loop || Position < ClipLength);
                return main || Now < m_OneShotEnd;
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing || ClipLength <= 0f) return 0f;
                float p = Position;
                return loop ? p % ClipLength : Mathf.Min(p, ClipLength);
            }
            set
            {
                if (m_Paused) m_PausedPosition = value;
                else m_StartTime = Now - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        private void OnDisable()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Now;
            LastPlayedClip = clip;
            LastPlayedVolume = volume;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            float end = Now + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
            if (end > m_OneShotEnd) m_OneShotEnd = end;
            LastPlayedClip = clip;
            LastPlayedVolume = volume * volumeScale;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotEnd = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedPosition = Position;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartTime = Now - m_PausedPosition / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
        }
    }
}
