/*
 * Passes each log call to UnityEngine.Debug with the same arguments and level, so the engine's
 * console and log handlers see every message unchanged.
 */
namespace FC
{
    /// <summary>
    /// The game's log: every message goes on to the engine's log, with the same levels and forms.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogError(object message, UnityEngine.Object context)
        {
            // The context object lets the console select that object when the message is clicked.
            UnityEngine.Debug.LogError(message, context);
        }

        public static void LogFormat(string format, params object[] args)
        {
            // The format and arguments go through untouched, and formatting follows string.Format
            // rules.
            UnityEngine.Debug.LogFormat(format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarningFormat(format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogErrorFormat(format, args);
        }
    }
}
