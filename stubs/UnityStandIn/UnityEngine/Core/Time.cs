// Stand-in for UnityEngine (core module): Time, advanced by the stand-in's player loop at 1/60 s a frame.
namespace UnityEngine
{
    public static class Time
    {
        private static float _time, _unscaledTime, _delta, _unscaledDelta, _fixedTime, _levelLoadTime;
        private static bool _inFixed;

        public static float time => _inFixed ? _fixedTime : _time;
        public static double timeAsDouble => time;
        public static float deltaTime => _inFixed ? fixedDeltaTime : _delta;
        public static float unscaledTime => _unscaledTime;
        public static double unscaledTimeAsDouble => _unscaledTime;
        public static float unscaledDeltaTime => _unscaledDelta;
        /// <summary>
        /// Unsmoothed in this stub: it gives the current frame's scaled delta, while Unity averages
        /// the delta over recent frames.
        /// </summary>
        public static float smoothDeltaTime => _delta;
        public static float fixedTime => _fixedTime;
        public static float fixedUnscaledTime => _fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// In this stub it is the same as fixedDeltaTime; in Unity it is the unscaled fixed
        /// interval, which differs from fixedDeltaTime once timeScale is not 1.
        /// </summary>
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)UnityStandIn.Engine.RealSeconds;
        public static double realtimeSinceStartupAsDouble => UnityStandIn.Engine.RealSeconds;
        public static float timeSinceLevelLoad => _time - _levelLoadTime;
        public static bool inFixedTimeStep => _inFixed;
        public static int captureFramerate { get; set; }

        internal static void ResetClock()
        {
            _time = _unscaledTime = _delta = _unscaledDelta = _fixedTime = _levelLoadTime = 0f;
            frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; _inFixed = false;
        }
        internal static void Advance(float frame)
        {
            frameCount++;
            _unscaledDelta = frame;
            _delta = frame * timeScale;
            _unscaledTime += frame;
            _time += _delta;
        }
        internal static void BeginFixed() { _inFixed = true; _fixedTime += fixedDeltaTime; }
        internal static void EndFixed() => _inFixed = false;
        internal static void LevelLoaded() => _levelLoadTime = _time;
    }
}
