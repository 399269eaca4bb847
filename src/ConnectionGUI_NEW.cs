/*
 * Runs a local-network lobby and race start handshake for up to four players on Unity's legacy
 * networking. OnGUI draws one screen per call, chosen from state flags in a fixed priority order:
 * loading wait, LAN search, name entry, no network, disconnected menu, connecting, launch, then
 * the lobby table. Hosting and joining go through the LANBroadcastService on the same object. Each
 * connected peer then announces itself with a buffered addPlayer RPC, so every peer fills the same
 * four parallel slot arrays, kept compacted and ordered by player ID. After the server's START,
 * launchGame hands the slots to GameManager, and OnGUI starts the coroutine that loads the track.
 * Once loaded, the peers count themselves in through playerWaiting, allLoaded and
 * playerReadyToStart before startRaceCountdown runs.
 */
using System;
using UnityEngine;

[Serializable]
[RequireComponent(typeof(NetworkView))]
public class ConnectionGUI_NEW : MonoBehaviour
{
	/// <summary>
	/// Activate overwrites this with the first three octets of this machine's own address, keeping
	/// the trailing dot.
	/// </summary>
	private string remoteIP = "192.168.1.211";

	/// <summary>
	/// JoinGame connects to this port.
	/// </summary>
	private int remotePort = 25137;

	/// <summary>
	/// Both server starts, the probe in Activate and the real one in HostGame, listen on this port.
	/// </summary>
	private int listenPort = 25137;

	private bool useNAT;

	public string yourIP = string.Empty;

	public string yourPort = string.Empty;

	/// <summary>
	/// Scales the fixed layout coordinates. It is 2 when the screen is exactly 960 wide and 1
	/// otherwise, so the Back button at (10, 260) is drawn at (20, 520) on such a screen.
	/// </summary>
	private float resolutionMultiplier = 1f;

	/// <summary>
	/// Set to the instance in Awake, so the last instance to wake is the one reachable from here.
	/// </summary>
	[NonSerialized]
	public static ConnectionGUI_NEW MPMenu;

	/// <summary>
	/// Gates both OnGUI and OnLevelWasLoaded. allLoaded clears it once everyone is in the race, and
	/// Activate or Reactivate sets it again.
	/// </summary>
	private bool MPMenuActive;

	/// <summary>
	/// While true, and no search or load wait is showing, OnGUI shows only the name entry screen.
	/// </summary>
	private bool requirePlayerName;

	private string playerNameInput = string.Empty;

	private Rect myWindowRect;

	private int localPlayerID = -1;

	private NetworkPlayer localPlayerNP;

	private string localPlayerName = "Player";

	/// <summary>
	/// The number of filled slots. Because sortPlayers compacts the arrays, slots 0 to players-1
	/// are the filled ones, and addPlayer writes into slot players.
	/// </summary>
	private int players;

	/// <summary>
	/// Recounted from the arrays in sortPlayers and updatePlayerReady. The server shows START only
	/// while this equals players.
	/// </summary>
	private int playersReady;

	/// <summary>
	/// Slot key for all the parallel player arrays. A value of -1 marks an empty slot.
	/// </summary>
	private int[] playerID;

	private NetworkPlayer[] playerNP;

	private NetworkViewID[] playerCarNVID;

	private string[] playerName;

	private int[] playerCarType;

	private int[] playerCarSkin;

	private bool[] playerReady;

	/// <summary>
	/// Per slot, set once in playerWaiting so that a repeated report from the same peer does not
	/// raise playersLoaded twice.
	/// </summary>
	private bool[] playerLoaded;

	/// <summary>
	/// The lobby buttons cycle the track through 1..10, the difficulty through 0..2 and the laps
	/// through 3..9.
	/// </summary>
	private int MPRaceSettings_Track = 1;

	private int MPRaceSettings_Difficulty;

	private int MPRaceSettings_Laps = 5;

	/// <summary>
	/// Set by the launchGame RPC and cleared again by launchingGameGUI, so it lasts from the RPC
	/// until the next OnGUI pass.
	/// </summary>
	private bool launchingGame;

	/// <summary>
	/// True from a race level loading until allLoaded arrives. While it is set, OnGUI shows the
	/// "Waiting for N of M players" box.
	/// </summary>
	private bool waitingToStartRace;

	private int playersLoaded;

	private int MPPauseState;

	private int MPPausedByPlayerID = -1;

	public Base_GameLogic_NEW Script__GameLogic;

	private bool UDPSearching;

	private bool NetworkAvailable;

	public bool allCarsLoaded;

	/// <summary>
	/// Counted on the server only, and compared against players to start the countdown.
	/// </summary>
	public int playersReadyToStartRace;

	public string testStatus = "Testing network connection capabilities.";

	public string testMessage = "Test in progress";

	public string shouldEnableNatMessage = string.Empty;

	/// <summary>
	/// The CheckConnection loop polls TestConnection until one of the final results sets this.
	/// </summary>
	public bool doneTesting;

	/// <summary>
	/// True while the NAT probe that follows a PublicIPPortBlocked result is running. timeRef holds
	/// that probe's deadline.
	/// </summary>
	public bool probingPublicIP;

	public int serverPort = 9999;

	public ConnectionTesterStatus connectionTestResult = ConnectionTesterStatus.Undetermined;

	public bool useNat;

	/// <summary>
	/// Time.time at which the NAT probe gives up, set 10 seconds after the probe starts.
	/// </summary>
	private float timeRef;

	public virtual void Awake()
	{
		print("ConnectionGUI.Awake()");
		MPMenu = this;
		// Keeps the lobby and its player arrays alive through race level loads, where
		// OnLevelWasLoaded carries on the handshake.
		DontDestroyOnLoad(this);
		// All of this view's RPCs go in group 31, so HostLaunchGame can clear the buffered lobby
		// RPCs with RemoveRPCsInGroup(31).
		networkView.group = 31;
		if (Screen.width == 960)
		{
			resolutionMultiplier = 2f;
		}
		// There are four fixed slots, and every slot starts empty, with ID -1.
		playerID = new int[4];
		for (int i = 0; i < 4; i++)
		{
			playerID[i] = -1;
		}
		playerNP = new NetworkPlayer[4];
		playerCarNVID = new NetworkViewID[4];
		playerName = new string[4];
		playerCarType = new int[4];
		playerCarSkin = new int[4];
		playerReady = new bool[4];
		playerLoaded = new bool[4];
		localPlayerName = PlayerPrefs.GetString("playerName");
		playerNameInput = PlayerPrefs.GetString("playerName", string.Empty);
		requirePlayerName = true;
		UDPSearching = false;
	}

