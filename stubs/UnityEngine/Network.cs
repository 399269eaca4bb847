// Stand-in for Unity's legacy networking (Network, NetworkView, RPCs, MasterServer, Ping): this process
// is the only peer and nothing is sent. RPCs whose mode includes this peer run here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine
{
    public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
    public enum NetworkConnectionError
    {
        NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
        ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1,
        CreateSocketOrThreadFailure = -2, IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5,
        NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
    }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum ConnectionTesterStatus
    {
        Error = -2, Undetermined = -1, PublicIPIsConnectable = 2, PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4,
        LimitedNATPunchthroughPortRestricted = 5, LimitedNATPunchthroughSymmetric = 6, NATpunchthroughFullCone = 7,
        NATpunchthroughAddressRestrictedCone = 8
    }
    public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }

    [AttributeUsage(AttributeTargets.Method)] public class RPC : Attribute { }

    public struct NetworkPlayer
    {
        internal int index;
        internal NetworkPlayer(int index) { this.index = index; }
        public string ipAddress { get { return index == 0 ? Network.playerIPAddress : string.Empty; } }
        public int port { get { return Network.listenPort; } }
        public string guid { get { return index == 0 ? Network.playerGuid : (1000000 + index).ToString(); } }
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
        public override bool Equals(object o) { return o is NetworkPlayer p && p == this; }
        public override int GetHashCode() { return index; }
        public override string ToString() { return index.ToString(); }
    }

    public struct NetworkViewID
    {
        internal int id;
        public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
        public override bool Equals(object o) { return o is NetworkViewID v && v == this; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return "AllocatedID: " + id; }
    }

    public struct NetworkMessageInfo
    {
        public double timestamp;
        public NetworkPlayer sender;
        public NetworkView networkView;
    }

    public class HostData
    {
        public bool useNat;
        public string gameType, gameName, comment, guid;
        public int connectedPlayers, playerLimit, port;
        public string[] ip;
        public bool passwordProtected;
    }

    public static class MasterServer
    {
        public static string ipAddress;
        public static int port;
        /// <summary>
        /// This does nothing here, while Unity's UnregisterHost removes the host's registration
        /// from the master server.
        /// </summary>
        public static void UnregisterHost() { }
    }

    /// <summary>A ping that gets no reply: time stays -1 and it is never done.</summary>
    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public string ip { get; }
        public bool isDone { get { return false; } }
        public int time { get { return -1; } }
    }

    /// <summary>Values written while writing are read back in order while reading.</summary>
    public class BitStream
    {
        private readonly Queue<object> values = new Queue<object>();
        public bool isWriting { get; set; }
        public void Serialize(ref Vector3 value) { if (isWriting) values.Enqueue(value); else value = (Vector3)values.Dequeue(); }
        public void Serialize(ref Quaternion value) { if (isWriting) values.Enqueue(value); else value = (Quaternion)values.Dequeue(); }
    }

    public class NetworkView : Behaviour
    {
        public int group;
        public NetworkViewID viewID;

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            // Buffered modes only run the call here once; nothing is stored for later joiners as
            // Unity does.
            bool reachesHere = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer);
            if (reachesHere) Deliver(name, args);
        }
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player) Deliver(name, args);
        }

        void Deliver(string name, object[] args)
        {
            MethodInfo m = Messages.FindRpc(gameObject, name, typeof(RPC), out MonoBehaviour target);
            if (m != null)
            {
                var call = args.ToList();
                if (m.GetParameters().Length == args.Length + 1)
                    call.Add(new NetworkMessageInfo { timestamp = Network.time, sender = Network.player, networkView = this });
                Messages.Call(target, m, call.ToArray());
                return;
            }
            Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
        }
    }

    public static class Network
    {
        /// <summary>This machine's LAN address as the game sees it (a setting of the stand-in).</summary>
        public static string playerIPAddress = LocalAddress();
        static readonly string defaultIPAddress = playerIPAddress;
        internal static readonly string playerGuid = new System.Random().Next(100000000, 999999999).ToString() + Environment.ProcessId.ToString("D6");
        internal static int listenPort;
        static int nextViewID;

        public static NetworkPeerType peerType { get; private set; }
        public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
        public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
        public static NetworkPlayer player { get { return new NetworkPlayer(0); } }
        /// <summary>
        /// This is always empty here, while Unity lists the currently connected players.
        /// </summary>
        public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
        public static double time { get { return Time.time; } }
        public static int maxConnections;
        public static bool isMessageQueueRunning = true;
        public static float sendRate = 15f;
        public static string natFacilitatorIP, connectionTesterIP;
        public static int natFacilitatorPort, connectionTesterPort;

        static string LocalAddress()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                            if (a.Address.AddressFamily == AddressFamily.InterNetwork) return a.Address.ToString();
            }
            catch (NetworkInformationException) { }
            return "127.0.0.1";
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (peerType != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            peerType = NetworkPeerType.Server;
            Network.listenPort = listenPort;
            maxConnections = connections;
            Scene.Broadcast("OnServerInitialized");
            return NetworkConnectionError.NoError;
        }

        /// <summary>Nobody else is reachable: the attempt starts, then fails. No address fails at once.</summary>
        public static NetworkConnectionError Connect(string ip, int remotePort)
        {
            if (string.IsNullOrEmpty(ip)) return NetworkConnectionError.EmptyConnectTarget;
            Debug.Log("Network: no peer reachable at " + ip + ":" + remotePort);
            // The failure message is sent during this call, while Unity's Connect returns first
            // and sends OnFailedToConnect later.
            Scene.Broadcast("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            return NetworkConnectionError.NoError;
        }
        public static NetworkConnectionError Connect(HostData host) { return Connect(host.ip == null ? string.Empty : string.Join(",", host.ip), host.port); }

        public static void Disconnect() { Disconnect(200); }
        /// <summary>
        /// The timeout is ignored here, while Unity uses it to wait for disconnect notices to reach
        /// other peers.
        /// </summary>
        public static void Disconnect(int timeout)
        {
            if (peerType == NetworkPeerType.Disconnected) return;
            peerType = NetworkPeerType.Disconnected;
            Scene.Broadcast("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        public static NetworkViewID AllocateViewID() { return new NetworkViewID { id = ++nextViewID }; }
        /// <summary>
        /// These always answer no public address and Error, while Unity inspects the machine and
        /// runs a real connection test that first reports Undetermined.
        /// </summary>
        public static bool HavePublicAddress() { return false; }
        public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.Error; }
        public static ConnectionTesterStatus TestConnectionNAT() { return ConnectionTesterStatus.Error; }
        /// <summary>
        /// These four do nothing here, while Unity removes buffered RPCs, destroys a player's
        /// network objects, or stops sending for a group.
        /// </summary>
        public static void RemoveRPCs(NetworkPlayer player) { }
        public static void RemoveRPCsInGroup(int group) { }
        public static void DestroyPlayerObjects(NetworkPlayer player) { }
        public static void SetSendingEnabled(int group, bool enabled) { }

        internal static void Reset() { playerIPAddress = defaultIPAddress; peerType = NetworkPeerType.Disconnected; maxConnections = 0; isMessageQueueRunning = true; nextViewID = 0; }
    }
}
