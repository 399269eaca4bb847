/*
 * A static hub for networked play, set up by a single scene instance in Awake. Its static methods
 * then start and close sessions, relay connection events, route scripted messages and exchange
 * sync data. Sync components register into a local or remote list by comparing their hash with
 * this peer's. In GameKit mode, each physics step packs the local entities into a packet, and on
 * the server all remote ones too: the tick first, then each entity's hash followed by its payload.
 * Incoming packets are unpacked the same way and handed to the matching remote entity.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetService: MonoBehaviour
{
	public enum ConnectionMode
	{
		TCP         = 0,
		GameKit     = 1,
		OnlineAutoMatch	= 2,
		OnlineInvite = 3,
	}
		// Network connection delegates
	public delegate void NetEventHandlerNoArgs();
	public delegate void NetEventHandlerWithID( string netID);

	/// <summary>
	/// These events are raised only through the static On* handlers below, each of which checks for
	/// subscribers first.
	/// </summary>
	public static event NetEventHandlerNoArgs	eventServerInitialized;
	public static event NetEventHandlerWithID	eventServerPlayerConnected;
	public static event NetEventHandlerWithID	eventServerPlayerDisconnected;
	public static event NetEventHandlerWithID	eventClientConnectedToServer;
	public static event NetEventHandlerNoArgs	eventDisconnectedFromServer;

	// Network connection state
	static NetConnection				_connection;
	static List<NetMonoBehaviour>		_localNetworkEntities;
	static List<NetMonoBehaviour>		_remoteNetworkEntities;
	static NetWriteBitStream			_outputNetStream;
	static NetReadBitStream				_inputNetStream;
	static NetMessageInfo				_inputNetMessageInfo;
	static NetMessageInfo				_outputNetMessageInfo;
	/// <summary>
	/// This counter is incremented every physics step, before any sending, and written as the first
	/// int of each outgoing packet, where receivers use it as the message timestamp.
	/// </summary>
	public static int					_fixedUpdateTick;

	// Network connection accessors
	static ConnectionMode	_connectionMode = ConnectionMode.TCP;
	public static	ConnectionMode	connectionMode	{
        get { return _connectionMode;                   }
    }
	
	/// <summary>
	/// Each accessor falls back to a default (server mode, empty IDs, false, or 0) when no
	/// connection exists.
	/// </summary>
	public static	NetConnection.SessionMode	sessionMode	{
        get { return _connection!=null ? _connection.sessionMode : NetConnection.SessionMode.Server; }
    }
	public static	string	netID	{
        get { return _connection!=null ? _connection.netID : string.Empty; }
    }
	public static	int		netIDHash {
        // This is 0 with no connection, and registration compares against that value before a
        // session starts.
        get { return _connection!=null ? _connection.netID.GetHashCode() : 0; }
    }
	public static	string	serverNetID	{
        get { return _connection!=null ? _connection.serverNetID : string.Empty; }
    }
	public static	bool	isServer	{
        get { return _connection!=null ? _connection.isServer : false; }
    }
	public static	bool	isConnected	{
        get { return _connection!=null ? _connection.isConnected : false; }
    }
	public static	NetConnection	connection { 
        get { return _connection; }
    }

	// Network connection handlers
	public static void OnServerInitialized() 
	{
		if( null != eventServerInitialized)
			eventServerInitialized();
	}
	
	public static void	OnDisconnectedFromServer()
	{
		if( null != eventDisconnectedFromServer)
			eventDisconnectedFromServer();
	}
	
	public static void OnServerPlayerConnected(string netID)
	{
		Debug.Log ("OnServerPlayerConnected");
		if( null != eventServerPlayerConnected)
			eventServerPlayerConnected(netID);
	}
	
	public static void OnServerPlayerDisconnected(string netID)
	{
		if( null != eventServerPlayerDisconnected)
			eventServerPlayerDisconnected(netID);
	}
	
	public static void OnClientConnectedToServer(string netID)
	{
		if( null != eventClientConnectedToServer)
			eventClientConnectedToServer(netID);
	}

    void Awake()
    {
        Debug.Log("NetService is awake");
        // Only the first instance initialises the statics and becomes the object StartSession
        // attaches connections to; later instances leave them untouched.
        if( null == _instance)
        {
            _instance = this;
            // Initialise the static singleton members
            _fixedUpdateTick			= 0;
            _localNetworkEntities       = new List<NetMonoBehaviour>();
            _remoteNetworkEntities		= new List<NetMonoBehaviour>();
            _outputNetStream			= new NetWriteBitStream();
            _inputNetStream				= new NetReadBitStream();
            _inputNetMessageInfo		= new NetMessageInfo();
            _outputNetMessageInfo		= new NetMessageInfo();
        }
    }
    void StartNetworkUpdate()
    {
        Debug.Log("NetService:StartNetworkUpdate");
    }

    void OnDestroy()
    {
        Debug.Log("NetService:StopNetworkUpdate");
    }

    public static bool StartSession(ConnectionMode cmode, NetConnection.SessionMode smode)
    {
        Debug.Log ("Starting Session");
		_connectionMode = cmode;
        
        // Any previous connection component is removed before the one for the chosen mode is
        // added, and every mode other than GameKit uses the Unity networking connection.
        Object.Destroy(_connection);
		if (_connectionMode == ConnectionMode.GameKit)
        {
			_connection = _instance.gameObject.AddComponent(typeof(NetConnectionGameKit)) as NetConnection;
        }
		else
        {
			_connection = _instance.gameObject.AddComponent(typeof(NetConnectionUnityNetwork)) as NetConnection;
        }
			
		// This needs a NetService instance to have run Awake, and it returns the connection's own
		// start result.
		return _connection.StartSession(smode);
    }

    public static void CloseSession()
    {
        if (_connection != null)
        {
            _connection.CloseSession();
            Object.Destroy(_connection);
        }
    }

    // Disallow new connections
    public static void BlockIncomingConnections()
    {
        _connection.BlockIncomingConnections();
    }

    // Singleton interface
    public static void RegisterNetEntity(NetMonoBehaviour netEntity)
    {
        List<NetMonoBehaviour> entityList = _remoteNetworkEntities;
        // Entities whose hash matches this peer's are local: they are sent but never searched when
        // receiving. For example, before a session netIDHash is 0, so an entity counts as local
        // only if its own hash is 0.
        if( netEntity.netIDHash == netIDHash)
		{
			Debug.Log ("RegisterNetEntity as local " + netEntity.netIDHash);
			entityList = _localNetworkEntities;
		}
		else
		{
			Debug.Log ("RegisterNetEntity as remote " + netEntity.netIDHash);
		}
			
        // Registering the same entity again keeps one entry, since OnEnable can run more than
        // once.
        foreach (NetMonoBehaviour n in entityList)
        {
            if (n == netEntity)
            {
                return;
            }
        }
        entityList.Add(netEntity);
    }

    public static void UnregisterNetEntity(NetMonoBehaviour netEntity)
    {
		List<NetMonoBehaviour> entityList = _remoteNetworkEntities;
		// The same test as registration picks the list. List.Remove does nothing for an entity not
		// in it, so the calls from both OnDisable and OnDestroy do no harm.
		if( netEntity.netIDHash == netIDHash)
			entityList = _localNetworkEntities;
		
		if( null != entityList)
			entityList.Remove(netEntity);
    }
    
    public static void BroadcastMessageToEveryone(Component destObject, string functionName, string data, bool reliable)
    {
        // With no live connection, the message is delivered locally through SendMessage, and a
        // missing method on destObject is ignored.
        if (_connection)
        {
            _connection.BroadcastMessageToEveryone(destObject, functionName, data, reliable);
        }
        else
        {
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void SendMessageToServer(Component destObject, string functionName, string data, bool reliable)
    {
        if (_connection)
        {
            _connection.SendMessageToServer(destObject, functionName, data, reliable);
        }
        else
        {
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void SendMessageToOthers(Component destObject, string functionName, string data, bool reliable)
    {
        if (_connection)
        {
            _connection.SendMessageToOthers(destObject, functionName, data, reliable);
        }
        else
        {
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void RecieveNetSerializeData(string senderNetID, byte[] data)
    {
        // The packet layout is an int tick, then repeated pairs of an int hash and an entity
        // payload until the array ends.
        _inputNetStream.Assign(data, 0);
        int timestamp = 0;
        _inputNetStream.Serialize(ref timestamp);
        _inputNetMessageInfo.timestamp = timestamp;
        _inputNetMessageInfo.senderGameKitId = senderNetID;
        
		// consume the stream
        while( !_inputNetStream.isEof)
        {
            // unpack the next entity stream
			int hash = 0;
            _inputNetStream.Serialize(ref hash);

            // find the receiving component
            bool found = false;
            foreach(NetMonoBehaviour netEntity in _remoteNetworkEntities)
            {
                // Only remote entities are searched, and only the first one with the hash reads
                // the payload.
                if (netEntity.netIDHash == hash)
                {
                    // pass off data to component for further unpacking
					netEntity.OnSerializeNetworkData(_inputNetStream, _inputNetMessageInfo);
                    found = true;
                    break;
                }
            }
            // an entity not registered here yet: step over its car state (position and rotation)
            if (!found)
            {
                // The skip treats every payload as a car state of 12 + 16 bytes, so the cursor
                // moves past 28 bytes and stays aligned with the next hash.
                Vector3 pos = Vector3.zero;
                Quaternion rot = Quaternion.identity;
                _inputNetStream.Serialize(ref pos);
                _inputNetStream.Serialize(ref rot);
            }
        }
		// We will have read the net stream to end at this point
    }

    public static void SendNetSerializedData(string recieverNetID)
    {
        // We need to wrap up all the local monobehaviour's serialised data bits
        _outputNetStream.Reset();
        // Reset rewinds the shared stream so each packet starts with the current tick. For
        // example, two local cars give 4 + 2 × (4 + 28) = 68 bytes.
        _outputNetStream.Serialize(ref _fixedUpdateTick);

		int recieverHash = recieverNetID.GetHashCode();
		
        // iterate over the entities and pass off unpack of bits until we're done
        foreach (NetMonoBehaviour netEntity in _localNetworkEntities)
        {
            _outputNetStream.Serialize(ref netEntity.netIDHash);
            netEntity.OnSerializeNetworkData(_outputNetStream, _outputNetMessageInfo);
        }
		// The stream will be empty here if there are not local net entities

		// Do all the remote entities if this is the host machine as it is responsible for forwarding on to the
		// other players
		if( isServer)
		{
			// The server relays the other peers' cars, skipping those whose hash equals the
			// receiver's, so a client is not sent back its own car.
			foreach (NetMonoBehaviour netEntity in _remoteNetworkEntities)
	        {
				// except for the receiver's entries
				if( netEntity.netIDHash != recieverHash)
				{
		            _outputNetStream.Serialize(ref netEntity.netIDHash);
		            netEntity.OnSerializeNetworkData(_outputNetStream, _outputNetMessageInfo);
					
				}
	        }
		}
		NetConnectionGameKit gameKit = _connection as NetConnectionGameKit;
		// Only a GameKit connection transmits, and only the first size bytes of the reused buffer
		// form the packet.
		if (gameKit != null) gameKit.SendData(recieverNetID, _outputNetStream.bytes, _outputNetStream.size);
    }

    void FixedUpdate()
    {
        _fixedUpdateTick++;
        // The tick advances even while disconnected or in other modes, but data flows only in
        // GameKit mode with a connection.
        if (!isConnected || (_connectionMode != ConnectionMode.GameKit))
            return;

        if (isServer)
        {
            // must broadcast to all remote connected clients
            foreach (string peer in GameKitManager.connectedPeers)
            {
                // The server builds and sends a separate packet for each connected peer, because
                // the contents depend on the receiver.
                SendNetSerializedData(peer);
            }
        }
        else
        {
            SendNetSerializedData(serverNetID);
        }
    }

    private static NetService _instance = null;
}
