// Stand-in for Unity's UnityEngine.Time: every value follows EngineLoop's fixed step of 1/30 s a frame, so runs
// repeat; timeScale scales time and deltaTime, not the unscaled values.
using System;

namespace UnityEngine
{
    public class Time
    {
        internal const double Step = 1.0 / 30.0;

        internal static double _time, _unscaledTime;
        internal static int _frameCount;
        static float _timeScale = 1f;

        public static float time { get { return (float)_time; } }
        public static float deltaTime { get { return (float)Math.Min(Step * _timeScale, maximumDeltaTime); } }
        public static float unscaledTime { get { return (float)_unscaledTime; } }
        public static float unscaledDeltaTime { get { return (float)Step; } }
        public static float realtimeSinceStartup { get { return (float)_unscaledTime; } }
        /// <summary>No level is ever loaded after the first, so this is the game time.</summary>
        public static float timeSinceLevelLoad { get { return (float)_time; } }
        public static int frameCount { get { return _frameCount; } }
        public static float timeScale { get { return _timeScale; } set { _timeScale = Math.Max(0f, value); } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        /// <summary>One frame on: called by EngineLoop.Step before anything of the frame runs.</summary>
        internal static void Advance()
        {
            _frameCount++;
            _unscaledTime += Step;
            _time += deltaTime;
        }

        internal static void Reset()
        {
            _time = _unscaledTime = 0;
            _frameCount = 0;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
        }
    }
}