	public virtual void Start()
	{
	}

	/// <summary>
	/// Resets the launch and load flags for a fresh lobby. It then checks for a network and, if
	/// there is one, reads this machine's address.
	/// </summary>
	public virtual void Activate()
	{
		print("ConnectionGUI::Activate()");
		MPMenuActive = true;
		waitingToStartRace = false;
		UDPSearching = false;
		launchingGame = false;
		allCarsLoaded = false;
		playersLoaded = 0;
		for (int i = 0; i < 4; i++)
		{
			playerLoaded[i] = false;
		}
		NetworkAvailable = IsWifiAvailable();
		if (NetworkAvailable)
		{
			// Starts a server with zero connections only long enough to read Network.player's
			// address and port, then disconnects.
			Network.InitializeServer(0, listenPort, !natTester.filterNATHosts);
			yourIP = Network.player.ipAddress;
			yourPort = Network.player.port.ToString();
			Network.Disconnect(0);
			string[] ipParts = yourIP.Split('.');
			// Keeps the first three parts of the own address. For example, a.b.c.d becomes
			// "a.b.c.", the subnet prefix for a remote address.
			remoteIP = ipParts[0] + "." + ipParts[1] + "." + ipParts[2] + ".";
			print("yourIP: " + yourIP);
		}
	}

	public virtual void Deactivate()
	{
		MPMenuActive = false;
		gameObject.active = false;
	}

	/// <summary>
	/// Ends the results list on the in-game UI object, then clears the same flags as Activate. It
	/// also skips the name screen and leaves the connection and the player slots as they are, so
	/// the peers return straight to their lobby.
	/// </summary>
	public virtual void Reactivate()
	{
		((GameUIHandler)GameObject.Find("UI_InGame(Clone)").GetComponent(typeof(GameUIHandler))).endRaceResultsList();
		MPMenuActive = true;
		waitingToStartRace = false;
		UDPSearching = false;
		requirePlayerName = false;
		launchingGame = false;
		allCarsLoaded = false;
		playersLoaded = 0;
		for (int i = 0; i < 4; i++)
		{
			playerLoaded[i] = false;
		}
	}

