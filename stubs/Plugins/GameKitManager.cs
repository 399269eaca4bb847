// Stand-in for the GameKit peer-to-peer plug-in: no peers are connected; data sent is recorded and
// reaches nobody, so no data is ever received.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameKitManager
{
    public static readonly List<string> connectedPeers = new List<string>();
    public static string localPlayerId = "G:local";
    /// <summary>Raised with (sender, bytes) when a peer's data arrives.</summary>
    public static event Action<string, byte[]> dataReceived;
    /// <summary>Every (peer, bytes) sent, in order.</summary>
    public static readonly List<KeyValuePair<string, byte[]>> sentData = new List<KeyValuePair<string, byte[]>>();

    public static void SendData(string peer, byte[] data)
    {
        sentData.Add(new KeyValuePair<string, byte[]>(peer, data));
        if (!connectedPeers.Contains(peer)) Debug.Log("GameKit: " + data.Length + " bytes to " + peer + " reached nobody");
    }

    internal static void Reset() { connectedPeers.Clear(); sentData.Clear(); dataReceived = null; }
}
