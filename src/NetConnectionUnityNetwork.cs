/*
 * Runs multiplayer sessions over Unity's built-in networking, either on a LAN found through
 * LANBroadcastService or online through MMRGameCenterFacilitator and the Unity master server.
 * StartSession chooses the path from the session mode and the facilitator's connection phase. It
 * then hosts a server, searches for one, or starts matchmaking. When a player joins, buffered RPCs
 * record each peer's address and NetworkViewID in _connectedPlayers, and a version handshake fills
 * clientVersions. ReDetermineMinClientVersion keeps MinClientVersion at the lowest version seen
 * and sends it to every peer, which can turn off features for older clients.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NetConnectionUnityNetwork : NetConnection
{
    // Constants
    const int kMaxNumPlayers = 4;

    /// <summary>
    /// The same port is used both to host a server and to connect to a LAN server in
    /// OnServerAvailable.
    /// </summary>
    const int kConnectionPort = 25137;
    
    // Private member variables
    private LANBroadcastService _refLANBroadcastService;
    
    /// <summary>
    /// Lowest client version known in the session; it starts at this client's own version and drops
    /// as older peers report in.
    /// </summary>
    public string minClientVersion = "1.8";
    public string MinClientVersion
    {
        get
        {
            return minClientVersion;
        }
        // Every write also goes to VersionInformation and is sent to a root GameManager object, so
        // this assumes that object exists.
        set
        {
            minClientVersion = value;
            VersionInformation.minClientVersion = minClientVersion;
            GameObject.Find("/GameManager").SendMessage("SetMinClientVersion", minClientVersion);
        }
    }
    public MMRGameCenterFacilitator _refMMRGameCenterFacilitator;
    /// <summary>
    /// One entry per player guid that reported a version or was assumed to have one; Awake seeds it
    /// with this player's own entry.
    /// </summary>
    public List<ClientVersion> clientVersions;
    /// <summary>
    /// Holds the LAN address in local play or the facilitator's WanNetID online; this is the key
    /// other peers use in their registries.
    /// </summary>
    private string _localIP;
    private string _serverIP;
    /// <summary>
    /// Unassigned until OnServerInitialized (server) or OnClientRecieveServerInfo (client)
    /// allocates it, and both only allocate while it is still unassigned.
    /// </summary>
    private NetworkViewID _localNVID;
    

    public override string netID
    {
        get
        {
            return _localIP;
        }
    }

    public override string serverNetID
    {
        get
        {
            return _serverIP;
        }
    }

    /// <summary>
    /// Registry of peers keyed by ip string, filled by the AddConnectedNetworkViewIDIfUnique RPC
    /// and cleared on disconnect.
    /// </summary>
    private List<ConnectedNetPlayer> _connectedPlayers;
    
    private bool _debug = false;

    public struct ClientVersion
    {
        public string version;
        public string guid;
        public ClientVersion(string newVersion, string newGuid)
        {
            version = newVersion;
            guid = newGuid;
        }
    }

    /// <summary>
    /// Links a peer's address key to its allocated NetworkViewID and its NetworkPlayer, whose guid
    /// is used for removal.
    /// </summary>
    internal struct ConnectedNetPlayer
    {
        internal string ip;
        internal NetworkViewID nvid;
        internal NetworkPlayer networkplayer;
    };

    // Initialization
    void Awake()
    {
        // The own-version entry is added up front so ReDetermineMinClientVersion always has at
        // least this player to compare.
        _connectedPlayers = new List<ConnectedNetPlayer>();
        _refMMRGameCenterFacilitator = gameObject.GetComponentInChildren<MMRGameCenterFacilitator>();
        clientVersions = new List<ClientVersion>()
        {
            new ClientVersion("1.8", Network.player.guid),
        };
    } // Awake    

    /// <summary>
    /// Linear search by ip; when nothing matches it returns a default-constructed NetworkViewID
    /// instead of null, so callers must check for that value.
    /// </summary>
    public NetworkViewID GetConnectedNetworkViewID(string ip)
    {
        if (_debug)
        {
            Debug.Log("GetConnectedNetworkViewID - Connected players at length:  " + _connectedPlayers.Capacity);
        }
        foreach (ConnectedNetPlayer cnp in _connectedPlayers)
        {
            Debug.Log("Comparing " + ip + " to " + cnp.ip);
            if (cnp.ip == ip)
            {
                return cnp.nvid;
            }
        }
        if (_debug)
        {
            Debug.Log("GetConnectedNetworkViewID - WARNING: player not found, returning empty NetworkViewID");
        }
        return new NetworkViewID();
    } // GetConnectedNetworkViewID

    /// <summary>
    /// Keeps at most one entry per ip. A known ip with the same nvid is ignored. A known ip with a
    /// new nvid, as after a peer reallocates its view id, replaces the old entry.
    /// </summary>
    [RPC]
    public void AddConnectedNetworkViewIDIfUnique(string ip, NetworkViewID nvid, NetworkPlayer nplayer)
    {
        if (_debug)
        {
            Debug.Log("AddConnectedNetworkViewIDIfUnique(" + ip + ", " + nvid + ")");
        }
        foreach (ConnectedNetPlayer cnp in _connectedPlayers)
        {
            if (cnp.ip == ip)
            {
                if (_debug)
                {
                    Debug.Log("AddConenctedNetworkViewIDIfUnique looking for conencted player, comparing " + cnp.ip + " with" + cnp.nvid  + " to new posssible new player " + ip + " with " + nvid);
                }
                if (cnp.nvid != nvid)
                {
                    if (_debug)
                    {
                        Debug.Log("player with " + ip + " already exists, with a different nvid," + cnp.nvid + ", remove it and add the player again.");
                    }
                    // The list is changed during foreach, so the loop must break at once before
                    // the enumerator advances.
                    _connectedPlayers.Remove(cnp);
                    break;
                }
                else
                {
                    return;     
                }
            }
        }  

        // All three struct fields are assigned before use, which the compiler requires for a local
        // struct that is not constructed.
        ConnectedNetPlayer newCnp;
        newCnp.ip = ip;
        newCnp.nvid = nvid;
        newCnp.networkplayer = nplayer;

        if (_debug)
        {
            Debug.Log("Adding new connected player with ip:" + newCnp.ip + " nvid: " + newCnp.nvid + " and player " + newCnp.networkplayer );
        }
        _connectedPlayers.Add(newCnp);
    } // AddConnectedNetworkViewIDIfUnique
    
    /// <summary>
    /// Matches by player guid. It drops the guid's version entry and recomputes the minimum, then
    /// removes the peer's registry entry and its buffered RPCs.
    /// </summary>
    [RPC]
    public void RemoveConnectedNetworkViewIDIfUnique(string guid)
    {
		foreach (var clientVersion in clientVersions)
		{
			if (_debug)
			{
				Debug.Log("Comparing " + clientVersion.guid + " to " + guid);
			}
			if (clientVersion.guid == guid)
			{
				// Removing inside foreach is only allowed because the break follows immediately.
				clientVersions.Remove(clientVersion);
				break;
			}
		}
		// Recomputing after the removal lets the minimum rise again, e.g. back to 1.8 when the
		// only 1.5 client leaves.
		ReDetermineMinClientVersion();
        if (_debug)
        {
            Debug.Log("RemoveConnectedNetworkViewIDIfUnique(" + guid +")");
        }

        foreach (ConnectedNetPlayer cnp in _connectedPlayers)
        {
            if (cnp.networkplayer.guid == guid)
            {
                if (_debug)
                {
                    Debug.Log("Player " + guid + " found and removed");
                }
                // Clears the buffered RPCs this player sent, so clients joining later do not
                // replay its registration.
                Network.RemoveRPCs(cnp.networkplayer);
                _connectedPlayers.Remove(cnp);
                break;
            }
        }
    } // RemoveConnectedNetworkViewIDIfUnique

    /// <summary>
    /// Points the master server, NAT facilitator and connection tester at one host, each on its own
    /// port.
    /// </summary>
    private void ConfigMasterServer(string serverAddress, int masterPort, int facilitatorPort, int connTesterPort)
    {
        // Configure master server for online play
        MasterServer.ipAddress = serverAddress;
        MasterServer.port = masterPort;
        Network.natFacilitatorIP = serverAddress;
        Network.natFacilitatorPort = facilitatorPort;

        // Configure NAT (?)
        Network.connectionTesterIP = serverAddress;
        Network.connectionTesterPort = connTesterPort;
    }

    /// <summary>
    /// Returns false when no session can be started. For online modes, true only means matchmaking
    /// was requested; the connection completes later through the facilitator.
    /// </summary>
    public override bool StartSession(NetConnection.SessionMode smode) 
    {
        _sessionMode = smode;
        // Create broadcast service and enable
        _refLANBroadcastService = gameObject.GetComponent<LANBroadcastService>();
        _refLANBroadcastService.enabled = true;
        if (_debug)
        {
            Debug.Log("Accessing Facilitator");
        }
        // Looked up again in case the lookup in Awake found no facilitator among the children.
        if (_refMMRGameCenterFacilitator == null)
        {
            if (_debug)
            {
                Debug.Log("Facilitator reference not assigned, reassigning");
            }
            _refMMRGameCenterFacilitator = gameObject.GetComponentInChildren<MMRGameCenterFacilitator>();
        }

        // online match or not
        bool isOnlineMode = ((_sessionMode == NetConnection.SessionMode.OnlineAutoMatch) || (_sessionMode == NetConnection.SessionMode.OnlineInvite));
      

        // Do we use unity or _MMR
        bool gameLoadAsUnity = (_refMMRGameCenterFacilitator.ConnectionPhase == MMRGameCenterFacilitator.connectionPhases.unity);
        
        // Start the lan broadcast services
        // Only if not connection with online facilitator
        _refLANBroadcastService.StopBroadCasting();

        if (_debug)
        {
            Debug.Log("Session mode is : " + smode);
        }
        if (isOnlineMode)
        {
            // A WanIP of "-1" is treated as having no online connectivity, so the user sees an
            // error and the session does not start.
            if (_refMMRGameCenterFacilitator.WanIP == "-1")
            {
                ShowErrorMessage("Connection currently unavailable.");
                return false;
            }
            // for online play
            if (_refMMRGameCenterFacilitator.StartState == MMRGameCenterFacilitator.mpStartStates.na)
            {
                if (_debug)
                {
                    Debug.Log("Connecting through online facilitation, Starting Online facilitation");
                }
                // Check for a non-disconnected state or at most one player in GC
                if ((_refMMRGameCenterFacilitator.ConnectionPhase != MMRGameCenterFacilitator.connectionPhases.disconnected)
                    || _refMMRGameCenterFacilitator.GetAllConnectedPlayerIds().Length <= 1)
                {
                    if (_debug)
                    {
                        Debug.Log("Resetting old GameCenter Connection");
                    }
                    // Reset Game Center 
                    _refMMRGameCenterFacilitator.ConnectionPhase = MMRGameCenterFacilitator.connectionPhases.disconnected;
                    
                    CloseSession();
                }
                if (smode == SessionMode.OnlineAutoMatch)
                {
                    if (_debug)
                    {
                        Debug.Log("GC Automatching");
                    }
                    // Asks for a match of at least 2 and at most kMaxNumPlayers players.
                    _refMMRGameCenterFacilitator.FindRandomMatch(2, kMaxNumPlayers);
                }
                else
                {
                    if (_debug)
                    {
                        Debug.Log("GC Inviting");
                    }
                    _refMMRGameCenterFacilitator.FindMatchWithInviter(2, kMaxNumPlayers);
                    
                }
               
            }
            
            // Also returns true when StartState is not na, and in that case nothing is started
            // here.
            return true;
        }
        // For lan and Unity online play
        else 
        {
            // LAN and Unity online play share this branch; the 'unity' facilitator phase selects
            // the remote master server, otherwise a loopback one is used.
            if (gameLoadAsUnity)
			{
				if (_debug)
				{
					Debug.Log("Setting server ip to online");
				}
                ConfigMasterServer("203.0.113.10", 23466, 50005, 10737); // test server
            }
            else
            {
				if (_debug)
				{
					Debug.Log("Setting server ip to local");
				}
				ConfigMasterServer("127.0.0.1", 23466, 50005, 10737); // localserver
            }

            // Connect to match
			if (_debug)
			{
				Debug.Log("Connecting match");
			}
            // Without LAN reachability only the Unity path may go on; e.g. a device on mobile data
            // in LAN mode fails here.
            if (!IsLocalWifiAvailable()
                && !gameLoadAsUnity)
            {
                if (_debug)
                {
                    Debug.Log("ERROR: playing locally and Wifi unavailable or online with the wrong connection phase.");
                }
                return false;                
            }

            if (smode == SessionMode.Server)
			{		
				// The third argument enables NAT punchthrough, used only for the Unity online
				// path.
				NetworkConnectionError netError = Network.InitializeServer(kMaxNumPlayers, kConnectionPort, gameLoadAsUnity);
				if (_debug)
				{
					Debug.Log("Initialised the server ");
				}
                // Raised after initialization, so the doubled limit replaces the one given to
                // InitializeServer.
                Network.maxConnections = kMaxNumPlayers*2;

                if (netError == NetworkConnectionError.NoError)
				{
                    // Establish the server as a connection
					if (!gameLoadAsUnity)
					{
						// A LAN host announces its own address; an online host uses the
						// facilitator's WanNetID.
						_localIP = Network.player.ipAddress;
						if (_debug)
						{
							Debug.Log("local ip for server = " + _localIP);
						}

						_refLANBroadcastService.setLocalIP(_localIP);
						// Announce this game to others
						_refLANBroadcastService.StartAnnounceBroadCasting();
					}
					else
					{
						_localIP = _refMMRGameCenterFacilitator.WanNetID;
						if (_debug)
						{
							Debug.Log("wan ip for server is = " + _refMMRGameCenterFacilitator.WanIP);
						}
					}
					// The host is its own server, so both addresses match.
					_serverIP = _localIP;

					NetService.OnServerInitialized();
					
					if (_debug)
					{
						Debug.Log("server ip = " + _serverIP);
					}
					return true;
				}
				else
				{
					return false;
				}
            }
            else
            {
                // We want the local IP and Network ID of this net connection
                // get Ip and Network
                if (!gameLoadAsUnity)
				{
					// A LAN client searches for servers. The search later calls OnServerAvailable
					// to join a host, or OnClientDecidedToStartServer to become one.
					_localIP = Network.player.ipAddress;
                
					_refLANBroadcastService.setLocalIP(_localIP);
                    
					// Find available servers
					_refLANBroadcastService.StartSearchBroadCasting(this.OnServerAvailable, this.OnClientDecidedToStartServer);
                    
				}
				else
				{
					// Get wan ip pushed to us from facilitator
					_localIP = _refMMRGameCenterFacilitator.WanNetID;
				}
				if (_debug)
				{
					Debug.Log("local ip for client = " + _localIP);
				}
                
                
                
				// Returns true before any server has been found; joining completes in the
				// callbacks.
				return true; 
            }
        }
    }

    /// <summary>
    /// Assumes a root MenuLogic object with a ShowMPError receiver.
    /// </summary>
    void ShowErrorMessage(string error)
    {
        GameObject.Find("/MenuLogic").SendMessage("ShowMPError", error);
    }

    /// <summary>
    /// Tears down in order: this player's version and registry entries, broadcasting, the Unity
    /// connection, then the facilitator.
    /// </summary>
    public override void CloseSession()
    {
        // Only a LAN session needs the local network; an online one is closed on any connection.
        if (!IsLocalWifiAvailable() && _sessionMode != NetConnection.SessionMode.OnlineAutoMatch && _sessionMode != NetConnection.SessionMode.OnlineInvite
            && _refMMRGameCenterFacilitator.ConnectionPhase != MMRGameCenterFacilitator.connectionPhases.unity)
        {
            return;
        }
        
        // Runs before Network.Disconnect, so a server still sends its recomputed minimum version
        // to peers.
        RemoveConnectedNetworkViewIDIfUnique(Network.player.guid);
        _refLANBroadcastService.StopBroadCasting();
        Network.Disconnect();
        
        _refMMRGameCenterFacilitator.ResetGCFacilitator();
    } // CloseSession

    public override void BlockIncomingConnections()
    {
        // Only want to stop broadcasting local announcements,
        //  not search cast
        _refLANBroadcastService.StopBroadCasting();
        // Disable now to block/stop search casting
        _refLANBroadcastService.enabled = false;
        // Also disallow incoming connections in Unity Networking
        Network.maxConnections = -1;
    } // BlockIncomingConnections

    /// <summary>
    /// True only for local-area reachability, such as Wi-Fi or cable; carrier data counts as
    /// unavailable.
    /// </summary>
    public static bool IsLocalWifiAvailable()
    {
        bool isAvailable = (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
        return isAvailable;
    }
    
    #region Callbacks:
    /// <summary>
    /// Search callback: it keeps the found address as the server, stops broadcasting so no second
    /// server is found, and joins on kConnectionPort.
    /// </summary>
    public void OnServerAvailable(string serverIP)
    {
        Debug.Log("OnServerAvailable. server IP = " + serverIP);
        _serverIP = serverIP;
        
        // stop lan broadcast
        _refLANBroadcastService.StopBroadCasting();
        
        // Connect to server
        Network.Connect(_serverIP, kConnectionPort); // connecting through lan
    }
    
    /// <summary>
    /// Search callback for when this client should host. It switches mode to Server and starts a
    /// LAN server without NAT, then announces itself. If InitializeServer fails, nothing more is
    /// done.
    /// </summary>
    public void OnClientDecidedToStartServer()
    {
        Debug.Log("OnClientDecidedToStartServer");
        
        _serverIP = _localIP; // we are the server
        
        Debug.Log("our server ip = " + _serverIP);
        
        _sessionMode = NetConnection.SessionMode.Server; // switch mode
        
		NetworkConnectionError netError = Network.InitializeServer(kMaxNumPlayers, kConnectionPort, false);
		if (netError != NetworkConnectionError.NoError)
		{
			return;
		}

		_refLANBroadcastService.StopBroadCasting();
		_refLANBroadcastService.setLocalIP(_localIP);
		_refLANBroadcastService.StartAnnounceBroadCasting();
		
		NetService.OnServerInitialized();
		
    }
    
    /// <summary>
    /// Unity calls this on the host. Because the id is only allocated while unassigned, a restarted
    /// server keeps the NetworkViewID it already has.
    /// </summary>
    private void OnServerInitialized()
    {
        if (_debug)
        {
            Debug.Log("OnServerInitialized");
        }
        
        // Allocate Network View everytime the server is restarted
        if (_localNVID == NetworkViewID.unassigned)
        {
            _localNVID = Network.AllocateViewID(); 
        }
        if (_debug)
        {
            Debug.Log("Allocate NetworkViewID = " + _localNVID);
        }
    }

    /// <summary>
    /// Runs on the server for each new player. It asks the player's version and starts a 3-second
    /// reply check, then tells the menu. It sends the server address to the other peers and
    /// registers the server's own entry again.
    /// </summary>
    private void OnPlayerConnected(NetworkPlayer nplayer)
    {
        if (_debug)
        {
            Debug.Log("NetConnectionUnityNetwork - Server asking for client version");
        }
        GetComponent<NetworkView>().RPC("VerifyClientVersionCompatibility", nplayer, VersionInformation.currentLiveVersion);
        StartCoroutine("CheckVersionReceipt", nplayer.guid);
		GameObject mpMenu = GameObject.Find("/MultiplayerMenu");
		if (mpMenu != null)
		{
			mpMenu.SendMessage("OnNetServerPlayerConnected", string.Empty);
		}
		if(_debug)
		{
			Debug.Log("OnPlayerConnected(" + nplayer.ipAddress + ")");
		}

        // OthersBuffered stores the call, so clients that join later also receive the server
        // address.
        SendMessageToOthers(this, "OnClientRecieveServerInfo", _serverIP, true);       
        
        if ( isOnline() )
        {
            // Sent again on every connection; peers that already hold this ip and nvid ignore it
            // in AddConnectedNetworkViewIDIfUnique.
            GetComponent<NetworkView>().RPC("AddConnectedNetworkViewIDIfUnique", RPCMode.AllBuffered, _refMMRGameCenterFacilitator.WanNetID, _localNVID, Network.player);
        }
        else
        {
            GetComponent<NetworkView>().RPC("AddConnectedNetworkViewIDIfUnique", RPCMode.AllBuffered, _localIP, _localNVID, Network.player);
        }
    }
	/// <summary>
	/// After 3 seconds, a guid with no clientVersions entry that appears in _connectedPlayers is
	/// taken to be 1.5. E.g. a client that never answered gets a 1.5 entry, then the recomputation
	/// pushes 1.5 to all peers.
	/// </summary>
	private IEnumerator CheckVersionReceipt(string guid)
	{
        yield return new WaitForSeconds(3.0f);
	    bool versionCheckRecieved = false;
        foreach (var clientVersion in clientVersions)
	    {
	        if (clientVersion.guid == guid)
	        {
                versionCheckRecieved = true;
	        }
	    }
		if (!versionCheckRecieved)
		{
            bool pingable = false;
            foreach (ConnectedNetPlayer cp in _connectedPlayers)
            {
                if (cp.networkplayer.guid == guid)
                {
                    pingable = true;
                }
            }
		    // A guid missing from the registry, such as one that already left, gets no assumed
		    // entry.
		    if (pingable)
		    {
		        clientVersions.Add(new ClientVersion("1.5", guid));
		    }
			if (_debug)
			{
				Debug.Log("NetConnectionUnityNetwork - Client has not replied, version may be < 1.6");
			}
		}
		// Recomputes the minimum whether or not an entry was added.
		ReDetermineMinClientVersion();
	}

	// New Server request from Client asking what version they are
	[RPC]
	public void VerifyClientVersionCompatibility(string serverVersion)
	{
		// Stored so CheckServerOver15 can see that the server did ask.
		VersionInformation.serverVersion = serverVersion;
		if (_debug)
		{
			Debug.Log("NetConnectionUnityNetwork - Client asked for version by Server with version " + serverVersion + " replying with 1.8");
		}
		// Replies with this client's version and guid, so the server files the entry under this
		// player.
		GetComponent<NetworkView>().RPC("OnVerifyCompatibility", RPCMode.Server, "1.8", Network.player.guid);
	}
	// New Client response to server that they are version and send guid to make sure correct people are fascilitated
	[RPC]
	public void OnVerifyCompatibility(string version, string guid)
	{
		if (_debug)
		{
			Debug.Log("NetConnectionUnityNetwork - Server recieved reply to VerifyClientVersionCompatibility from client " + version + " " + guid);
		}
		double reportedVersion;
		// An unparsable reply adds no entry, so CheckVersionReceipt later treats the client as
		// silent.
		if (!Double.TryParse(version, out reportedVersion))
		{
			return;
		}
		clientVersions.Add(new ClientVersion(version, guid));
	    // Compared numerically, e.g. "1.6" parses to 1.6, which is below 1.8. The minimum is then
	    // lowered and sent to all peers with the reporting guid.
	    if (reportedVersion < Double.Parse(MinClientVersion))
	    {
	        MinClientVersion = version;
	        GetComponent<NetworkView>().RPC("RestrictFeaturesToVersion", RPCMode.All, version, guid);
	    }
	}
	[RPC]
	public void RestrictFeaturesToVersion(string newMinClientVersion, string guid)
	{
		if (_debug)
		{
			Debug.Log("NetConnectionUnityNetwork - Server  " + newMinClientVersion);
		}
		double parsedMinClientVersion;
		if (!Double.TryParse(newMinClientVersion, out parsedMinClientVersion))
		{
			return;
		}
		MinClientVersion = newMinClientVersion;
        // Only a minimum of exactly 1.5 makes MenuLogic switch away from the super car; other
        // values only update the minimum.
        if (parsedMinClientVersion == 1.5)
        {
            GameObject.Find("/MenuLogic").SendMessage("switchFromSuperCar");
        }
	}
	/// <summary>
	/// Resets the minimum to 1.8, then keeps the lowest entry. E.g. entries 1.8, 1.6 and 1.5 end at
	/// 1.5, with cv set to the 1.5 entry. With no lower entry, cv stays this player's own.
	/// </summary>
	private void ReDetermineMinClientVersion()
	{
		MinClientVersion = "1.8";
		ClientVersion cv = new ClientVersion("1.8", Network.player.guid);
		foreach (ClientVersion clientVersion in clientVersions)
		{
		    if (Double.Parse(clientVersion.version) < Double.Parse(MinClientVersion))
		    {
		        MinClientVersion = clientVersion.version;
                cv = clientVersion;
		    }
		}
        
		// Only the server sends the result; RPCMode.All also runs RestrictFeaturesToVersion on the
		// server itself.
		if (Network.isServer)
		{
            GetComponent<NetworkView>().RPC("RestrictFeaturesToVersion", RPCMode.All, cv.version, cv.guid);
	    }
	}
	
	
    [RPC]
    public void OnClientRecieveServerInfo(string serverIP)
    {
		if (_debug)
		{
			Debug.Log ("NetService:RecieveServerInfo: " + serverIP + " connected?: " + _isConnected);
		}
		// The guard makes repeated buffered deliveries of the server info harmless: allocation and
		// registration happen only once per connection.
		bool networkViewIDUnassigned = _localNVID == NetworkViewID.unassigned;
        if (
            	!_isConnected 
			&&	networkViewIDUnassigned
            )
        {
            _serverIP = serverIP;
            _isConnected = true;

			if (_debug)
			{		
				Debug.Log("Before Allocating NetworkViewID = " + _localNVID);
			}

            // allocate net view and send the id with our ip to everyone
            _localNVID = Network.AllocateViewID();
			if (_debug)
			{
				Debug.Log("After NetworkViewID = " + _localNVID);
			}
			if (isOnline())
			{ 
                GetComponent<NetworkView>().RPC("AddConnectedNetworkViewIDIfUnique", RPCMode.AllBuffered, _refMMRGameCenterFacilitator.WanNetID, _localNVID, Network.player);
			}
			else
			{
                GetComponent<NetworkView>().RPC("AddConnectedNetworkViewIDIfUnique", RPCMode.AllBuffered, _localIP, _localNVID, Network.player);
			}


			// Acknowledges with _localIP, which online holds the WanNetID, so the server can
			// report the player.
			SendMessageToServer (this, "OnServerAckClientRecieveServerInfo", _localIP, true);
            NetService.OnClientConnectedToServer(string.Empty);
        }
	}

	/// <summary>
	/// Every phase except disconnected, including unity, counts as online.
	/// </summary>
	bool isOnline()
	{
		return (_refMMRGameCenterFacilitator.ConnectionPhase != MMRGameCenterFacilitator.connectionPhases.disconnected);
	}

    /// <summary>
    /// Runs on the server. It tells NetService about each registry entry with the leaving guid,
    /// then removes that guid on all peers, or only locally once networking is down.
    /// </summary>
    private void OnPlayerDisconnected(NetworkPlayer player)
    {
        if (_debug)
        {
            Debug.Log("OnPlayerDisconnected(" + player + ")");
        }
        for (int indexer = 0; indexer < _connectedPlayers.Count; indexer++)
        {
            if (_debug)
            {
                Debug.Log("comparing gui id: " + _connectedPlayers[indexer].networkplayer.guid + " to: " + player.guid );
            }
            if (_connectedPlayers[indexer].networkplayer.guid == player.guid)
            {
                // Inform MenuLogic of connected net player disconnecting
                if (_debug)
                {
                    Debug.Log("player disconnected with ip: " + _connectedPlayers[indexer].ip);
                }
                NetService.OnServerPlayerDisconnected(_connectedPlayers[indexer].ip);

            }
        }

        // Remove network networkView from our players list
        if (Network.peerType != NetworkPeerType.Disconnected)
        {
            // have server remove the network id of client
            if (_debug)
            {
                Debug.Log("OnPlayerDisconnected(" + player +")- RPC remove networkID");
            }
            // AllBuffered means later joiners replay this removal after the earlier buffered
            // registration, so they do not keep the peer.
            GetComponent<NetworkView>().RPC("RemoveConnectedNetworkViewIDIfUnique", RPCMode.AllBuffered, player.guid);
        }
        else
        {
            // just remove it
            RemoveConnectedNetworkViewIDIfUnique(player.guid);
        }
    }

    /// <summary>
    /// Server side of the client's acknowledgement; it marks the session connected and reports the
    /// client's address.
    /// </summary>
    [RPC]
    private void OnServerAckClientRecieveServerInfo(string clientIP)
    {
        // notify MenuLogic of any new connected player
        if  (_debug)
        {
            Debug.Log("OnServerAckClientRecieveServerInfo: " + clientIP);
        }
        _isConnected = true;
        NetService.OnServerPlayerConnected(clientIP);
    }

    private void OnConnectedToServer()
    {
		if (_debug)
		{
			Debug.Log("OnConnectedToServer");
		}
		// Started by name so the server's version query has 3 seconds to arrive.
		StartCoroutine("CheckServerOver15");
    }
	/// <summary>
	/// If serverVersion is still empty after 3 seconds, the server is taken to be an older one and
	/// this client's minimum drops to 1.5.
	/// </summary>
	private IEnumerator CheckServerOver15()
	{
		yield return new WaitForSeconds(3.0f);
		if (VersionInformation.serverVersion == string.Empty)
		{
            MinClientVersion = "1.5";
		}	
	}

    private void OnDisconnectedFromServer()
    {
		if (_debug)
		{
			Debug.Log("OnDisconnectedFromServer");
		}

        _isConnected = false;
        _serverIP = string.Empty;

        // Any exception from RemoveRPCs is swallowed, so the remaining cleanup always runs.
        try
        {
            Network.RemoveRPCs(Network.player);
        }
        catch
        {
            if (_debug)
            {
                Debug.Log("OnDisconnectedFromServer - Issue removing player, proceding anyway");
            }
        }
        // Clears the registry so a later session starts with no stale entries.
        _connectedPlayers.Clear();

        // resume broad casting for lan, otherwise connection failed already in /MMR/MenuLogic/OnOnlineOkPressed
        // for online power play we also want to reset the rev match gui incase it had connected yet
        _refLANBroadcastService.StopBroadCasting();
        NetService.OnDisconnectedFromServer();
        _refMMRGameCenterFacilitator.ResetGCFacilitator();
    }
    #endregion


    #region Send and broadcast:
    /// <summary>
    /// With a NetworkView and an active connection, the call goes to all peers, this one included,
    /// and is buffered. Otherwise it is delivered locally, so offline games still reach the
    /// receiver.
    /// </summary>
    public override void BroadcastMessageToEveryone(Component destObject, string functionName, string data, bool reliable)
    {
        if (destObject.GetComponent<NetworkView>() && Network.peerType != NetworkPeerType.Disconnected)
        {
            destObject.GetComponent<NetworkView>().RPC(functionName, RPCMode.AllBuffered, data);
        }
        else
        {
            // for local games also hit on self
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Offline, the "server" is this instance, so the message is delivered locally instead.
    /// </summary>
    public override void SendMessageToServer(Component destObject, string functionName, string data, bool reliable)
    {
        if (destObject.GetComponent<NetworkView>() && Network.peerType != NetworkPeerType.Disconnected)
        {
            destObject.GetComponent<NetworkView>().RPC(functionName, RPCMode.Server, data);
        }
        else
        {
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void SendMessageToOthers(Component destObject, string functionName, string data, bool reliable)
    {
		if(_debug)
		{
			Debug.Log("SendMessageToOthers destObject: " + destObject + " function: " + functionName + " data: " + data);
		}
        if (destObject.GetComponent<NetworkView>() && Network.peerType != NetworkPeerType.Disconnected)
        {
            // OthersBuffered skips the sender but reaches later joiners; the offline fallback
            // still delivers to the local receiver.
            destObject.GetComponent<NetworkView>().RPC(functionName, RPCMode.OthersBuffered, data);
        }
        else
        {
            destObject.SendMessage(functionName, data, SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
