// Stand-in for UnityEngine.Time: real elapsed time, advanced by EngineLoop once per frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad
        {
            get { return time - EngineLoop.LevelLoadTime; }
        }
        public static float realtimeSinceStartup
        {
            get { return (float)EngineLoop.Clock.Elapsed.TotalSeconds; }
        }
        public static float smoothDeltaTime
        {
            // This stub returns the raw deltaTime, unlike Unity, which returns a smoothed average
            // of recent frame times.
            get { return deltaTime; }
        }
    }
}
