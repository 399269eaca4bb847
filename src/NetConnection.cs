/*
 * Subclasses implement the abstract members. StartSession must set _sessionMode and _isConnected,
 * which the read-only properties expose.
 */
using UnityEngine;

/// <summary>
/// A network session under NetService: this peer's end of it.
/// </summary>
public abstract class NetConnection : MonoBehaviour
{
    public enum SessionMode
    {
        Server,
        Client,
        OnlineAutoMatch,
        OnlineInvite
    }

    protected SessionMode _sessionMode;
    protected bool _isConnected;

    public SessionMode sessionMode
    {
        get { return _sessionMode; }
    }

    public bool isServer
    {
        // Only Server mode counts, so both online modes report false.
        get { return _sessionMode == SessionMode.Server; }
    }

    public bool isConnected
    {
        get { return _isConnected; }
    }

    public abstract string netID { get; }
    public abstract string serverNetID { get; }
    public abstract bool StartSession(SessionMode smode);
    public abstract void CloseSession();
    public abstract void BlockIncomingConnections();
    /// <summary>
    /// Each sender names a function on destObject that receives the data string.
    /// </summary>
    public abstract void BroadcastMessageToEveryone(Component destObject, string functionName, string data, bool reliable);
    public abstract void SendMessageToServer(Component destObject, string functionName, string data, bool reliable);
    public abstract void SendMessageToOthers(Component destObject, string functionName, string data, bool reliable);
}
