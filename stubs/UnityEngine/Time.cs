// Stand-in for Unity's Time (headless): a simulated clock advanced by EngineHost.RunFrame.
namespace UnityEngine
{
    public sealed class Time
    {
        internal static double s_Time, s_UnscaledTime, s_LevelLoadTime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime, s_TimeScale = 1f;
        internal static int s_FrameCount;

        public static float time { get { return (float)s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float maximumDeltaTime { get { return 0.3333333f; } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = value < 0f ? 0f : value; } }

        // deltaTime is capped at maximumDeltaTime, then scaled; the unscaled clock takes the step as it is.
        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            s_DeltaTime = (dt > maximumDeltaTime ? maximumDeltaTime : dt) * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void ResetAll()
        {
            s_Time = s_UnscaledTime = s_LevelLoadTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
        }
    }
}
