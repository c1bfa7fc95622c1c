// Stand-in for UnityEngine.Time (Unity is absent): follows the frames that EngineLoop runs.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_time;
        private static float s_deltaTime;
        private static float s_unscaledTime;
        private static float s_unscaledDeltaTime;
        private static float s_realtime;
        private static float s_fixedTime;
        private static bool s_inFixedStep;
        private static int s_frameCount;
        internal static float s_fixedAccumulator;

        public static float timeScale = 1.0f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;

        public static float time
        {
            get { return s_inFixedStep ? s_fixedTime : s_time; }
        }

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float smoothDeltaTime
        {
            // Gives the last frame's deltaTime as is, while Unity's smoothDeltaTime is smoothed
            // over recent frames.
            get { return s_deltaTime; }
        }

        public static float unscaledTime
        {
            get { return s_unscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            // Moves only by the deltas given to BeginFrame, so it stays fixed within a frame;
            // Unity reads the real clock on each call.
            get { return s_realtime; }
        }

        public static float fixedTime
        {
            get { return s_fixedTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return s_time; }
        }

        public static int frameCount
        {
            get { return s_frameCount; }
        }

        public static bool inFixedTimeStep
        {
            get { return s_inFixedStep; }
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            s_frameCount++;
            s_unscaledDeltaTime = unscaledDelta;
            s_unscaledTime += unscaledDelta;
            s_realtime += unscaledDelta;
            s_deltaTime = unscaledDelta * timeScale;
            s_time += s_deltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_fixedTime += fixedDeltaTime;
            s_inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            s_inFixedStep = false;
        }
    }
}
