/*
 * Coordinates a small peer-to-peer match on Unity's legacy networking. A matchmaker chosen through
 * SetupPhoton or SetupGameService reports a found match. Each peer then broadcasts a handshake
 * carrying its ping score, network GUID and NAT flag, and once enough handshakes arrive every peer
 * runs the same host choice over them. The chosen peer starts a server session and keeps
 * broadcasting its host data, while the others start a client session, wait for that data and
 * retry Network.Connect. Progress and errors go to the main menu through SendMessage, gated by
 * onFeedbackMenu, and ResetGCFacilitator returns the match state to its starting values.
 */
using System.Collections;
using System.Collections.Generic;
using LANTAVAN.Utilities;
using UnityEngine;
using UnityEngine.Networking;

public class MMRGameCenterFacilitator : MonoBehaviour
{
    /// <summary>
    /// Every Debug.Log in this class is gated on this flag.
    /// </summary>
    private bool debug = false;
    /// <summary>
    /// Set only by the first Awake; the static receivers dereference it, so an instance must have
    /// woken before peer messages arrive.
    /// </summary>
    private static MMRGameCenterFacilitator _instance;
    /// <summary>
    /// Moves from disconnected to gameKit when gkMatchFound runs, and to unity once
    /// DetermineBestHost picks a session role or PersistentConnect succeeds.
    /// </summary>
    public enum connectionPhases
    {
        disconnected,
        gameKit,
        unity
    }
    private connectionPhases connectionPhase;
    private bool onMultiplayerMenu;
    private bool onFeedbackMenu;
    /// <summary>
    /// Target pinged by PersistentPing to produce netSpeed.
    /// </summary>
    private string pingTarget = "216.146.38.70";
    /// <summary>
    /// wanIP is written by ResolveExternalIP, shortenedGUID is "|" plus the last six GUID
    /// characters, and wanNetID joins the two.
    /// </summary>
    private string wanIP = string.Empty, shortenedGUID = string.Empty, wanNetID = string.Empty;
    /// <summary>
    /// One HandshakeData per received handshake message; WaitForHandshake and
    /// WaitForFacebookPlayers compare its Count with expectedPlayers.
    /// </summary>
    public ArrayList peerData = new ArrayList();

    // The start state dictates weather our multiplayer calls are originating due to the assumption that
    // the player is already playing multiplayer

    public enum mpStartStates
    {
        /// <summary>
        /// na means the match was found while MainMenu was loaded; coldStartExternal means it was
        /// found in another scene.
        /// </summary>
        na,
        coldStartInternal,
        coldStartExternal
    }
    private mpStartStates startState;
    /// <summary>
    /// Set when a handshake is built so PersistentPing stops overwriting the netSpeed peers were
    /// already sent; cleared again in DetermineBestHost and ResetGCFacilitator.
    /// </summary>
    private bool lockPing;
    /// <summary>
    /// True while ResolveWAMNetworkingID runs; ResetGCFacilitator checks it so a second resolution
    /// is not started.
    /// </summary>
    private bool resolvingWanNetworkID;
    /// <summary>
    /// Keeps the TimeOutGameCenter countdown running; any received handshake or a finished
    /// WaitForHandshake clears it.
    /// </summary>
    private bool timeOutGameCenter;
    /// <summary>
    /// Null until the first recievedHostData; later copies are ignored, and WaitForHostData polls
    /// this field each frame.
    /// </summary>
    public HostData hostData;

    /// <summary>
    /// expectedPlayers counts the other peers, not this one; readyPlayers counts recieveReadyStates
    /// calls.
    /// </summary>
    private int expectedPlayers, readyPlayers;
    /// <summary>
    /// True once Network.Connect has accepted an attempt; it stops a second PersistentConnect from
    /// running at the same time.
    /// </summary>
    private bool connecting;
    /// <summary>
    /// Either the raw ping, 0.7 times the averaged ping, or -1 after the initial pings fail; it is
    /// sent in handshakes and in the host data comment.
    /// </summary>
    private int netSpeed;
    private const int GAME_PORT = 25002;
    private const int MAX_PLAYERS = 4;
    /// <summary>
    /// Both timeout periods are in seconds, counted one per loop pass.
    /// </summary>
    private const int matchTimeoutPeriod = 20;
    private const int facebookTimeoutPeriod = 90;
    /// <summary>
    /// Selects WaitForFacebookPlayers instead of WaitForAllPimedPeers and skips the
    /// TimeOutGameCenter countdown.
    /// </summary>
    public static bool facebookMatchHost = false;
    public static string CustomLoadingString = string.Empty;
    public static MMRGameCenterFacilitator Instance
    {
        get { return _instance; }
    }
   
