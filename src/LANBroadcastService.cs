/*
 * Runs one of two modes at a time over a UDP socket, driven from Update. A host calls setLocalIP
 * and then StartAnnounceBroadCasting, which sends its address at once and again every
 * announceInterval. A searcher calls StartSearchBroadCasting with two callbacks; Search calls
 * joinServer with the first announced address, or calls startServer once the deadline passes.
 * Every start, and every callback, is preceded by closing the shared socket, so the two modes
 * never overlap.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// Finds LAN games over UDP. A host announces its address every announceInterval seconds; a searcher
/// listens for an announcement and joins it, or after searchTime seconds with none starts a server.
/// </summary>
public class LANBroadcastService : MonoBehaviour
{
    public delegate void delJoinServer(string strIP);
    public delegate void delStartServer();

    private const string Announcement = "LANGAME_SERVER_AT:";
    /// <summary>
    /// Where announcements go; this machine's loopback address reaches searchers on this machine only.
    /// </summary>
    public string broadcastAddress = "255.255.255.255";
    public int broadcastPort = 25139;
    public float announceInterval = 1f;
    public float searchTime = 5f;

    private string _localIP = string.Empty;
    private UdpClient _socket;
    private bool _announcing;
    private bool _searching;
    private float _nextAnnounceTime;
    private float _searchEndTime;
    private delJoinServer _joinServer;
    private delStartServer _startServer;

    public void setLocalIP(string ip)
    {
        _localIP = ip;
    }

    public void StartAnnounceBroadCasting()
    {
        // Closes any earlier socket and clears both modes before this mode begins.
        StopBroadCasting();
        _socket = new UdpClient();
        _socket.EnableBroadcast = true;
        _announcing = true;
        Announce();
    }

    public void StartSearchBroadCasting(delJoinServer joinServer, delStartServer startServer)
    {
        StopBroadCasting();
        _joinServer = joinServer;
        _startServer = startServer;
        _socket = new UdpClient();
        // Lets this socket bind the port even when another socket on this machine already holds
        // it.
        _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _socket.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));
        _searching = true;
        // A search started at time 10 with searchTime 5 gives up at time 15.
        _searchEndTime = Time.time + searchTime;
    }

    public void StopBroadCasting()
    {
        _announcing = false;
        _searching = false;
        if (_socket != null)
        {
            _socket.Close();
            _socket = null;
        }
    }

    void Update()
    {
        if (_announcing && Time.time >= _nextAnnounceTime)
            Announce();
        else if (_searching)
            Search();
    }

    private void Announce()
    {
        byte[] message = Encoding.UTF8.GetBytes(Announcement + _localIP);
        _socket.Send(message, message.Length, broadcastAddress, broadcastPort);
        _nextAnnounceTime = Time.time + announceInterval;
    }

    private void Search()
    {
        // Drains every datagram waiting this frame; those without the prefix are dropped.
        while (_socket.Available > 0)
        {
            IPEndPoint sender = null;
            string message = Encoding.UTF8.GetString(_socket.Receive(ref sender));
            if (message.StartsWith(Announcement))
            {
                string serverIP = message.Substring(Announcement.Length);
                // Stopping comes first so the callback may start a new mode. The socket is now
                // null, which is why the loop must return.
                StopBroadCasting();
                Debug.Log("LAN game found at " + serverIP);
                _joinServer(serverIP);
                return;
            }
        }

        // Checked only after draining, so an announcement that arrives by the deadline still wins.
        if (Time.time >= _searchEndTime)
        {
            StopBroadCasting();
            Debug.Log("No LAN game found, hosting one");
            _startServer();
        }
    }

    void OnDestroy()
    {
        StopBroadCasting();
    }
}
