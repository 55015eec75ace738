// Stand-in for UnityEngine.Time: a fixed step of 0.02 s a frame, scaled by timeScale.
namespace UnityEngine
{
    /// <summary>
    /// Each frame adds exactly STEP, even to realtimeSinceStartup, unlike Unity, which measures
    /// elapsed real time.
    /// </summary>
    public static class Time
    {
        public const float STEP = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = STEP;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = STEP;
            deltaTime = STEP * timeScale;
            time += deltaTime;
            unscaledTime += STEP;
            realtimeSinceStartup += STEP;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
        }
    }
}