    public int ExpectedPlayers
    {
        get { return expectedPlayers; }
        set { expectedPlayers = value; }
    }
    public string WanNetID
    {
        get { return wanNetID; }
    }
    public connectionPhases ConnectionPhase
    {
        get { return connectionPhase; }
        set { connectionPhase = value; }
    }
    public HostData ServerHostData
    {
        get { return hostData; }
    }
    public bool OnMultiplayerMenu
    {
        get { return onMultiplayerMenu; }
        set { onMultiplayerMenu = value; }
    }
    public bool OnFeedbackMenu
    {
        get { return onFeedbackMenu; }
        set { onFeedbackMenu = value; }
    }
    public mpStartStates StartState
    {
        get { return startState; }
        set { startState = value; }
    }
    public string WanIP
    {
        get
        {
            // Returns the current value at once; the restarted coroutine only affects later reads.
            if (wanIP == "-1") { StartCoroutine(ResolveWAMNetworkingID()); }
            return wanIP;
        }
    }
    void ShowMPError(string error)
    {
        // Errors are dropped unless the feedback menu is open.
        if (onFeedbackMenu) { GameObject.Find("/MenuLogic").SendMessage("ShowMPError", error); }
    }
    void SetFeedbackMenuItem(int menuItem, string feedbackText)
    {
        // SendMessage carries a single argument, so the row index and text travel as a two-element
        // string array, and only a scene whose name contains MainMenu receives them.
        if (Application.loadedLevelName.Contains("MainMenu"))
        {
            GameObject.Find("/MenuLogic").SendMessage("SetFeedbackMenuItem", new string[2] { menuItem.ToString(), feedbackText });
        }
    }

    // Callback invoked when invites are updated.
    public static event System.Action OnInvitesUpdated;

    /// <summary>
    /// Starting IP and ping resolution here gives netSpeed time to settle before the first
    /// handshake is built.
    /// </summary>
    void Awake()
    {
        StartCoroutine(ResolveWAMNetworkingID());

        //Do not destroy the attached DontDestoryInstantiator, if you do, this also goes - so all good
        DontDestroyOnLoad(transform.parent.transform);

        // Both the parent and this component persist across scene loads, so the object must have a
        // parent transform.
        DontDestroyOnLoad(this);
        this.gameObject.name = this.GetType().ToString();
        // Later copies still persist but are never reachable through Instance or the static
        // receivers.
        if (_instance == null) { _instance = this; }
    }

    // Intialised asynchronously, ensure invite system is ready before starting.
    public static void InitialiseGameService(System.Action callback)
    {
        GPGSMatchMaker service = new GPGSMatchMaker();
        _gameServiceMM = service;
        _gameServiceInvListener = service;

        service.Init((bool succeeded) =>
        {
            // Always continue for now
            callback.Invoke();
        });
        _gameServiceInvListener.OnInvRecieved += UpdateInvites;
    }

    // Calls back when the user has ensured they are logged in, pass true if the user is already logged in.
    // If false then it is not certain if the user is logged in.
    public static void LoginGameService(System.Action<bool> callback)
    {
        GPGSMatchMaker service = _gameServiceMM as GPGSMatchMaker;
        if (service == null)
        {
            if (callback != null)
                callback(false);
            return;
        }

        service.Login(callback);
    }

    /// <summary>
    /// _fbInvListener is only assigned here, so the invite methods below need both Start and
    /// InitialiseGameService to have run.
    /// </summary>
    void Start()
    {
        _fbInvListener = FacebookInviteListener.Instance;
        _fbInvListener.OnInvRecieved += UpdateInvites;
    }

    /// <summary>
    /// Index 0 holds the Facebook listener's invite and index 1 the game service invite.
    /// </summary>
    public RaceInv[] GetInviteData()
    {
        RaceInv[] invites = new RaceInv[2];
        invites[0] = _fbInvListener.CurrentInvite;
        invites[1] = _gameServiceInvListener.CurrentInvite;
        return invites;
    }

    public bool HasInvite()
    {
        // An invite counts as pending when its id is non-empty.
        return !string.IsNullOrEmpty(_fbInvListener.CurrentInvite.id) || !string.IsNullOrEmpty(_gameServiceInvListener.CurrentInvite.id);
    }

    /// <summary>
    /// Static so both listeners' OnInvRecieved events can point at it without an instance.
    /// </summary>
    public static void UpdateInvites()
    {
        if (OnInvitesUpdated != null)
            OnInvitesUpdated();
    }

    public void OpenGameServiceInvites()
    {
        _gameServiceInvListener.OpenInvites();
    }

    public void AcceptGameServiceInvite()
    {
        // Opening the invite first and clearing it afterwards makes HasInvite report false once it
        // has been acted on.
        _gameServiceInvListener.GoToInvite();
        _gameServiceInvListener.ClearInvite();
    }

    public void AcceptFacebookInvite()
    {
        _fbInvListener.ClearInvite();
    }

    public void SetupPhoton()
    {
        // Unsubscribing from the previous matchmaker first keeps gkMatchFound from firing once per
        // earlier setup.
        ClearMatchMaker();
        _matchMaker = PhotonMatchMaker.Instance;
        SubscribeToMatchMaker();
    }

    public void SetupGameService()
    {
        ClearMatchMaker();
        _matchMaker = _gameServiceMM;
        SubscribeToMatchMaker();
    }

    #region MatchMaker

    /// <summary>
    /// The active matchmaker that every match call and message send goes through; null until
    /// SetupPhoton or SetupGameService runs.
    /// </summary>
    private static IMatchMake _matchMaker;
    private static IMatchMake _gameServiceMM;

    private static IInviteListener _fbInvListener;
    private static IInviteListener _gameServiceInvListener;

    /// <summary>
    /// Must only follow ClearMatchMaker, or the handlers would be attached twice to the same
    /// matchmaker.
    /// </summary>
    private void SubscribeToMatchMaker()
    {
        _matchMaker.matchmakerFoundMatch += gkMatchFound;
        _matchMaker.playerConnected += autoMatchPlayerConnected;
    }

