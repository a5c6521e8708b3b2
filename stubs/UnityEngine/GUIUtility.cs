// Stand-in for Unity's UnityEngine.GUIUtility: the system clipboard, kept by the process.
using System;

namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
