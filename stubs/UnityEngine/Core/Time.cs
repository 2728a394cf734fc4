// Stand-in for UnityEngine.Time: frame timing, advanced by EngineLoop.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static Stopwatch sClock = Stopwatch.StartNew();
        internal static float sDeltaTime;
        internal static float sUnscaledDeltaTime;
        internal static float sTime;
        internal static int sFrameCount;
        internal static bool sInFixedStep;
        private static float sTimeScale = 1f;

        /// <summary>Scaled seconds of this frame (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime
        {
            get { return sInFixedStep ? fixedDeltaTime : sDeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return sUnscaledDeltaTime; }
        }

        /// <summary>Scaled seconds since the start.</summary>
        public static float time
        {
            // Inside a fixed step this still returns the frame's scaled time, unlike Unity, which
            // returns Time.fixedTime when read from FixedUpdate.
            get { return sTime; }
        }

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = value < 0f ? 0f : value; }
        }

        /// <summary>Wall-clock seconds since the engine started (or was reset).</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)sClock.Elapsed.TotalSeconds; }
        }

        public static int frameCount
        {
            get { return sFrameCount; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            sClock = Stopwatch.StartNew();
            sDeltaTime = 0f;
            sUnscaledDeltaTime = 0f;
            sTime = 0f;
            sFrameCount = 0;
            sInFixedStep = false;
            sTimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
