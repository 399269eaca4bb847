/*
 * StartSession chooses the server's id, subscribes to GameKit's dataReceived and marks the session
 * connected. CloseSession, which also runs on destroy, unsubscribes. Incoming bytes go to
 * NetService.RecieveNetSerializeData, and SendData sends raw bytes to one peer.
 */
using UnityEngine;

/// <summary>
/// A session over GameKit's peer-to-peer link: car data goes out to the peers and comes back in
/// through NetService.
/// </summary>
public class NetConnectionGameKit : NetConnection
{
    private string _serverID = string.Empty;

    public override string netID
    {
        get { return GameKitManager.localPlayerId; }
    }

    public override string serverNetID
    {
        get { return _serverID; }
    }

    public override bool StartSession(SessionMode smode)
    {
        _sessionMode = smode;
        // The server, or a player with no peers, is its own server; otherwise the first connected
        // peer is taken as the server.
        _serverID = isServer || GameKitManager.connectedPeers.Count == 0 ? netID : GameKitManager.connectedPeers[0];
        GameKitManager.dataReceived += OnDataReceived;
        _isConnected = true;
        return true;
    }

    public override void CloseSession()
    {
        GameKitManager.dataReceived -= OnDataReceived;
        _isConnected = false;
    }

    void OnDestroy()
    {
        CloseSession();
    }

    public override void BlockIncomingConnections()
    {
    }

    /// <summary>
    /// Sends the first size bytes of data to the peer.
    /// </summary>
    public void SendData(string peerID, byte[] data, int size)
    {
        byte[] message = new byte[size];
        // A size larger than data.Length makes BlockCopy throw ArgumentException.
        System.Buffer.BlockCopy(data, 0, message, 0, size);
        GameKitManager.SendData(peerID, message);
    }

    private void OnDataReceived(string senderID, byte[] data)
    {
        NetService.RecieveNetSerializeData(senderID, data);
    }

    public override void BroadcastMessageToEveryone(Component destObject, string functionName, string data, bool reliable)
    {
        // Delivers only on this device, through SendMessage. The reliable flag is not used, and a
        // missing receiver method raises no error.
        destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
    }

    public override void SendMessageToServer(Component destObject, string functionName, string data, bool reliable)
    {
        // On a client this call does nothing.
        if (isServer) destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
    }

    public override void SendMessageToOthers(Component destObject, string functionName, string data, bool reliable)
    {
    }
}
