/*
 * Checks MMRGameCenterFacilitator, which finds random or invited matches over Photon or the game
 * service, collects peers' handshakes, picks a host and connects the others. Tests reach it
 * through its Instance and read the menu's feedback and error texts. Private calls non-public
 * methods by reflection, and Peers sets up a handshake round before host selection. Data between
 * devices travels through ForwardRecievedMessage as serialized bytes, addressed by object and
 * method name.
 */
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;
using LANTAVAN.Utilities;
using UnityEngine;
using Xunit;

public class MatchmakingTests : SceneTest
{
    static MMRGameCenterFacilitator Facilitator { get { return MMRGameCenterFacilitator.Instance; } }
    static string Feedback { get { return MenuLogic.Instance.mpFeedbackText.text; } }

    /// <summary>
    /// Finds a non-public instance method by name and invokes it. Out parameters come back in the
    /// args array, which WanAddressChecks reads.
    /// </summary>
    static object Private(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(target, args);
    }

    [Fact]
    public void RandomPhotonMatchReachesTheFeedbackMenu()
    {
        Facilitator.SetupPhoton();
        // A search given up during the countdown leaves no countdown behind.
        Facilitator.FindRandomMatch(2, 4);
        Host.Run(0.1f);
        // Bob's arrival starts a countdown that the reset cancels. After 31 s, the new search must
        // be alone in its room.
        PhotonMatchMaker.Instance.OnPhotonPlayerConnected(new PhotonPlayer(2, "Bob"));
        Facilitator.ResetGCFacilitator();
        Host.Run(31f);
        Facilitator.FindRandomMatch(2, 4);
        Host.Run(0.1f);
        Assert.Equal(1, PhotonNetwork.playerList.Length);

        // A second player joins the room this player made.
        PhotonMatchMaker.Instance.OnPhotonPlayerConnected(new PhotonPlayer(2, "Bob"));
        // The room stays open for 29 s after Bob joins and is closed by 30.1 s. The lobby then
        // moves to the feedback menu, with this device hosting as LocalPlayer.
        Host.Run(29f);
        Assert.True(PhotonNetwork.room.IsOpen);
        Host.Run(1.1f);

        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.True(Facilitator.OnFeedbackMenu);
        Assert.True(MenuLogic.Instance.mpFeedbackPanel.activeSelf);
        Assert.Contains("This Device Will host!", Feedback);
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        Assert.Equal("LocalPlayer", Field<string[]>(ConnectionGUI_NEW.MPMenu, "playerName")[0]);
    }

    [Fact]
    public void CancelAfterAnOnlineStartClosesTheMatch()
    {
        Facilitator.SetupPhoton();
        // Custom details with room race42 make the session an online invite. Cancelling 2 s in
        // must leave no room, no host flag and no expected players.
        PhotonMatchMaker.Instance.SetCustomMatchDetails("race42", true, 3);
        NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.OnlineInvite);
        Host.Run(2f);
        MenuLogic.Instance.CancelOnlineConnection();
        Host.Run(1f);
        Assert.Null(PhotonNetwork.room);
        Assert.False(MMRGameCenterFacilitator.facebookMatchHost);
        Assert.Equal(0, Facilitator.ExpectedPlayers);

        // Off the local network the online match closes all the same.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.OnlineInvite);
        Host.Run(2f);
        Assert.NotNull(PhotonNetwork.room);
        MenuLogic.Instance.CancelOnlineConnection();
        Host.Run(1f);
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void MatchFoundOutsideTheMenuLoadsIt()
    {
        Facilitator.SetupPhoton();
        // A match found while a track is loaded switches to Track_Empty with the main menu's
        // loading screen.
        Host.LoadScene("Track2");
        Facilitator.FindMatchWithInviter(2, 4);
        Host.Run(0.1f);
        Assert.Equal("Track_Empty", Application.loadedLevelName);
        Assert.Equal("LoadingScreen_MainMenu", GameManager.loadingScreen);
    }

    [Fact]
    public void InvitedPhotonMatchWithNobodyJoiningGoesBack()
    {
        Facilitator.SetupPhoton();
        PhotonMatchMaker.Instance.SetCustomMatchDetails("room1", true, 3);
        Facilitator.FindMatchWithInviter(2, 4);
        Host.Run(0.1f);
        Assert.True(MMRGameCenterFacilitator.facebookMatchHost);
        Assert.Equal("room1", PhotonNetwork.room.Name);
        while (Time.time < 130f && MenuLogic.Instance.mpErrorText.text.Length == 0) Host.Frame(0.1f);
        Assert.Equal("Couldn't connect to players", MenuLogic.Instance.mpErrorText.text);
        Assert.True(Time.time > 90f);
        Host.Run(3.1f, 0.1f);
        Assert.False(Facilitator.OnFeedbackMenu);
        Assert.False(MenuLogic.Instance.mpFeedbackPanel.activeSelf);
    }

