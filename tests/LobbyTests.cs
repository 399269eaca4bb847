/*
 * Drives the multiplayer lobby ConnectionGUI_NEW.MPMenu through typed text and button clicks, and
 * reads its private fields through Field<T>. The tests cover the name prompt, hosting and starting
 * a race, cycling settings and cars, player order and ready counts, and leaving. Named and Host_
 * are the usual first steps. LanBroadcastTests runs two LANBroadcastService objects over loopback
 * to check that a search either joins an announced address or gives up and hosts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests : SceneTest
{
    ConnectionGUI_NEW menu { get { return ConnectionGUI_NEW.MPMenu; } }

    /// <summary>
    /// The frame after typing lets the prompt take the name, since without a name no OK button is
    /// drawn.
    /// </summary>
    void Named(string name)
    {
        menu.Activate();
        Host.Type(name);
        Host.Frame(0.02f);
        Click("OK");
    }

    void Host_(string name)
    {
        Named(name);
        Click("Host A Game");
    }

    [Fact]
    public void HostedRaceStartsWithTheLobbySettings()
    {
        Host_("Alice");
        // A lobby left with a ready player in it leaves nobody behind in the next one.
        menu.addPlayer(new NetworkPlayer(1), "Bob", new NetworkViewID());
        menu.updatePlayerReady(new NetworkPlayer(1), true, true);
        Click("Disconnect");
        Click("Host A Game");
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        Assert.Contains("label: Alice", Screen());
        Click("Ready?");
        Assert.Contains("button: START!", Screen());
        Click("START!");
        Host.Run(2f);

        Assert.Equal(gameMode.multiplayer, GameManager.game_Mode);
        // The lobby defaults reach GameManager: track 1, 5 laps, one player and no upgrades.
        Assert.Equal((1, 5, 1), (GameManager.race_Track, GameManager.race_Laps, GameManager.race_NumPlayers));
        Assert.Equal("Alice", GameManager.MPplayer[0].name);
        Assert.Equal(new[] { 0, 0, 0, 0 }, GameManager.MPplayer[0].upgrades);
        Assert.Equal("LoadingScreen_Track1", GameManager.loadingScreen);
        Assert.Equal("Track1", Application.loadedLevelName);
        Assert.Contains("label: Waiting for 1 of 1 players to finish loading...", Screen());
    }

    [Fact]
    public void NamePromptNeedsANameAndBackLeavesTheMenu()
    {
        menu.Activate();
        var prompt = Screen();
        Assert.Contains("label: Enter a name to continue...", prompt);
        Assert.DoesNotContain("button: OK", prompt);
        Host.Type("Bob");
        Host.Frame(0.02f);
        Click("OK");
        Assert.Equal("Bob", PlayerPrefs.GetString("playerName"));
        Assert.Contains("button: Join A Game", Screen());

        // Two Backs close the menu object, and nothing is logged as an error.
        Click("Back");
        Click("Back");
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(0, Host.ErrorCount);
    }

    [Fact]
    public void WithoutALanAddressTheMenuSaysSo()
    {
        // A loopback address counts as having no network.
        Network.playerIPAddress = "127.0.0.1";
        Named("Alice");
        Assert.Contains("label: ** NOT CONNECTED TO A NETWORK **", Screen());
    }

    [Fact]
    public void SettingsCarAndPaintCycleWithinTheirBounds()
    {
        Host_("Alice");
        // Laps start at 5, as the hosted race shows. Four clicks reach 9 and the next wraps to 3,
        // so laps run from 3 to 9. Ten TRACK clicks land on 1, and three SPEED clicks land on 0.
        for (int i = 0; i < 10; i++) Click("TRACK");
        for (int i = 0; i < 3; i++) Click("SPEED");
        for (int i = 0; i < 4; i++) Click("LAPS");
        Assert.Equal((1, 0, 9), (Field<int>(menu, "MPRaceSettings_Track"), Field<int>(menu, "MPRaceSettings_Difficulty"), Field<int>(menu, "MPRaceSettings_Laps")));
        Click("LAPS");
        Assert.Equal(3, Field<int>(menu, "MPRaceSettings_Laps"));

        // Four PaintJob clicks wrap the first car's skin back to 0. After three more clicks,
        // clicking car names 0, 1 and 2 in turn reaches car type 3 and resets the skin to 0. That
        // car wraps after three skins, and SuperCar returns to type 0.
        for (int i = 0; i < 4; i++) Click("PaintJob");
        Assert.Equal(0, Field<int[]>(menu, "playerCarSkin")[0]);
        Click("PaintJob");
        Click("PaintJob");
        Click("PaintJob");
        for (int i = 0; i < 3; i++) Click(GameManager.carDisplayName[i]);
        Assert.Equal((3, 0), (Field<int[]>(menu, "playerCarType")[0], Field<int[]>(menu, "playerCarSkin")[0]));
        for (int i = 0; i < 3; i++) Click("PaintJob");
        Assert.Equal(0, Field<int[]>(menu, "playerCarSkin")[0]);
        Click("SuperCar");
        Assert.Equal(0, Field<int[]>(menu, "playerCarType")[0]);
    }

    [Fact]
    public void PlayersAreSortedByIdAndCountedWhenReady()
    {
        PlayerPrefs.SetString("playerName", "Alice");
        // Alice, as the server, holds slot 0. Carol (id 2) is added before Bob (id 1), yet the
        // names end sorted by id, and Bob's ready makes the count 1.
        Network.InitializeServer(4, 25137, false);
        menu.addPlayer(new NetworkPlayer(2), "Carol", new NetworkViewID());
        menu.addPlayer(new NetworkPlayer(1), "Bob", new NetworkViewID());
        menu.updatePlayerReady(new NetworkPlayer(1), true, true);
        Assert.Equal(new[] { "Alice", "Bob", "Carol" }, Field<string[]>(menu, "playerName").Take(3));
        Assert.Equal(1, Field<int>(menu, "playersReady"));

        var car = new GameObject("car");
        GameManager.MPplayer[1].carObject = car;
        car.AddComponent<CarBaseLogic>();
        // Bob leaving flags his car as disconnected and closes his gap in the name list, leaving
        // two players.
        menu.playerLeft(new NetworkPlayer(1));
        Assert.True(car.GetComponent<CarBaseLogic>().disconnected);
        Assert.Equal(new[] { "Alice", "Carol" }, Field<string[]>(menu, "playerName").Take(2));
        Assert.Equal(2, Field<int>(menu, "players"));
    }

    [Fact]
    public void ReadyRequestsCountOnlyOnTheServer()
    {
        var bob = new NetworkPlayer(1);
        menu.addPlayer(bob, "Bob", new NetworkViewID());
        // Before any server exists, slot 0 stays not ready. Once the server starts, the local
        // player holds slot 0 and Bob's ready lands in slot 1.
        menu.updatePlayerReady(bob, true, true);
        Assert.False(Field<bool[]>(menu, "playerReady")[0]);

        Network.InitializeServer(4, 25137, false);
        menu.updatePlayerReady(bob, true, true);
        Assert.Equal(new[] { false, true }, Field<bool[]>(menu, "playerReady").Take(2));
        Assert.Equal(1, Field<int>(menu, "playersReady"));
    }

    [Fact]
    public void RpcsRunHereAsTheOnlyPeer()
    {
        MainMenuScene.Add("UI_InGame(Clone)", typeof(GameUIHandler));
        // With ResultsState loaded, reactivating the lobby clears the state machine.
        StateMachine.LoadSpawnedState(typeof(ResultsState));
        menu.ReactivateLobby();
        Assert.Null(StateMachine.currentState);

        Host_("Alice");
        // KillGame disconnects at once, and 1.5 s later the main menu is loaded with its loading
        // screen.
        menu.KillGame();
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
        Host.Run(1.5f);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal("LoadingScreen_MainMenu", GameManager.loadingScreen);
    }

    [Fact]
    public void ConnectionTestReportsTheTesterAnswer()
    {
        // No frame runs before these reads, so the coroutine reaches its answers inside
        // StartCoroutine.
        menu.StartCoroutine(menu.CheckConnection());
        Assert.Equal("Problem determining NAT capabilities", menu.testMessage);
        Assert.Equal("Done testing", menu.testStatus);
        Assert.Equal("NAT punchthrough not needed", menu.shouldEnableNatMessage);
    }
}

public class LanBroadcastTests : SceneTest
{
    /// <summary>
    /// Every service uses loopback and port 25941, so a searcher and a host in one test reach each
    /// other.
    /// </summary>
    LANBroadcastService Service(string name)
    {
        var lan = MainMenuScene.Add(name, typeof(LANBroadcastService)).GetComponent<LANBroadcastService>();
        lan.broadcastAddress = "127.0.0.1";
        lan.broadcastPort = 25941;
        return lan;
    }

    [Fact]
    public void AnAnnouncementFoundLeadsToJoiningIt()
    {
        string joined = null;
        bool hosted = false;
        LANBroadcastService searcher = Service("searcher"), host = Service("host");
        // The first callback receives the announced address to join. The second runs when the
        // search gives up and this side should host.
        searcher.StartSearchBroadCasting(ip => joined = ip, () => hosted = true);
        host.setLocalIP("10.1.2.3");
        host.StartAnnounceBroadCasting();
        // Up to 100 rounds of a real 5 ms sleep plus one frame, because the announcement arrives
        // through the broadcast port rather than in frame time. The loop stops once an address
        // arrives.
        for (int i = 0; i < 100 && joined == null; i++) { System.Threading.Thread.Sleep(5); Host.Frame(0.02f); }

        Assert.Equal("10.1.2.3", joined);
        Assert.False(hosted);
        host.StopBroadCasting();
    }

    [Fact]
    public void WithNoAnnouncementTheSearcherHosts()
    {
        bool hosted = false;
        Service("searcher").StartSearchBroadCasting(ip => { }, () => hosted = true);
        // The searcher waits more than 4 s, and no more than 5.1 s, before hosting.
        Host.Run(4f);
        Assert.False(hosted);
        Host.Run(1.1f);
        Assert.True(hosted);
    }
}
