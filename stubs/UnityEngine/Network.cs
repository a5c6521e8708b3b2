// Stand-in for Unity's legacy UnityEngine.Network: only this player's own address, which is loopback
// (the only network the game reaches).
using System;
using System.Net;

namespace UnityEngine
{
    public struct NetworkPlayer
    {
        public string ipAddress { get { return IPAddress.Loopback.ToString(); } }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
}
