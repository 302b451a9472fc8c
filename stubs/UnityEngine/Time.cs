// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Time: every frame is 1/60 s of game time (scaled by timeScale); the loop runs as fast as it can unless vsync holds it.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now, unscaledNow;
        internal static float delta, unscaledDelta;

        public static float deltaTime => delta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int captureFramerate { get; set; }

        // Advanced by the engine loop at the start of each frame.
        internal static void Tick()
        {
            frameCount++;
            // Unity uses real elapsed time here when captureFramerate is zero.
            unscaledDelta = 1f / (captureFramerate > 0 ? captureFramerate : 60);
            delta = unscaledDelta * timeScale;
            now += delta;
            unscaledNow += unscaledDelta;
        }
    }
}
