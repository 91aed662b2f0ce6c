// Stand-in for UnityEngine.Time (Unity engine): the simulated clock of EngineLoop frames; nothing
// reads the wall clock. Inside the fixed step, time and deltaTime are the fixed-step values.
namespace UnityEngine
{
    public static class Time
    {
        internal static double frameTime;
        internal static double fixedTimeValue;
        internal static float frameDelta;
        internal static bool inFixedStep;
        private static float timeScaleValue = 1f;

        public static float time => (float)timeAsDouble;

        public static double timeAsDouble => inFixedStep ? fixedTimeValue : frameTime;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => timeScaleValue;
            set => timeScaleValue = value < 0f ? 0f : value;
        }

        public static int frameCount { get; internal set; }

        internal static void ResetClock()
        {
            frameTime = fixedTimeValue = 0;
            frameDelta = 0f;
            inFixedStep = false;
            timeScaleValue = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
