// Stand-in for UnityEngine.Time: the frame loop in Engine.cs sets it each frame from the real time
// since the last frame, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        private static float _deltaTime;

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }

        internal static bool inFixedStep;

        /// <summary>In FixedUpdate this is the fixed step, as in Unity.</summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : _deltaTime;

        internal static void BeginFrame(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            _deltaTime = unscaled * timeScale;
            unscaledTime += unscaled;
            time += _deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            _deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            inFixedStep = false;
        }
    }
}
