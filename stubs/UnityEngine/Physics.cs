// Stand-in for Unity's UnityEngine.Physics: the global simulation settings the game sets, held with
// Unity's defaults (nothing is simulated).
using System;

namespace UnityEngine
{
    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static int solverIterationCount { get; set; } = 6;
    }
}
