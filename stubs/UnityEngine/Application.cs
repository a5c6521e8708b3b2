// Stand-in for Unity's UnityEngine.Application: the player's run-time facts (save folder, platform,
// identity, frame-rate settings), URL opening (logged) and quitting (through the frame loop), and the
// log-message event that Debug raises.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        static string _persistentDataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Raised by Debug for every message, as Unity raises it.
        public static event LogCallback logMessageReceived;

        // The save folder. The host sets it; until then it is a folder under the user's local data,
        // named after the company and product as Unity names it.
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                    _persistentDataPath = Path.Combine(root, companyName, productName);
                }
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.studio.slots";
        public static string bundleIdentifier { get { return identifier; } }
        public static string productName { get; set; } = "Slots";
        public static string companyName { get; set; } = "Studio";

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        // Nothing is opened: the URL is logged so a run shows where the game would have gone.
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            EngineLoop.Quit();
        }

        // A null stack trace is taken here, only when someone listens (none for plain messages).
        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler == null) return;
            handler(condition, stackTrace ?? (type == LogType.Log ? "" : Environment.StackTrace), type);
        }
    }
}
