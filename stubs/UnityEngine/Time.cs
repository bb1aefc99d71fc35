// Stand-in for Unity's Time (headless): a simulated clock advanced by EngineHost.RunFrame.
namespace UnityEngine
{
    public sealed class Time
    {
        internal static double s_Time, s_LevelLoadTime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime;
        internal static int s_FrameCount;

        public static float time { get { return (float)s_Time; } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }
        public static float maximumDeltaTime { get { return 0.3333333f; } }

        // deltaTime is capped at maximumDeltaTime (the time scale stays 1); the unscaled step is taken as it is.
        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_DeltaTime = dt > maximumDeltaTime ? maximumDeltaTime : dt;
            s_Time += s_DeltaTime;
        }

        internal static void ResetAll()
        {
            s_Time = s_LevelLoadTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
        }
    }
}