    [Fact]
    public void GameServiceRoomNeverFills()
    {
        Facilitator.SetupGameService();
        Facilitator.FindMatchWithInviter(2, 4);
        // The game service path only shows the invitation screen. Its room reports not connected,
        // and the feedback panel stays hidden.
        Host.Run(1f);
        Assert.False(MenuLogic.Instance.mpFeedbackPanel.activeSelf);
        Assert.Contains("GPGS: showing the invitation screen", Host.Log);
        Assert.Contains("OnRoomConnected: False", Host.Log);
    }

    [Fact]
    public void SignInRunsOnceAndCanBeHeldBack()
    {
        // The test setup has already signed in once, as the single analytics line shows. With
        // PreventGoogleLogin set, a fresh Start skips sign-in, yet an explicit LoginGameService
        // still succeeds.
        Assert.True(Social.localUser.authenticated);
        Assert.Single(Host.Log, "Analytics: Social:GameService:Authenticated");
        Assert.Equal(0, PlayerPrefs.GetInt("PreventGoogleLogin"));

        Host.Reset();
        PlayerPrefs.SetInt("PreventGoogleLogin", 1);
        Start();
        Assert.False(Social.localUser.authenticated);
        bool signedIn = false;
        MMRGameCenterFacilitator.LoginGameService(ok => signedIn = ok);
        Assert.True(signedIn && Social.localUser.authenticated);
    }

    [Fact]
    public void InvitationsAreHeldUntilAccepted()
    {
        Assert.False(Facilitator.HasInvite());
        // With no invite, every slot of GetInviteData has a null id.
        Assert.All(Facilitator.GetInviteData(), i => Assert.Null(i.id));

        int updates = 0;
        System.Action counted = () => updates++;
        MMRGameCenterFacilitator.OnInvitesUpdated += counted;
        try
        {
            // Calling the configured InvitationDelegate must raise OnInvitesUpdated exactly once.
            // The handler is removed in finally so the static event keeps no leftover subscriber.
            PlayGamesPlatform.Instance.Configuration.InvitationDelegate(new Invitation("inv1", new Participant("Bob", "p_2")), false);
        }
        finally { MMRGameCenterFacilitator.OnInvitesUpdated -= counted; }

        Assert.Equal(1, updates);
        Assert.True(Facilitator.HasInvite());
        // The Google Play invite lands in slot 1, and accepting it clears HasInvite.
        Assert.Equal(("inv1", "Bob", "Google Play"), (Facilitator.GetInviteData()[1].id, Facilitator.GetInviteData()[1].name, Facilitator.GetInviteData()[1].platform));
        Facilitator.AcceptGameServiceInvite();
        Assert.False(Facilitator.HasInvite());
    }

    [Fact]
    public void PeerMessagesTravelAsBytesToTheirReceivers()
    {
        // The object and method names pick the handler. Facilitator messages are deserialized into
        // peerData, ServerHostData or ExpectedPlayers, while another object's method receives the
        // bytes unchanged.
        Facilitator.ForwardRecievedMessage("MMRGameCenterFacilitator", "recievedHandshakeData", FileIO.SerializeToBytes(new HandshakeData(40, "123", true)));
        var handshake = (HandshakeData)Facilitator.peerData[0];
        Assert.Equal((40, "123", true), (handshake.ping, handshake.guid, handshake.natCapable));

        var host = new SerializableHostData { ip = new[] { "10.0.0.9" }, port = 25002, guid = "77", comment = "5", gameType = "MMR" };
        Facilitator.ForwardRecievedMessage("MMRGameCenterFacilitator", "recievedHostData", FileIO.SerializeToBytes(host));
        Assert.Equal(("10.0.0.9", 25002, "77"), (Facilitator.ServerHostData.ip[0], Facilitator.ServerHostData.port, Facilitator.ServerHostData.guid));

        Facilitator.ForwardRecievedMessage("MMRGameCenterFacilitator", "receivedExpectedPlayersMsg", FileIO.SerializeToBytes(3));
        Assert.Equal(3, Facilitator.ExpectedPlayers);

        var receiver = MainMenuScene.Add("Receiver", typeof(BytesReceiver)).GetComponent<BytesReceiver>();
        Facilitator.ForwardRecievedMessage("Receiver", "Got", new byte[] { 1, 2 });
        Assert.Equal(new byte[] { 1, 2 }, receiver.got);
    }

    /// <summary>
    /// Got is private and is reached by name through ForwardRecievedMessage.
    /// </summary>
    public class BytesReceiver : MonoBehaviour
    {
        public byte[] got;
        void Got(byte[] data) { got = data; }
    }

    [Fact]
    public void GameServiceMessagesArePackedAndUnpacked()
    {
        var matchMaker = new GPGSMatchMaker();
        // PackMessage wraps target, method and payload into one array. A packet received from p_2
        // is unpacked and forwarded, which sets ExpectedPlayers to 2.
        var packed = (byte[])Private(matchMaker, "PackMessage", "MMRGameCenterFacilitator", "receivedExpectedPlayersMsg", FileIO.SerializeToBytes(2));
        matchMaker.OnRealTimeMessageReceived(true, "p_2", packed);
        Assert.Equal(2, Facilitator.ExpectedPlayers);
    }

