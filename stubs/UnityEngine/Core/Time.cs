// Stand-in for UnityEngine.Time: a plain stand-in, not Unity's code. Simulated time, advanced by PlayerLoop.RunFrame.
using System;

namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float unscaledTime => (float)UnscaledNow;

        public static int frameCount { get; private set; }

        public static float fixedDeltaTime { get; } = 0.02f;

        public static float timeScale
        {
            get => scale;
            set => scale = Math.Max(0f, value);
        }

        internal static double ScaledNow { get; private set; }

        internal static double UnscaledNow { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * scale;
            UnscaledNow += delta;
            ScaledNow += deltaTime;
        }
    }
}
