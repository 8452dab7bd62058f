// Stand-in for UnityEngine.Time (Unity 6 engine API): advanced by the host's frame step;
// timeScale scales deltaTime and time only.
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        static float s_DeltaTime;
        static float s_TimeScale = 1f;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float realtimeSinceStartup => unscaledTime;

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Inside FixedUpdate this is the fixed step, as in the engine.</summary>
        public static float deltaTime => Engine.InFixedStep ? fixedDeltaTime : s_DeltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame(float realDelta)
        {
            frameCount++;
            unscaledDeltaTime = realDelta;
            unscaledTime += realDelta;
            s_DeltaTime = realDelta * s_TimeScale;
            time += s_DeltaTime;
        }

        /// <summary>A new run's clock; frameCount keeps counting, so no frame number repeats.</summary>
        internal static void ResetClock()
        {
            time = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            s_DeltaTime = 0f;
            s_TimeScale = 1f;
        }
    }
}
