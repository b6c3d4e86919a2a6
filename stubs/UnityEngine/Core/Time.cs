// Stand-in for UnityEngine.Time: simulated clock advanced by EngineLoop by a fixed step per frame.
namespace UnityEngine
{
    /// <summary>
    /// Simulated clock, advanced only by EngineLoop's fixed step.
    /// </summary>
    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_Realtime, s_LevelLoadTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time => s_Time;
        public static float deltaTime => s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float realtimeSinceStartup => s_Realtime;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static int frameCount => s_FrameCount;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }

        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_DeltaTime = step * s_TimeScale;
            s_UnscaledTime += step;
            // Real time follows the step too, not the wall clock as in Unity.
            s_Realtime += step;
            s_Time += s_DeltaTime;
        }

        internal static void ResetClock()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_Realtime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 1f / 60f;
        }
    }
}
