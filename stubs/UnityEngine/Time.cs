// Stand-in for the Unity engine's Time: a fixed 1/60 s step per frame, counted by Engine.Step.
// Leaves out timeScale, fixed, smooth and unscaled times.

namespace UnityEngine
{
    public static class Time
    {
        internal static int frame;

        public static int frameCount => frame;
        public static double timeAsDouble => frame / 60.0;
        public static float time => (float)timeAsDouble;
        public static float deltaTime => Engine.FrameTime;
    }
}