    private void ClearMatchMaker()
    {
        if (_matchMaker == null) return;

        _matchMaker.matchmakerFoundMatch -= gkMatchFound;
        _matchMaker.playerConnected -= autoMatchPlayerConnected;
        _matchMaker = null;
    }

    void OnDestroy()
    {
        if (debug) { Debug.Log("Destroying Facilitator"); }
        // Leaves any running match before dropping the handlers.
        if (_matchMaker != null) _matchMaker.disconnectFromMatch();
        ClearMatchMaker();
    }
    /// <summary>
    /// These forwarders dereference _matchMaker directly, so they require a prior SetupPhoton or
    /// SetupGameService.
    /// </summary>
    public string[] GetAllConnectedPlayerIds()
    {
        return _matchMaker.getAllConnectedPlayerIds();
    }

    public string GetPlayerName()
    {
        return _matchMaker.getPlayerName();
    }

    public void FindRandomMatch(int min, int max)
    {
        _matchMaker.FindRandomMatch(min, max);
    }

    public void FindMatchWithInviter(int min, int max)
    {
        _matchMaker.FindMatchWithInviter(min, max);
    }

    #endregion

    #region HostData and CryptoGraphy
    /// <summary>
    /// Runs IP resolution and then the ping benchmark in sequence; for example a GUID ending in
    /// 123456 gives a shortenedGUID of "|123456".
    /// </summary>
    IEnumerator ResolveWAMNetworkingID()
    {
        if (debug) { Debug.Log("Resolving wan id"); }
        shortenedGUID = "|" + Network.player.guid.Substring(Network.player.guid.Length - 6, 6);
        resolvingWanNetworkID = true;
        yield return StartCoroutine(ResolveExternalIP());
        yield return StartCoroutine(PersistentPing());
        resolvingWanNetworkID = false;
    }

    /// <summary>
    /// count is the matchmaker's player count including this device; for example 3 gives
    /// expectedPlayers 2, while 0 means an invite match sized from the connected player ids.
    /// </summary>
    void gkMatchFound(int count)
    {
        if (debug) { Debug.Log("gkMatchFound - Priming Game for multiplayer Play"); }
        if (DetermineMPStartState())
        {
            GameObject.Find("/MenuLogic").SendMessage("ChooseMultiplayerFeedback");
            GameObject.Find("/MultiplayerMenu").SendMessage("ResolvePlayerName");
            if (!facebookMatchHost)
                StartCoroutine(TimeOutGameCenter());
            SetFeedbackMenuItem(0, "Waiting for other players...");
            connectionPhase = connectionPhases.gameKit;
            if (count == 0)
            {
                if (startState == mpStartStates.coldStartInternal || startState == mpStartStates.coldStartExternal)
                {
                    if (debug) { Debug.Log("gkMatchFound - Cold starting - initialising game for multiplayer via invite"); }
                    GameObject.Find("/MultiplayerMenu").SendMessage("SetOnlineInviteMode");
                }
                expectedPlayers = _matchMaker.getAllConnectedPlayerIds().Length;
                if (debug) { Debug.Log("gkMatchFound - Setting Players to " + expectedPlayers); }
            }
            else
            {
                expectedPlayers = count - 1;
                if (debug) { Debug.Log("gkMatchFound - " + "AutoMatched with " + expectedPlayers + " players"); }
            }
            if (debug) { Debug.Log("gkMatchFound - Match Found, and scene ready, Starting facilitation"); }
            // Starting it by name is what lets TimeOutGameCenter and recieveReadyStates stop it
            // with StopCoroutine("WaitForAllPimedPeers").
            if (!facebookMatchHost) StartCoroutine("WaitForAllPimedPeers");
            else StartCoroutine(WaitForFacebookPlayers());

        }
        else
        {
            // Outside MainMenu the facilitation does not start here; the loading screen is shown,
            // time scale is restored to normal and Track_Empty is loaded.
            if (debug) { Debug.Log("gkMatchFound - Externally Cold Starting"); }
            GameObject.Find("/GameManager").SendMessage("showMultiplayerLoadingScreen");
            Time.timeScale = 1;
            Application.LoadLevel("Track_Empty");
        }
    }

    /// <summary>
    /// Besides choosing the branch, this records startState as a side effect.
    /// </summary>
    bool DetermineMPStartState()
    {
        if (Application.loadedLevelName != "MainMenu")
        {
            if (debug) { Debug.Log("DetermineMPStartState - Handling start from external level."); }
            startState = mpStartStates.coldStartExternal;
            return false;
        }
        else
        {
            if (debug) { Debug.Log("DetermineMPStartState - scene already primed"); }
            startState = mpStartStates.na;
            return true;
        }
    }

    /// <summary>
    /// Only waits until the feedback menu is open, then broadcasts this device's handshake and
    /// starts collecting the peers' handshakes.
    /// </summary>
    IEnumerator WaitForAllPimedPeers()
    {
        SetFeedbackMenuItem(0, "Waiting for " + readyPlayers + " of " + expectedPlayers + " players");
        if (debug) { Debug.Log("Waiting for multiplayer Menu"); }
        while (onFeedbackMenu == false)
        { yield return null; }
        if (debug) { Debug.Log("All Peers ready for facilitation"); }
        Handshake();
        StartCoroutine(WaitForHandshake());
    }

