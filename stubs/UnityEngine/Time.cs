// Stand-in for the Unity engine's Time: a fixed 1/60 s step per frame, counted by Engine.Step.
// Leaves out timeScale, fixed and smooth delta times; unscaled time is frame time too.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static int frame;
        static readonly Stopwatch watch = Stopwatch.StartNew();

        public static int frameCount => frame;
        public static double timeAsDouble => frame / 60.0;
        public static float time => (float)timeAsDouble;
        public static float deltaTime => Engine.FrameTime;
        public static float unscaledTime => time;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float realtimeSinceStartup => (float)watch.Elapsed.TotalSeconds;
    }
}