    void Peers(params HandshakeData[] peers)
    {
        // Sets this device's netSpeed to 100, adds the peers' handshakes, and then runs
        // DetermineBestHost on the feedback menu.
        SetField(Facilitator, "netSpeed", 100);
        Facilitator.SetupPhoton();
        foreach (HandshakeData peer in peers) Facilitator.peerData.Add(peer);
        Facilitator.OnFeedbackMenu = true;
        Private(Facilitator, "DetermineBestHost");
    }

    [Fact]
    public void LowestPingHostsAndThisDeviceSharesItsHostData()
    {
        // Against netSpeed 100, the 50 ping peer is not NAT capable and the 200 ping peer is
        // slower, so this device hosts. Half a second later it has sent its host data.
        Peers(new HandshakeData(200, "1", true), new HandshakeData(50, "2", false));
        Assert.Contains("This Device Will host!", Feedback);
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        Host.Run(0.5f);
        Assert.Contains("Info sent, Waiting for Peers.", Feedback);
    }

    [Fact]
    public void AFasterPeerOrATieWithALargerGuidHostsAndThisDeviceConnects()
    {
        // Both pings are 100, and the peer's guid is this device's guid with 9 in front. So the
        // peer hosts, and this device waits as a client.
        Peers(new HandshakeData(100, "9" + Network.player.guid, true));
        Assert.True(NetService.connection.sessionMode == NetConnection.SessionMode.Client);
        Assert.Contains("Waiting for Server Information.", Feedback);

        // Loopback host data on port 25002 gets no answer, so ten attempts run past 100 s before
        // the error appears.
        Facilitator.ForwardRecievedMessage("MMRGameCenterFacilitator", "recievedHostData", FileIO.SerializeToBytes(new SerializableHostData { ip = new[] { "127.0.0.1" }, port = 25002 }));
        while (Time.time < 130f && MenuLogic.Instance.mpErrorText.text.Length == 0) Host.Frame(0.1f);
        Assert.Contains("Attempting connection 10 of 10", Feedback);
        Assert.True(Time.time > 100f);
        Assert.Equal("Could not connect to peer's server", MenuLogic.Instance.mpErrorText.text);
    }

    [Fact]
    public void HostDataWithNoAddressFailsEachAttemptAndGivesUp()
    {
        Peers(new HandshakeData(100, "9" + Network.player.guid, true));
        // An empty address fails each attempt quickly, so the error appears within 1 s.
        Facilitator.ForwardRecievedMessage("MMRGameCenterFacilitator", "recievedHostData", FileIO.SerializeToBytes(new SerializableHostData { ip = new[] { "" }, port = 25002 }));
        Host.Run(1f);
        Assert.Equal("Could not connect to peer's server", MenuLogic.Instance.mpErrorText.text);
    }

    [Fact]
    public void WanAddressChecks()
    {
        Host.Run(0.5f);
        // WanNetID is "|" plus the last six characters of this player's guid, and WanIP stays
        // empty.
        Assert.Equal("|" + Network.player.guid.Substring(Network.player.guid.Length - 6), Facilitator.WanNetID);
        Assert.Equal("", Facilitator.WanIP);

        // Four dot-separated parts are required. Letters pass, but a four-character part fails.
        Assert.True(Facilitator.ValidateIPv4("1.2.3.4"));
        Assert.True(Facilitator.ValidateIPv4("a.b.c.d"));
        Assert.False(Facilitator.ValidateIPv4("1.2.3"));
        Assert.False(Facilitator.ValidateIPv4("1234.1.1.1"));
        Assert.False(Facilitator.ValidateIPv4(""));

        // The address after "Current IP Address: " comes back through the out argument. With no
        // match, that argument is set to an empty string.
        object[] args = { "<body>Current IP Address: 1.2.3.4</body>", null };
        Assert.True((bool)Private(Facilitator, "TryExtractIp", args));
        Assert.Equal("1.2.3.4", args[1]);
        args = new object[] { "no address", null };
        Assert.False((bool)Private(Facilitator, "TryExtractIp", args));
        Assert.Equal("", args[1]);
    }

    [Fact]
    public void ResetReturnsTheFacilitatorToItsStart()
    {
        // After a handshake round, reset returns the phase, expected players, peers, host data,
        // start state and feedback to their starting values.
        Peers(new HandshakeData(200, "1", true));
        Facilitator.ExpectedPlayers = 3;
        Facilitator.ResetGCFacilitator();

        Assert.Equal(MMRGameCenterFacilitator.connectionPhases.disconnected, Facilitator.ConnectionPhase);
        Assert.Equal(0, Facilitator.ExpectedPlayers);
        Assert.Empty(Facilitator.peerData);
        Assert.Null(Facilitator.ServerHostData);
        Assert.Equal(MMRGameCenterFacilitator.mpStartStates.na, Facilitator.StartState);
        Assert.Equal("", Feedback);
    }
}