    /// <summary>
    /// Counts down once per second from 20 while the flag stays set and the menu is open. With no
    /// handshake, the labels show 20 down to 0, timeLeft reaches -1, and the error path runs.
    /// </summary>
    IEnumerator TimeOutGameCenter()
    {
        if (debug) { Debug.Log("TimeOutGameCenter started"); }
        float timeLeft = matchTimeoutPeriod;
        timeOutGameCenter = true;
        while (timeLeft >= 0 && timeOutGameCenter && onFeedbackMenu)
        {
            yield return new WaitForSeconds(1);
            SetFeedbackMenuItem(0, "Waiting for other players: " + timeLeft + "s");
            timeLeft -= 1;
            yield return null;
        }

        // An early exit through the flag or a closed menu leaves timeLeft above zero, so only the
        // label is updated.
        if (timeLeft <= 0)
        {
            if (debug) { Debug.Log("GameCenter timed out"); }
            StopCoroutine("WaitForAllPimedPeers");
            ShowMPError("Couldn't connect to players");
            StartCoroutine(BackToOnlineMenu());
        }
        else { SetFeedbackMenuItem(0, "Waiting for Info from " + readyPlayers + " of " + expectedPlayers + " players."); }
    }
    /// <summary>
    /// Broadcasts a handshake at once, then waits up to 90 seconds for the expected number of peer
    /// handshakes. If it times out with at least one, the smaller count is adopted and broadcast,
    /// so 2 of 3 arrived makes everyone expect 2. The host is then chosen directly without
    /// WaitForHandshake.
    /// </summary>
    IEnumerator WaitForFacebookPlayers()
    {
        if (debug) { Debug.Log("TimeOutFacebook started"); }
        float timeLeft = facebookTimeoutPeriod;
        
        Handshake();
        while (timeLeft >= 0 && onFeedbackMenu && (peerData.Count < expectedPlayers))
        {
            yield return new WaitForSeconds(1);
            SetFeedbackMenuItem(0, string.Format("Waiting {0}s for players - {1}/{2} connected", timeLeft, peerData.Count, expectedPlayers));
            timeLeft -= 1;
            yield return null;
        }

        // A closed menu ends the attempt quietly without showing an error.
        if (!onFeedbackMenu)
        {
            yield break;
        }

        if (peerData.Count == 0)
        {
            if (debug) { Debug.Log("Couldn't connect to players"); }
            ShowMPError("Couldn't connect to players");
            StartCoroutine(BackToOnlineMenu());
            yield break;
        }

        // Only a real timeout drops the peers that did not answer; otherwise the full count
        // already arrived.
        if (timeLeft < 0)
        {
            expectedPlayers = peerData.Count;
        }

        SendExpectedPlayersMsg();
        // One frame passes between sending the new count and picking the host.
        yield return null;
        DetermineBestHost();
    }

    /// <summary>
    /// Receivers overwrite their own expectedPlayers in receivedExpectedPlayersMsg, which lets
    /// their handshake waits finish at the reduced count.
    /// </summary>
    void SendExpectedPlayersMsg()
    {
        if (debug) { Debug.Log("Sending expected players amount: " + expectedPlayers); }
        byte[] handshakeData = FileIO.SerializeToBytes(expectedPlayers);
        _matchMaker.sendRawMessageToAllPeers("MMRGameCenterFacilitator", "receivedExpectedPlayersMsg", handshakeData, true);
        if (debug) { Debug.Log("Sent handshake message"); }
    }

    void receivedExpectedPlayersMsg(byte[] data)
    {
        int newExpectedPlayers = FileIO.Deserialize<int>(data);
        if (debug) { Debug.Log("Recieved expected player msg"); }
        expectedPlayers = newExpectedPlayers;
    }

    /// <summary>
    /// The three facilitator methods are matched by method name alone, whatever gameObject says;
    /// anything else goes by SendMessage to the named object, and an unknown object is logged and
    /// dropped.
    /// </summary>
    public void ForwardRecievedMessage(string gameObject, string method, byte[] param)
    {
        if (debug) { Debug.Log("forwarding recieved message to " + gameObject + " to send message: " + method + " with param " + param); }

        if (method == "recievedHandshakeData")
        {
            recievedHandshakeData(param);
            return;
        }

        if (method == "recievedHostData")
        {
            recievedHostData(param);
            return;
        }

        if (method == "receivedExpectedPlayersMsg")
        {
            receivedExpectedPlayersMsg(param);
            return;
        }

        GameObject go = GameObject.Find(gameObject);
        if (go == null)
        {
            Debug.Log("Couldn't find " + gameObject);
            return;
        }

        go.SendMessage(method, param);
    }

