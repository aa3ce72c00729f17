// Stands in for UnityEngine.Time: game time that the frame loop advances, so a run repeats exactly.
namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_FixedTime, s_Realtime;
        static float s_DeltaTime, s_UnscaledDeltaTime;
        static float s_FixedDeltaTime = 0.02f;
        static float s_TimeScale = 1f;
        static int s_FrameCount;
        static bool s_InFixedStep;

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);

        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f;
        }

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        /// <summary>
        /// Unlike Unity, which reads the wall clock, this value is only the sum of the frameLength
        /// values passed to BeginFrame, so it does not move between frames.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Realtime;

        public static int frameCount => s_FrameCount;

        internal static double timeAsDouble => s_InFixedStep ? s_FixedTime : s_Time;

        internal static double realtimeAsDouble => s_Realtime;

        internal static void BeginFrame(float frameLength)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = frameLength;
            s_DeltaTime = frameLength * s_TimeScale;
            s_Time += s_DeltaTime;
            s_Realtime += frameLength;
        }

        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime <= s_Time + 1e-9)
            {
                s_FixedTime += s_FixedDeltaTime;
                s_InFixedStep = true;
                return true;
            }
            s_InFixedStep = false;
            return false;
        }

        internal static void EndFixedSteps() => s_InFixedStep = false;

        internal static void Reset()
        {
            s_Time = s_FixedTime = s_Realtime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }
    }
}
