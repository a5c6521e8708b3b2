// Stand-in for Unity's UnityEngine.SystemInfo: facts about the device, read from this machine; the
// unique device id is made once and kept in the save folder, so it stays the same for that folder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        const string DeviceIdFile = "device-id.txt";

        static string _deviceIdFolder;
        static string _deviceId;

        public static string deviceUniqueIdentifier
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (_deviceId == null || _deviceIdFolder != folder)
                {
                    string path = Path.Combine(folder, DeviceIdFile);
                    string id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                    if (id.Length == 0)
                    {
                        id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(path, id);
                    }
                    _deviceId = id;
                    _deviceIdFolder = folder;
                }
                return _deviceId;
            }
        }

        public static string deviceModel { get { return RuntimeInformation.ProcessArchitecture + " " + Environment.MachineName; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        // Megabytes of memory available to the process.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }
}