    /// <summary>
    /// Polls every frame until peerData reaches expectedPlayers, updating the label only when the
    /// count changes, then clears the timeout flag and picks the host.
    /// </summary>
    IEnumerator WaitForHandshake()
    {
        if (debug) { Debug.Log("Waiting for Handshake, peerdata: " + peerData.Count + " expectedPlayers " + expectedPlayers); }
        SetFeedbackMenuItem(0, "Recieved Info from " + peerData.Count + " of " + expectedPlayers + " players");

        int lastCount = peerData.Count;
        if (debug) { Debug.Log("All must be true: " + (peerData.Count < expectedPlayers) + " " + ((expectedPlayers != 0 || peerData.Count != 0))); }
        while (peerData.Count < expectedPlayers && ((expectedPlayers != 0 || peerData.Count != 0)))
        {
            if (debug) { Debug.Log("peer count is: " + peerData.Count + " expected players is " + expectedPlayers); }

            if (peerData.Count != lastCount)
            {
                lastCount = peerData.Count;
                SetFeedbackMenuItem(0, "Recieved Info from " + peerData.Count + " of " + expectedPlayers + " players");
            }

            yield return null;
        }

        timeOutGameCenter = false;
        if (debug) { Debug.Log("Progressed, all is now: " + (peerData.Count >= expectedPlayers) + " " + ((expectedPlayers != 0 || peerData.Count != 0))); }
        if (debug) { Debug.Log("Handshake Recieved"); }
        DetermineBestHost();
    }

