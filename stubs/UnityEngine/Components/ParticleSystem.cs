// Stand-in for UnityEngine.ParticleSystem: no particles; Play starts a run that lasts main.duration seconds of stand-in time (or until Stop when looping).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Only duration and loop exist in this MainModule. Like Unity's, it is a struct that
        /// writes through to its system, so changes take effect without assigning it back.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
        }

        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_Running;
        private bool m_Paused;
        private float m_StartTime;
        private float m_PausedElapsed;

        public MainModule main => new MainModule(this);

        private float Elapsed => m_Paused ? m_PausedElapsed : Time.time - m_StartTime;

        public bool isPlaying => m_Running && !m_Paused && gameObject.activeInHierarchy && (m_Loop || Elapsed < m_Duration);
        public bool isPaused => m_Running && m_Paused;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (!ps.gameObject.activeInHierarchy) continue;
                if (ps.m_Paused) ps.m_StartTime = Time.time - ps.m_PausedElapsed;
                else if (!ps.isPlaying) ps.m_StartTime = Time.time;
                ps.m_Running = true;
                ps.m_Paused = false;
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
                if (ps.isPlaying)
                {
                    ps.m_PausedElapsed = ps.Elapsed;
                    ps.m_Paused = true;
                }
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.m_Running = false;
                ps.m_Paused = false;
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