	public virtual void OnGUI()
	{
		if (!MPMenuActive)
		{
			return;
		}
		// Only one branch of this chain draws per call, so the earlier flags hide every later
		// screen.
		if (waitingToStartRace)
		{
			GUI.Box(new Rect(Screen.width / 2 - 190, Screen.height / 2 - 100, 380f, 90f), string.Empty);
			GUI.Label(new Rect(Screen.width / 2 - 180, Screen.height / 2 - 95, 360f, 80f), "Waiting for " + (players - playersLoaded) + " of " + players + " players to finish loading...", GameManager.device_LabelFontStyle);
		}
		else if (UDPSearching)
		{
			GUI.Box(new Rect(Screen.width / 2 - 190, Screen.height / 2 - 100, 380f, 60f), string.Empty);
			GUI.Label(new Rect(Screen.width / 2 - 160, Screen.height / 2 - 85, 320f, 50f), "Searching local network...", GameManager.device_LabelFontStyle);
		}
		else if (requirePlayerName)
		{
			doNameMenu();
			if (GUI.Button(new Rect(10f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "Back", GameManager.device_ButtonFontStyle))
			{
				Deactivate();
				// Back leaves multiplayer. In the menu scene the camera is told through
				// returnFromMulti; elsewhere the main menu is loaded.
				if (Application.loadedLevelName == "MainMenu")
				{
					Camera.main.gameObject.SendMessage("returnFromMulti", SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					Application.LoadLevel("MainMenu");
				}
			}
		}
		else if (!NetworkAvailable)
		{
			GUI.Label(new Rect(180f * resolutionMultiplier, 6f * resolutionMultiplier, 140f * resolutionMultiplier, 40f * resolutionMultiplier), "** NOT CONNECTED TO A NETWORK **", GameManager.device_LabelFontStyle);
			if (GUI.Button(new Rect(10f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "Back", GameManager.device_ButtonFontStyle))
			{
				requirePlayerName = true;
			}
		}
		else if (Network.peerType == NetworkPeerType.Disconnected)
		{
			// While disconnected, each pass also clears the wait and launch state, so a dropped
			// connection leaves nothing behind.
			waitingToStartRace = false;
			if (GUI.Button(new Rect(90f * resolutionMultiplier, 80f * resolutionMultiplier, 300f * resolutionMultiplier, 60f * resolutionMultiplier), "Host A Game", GameManager.device_ButtonFontStyle))
			{
				HostGame();
			}
			if (GUI.Button(new Rect(90f * resolutionMultiplier, 160f * resolutionMultiplier, 300f * resolutionMultiplier, 60f * resolutionMultiplier), "Join A Game", GameManager.device_ButtonFontStyle))
			{
				// Search mode hides this menu behind the search box. JoinGame and HostGame go to
				// the broadcast service as its callbacks.
				UDPSearching = true;
				((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StopBroadCasting();
				((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).setLocalIP(yourIP);
				((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StartSearchBroadCasting(new LANBroadcastService.delJoinServer(JoinGame), new LANBroadcastService.delStartServer(HostGame));
			}
			if (GUI.Button(new Rect(10f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "Back", GameManager.device_ButtonFontStyle))
			{
				requirePlayerName = true;
			}
			launchingGame = false;
			playersLoaded = 0;
		}
		else if (Network.peerType == NetworkPeerType.Connecting)
		{
			GUI.Label(new Rect(180f * resolutionMultiplier, 6f * resolutionMultiplier, 140f * resolutionMultiplier, 40f * resolutionMultiplier), "Connecting...", GameManager.device_LabelFontStyle);
		}
		else if (launchingGame)
		{
			// The coroutine clears launchingGame before its first yield, and StartCoroutine runs
			// up to that yield at once, so this branch starts it only once.
			StartCoroutine_Auto(launchingGameGUI());
		}
		else
		{
			// The address and port are read again on every lobby pass, because they are valid only
			// while connected.
			yourIP = Network.player.ipAddress;
			yourPort = Network.player.port.ToString();
			doLobby();
			GUI.Label(new Rect(380f * resolutionMultiplier, 6f * resolutionMultiplier, 140f * resolutionMultiplier, 40f * resolutionMultiplier), yourIP, GameManager.device_LabelFontStyle);
			if (GUI.Button(new Rect(10f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "Disconnect", GameManager.device_ButtonFontStyle))
			{
				UDPSearching = false;
				Network.Disconnect(200);
			}
		}
	}

	/// <summary>
	/// Only the server can end the game. KillNetworkGame goes to RPCMode.All, so the server runs it
	/// too.
	/// </summary>
	public virtual void KillGame()
	{
		print("KillGame()");
		if (Network.peerType == NetworkPeerType.Server)
		{
			networkView.RPC("KillNetworkGame", RPCMode.All, new object[0]);
		}
	}

	/// <summary>
	/// On every peer: disconnect, show the loading screen for track 0, wait one second, then load
	/// the main menu.
	/// </summary>
	[RPC]
	public virtual System.Collections.IEnumerator KillNetworkGame()
	{
		print("recieved KillNetworkGame()");
		Network.Disconnect(200);
		GameManager.showLoadingScreen(GameManager.levelLoadingScreenNameString(0));
		yield return new WaitForSeconds(1f);
		Application.LoadLevel("MainMenu");
	}

	/// <summary>
	/// Clears the slot data from any earlier session before connecting. The outcome arrives through
	/// OnConnectedToServer, or through OnDisconnectedFromServer.
	/// </summary>
	public virtual void JoinGame(string joinIP)
	{
		print("+++ JoinGame(" + joinIP + ")");
		playerID = new int[4];
		for (int i = 0; i < 4; i++)
		{
			playerID[i] = -1;
		}
		playerNP = new NetworkPlayer[4];
		playerName = new string[4];
		playerCarType = new int[4];
		playerCarSkin = new int[4];
		playerReady = new bool[4];
		UDPSearching = false;
		((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StopBroadCasting();
		Network.Connect(joinIP, remotePort);
	}

	/// <summary>
	/// Opens a four-connection server, then announces it on the LAN. The NAT flag passed is the
	/// inverse of natTester.filterNATHosts.
	/// </summary>
	public virtual void HostGame()
	{
		print("+++ HostGame()");
		UDPSearching = false;
		Network.InitializeServer(4, listenPort, !natTester.filterNATHosts);
		((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StopBroadCasting();
		((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).setLocalIP(yourIP);
		((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StartAnnounceBroadCasting();
	}

	public virtual void doNameMenu()
	{
		GUI.Box(new Rect(Screen.width / 2 - 150 * resolutionMultiplier, Screen.height / 2 - 100 * resolutionMultiplier, 300f * resolutionMultiplier, 120f * resolutionMultiplier), string.Empty);
		GUI.Label(new Rect(100f * resolutionMultiplier, 70f * resolutionMultiplier, 280f * resolutionMultiplier, 40f * resolutionMultiplier), "Please enter your name:", GameManager.device_LabelFontStyle);
		playerNameInput = GUI.TextField(new Rect(100f * resolutionMultiplier, 85f * resolutionMultiplier, 280f * resolutionMultiplier, 30f * resolutionMultiplier), playerNameInput, GameManager.device_ButtonFontStyle);
		// OK appears only after at least one character is typed. It stores the name under
		// playerName, the key Awake and the connect handlers read back.
		if (playerNameInput.Length >= 1)
		{
			if (GUI.Button(new Rect(140f * resolutionMultiplier, 130f * resolutionMultiplier, 200f * resolutionMultiplier, 40f * resolutionMultiplier), "OK", GameManager.device_ButtonFontStyle))
			{
				requirePlayerName = false;
				PlayerPrefs.SetString("playerName", playerNameInput);
				localPlayerName = playerNameInput;
			}
		}
		else
		{
			GUI.Label(new Rect(100f * resolutionMultiplier, 130f * resolutionMultiplier, 280f * resolutionMultiplier, 40f * resolutionMultiplier), "Enter a name to continue...", GameManager.device_LabelFontStyle);
		}
	}

	public virtual void NameMenu(int id)
	{
		if (playerNameInput.Length >= 1)
		{
			if (GUI.Button(new Rect(140f * resolutionMultiplier, 90f * resolutionMultiplier, 200f * resolutionMultiplier, 40f * resolutionMultiplier), "OK", GameManager.device_ButtonFontStyle))
			{
				requirePlayerName = false;
				PlayerPrefs.SetString("playerName", playerNameInput);
				localPlayerName = playerNameInput;
			}
		}
		else
		{
			GUI.Label(new Rect(100f * resolutionMultiplier, 90f * resolutionMultiplier, 280f * resolutionMultiplier, 40f * resolutionMultiplier), "Enter a name to continue...", GameManager.device_ButtonFontStyle);
		}
	}

	/// <summary>
	/// The host registers itself as the first player, the same way a joining client does in
	/// OnConnectedToServer.
	/// </summary>
	public virtual void OnServerInitialized()
	{
		print("OnServerInitialized()");
		localPlayerName = PlayerPrefs.GetString("playerName");
		localPlayerNP = Network.player;
		GameManager.localPlayerCarNVID = Network.AllocateViewID();
		// AllBuffered keeps this call on the server, so a client that connects later also receives
		// the host's addPlayer.
		networkView.RPC("addPlayer", RPCMode.AllBuffered, localPlayerNP, localPlayerName, GameManager.localPlayerCarNVID);
	}

	public virtual void OnPlayerConnected(NetworkPlayer player)
	{
		print("OnPlayerConnected(" + player + ")");
	}

	public virtual void OnPlayerDisconnected(NetworkPlayer player)
	{
		print("OnPlayerDisconnected(" + player + ")");
		// Runs on the server, which tells every peer, itself included, to drop that player's slot.
		networkView.RPC("playerLeft", RPCMode.All, player);
	}

	public virtual void OnConnectedToServer()
	{
		print("OnConnectedToServer()");
		print("  playerID[" + 0 + "] == " + playerNP[0]);
		print("  playerID[" + 1 + "] == " + playerNP[1]);
		print("  playerID[" + 2 + "] == " + playerNP[2]);
		print("  playerID[" + 3 + "] == " + playerNP[3]);
		localPlayerName = PlayerPrefs.GetString("playerName");
		localPlayerNP = Network.player;
		// Each peer allocates its own car view ID and shares it in addPlayer, so every peer links
		// the same ID to this player's car.
		GameManager.localPlayerCarNVID = Network.AllocateViewID();
		networkView.RPC("addPlayer", RPCMode.AllBuffered, localPlayerNP, localPlayerName, GameManager.localPlayerCarNVID);
	}

	public virtual void OnDisconnectedFromServer()
	{
		print("OnDisconnectedFromServer()");
		// If this peer caused the current pause, it sends an unpause before the slots are cleared.
		if (MPPauseState > 0 && MPPausedByPlayerID == GameManager.localPlayerID)
		{
			pauseGame(0);
		}
		// Empties every slot and the player count, so a later join starts the table from slot 0.
		players = 0;
		for (int i = 0; i < 4; i++)
		{
			playerID[i] = -1;
			playerReady[i] = false;
		}
		((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StopBroadCasting();
	}

	public virtual void doLobby()
	{
		// Rows start at this y, before scaling, with the header 18 above it. Row i sits at
		// tableTop + i*35, so row 2 is at 170.
		int tableTop = 100;
		GUI.Box(new Rect(Screen.width / 2 - 235 * resolutionMultiplier, Screen.height / 2 - 155 * resolutionMultiplier, 470f * resolutionMultiplier, 310f * resolutionMultiplier), "MULTIPLAYER LOBBY");
		if (Network.peerType == NetworkPeerType.Server)
		{
			// Only the server has buttons for the race settings, and every click resends all three
			// values buffered, so late joiners get the newest set. Clients show plain labels, and
			// their speed label shows the raw number.
			if (GUI.Button(new Rect(10f * resolutionMultiplier, 30f * resolutionMultiplier, 240f * resolutionMultiplier, 50f * resolutionMultiplier), "TRACK: " + MPRaceSettings_Track, GameManager.device_ButtonFontStyle))
			{
				MPRaceSettings_Track++;
				// Wraps from track 10 to track 1.
				if (MPRaceSettings_Track > 10)
				{
					MPRaceSettings_Track = 1;
				}
				networkView.RPC("updateRaceSettings", RPCMode.AllBuffered, MPRaceSettings_Track, MPRaceSettings_Difficulty, MPRaceSettings_Laps);
			}
			if (GUI.Button(new Rect(260f * resolutionMultiplier, 30f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "SPEED: " + GameManager.powerLevelString(MPRaceSettings_Difficulty), GameManager.device_ButtonFontStyle))
			{
				MPRaceSettings_Difficulty++;
				if (MPRaceSettings_Difficulty > 2)
				{
					MPRaceSettings_Difficulty = 0;
				}
				networkView.RPC("updateRaceSettings", RPCMode.AllBuffered, MPRaceSettings_Track, MPRaceSettings_Difficulty, MPRaceSettings_Laps);
			}
			if (GUI.Button(new Rect(370f * resolutionMultiplier, 30f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "LAPS: " + MPRaceSettings_Laps, GameManager.device_ButtonFontStyle))
			{
				MPRaceSettings_Laps++;
				// Laps wrap from 9 back to 3, so the range is 3..9 and 5 is only the start value.
				if (MPRaceSettings_Laps > 9)
				{
					MPRaceSettings_Laps = 3;
				}
				networkView.RPC("updateRaceSettings", RPCMode.AllBuffered, MPRaceSettings_Track, MPRaceSettings_Difficulty, MPRaceSettings_Laps);
			}
		}
		else
		{
			GUI.Label(new Rect(10f * resolutionMultiplier, 30f * resolutionMultiplier, 250f * resolutionMultiplier, 50f * resolutionMultiplier), "TRACK: " + MPRaceSettings_Track, GameManager.device_LabelFontStyle);
			GUI.Label(new Rect(260f * resolutionMultiplier, 30f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "SPEED: " + MPRaceSettings_Difficulty, GameManager.device_LabelFontStyle);
			GUI.Label(new Rect(370f * resolutionMultiplier, 30f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "LAPS: " + MPRaceSettings_Laps, GameManager.device_LabelFontStyle);
		}
		GUI.Label(new Rect(20f * resolutionMultiplier, (tableTop - 18) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "Name", GameManager.device_LabelFontStyle);
		GUI.Label(new Rect(140f * resolutionMultiplier, (tableTop - 18) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "Wins", GameManager.device_LabelFontStyle);
		GUI.Label(new Rect(178f * resolutionMultiplier, (tableTop - 18) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "Car", GameManager.device_LabelFontStyle);
		GUI.Label(new Rect(278f * resolutionMultiplier, (tableTop - 18) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "PaintJob", GameManager.device_LabelFontStyle);
		GUI.Label(new Rect(388f * resolutionMultiplier, (tableTop - 18) * resolutionMultiplier, 58f * resolutionMultiplier, 26f * resolutionMultiplier), "Ready?", GameManager.device_LabelFontStyle);
		for (int i = 0; i < 4; i++)
		{
			// All four row boxes are drawn, but only rows below players get any content.
			GUI.Box(new Rect(10f * resolutionMultiplier, (tableTop + i * 35) * resolutionMultiplier, 460f * resolutionMultiplier, 30f * resolutionMultiplier), string.Empty);
			if (i < players)
			{
				GUI.Label(new Rect(20f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 140f * resolutionMultiplier, 30f * resolutionMultiplier), playerName[i], GameManager.device_LabelFontStyle);
				GUI.Label(new Rect(140f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 20f * resolutionMultiplier, 30f * resolutionMultiplier), GameManager.MPplayer[i].wins.ToString(), GameManager.device_LabelFontStyle);
				if (playerNP[i] == localPlayerNP)
				{
					if (!playerReady[i])
					{
						if (GUI.Button(new Rect(160f * resolutionMultiplier, (2 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), GameManager.carTypeString(playerCarType[i]), GameManager.device_ButtonFontStyle))
						{
							playerCarType[i] = playerCarType[i] + 1;
							// Car types cycle 0..3. Type 3 has only paint jobs 0..2, so moving to
							// it from skin 3 resets the skin. For example, type 2 with skin 3
							// becomes type 3 with skin 0.
							if (playerCarType[i] > 3)
							{
								playerCarType[i] = 0;
							}
							else if (playerCarType[i] == 3 && playerCarSkin[i] > 2)
							{
								playerCarSkin[i] = 0;
							}
							networkView.RPC("updatePlayer", RPCMode.AllBuffered, localPlayerNP, playerCarType[i], playerCarSkin[i], playerReady[i]);
						}
						if (GUI.Button(new Rect(260f * resolutionMultiplier, (2 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "PaintJob " + playerCarSkin[i], GameManager.device_ButtonFontStyle))
						{
							playerCarSkin[i] = playerCarSkin[i] + 1;
							// Types 0..2 take skins 0..3, and type 3 takes skins 0..2, so each
							// type wraps at its own limit.
							if (playerCarType[i] == 3)
							{
								if (playerCarSkin[i] > 2)
								{
									playerCarSkin[i] = 0;
								}
							}
							else if (playerCarSkin[i] > 3)
							{
								playerCarSkin[i] = 0;
							}
							networkView.RPC("updatePlayer", RPCMode.AllBuffered, localPlayerNP, playerCarType[i], playerCarSkin[i], playerReady[i]);
						}
					}
					else
					{
						GUI.Label(new Rect(178f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), GameManager.carTypeString(playerCarType[i]), GameManager.device_LabelFontStyle);
						GUI.Label(new Rect(278f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "PaintJob " + playerCarSkin[i], GameManager.device_LabelFontStyle);
					}
					// The toggle is sent as a request, with requestToServer true. Only the server
					// acts on it, and it sends back the confirmed state that every peer applies.
					if (GUI.Button(new Rect(360f * resolutionMultiplier, (2 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), playerReady[i] ? "READY" : "Ready?", GameManager.device_ButtonFontStyle))
					{
						networkView.RPC("updatePlayerReady", RPCMode.AllBuffered, localPlayerNP, !playerReady[i], true);
					}
				}
				else
				{
					GUI.Label(new Rect(178f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), GameManager.carTypeString(playerCarType[i]), GameManager.device_LabelFontStyle);
					GUI.Label(new Rect(278f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 98f * resolutionMultiplier, 26f * resolutionMultiplier), "PaintJob " + playerCarSkin[i], GameManager.device_LabelFontStyle);
					GUI.Label(new Rect(400f * resolutionMultiplier, (5 + tableTop + i * 35) * resolutionMultiplier, 58f * resolutionMultiplier, 26f * resolutionMultiplier), playerReady[i] ? "READY" : "----", GameManager.device_LabelFontStyle);
				}
				if (playerNP[i] == localPlayerNP && Network.peerType == NetworkPeerType.Server)
				{
					// START sits only in the host's own row, and only when every filled slot is
					// ready.
					if (playersReady == players)
					{
						if (GUI.Button(new Rect(370f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "START!", GameManager.device_ButtonFontStyle))
						{
							HostLaunchGame();
						}
					}
					else
					{
						GUI.Label(new Rect(370f * resolutionMultiplier, 260f * resolutionMultiplier, 100f * resolutionMultiplier, 50f * resolutionMultiplier), "Waiting for players to be ready", GameManager.device_LabelFontStyle);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs on every peer for each joining player, buffered, so all peers build the same table.
	/// </summary>
	[RPC]
	public virtual void addPlayer(NetworkPlayer player, string username, NetworkViewID carNVID)
	{
		print("got addplayer: " + username + " (NP: " + player + ", carNVID: " + carNVID + ")");
		// A fifth player, or a count that has gone negative, is dropped without a slot.
		if (players < 0 || players >= playerID.Length)
		{
			return;
		}
		// The slot ID comes from the numeric string form of the NetworkPlayer. sortPlayers orders
		// the slots by this ID.
		playerID[players] = int.Parse(player.ToString());
		playerNP[players] = player;
		playerCarNVID[players] = carNVID;
		playerName[players] = username;
		playerCarType[players] = 0;
		playerCarSkin[players] = 0;
		playerReady[players] = false;
		if (player == Network.player)
		{
			GameManager.localPlayerID = playerID[players];
		}
		// The count is raised before the sort, and the sort then moves the new entry into its
		// place.
		players++;
		sortPlayers();
	}

	/// <summary>
	/// Makes one left-to-right pass over adjacent slot pairs. Each pair either pulls a filled slot
	/// into an empty slot in front of it, or swaps two IDs that are out of order. For example, IDs
	/// [0,-1,2,-1] become [0,2,-1,-1].
	/// </summary>
	public virtual void sortPlayers()
	{
		for (int i = 0; i < 3; i++)
		{
			// Moving into an empty slot leaves playerNP and playerCarNVID in the vacated slot
			// unchanged. This is why the lookups elsewhere also check playerID != -1.
			if (playerID[i] == -1 && playerID[i + 1] > -1)
			{
				playerID[i] = playerID[i + 1];
				playerNP[i] = playerNP[i + 1];
				playerCarNVID[i] = playerCarNVID[i + 1];
				playerName[i] = playerName[i + 1];
				playerCarType[i] = playerCarType[i + 1];
				playerCarSkin[i] = playerCarSkin[i + 1];
				playerReady[i] = playerReady[i + 1];
				playerID[i + 1] = -1;
				playerName[i + 1] = string.Empty;
				playerCarType[i + 1] = 0;
				playerCarSkin[i + 1] = 0;
				playerReady[i + 1] = false;
			}
			else if (playerID[i] > playerID[i + 1] && playerID[i + 1] > -1)
			{
				// Saves every field of slot i so the two slots can be swapped whole.
				int id = playerID[i];
				NetworkPlayer networkPlayer = playerNP[i];
				NetworkViewID networkViewID = playerCarNVID[i];
				string username = playerName[i];
				int carType = playerCarType[i];
				int carSkin = playerCarSkin[i];
				bool ready = playerReady[i];
				playerID[i] = playerID[i + 1];
				playerNP[i] = playerNP[i + 1];
				playerCarNVID[i] = playerCarNVID[i + 1];
				playerName[i] = playerName[i + 1];
				playerCarType[i] = playerCarType[i + 1];
				playerCarSkin[i] = playerCarSkin[i + 1];
				playerReady[i] = playerReady[i + 1];
				playerID[i + 1] = id;
				playerNP[i + 1] = networkPlayer;
				playerCarNVID[i + 1] = networkViewID;
				playerName[i + 1] = username;
				playerCarType[i + 1] = carType;
				playerCarSkin[i + 1] = carSkin;
				playerReady[i + 1] = ready;
			}
		}
		// Readiness is recounted over the filled slots after every change to the table.
		playersReady = 0;
		for (int i = 0; i < 4; i++)
		{
			if (playerID[i] > -1 && playerReady[i])
			{
				playersReady++;
			}
		}
	}

	/// <summary>
	/// Matches the slot by NetworkPlayer and sets its car and skin. newReady is not applied here;
	/// readiness changes only through updatePlayerReady.
	/// </summary>
	[RPC]
	public virtual void updatePlayer(NetworkPlayer player, int newCarType, int newCarSkin, bool newReady)
	{
		print("got updatePlayer: " + player);
		for (int i = 0; i < 4; i++)
		{
			if (playerNP[i] == player && playerID[i] != -1)
			{
				playerCarType[i] = newCarType;
				playerCarSkin[i] = newCarSkin;
			}
		}
	}

	/// <summary>
	/// Sent in two phases. With requestToServer true, only the server handles it; it applies the
	/// change and rebroadcasts with false. With requestToServer false, only clients apply it, and
	/// the server ignores its own echo.
	/// </summary>
	[RPC]
	public virtual void updatePlayerReady(NetworkPlayer player, bool newReady, bool requestToServer)
	{
		if (requestToServer == !Network.isServer)
		{
			return;
		}
		// Readiness is frozen once the launch has begun.
		if (launchingGame)
		{
			return;
		}
		print("got playerReady: " + player);
		for (int i = 0; i < 4; i++)
		{
			if (playerNP[i] == player && playerID[i] != -1)
			{
				playerReady[i] = newReady;
			}
		}
		playersReady = 0;
		for (int i = 0; i < 4; i++)
		{
			if (playerID[i] > -1 && playerReady[i])
			{
				playersReady++;
			}
		}
		// The server's rebroadcast is buffered, so peers that join later also receive the
		// confirmed state.
		if (requestToServer)
		{
			networkView.RPC("updatePlayerReady", RPCMode.AllBuffered, player, newReady, false);
		}
	}

	[RPC]
	public virtual void updateRaceSettings(int newRaceSettings_Track, int newRaceSettings_Difficulty, int newRaceSettings_Laps)
	{
		MPRaceSettings_Track = newRaceSettings_Track;
		MPRaceSettings_Difficulty = newRaceSettings_Difficulty;
		MPRaceSettings_Laps = newRaceSettings_Laps;
	}

	/// <summary>
	/// Runs on every peer. It tells the player's car about the disconnect, empties the slot,
	/// removes that player's buffered RPCs and objects, lowers the counts and compacts the table.
	/// </summary>
	[RPC]
	public virtual void playerLeft(NetworkPlayer player)
	{
		print("player left: " + player);
		for (int i = 0; i < 4; i++)
		{
			if (playerNP[i] == player && playerID[i] != -1)
			{
				if (GameManager.MPplayer[i].carObject)
				{
					CarBaseLogic carBaseLogic = (CarBaseLogic)GameManager.MPplayer[i].carObject.GetComponent(typeof(CarBaseLogic));
					carBaseLogic.Disconnected();
				}
				playerID[i] = -1;
			}
		}
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
		players--;
		playersReady--;
		GameManager.race_NumPlayers--;
		sortPlayers();
		// If everyone left was already waiting to start, the departure completes the count. For
		// example, with 3 players and 2 ready, the third leaving gives 2 == 2 and the countdown
		// starts.
		if (playersReadyToStartRace == players)
		{
			networkView.RPC("startRaceCountdown", RPCMode.AllBuffered);
		}
	}

	/// <summary>
	/// Server only. It stops the LAN announcement and clears the buffered lobby RPCs in group 31,
	/// then buffers launchGame for all peers.
	/// </summary>
	public virtual void HostLaunchGame()
	{
		if (Network.isServer)
		{
			((LANBroadcastService)gameObject.GetComponent(typeof(LANBroadcastService))).StopBroadCasting();
			Network.RemoveRPCsInGroup(31);
			Network.maxConnections = -1;
			MasterServer.UnregisterHost();
			playersLoaded = 0;
			playersReadyToStartRace = 0;
			networkView.RPC("launchGame", RPCMode.AllBuffered);
		}
	}

	/// <summary>
	/// On every peer, copies the lobby slots into GameManager as the race's players, then marks the
	/// launch for the next OnGUI pass.
	/// </summary>
	[RPC]
	public virtual void launchGame()
	{
		GameManager.initisaliseGameState(gameMode.multiplayer, MPRaceSettings_Track, MPRaceSettings_Laps, players);
		// Difficulty becomes an upgrade level: 0 gives 0, 1 gives floor(2.5) = 2, and 2 gives 5.
		int upgradeLevel = Mathf.FloorToInt(MPRaceSettings_Difficulty * 2.5f);
		print("- upgrade level set to " + upgradeLevel);
		GameManager.localPlayerNP = localPlayerNP;
		for (int i = 0; i < players; i++)
		{
			GameManager.setPlayer(i, playerID[i], playerName[i], playerNP[i], playerCarNVID[i], playerCarType[i], playerCarSkin[i], upgradeLevel, upgradeLevel, upgradeLevel, upgradeLevel);
		}
		playersLoaded = 0;
		playersReadyToStartRace = 0;
		// Incoming network messages are held until OnLevelWasLoaded turns the queue back on, after
		// the track has loaded.
		Network.isMessageQueueRunning = false;
		launchingGame = true;
		allCarsLoaded = false;
	}

	/// <summary>
	/// Pauses sending in group 0 and incoming messages, shows the track's loading screen for one
	/// second, then loads the track level.
	/// </summary>
	public virtual System.Collections.IEnumerator launchingGameGUI()
	{
		Network.SetSendingEnabled(0, false);
		Network.isMessageQueueRunning = false;
		launchingGame = false;
		GameManager.showLoadingScreen(GameManager.levelLoadingScreenNameString(MPRaceSettings_Track));
		yield return new WaitForSeconds(1f);
		Application.LoadLevel(GameManager.levelFileNameString(MPRaceSettings_Track));
	}

	/// <summary>
	/// Handles a race level finishing its load. It turns networking back on, waits until every
	/// player's car exists, then reports this peer to the server.
	/// </summary>
	public virtual System.Collections.IEnumerator OnLevelWasLoaded()
	{
		if (!MPMenuActive)
		{
			yield break;
		}
		// Nothing happens when offline, back in the main menu, or if this load is already being
		// handled.
		if (Network.peerType == NetworkPeerType.Disconnected || Application.loadedLevelName == "MainMenu" || waitingToStartRace)
		{
			yield break;
		}
		if (!waitingToStartRace)
		{
			waitingToStartRace = true;
			Network.isMessageQueueRunning = true;
			Network.SetSendingEnabled(0, true);
			print("- OnLevelWasLoaded()");
			print("  playersLoaded = " + playersLoaded + "/" + players);
			print("  waitingToStartRace = " + waitingToStartRace);
			int numCarsFound = 0;
			// Checks every half second until the number of objects tagged Car reaches the player
			// count.
			while (numCarsFound < players)
			{
				numCarsFound = GameObject.FindGameObjectsWithTag("Car").Length;
				print("waiting for network cars to spawn, " + numCarsFound + " of " + players + " found");
				yield return new WaitForSeconds(0.5f);
			}
			// Sent as a request to the server; playerWaiting then counts this peer as loaded.
			networkView.RPC("playerWaiting", RPCMode.AllBuffered, localPlayerNP, true);
		}
		// startRaceCountdown needs this component to start the countdown coroutine.
		Script__GameLogic = (Base_GameLogic_NEW)GameObject.Find("GameLogic").GetComponent(typeof(Base_GameLogic_NEW));
	}

	/// <summary>
	/// Uses the same two phases as updatePlayerReady: the server counts each request and
	/// rebroadcasts it, and clients count the echo. Only the server sends allLoaded.
	/// </summary>
	[RPC]
	public virtual void playerWaiting(NetworkPlayer thisPlayerNP, bool requestToServer)
	{
		if (requestToServer == !Network.isServer)
		{
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			if (playerID[i] != -1)
			{
				if (playerNP[i] == thisPlayerNP)
				{
					// playerLoaded makes the count idempotent per slot.
					if (!playerLoaded[i])
					{
						playerLoaded[i] = true;
						playersLoaded++;
					}
				}
			}
		}
		print("  playersLoaded = " + playersLoaded + "/" + players);
		print("  waitingToStartRace = " + waitingToStartRace);
		if (requestToServer)
		{
			networkView.RPC("playerWaiting", RPCMode.AllBuffered, thisPlayerNP, false);
		}
		// Once every player has loaded, allLoaded hides the wait box and the lobby on every peer.
		if (playersLoaded == players && Network.isServer)
		{
			networkView.RPC("allLoaded", RPCMode.AllBuffered);
		}
	}

	[RPC]
	public virtual void allLoaded()
	{
		print("allLoaded()");
		allCarsLoaded = true;
		MPMenuActive = false;
		waitingToStartRace = false;
	}

	/// <summary>
	/// The server counts its own readiness directly. A client sends playerReadyToStartMP, which
	/// only the server counts. The countdown starts when the count equals players.
	/// </summary>
	public virtual void playerReadyToStart()
	{
		if (Network.isServer)
		{
			playersReadyToStartRace++;
			if (playersReadyToStartRace == players)
			{
				networkView.RPC("startRaceCountdown", RPCMode.AllBuffered);
			}
		}
		else
		{
			networkView.RPC("playerReadyToStartMP", RPCMode.AllBuffered, Network.player);
		}
	}

	[RPC]
	public virtual void playerReadyToStartMP(NetworkPlayer thisPlayerNP)
	{
		print("playerReadyToStart()");
		if (Network.isServer)
		{
			playersReadyToStartRace++;
			print("  playersReadyToStartRace = " + playersReadyToStartRace + "/" + players);
			if (playersReadyToStartRace == players)
			{
				networkView.RPC("startRaceCountdown", RPCMode.AllBuffered);
			}
		}
	}

	[RPC]
	public virtual void startRaceCountdown(NetworkMessageInfo info)
	{
		// The lag is the time in seconds since the server sent the RPC. For example, sent at
		// 100.00 and handled at 100.15 gives 0.15, which is passed to the countdown coroutine.
		double lag = Network.time - info.timestamp;
		Script__GameLogic.StartCoroutine_Auto(Script__GameLogic.startMPRaceCountdown(lag));
	}

	/// <summary>
	/// States 0, 1 and 2 all send the same buffered RPC, together with this peer's player ID. Any
	/// other value sends nothing.
	/// </summary>
	public virtual void pauseGame(int pauseState)
	{
		if (pauseState == 0)
		{
			networkView.RPC("MPpauseGame", RPCMode.AllBuffered, pauseState, GameManager.localPlayerID);
		}
		else if (pauseState == 1)
		{
			networkView.RPC("MPpauseGame", RPCMode.AllBuffered, pauseState, GameManager.localPlayerID);
		}
		else if (pauseState == 2)
		{
			networkView.RPC("MPpauseGame", RPCMode.AllBuffered, pauseState, GameManager.localPlayerID);
		}
	}

	[RPC]
	public virtual void MPpauseGame(int pauseState, int byPlayerID)
	{
	}

	/// <summary>
	/// Buffered to all peers, so each one calls Reactivate and returns to its lobby.
	/// </summary>
	public virtual void ReactivateLobby()
	{
		networkView.RPC("MPReactivateLobby", RPCMode.AllBuffered);
	}

	[RPC]
	public virtual void MPReactivateLobby()
	{
		Reactivate();
	}

	/// <summary>
	/// Any own address other than loopback counts as being on a network.
	/// </summary>
	public virtual bool IsWifiAvailable()
	{
		bool wifi = false;
		if (Network.player.ipAddress != "127.0.0.1")
		{
			print("network found [2]");
			wifi = true;
		}
		else
		{
			print("** NETWORK NOT FOUND [2] **");
			wifi = false;
		}
		return wifi;
	}

	/// <summary>
	/// Polls TestConnection every half second until it gives a final result, then logs the status
	/// and the result.
	/// </summary>
	public virtual System.Collections.IEnumerator CheckConnection()
	{
		print("CheckConnection()");
		while (!doneTesting)
		{
			print("   testing...");
			TestConnection();
			yield return new WaitForSeconds(0.5f);
		}
		print("   Current Status: " + testStatus);
		print("   Test result : " + testMessage);
		print("   " + shouldEnableNatMessage);
	}

	/// <summary>
	/// Sorts the current Network.TestConnection result into a message and a NAT decision.
	/// Undetermined, PublicIPNoServerStarted and unknown results leave doneTesting as it is, so
	/// CheckConnection keeps polling.
	/// </summary>
	public virtual void TestConnection()
	{
		connectionTestResult = Network.TestConnection();
		switch (connectionTestResult)
		{
		case ConnectionTesterStatus.Error:
			testMessage = "Problem determining NAT capabilities";
			doneTesting = true;
			break;
		case ConnectionTesterStatus.Undetermined:
			testMessage = "Undetermined NAT capabilities";
			doneTesting = false;
			break;
		case ConnectionTesterStatus.PublicIPIsConnectable:
			testMessage = "Directly connectable public IP address.";
			useNat = false;
			doneTesting = true;
			break;
		case ConnectionTesterStatus.PublicIPPortBlocked:
			testMessage = "Non-connectble public IP address (port " + serverPort + " blocked), running a server is impossible.";
			useNat = false;
			// On the first blocked result, it switches to the NAT test and allows 10 seconds. For
			// example, a probe started at time 3 sets timeRef to 13.
			if (!probingPublicIP)
			{
				connectionTestResult = Network.TestConnectionNAT();
				probingPublicIP = true;
				testStatus = "Testing if blocked public IP can be circumvented";
				timeRef = Time.time + 10f;
			}
			else if (!(Time.time <= timeRef))
			{
				// Once the deadline has passed, the probe ends and NAT punchthrough is chosen.
				probingPublicIP = false;
				useNat = true;
				doneTesting = true;
			}
			break;
		case ConnectionTesterStatus.PublicIPNoServerStarted:
			testMessage = "Public IP address but server not initialized, " + "it must be started to check server accessibility. Restart " + "connection test when ready.";
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			testMessage = "Limited NAT punchthrough capabilities. Cannot " + "connect to all types of NAT servers.";
			useNat = true;
			doneTesting = true;
			break;
		case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
			testMessage = "Limited NAT punchthrough capabilities. Cannot " + "connect to all types of NAT servers. Running a server " + "is ill advised as not everyone can connect.";
			useNat = true;
			doneTesting = true;
			break;
		case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
		case ConnectionTesterStatus.NATpunchthroughFullCone:
			testMessage = "NAT punchthrough capable. Can connect to all " + "servers and receive connections from all clients. Enabling " + "NAT punchthrough functionality.";
			useNat = true;
			doneTesting = true;
			break;
		default:
			testMessage = "Error in test routine, got " + connectionTestResult;
			break;
		}
		if (doneTesting)
		{
			if (useNat)
			{
				shouldEnableNatMessage = "When starting a server the NAT " + "punchthrough feature should be enabled (useNat parameter)";
			}
			else
			{
				shouldEnableNatMessage = "NAT punchthrough not needed";
			}
			testStatus = "Done testing";
		}
	}

	public virtual void ResolvePlayerName()
	{
		// Uses the saved name, or SocialKit.playerAlias when none is saved. It writes the name
		// back and skips the name screen.
		localPlayerName = PlayerPrefs.GetString("playerName", SocialKit.playerAlias);
		PlayerPrefs.SetString("playerName", localPlayerName);
		playerNameInput = localPlayerName;
		requirePlayerName = false;
	}

	public virtual void SetOnlineInviteMode()
	{
		print("SetOnlineInviteMode()");
		ResolvePlayerName();
	}

	/// <summary>
	/// Older clients lack the fourth car, so the local car falls back from it to the first.
	/// </summary>
	public virtual void switchFromSuperCar()
	{
		for (int i = 0; i < players; i++)
		{
			if (playerNP[i] == localPlayerNP && playerCarType[i] == 3)
			{
				// Type 3's skins run 0..2, which is within type 0's range of 0..3, so the skin
				// stays valid when only the type changes.
				playerCarType[i] = 0;
				networkView.RPC("updatePlayer", RPCMode.AllBuffered, localPlayerNP, playerCarType[i], playerCarSkin[i], playerReady[i]);
			}
		}
	}

	public virtual void OnNetServerPlayerConnected(string netID)
	{
		print("OnNetServerPlayerConnected(" + netID + ")");
	}

	public virtual void Main()
	{
	}
}