    /// <summary>
    /// Every peer runs this same selection over the same handshakes, so all of them should agree on
    /// one host. Only NAT-capable entries qualify, and this device enters only without a public
    /// address. A lower ping wins, and ties go to the GUID with the larger numeric value, so the
    /// GUIDs must parse as numbers. Example: this device has ping 40, peer A has 30 and peer B has
    /// 30 with a larger GUID, so B hosts.
    /// </summary>
    void DetermineBestHost()
    {
        if (debug) { Debug.Log("Determining the best host"); }
        SetFeedbackMenuItem(1, "Determining the best host from among " + peerData.Count + " peers.");

        int bestPing = int.MaxValue;
        string bestGuid = string.Empty;

        // Stays false only when neither this device nor any peer qualified, which sends everyone
        // back to the online menu.
        bool useNat = false;
        if (!Network.HavePublicAddress())
        {
            useNat = true;
            bestPing = netSpeed;
            bestGuid = Network.player.guid;
        }

        // Unlocks netSpeed so later ping runs may update it again.
        lockPing = false;
		
		if (debug) { Debug.Log("Picking Host from among " + peerData.Count + " peers."); }
        foreach (HandshakeData peer in peerData)
        {

            if (peer.natCapable && peer.ping <= bestPing)
            {
                useNat = true;
                if (peer.ping == bestPing)
                {
                    if (double.Parse(peer.guid) > double.Parse(bestGuid))
                    {
                        bestPing = peer.ping;
                        bestGuid = peer.guid;

                    }
                }
                else
                {
                    bestPing = peer.ping;
                    bestGuid = peer.guid;
                }
            }
        }

        if (useNat)
        {
            connectionPhase = connectionPhases.unity;

            SetFeedbackMenuItem(1, "Host Found!");
            if (debug) { Debug.Log("The host has GUID: " + bestGuid + " and ping " + bestPing + ", our GUID:" + Network.player.guid + "  our ping is " + netSpeed + " peerdata lenght " + peerData.Count); }

            bool success;
            // The match uses Contains, so this device hosts when its GUID contains the winning
            // GUID.
            if (Network.player.guid.Contains(bestGuid))
            {
                if (debug) { Debug.Log("This device will host"); }
                SetFeedbackMenuItem(1, "This Device Will host!");
                success = NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server);
                // The host shares its address repeatedly; clients instead wait for that data
                // before connecting.
                StartCoroutine(ResolveAndShareHostData());
            }
            else
            {
                if (debug) { Debug.Log("This device will connect"); }
                SetFeedbackMenuItem(1, "Host Found!");
                success = NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Client);
                StartCoroutine("WaitForHostData");
            }
            if (!success)
            {
                ShowMPError("Error starting Network Session");
            }
        }
        else
        {
            if (debug) { Debug.Log("Notify users that a wifi connection is required for hosting"); }
            SetFeedbackMenuItem(3, "Wifi Host among players required, but not found . . ");
            ShowMPError("Wifi Host among players required, but not found . . ");
            StartCoroutine(BackToOnlineMenu());
        }
    }

    /// <summary>
    /// The session is closed even when the menu has gone; otherwise the error stays visible for
    /// three seconds before the online connection is cancelled.
    /// </summary>
    IEnumerator BackToOnlineMenu()
    {
        NetService.CloseSession();

        // Ensure feedback menu is still active before proceding.
        if (onFeedbackMenu)
        {
            yield return new WaitForSeconds(3);
            GameObject.Find("/MenuLogic").SendMessage("CancelOnlineConnection");
            GameObject.Find("/MenuLogic").SendMessage("CloseMPErrorPanel");
        }
    }
    
    /// <summary>
    /// Describes this device as the server: NAT use follows the lack of a public address, the
    /// comment field carries netSpeed as text, and the address goes into a one-element array
    /// because HostData.ip is a string array.
    /// </summary>
    SerializableHostData ConstructLocalSerializableHostData(string ip)
    {
        return new SerializableHostData()
        {
            useNat = !Network.HavePublicAddress(),
            gameType = "MMR",
            gameName = string.Empty,
            playerLimit = MAX_PLAYERS,
            port = GAME_PORT,
            ip = FormatIPForHostData(ip),
            passwordProtected = false,
            comment = netSpeed.ToString(),
            guid = Network.player.guid
        };

    }

    /// <summary>
    /// Rebuilds a Unity HostData field for field so it can be passed to Network.Connect.
    /// </summary>
    HostData ReconstructHostData(SerializableHostData hostData)
    {
        return new HostData()
        {
            useNat = hostData.useNat,
            gameType = hostData.gameType,
            gameName = hostData.gameName,
            playerLimit = hostData.playerLimit,
            port = hostData.port,
            ip = hostData.ip,
            passwordProtected = hostData.passwordProtected,
            comment = hostData.comment,
            guid = hostData.guid
        };
    }
    string[] FormatIPForHostData(string ipAddress)
    {
        string[] ips = { ipAddress };
        return ips;
    }


    byte[] encodeData(object data)
    {
        return FileIO.SerializeToBytes(data);
    }

    public HostData decodeHostData(byte[] dataBytes)
    {
        return ReconstructHostData(FileIO.Deserialize<SerializableHostData>(dataBytes));
    }

    /// <summary>
    /// Any incoming handshake also stops the TimeOutGameCenter countdown, as a side effect of
    /// decoding.
    /// </summary>
    public HandshakeData decodeHandshakeData(byte[] dataBytes)
    {
        timeOutGameCenter = false;
        SetFeedbackMenuItem(0, "Recieved Info ");
        return FileIO.Deserialize<HandshakeData>(dataBytes);
    }
    /// <summary>
    /// Waits for recievedHostData to fill hostData, then starts PersistentConnect by name so
    /// OnConnectedToServer can stop it.
    /// </summary>
    IEnumerator WaitForHostData()
    {
        if (debug) { Debug.Log("waiting for HostData"); }

        SetFeedbackMenuItem(2, "Waiting for Server Information.");
        while (hostData == null)
        {
            yield return null;
        }

        if (debug) { Debug.Log("HostData Recieved, Connecting"); }
        SetFeedbackMenuItem(2, "Host Information Received!");
        StartCoroutine("PersistentConnect", hostData);
    }

    /// <summary>
    /// Tries up to 10 connections, waiting 10 seconds after each accepted attempt and one frame
    /// after each refused one. The loop reads the hostData field. Exactly 10 attempts gives the
    /// "Could not connect" error, while a missing hostData sets 12 and gives the "Error connecting"
    /// one.
    /// </summary>
    IEnumerator PersistentConnect(HostData serverHostData)
    {
        if (debug) { Debug.Log("About to connect with host data: " + FileIO.SerializeToString(serverHostData)); }
        // A second concurrent run exits after one frame and leaves the first in charge.
        if (connecting) { if (debug) { Debug.Log("Already connecting, bail out"); } yield return null; yield break; }
        int connectionAttempts = 0;
        while (!Network.isClient || connectionPhase != connectionPhases.unity)
        {
            if (hostData != null)
            {
                if (debug) { Debug.Log("Trying to connect to the network"); }
                NetworkConnectionError err = Network.Connect(hostData);
                if (debug) { Debug.Log("Connect to the network resulted in: " + err); }
                
                if (err != NetworkConnectionError.NoError) { if (debug) { Debug.Log(err); } connectionAttempts++; yield return null; }
                else
                {
                    connecting = true;
                    if (debug) { Debug.Log("Attempting connection " + (connectionAttempts + 1) + " of " + 10); }
                    SetFeedbackMenuItem(2, "Attempting connection " + (connectionAttempts + 1) + " of " + 10);
                    connectionAttempts++;
                    yield return StartCoroutine(WaitForSecondsCS(10));
                }
            }
            else
            {
                if (!Network.isClient)
                {
                    if (debug) { Debug.Log("Oh Noooo! We're connecting without HostData, bail out!!"); }
                    connectionAttempts = 12;
                }
                break;
            }

            if (connectionAttempts >= 10) { break; }
        }

        connecting = false;
        if (connectionAttempts >= 10)
        {
            if (connectionAttempts == 10)
            {
                ShowMPError("Could not connect to peer's server");
            }
            else if (connectionAttempts >= 10)
            {
                ShowMPError("Error connecting to peer's server");
            }

            if (debug) { Debug.Log("Could not connect to peer's server"); }
            yield return StartCoroutine(WaitForSecondsCS(4));
            if (onFeedbackMenu) { GameObject.Find("/MenuLogic").SendMessage("CancelOnlineConnection"); }
            yield break;
        }
        if (debug) { Debug.Log("Connection Established"); }
        SetFeedbackMenuItem(2, "Connection Established!");
        connectionPhase = connectionPhases.unity;
    }
    /// <summary>
    /// Retries a fresh ping each second until one answers, giving up after 12 tries, which sets
    /// netSpeed to -1 and waits 10 seconds. It then takes 12 sequential pings and averages them
    /// with integer division; a total of 1200 gives 100, stored as 70.
    /// </summary>
    IEnumerator PersistentPing()
    {
        Ping connectionTest = new Ping(pingTarget);
        int connectionTestRetries = 0;

        while (connectionTest.time < 0 && connectionTestRetries < 12)
        {
            connectionTest = new Ping(pingTarget);
            yield return StartCoroutine(WaitForSecondsCS(1));
            connectionTestRetries++;
        }

        if (connectionTestRetries >= 12)
        {
            if (debug) { Debug.Log("Could not retrive IP server, retrying in " + 10); }
            netSpeed = -1;
            yield return WaitForSecondsCS(10);
        }

        // The raw ping is stored at once, so a handshake built during the averaging still carries
        // a value.
        netSpeed = connectionTest.time;
        int allThePings = 0;
        Ping[] pings = new Ping[12];
        for (int i = 0; i < pings.Length; i++)
        {
            pings[i] = new Ping(pingTarget);
            while (!pings[i].isDone)
            {
                yield return null;
            }

            allThePings += pings[i].time;
        }
        int averagePing = allThePings / pings.Length;
        if (!lockPing) { netSpeed = BenchmarkDevice(averagePing); }

    }

    /// <summary>
    /// Truncates toward zero, so a ping of 57 becomes 39.
    /// </summary>
    int BenchmarkDevice(int ping)
    {
        float scale = 0.7f;
        return (int)(scale * ping);
    }
    /// <summary>
    /// Measured on scaled Time.time, so a time scale of zero stalls this wait.
    /// </summary>
    IEnumerator WaitForSecondsCS(float delay)
    {
        float timer = Time.time + delay;
        while (Time.time < timer) { yield return null; }
    }
    /// <summary>
    /// The do-while sends the host data at least once, then resends every three seconds until a
    /// client connects or the menu closes.
    /// </summary>
    IEnumerator ResolveAndShareHostData()
    {
        if (debug) { Debug.Log("Resolving Wan IP"); }

        SetFeedbackMenuItem(2, "Resolving IP address.");
        if (wanIP == string.Empty) { yield return StartCoroutine(ResolveExternalIP()); }
        yield return wanIP;
        do
        {
            ShareServerDetails(wanIP);
            yield return new WaitForSeconds(3);
        } while (Network.connections.Length == 0 && onFeedbackMenu);
    }

    /// <summary>
    /// Queries each lookup in order with a three-second limit and stops at the first response that
    /// passes ValidateIPv4. Responses at indexes 1, 4 and 5 go through TryExtractIp first. If none
    /// passes, wanIP keeps the last response text, which may be empty or invalid.
    /// </summary>
    public IEnumerator ResolveExternalIP()
    {
        string changeMadeToIp;
        if (wanIP == string.Empty)
        {
            changeMadeToIp = "Recieved WAN IP as: ";
        }
        else
        {
            changeMadeToIp = "Updated WAN IP to: ";
        }
        List<string> ipsToCheck = new List<string>
        {
            "http://checkip.amazonaws.com/", "216.146.38.70", "http://icanhazip.com/", "https://wtfismyip.com/text",
            "http://checkip.dyn.com", "216.146.43.70"
        };

        HashSet<int> indexesToStrip = new HashSet<int> {1, 4, 5};

        string ip = string.Empty;

        for (int i = 0; i < ipsToCheck.Count; i++)
        {
            bool timedOut = false;
            float startTime = Time.time;
            using (UnityWebRequest www = UnityWebRequest.Get(ipsToCheck[i]))
            {
                www.Send();

                while (!www.isDone)
                {
                    if (Time.time - startTime > 3f)
                    {
                        www.Abort();
                        timedOut = true;
                        break;
                    }

                    yield return null;
                }

                bool valid = false;

                if (www.isError || timedOut)
                {
                    if (debug) { Debug.Log(string.Format("WWW call {0} to find external ip failed: {1}", i, timedOut ? "Timed out" : www.error)); }
                }
                else
                {
                    ip = www.downloadHandler.text;
                    ip = ip.Replace("\n", string.Empty);
                    if (debug) { Debug.Log("WWW call succeeded with: " + ip); }

                    if (indexesToStrip.Contains(i))
                    {
                        string outString;
                        TryExtractIp(ip, out outString);
                        ip = outString;
                    }

                    valid = ValidateIPv4(ip);
                }

                if (valid)
                {
                    if (debug) { Debug.Log("Validated Wan ip, setting to : " + ip + " on attempt: " + i); }
                    break;
                }
                else
                {
                    if (debug) { Debug.Log("Could not validate ip : " + ip + " on attempt: " + i); }
                }

                
            }
        }

        wanIP = ip;
        wanNetID = wanIP + shortenedGUID;
        if (debug) { Debug.Log(changeMadeToIp + wanIP); }
    }

    /// <summary>
    /// Takes the text starting two characters after the first colon, up to the first '&lt;'. With
    /// no colon, IndexOf gives -1 and the cut starts at index 1. A missing '&lt;' makes Substring
    /// throw, which yields an empty string; the caller uses only output.
    /// </summary>
    private bool TryExtractIp(string input, out string output)
    {
        try
        {
            input = input.Substring(input.IndexOf(":") + 2);
            output = input.Substring(0, input.IndexOf("<"));
            return true;
        }
        catch (System.Exception)
        {
            output = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Checks shape only: four dot-separated parts of at most three characters each. The characters
    /// and numeric ranges are not examined.
    /// </summary>
    public bool ValidateIPv4(string ipString)
    {
        if (debug) { Debug.Log("|" + ipString + "|"); }
        if (string.IsNullOrEmpty(ipString))
        {
            return false;
        }

        string[] splitValues = ipString.Split('.');
        if (splitValues.Length != 4)
        {
            return false;
        }

        for (int j = 0; j < splitValues.Length; j++)
        {
            if (splitValues[j].Length > 3)
            {
                return false;
            }
        }

        return true;
    }
    void ShareServerDetails(string ipAddress)
    {
        if (debug) { Debug.Log("Sharing Server HostData"); }
        // The label assumes every expected peer has reported, since this runs only after the host
        // was chosen.
        SetFeedbackMenuItem(0, "Received Info From " + expectedPlayers + " of " + expectedPlayers);
        SetFeedbackMenuItem(1, "This Device Will host!");
        SetFeedbackMenuItem(2, "Info sent, Waiting for Peers.");
        SerializableHostData data = ConstructLocalSerializableHostData(ipAddress);
        byte[] dataBytes = encodeData(data);
        _matchMaker.sendRawMessageToAllPeers("MMRGameCenterFacilitator", "recievedHostData", dataBytes, true);

        if (debug) { Debug.Log("HostData Sent."); }
        if (debug) { Debug.Log("Sending host data: " + FileIO.SerializeToString(decodeHostData(dataBytes))); }
    }

    /// <summary>
    /// Broadcasts this device's handshake to every peer; the overload below targets a single
    /// late-joining player.
    /// </summary>
    void Handshake()
    {
        if (debug) { Debug.Log("Sending Handshake to " + expectedPlayers + " players"); }
        HandshakeData data = ConstructHandshakeData();
        byte[] dataBytes = encodeData(data);
        _matchMaker.sendRawMessageToAllPeers("MMRGameCenterFacilitator", "recievedHandshakeData", dataBytes, true);
        if (debug) { Debug.Log("Sent handshake message"); }
    }

    void Handshake(string playerID)
    {
        if (debug) { Debug.Log("Sending Handshake to " + playerID); }

        string[] playerIDs = new string[1] { playerID };
        _matchMaker.sendRawMessageToPeers(playerIDs, "MMRGameCenterFacilitator", "recievedHandshakeData", encodeData(ConstructHandshakeData()), false);
    }

    /// <summary>
    /// Building a handshake sets lockPing, so the netSpeed peers receive is not overwritten by a
    /// later ping result. NAT capability is reported as the lack of a public address.
    /// </summary>
    HandshakeData ConstructHandshakeData()
    {
        if (debug) { Debug.Log("Constructing handshake Data with " + netSpeed + " " + Network.player.guid + " " + !Network.HavePublicAddress()); }
        lockPing = true;
        StopCoroutine("PersistentPing");
        resolvingWanNetworkID = false;
        return new HandshakeData(netSpeed, Network.player.guid, !Network.HavePublicAddress());
    }

    void autoMatchPlayerConnected(string playerID)
    {
        if (debug) { Debug.Log("Handling late connection from player: " + playerID); }
        Handshake(playerID);
    }

    /// <summary>
    /// When the count reaches expectedPlayers, the menu wait is stopped and the handshake exchange
    /// begins. With 3 expected, the third call shows "Waiting for 0 of 3".
    /// </summary>
    public void recieveReadyStates(string readyFlag)
    {
        readyPlayers++;
        if (debug) { Debug.Log("Another Peer ready, (" + readyPlayers + " of " + expectedPlayers + ")"); }
        SetFeedbackMenuItem(0, "Waiting for " + (expectedPlayers - readyPlayers) + " of " + expectedPlayers + " players.");
        if (readyPlayers >= expectedPlayers)
        {
            StopCoroutine("WaitForAllPimedPeers");
            Handshake();
            StartCoroutine(WaitForHandshake());
        }
    }

    /// <summary>
    /// Static so ForwardRecievedMessage can route it; because the host resends every three seconds,
    /// only the first copy is kept.
    /// </summary>
    public static void recievedHostData(byte[] hostDataBytes)
    {
        if (_instance.debug) { Debug.Log("Recieved host data"); }
        if (_instance.hostData == null)
        {
            _instance.hostData = _instance.decodeHostData(hostDataBytes);
        }
    }

    /// <summary>
    /// Appends every handshake received, growing the count the wait loops compare with
    /// expectedPlayers.
    /// </summary>
    public static void recievedHandshakeData(byte[] handshakeDataBytes)
    {
        if (_instance.debug) { Debug.Log("Recieved handshake data"); }
        _instance.peerData.Add(_instance.decodeHandshakeData(handshakeDataBytes));
        if (_instance.debug) { Debug.Log("Handshake data now at lenght: " + _instance.peerData.Count); }
    }

    #endregion

    /// <summary>
    /// Unity's connect callback ends the retry loop; StopCoroutine by name works because
    /// PersistentConnect was started by name.
    /// </summary>
    void OnConnectedToServer()
    {
        StopCoroutine("PersistentConnect");
    }

    /// <summary>
    /// Leaves and cancels any match, restores every match field to its initial value with a fresh
    /// peer list, restarts IP and ping resolution unless it is already running, and blanks feedback
    /// rows 0 to 2.
    /// </summary>
    public void ResetGCFacilitator()
    {
        if (_matchMaker != null)
        {
            _matchMaker.disconnectFromMatch();
            _matchMaker.cancelMatchRequest();
        }
        connectionPhase = connectionPhases.disconnected;
        expectedPlayers = 0;
        readyPlayers = 0;
        peerData = new System.Collections.ArrayList();
        startState = mpStartStates.na;
        lockPing = false;
        if (connecting) { StopCoroutine("PersistentConnect"); }
        connecting = false;
        timeOutGameCenter = false;
        hostData = null;
        if (!resolvingWanNetworkID) { StartCoroutine(ResolveWAMNetworkingID()); }
        SetFeedbackMenuItem(0, string.Empty);
        SetFeedbackMenuItem(1, string.Empty);
        SetFeedbackMenuItem(2, string.Empty);
    }
}
