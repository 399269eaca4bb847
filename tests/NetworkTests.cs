/*
 * Tests for the network layer: LAN and online session start-up, the server's client-version check,
 * the byte format used to sync cars, the bit streams, the state pipe and the interpolation of
 * remote rigidbodies. Much of the state involved is static on NetService, so each test closes its
 * session or restores what it changed. Field and SetField reach private members by name, and
 * Logged searches Host.Log. Time-based behaviour is checked by advancing Host by an exact number
 * of seconds on either side of the expected timeout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SessionTests : SceneTest
{
    /// <summary>
    /// Looked up on every use from the root "/NetService" object, so it always reflects the current
    /// scene.
    /// </summary>
    static LANBroadcastService Lan { get { return GameObject.Find("/NetService").GetComponent<LANBroadcastService>(); } }

    [Fact]
    public void LanServerSessionStartsAndAnnounces()
    {
        int initialized = 0;
        // Counts server-initialized events. Unsubscribing in finally stops the static event from
        // keeping this counter for later tests, even if StartSession throws.
        NetService.NetEventHandlerNoArgs counted = () => initialized++;
        NetService.eventServerInitialized += counted;
        try
        {
            Assert.True(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server));
        }
        finally { NetService.eventServerInitialized -= counted; }

        Assert.Equal(1, initialized);
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        // A server's netID is its own IP address, and it is also the serverNetID.
        Assert.Equal(Network.player.ipAddress, NetService.netID);
        Assert.Equal(NetService.netID, NetService.serverNetID);
        Assert.True(NetService.isServer);
        Assert.False(NetService.isConnected);
        Assert.True(Field<bool>(Lan, "_announcing"));

        // Blocking stops the LAN announce, disables the broadcast component and sets
        // maxConnections to -1.
        NetService.BlockIncomingConnections();
        Assert.False(Field<bool>(Lan, "_announcing") || Lan.enabled);
        Assert.Equal(-1, Network.maxConnections);

        NetService.CloseSession();
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
        Assert.False(NetService.isServer);
    }

    [Fact]
    public void ClientWithNoHostFoundBecomesTheServer()
    {
        Lan.broadcastPort = 25942;
        // In client mode the service first searches the LAN and is not yet the server.
        Assert.True(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Client));
        Assert.True(Field<bool>(Lan, "_searching"));
        Assert.False(NetService.isServer);
        // After 5.5 s with no host answering, the client is expected to promote itself to server.
        Host.Run(5.5f);

        Assert.True(Logged("OnClientDecidedToStartServer"));
        Assert.True(NetService.isServer);
        Assert.Equal(NetworkPeerType.Server, Network.peerType);
        NetService.CloseSession();
    }

    [Fact]
    public void LanSessionNeedsALan()
    {
        // With only carrier data reachable, a LAN server session is refused and the peer stays
        // disconnected.
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Assert.False(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server));
        Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
    }

    [Fact]
    public void OnlineSessionsGoThroughTheFacilitator()
    {
        // With wanIP set to "-1" and OnFeedbackMenu on, an online auto-match fails at once and
        // shows the unavailable message.
        SetField(MMRGameCenterFacilitator.Instance, "wanIP", "-1");
        MMRGameCenterFacilitator.Instance.OnFeedbackMenu = true;
        Assert.False(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.OnlineAutoMatch));
        Assert.Equal("Connection currently unavailable.", MenuLogic.Instance.mpErrorText.text);

        SetField(MMRGameCenterFacilitator.Instance, "wanIP", string.Empty);
        MMRGameCenterFacilitator.Instance.SetupPhoton();
        Assert.True(NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.OnlineInvite));
        Host.Run(0.1f);
        // Nobody is expected, so the facilitator gives up at once and closes the session it started.
        Assert.True(Logged("Photon: created room  with this player alone"));
        Assert.Equal("Couldn't connect to players", MenuLogic.Instance.mpErrorText.text);
        Assert.False(MMRGameCenterFacilitator.facebookMatchHost);
        Assert.Null(PhotonNetwork.room);
    }

    [Fact]
    public void MessagesReachTheObjectItselfWithNoSession()
    {
        // With no session open, every route delivers the message to the object itself, by method
        // name, in call order.
        var receiver = MainMenuScene.Add("receiver", typeof(Receiver)).GetComponent<Receiver>();
        NetService.BroadcastMessageToEveryone(receiver, "Got", "all", true);
        NetService.SendMessageToServer(receiver, "Got", "server", true);
        NetService.SendMessageToOthers(receiver, "Got", "others", true);
        Assert.Equal(new[] { "all", "server", "others" }, receiver.got);
    }

    /// <summary>
    /// Got is private and is only reached through the method name passed to NetService.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public List<string> got = new List<string>();
        void Got(string data) { got.Add(data); }
    }
}

public class VersionTests : SceneTest
{
    NetConnectionUnityNetwork Server()
    {
        // Assumes a TCP server session creates a NetConnectionUnityNetwork, which the cast relies
        // on.
        NetService.StartSession(NetService.ConnectionMode.TCP, NetConnection.SessionMode.Server);
        return (NetConnectionUnityNetwork)NetService.connection;
    }

    [Fact]
    public void AnOlderClientLowersTheMinimumUntilItLeaves()
    {
        NetConnectionUnityNetwork connection = Server();
        int[] lobbyCars = Field<int[]>(ConnectionGUI_NEW.MPMenu, "playerCarType");
        // Lobby car 0 is set to 3 so the reset to 0 caused by an older client can be seen.
        lobbyCars[0] = 3;
        // An unparsable version still registers client id "42", and only once.
        connection.OnVerifyCompatibility("x.y", "42");
        Assert.Single(connection.clientVersions);

        // The same id reporting 1.5 lowers the minimum in both VersionInformation and GameManager
        // and resets the lobby car.
        connection.OnVerifyCompatibility("1.5", "42");
        Assert.Equal("1.5", VersionInformation.minClientVersion);
        Assert.Equal("1.5", GameManager.minClientVersion);
        Assert.Equal(0, lobbyCars[0]);

        // When that id leaves, the minimum goes back to 1.8, the value with no older client
        // present.
        connection.RemoveConnectedNetworkViewIDIfUnique("42");
        Assert.Equal("1.8", connection.MinClientVersion);
        Assert.Equal("1.8", VersionInformation.minClientVersion);
    }

    [Fact]
    public void SilentClientsCountAsOlderVersions()
    {
        NetConnectionUnityNetwork connection = Server();
        var client = new NetworkPlayer(1);
        connection.AddConnectedNetworkViewIDIfUnique("10.0.0.2", Network.AllocateViewID(), client);
        // The client is registered but never reports a version. After the wait of just over 3 s it
        // counts as a 1.5 client.
        connection.StartCoroutine("CheckVersionReceipt", client.guid);
        Host.Run(3.1f);
        Assert.Equal("1.5", connection.MinClientVersion);

        NetService.CloseSession();
        Host.Frame(0.02f);
        connection = Server();
        // OnConnectedToServer starts the same wait. At 2.9 s the minimum is still 1.8; at 3.1 s it
        // has dropped to 1.5, so the cutoff lies between the two.
        connection.SendMessage("OnConnectedToServer");
        Host.Run(2.9f);
        Assert.Equal("1.8", connection.MinClientVersion);
        Host.Run(0.2f);
        Assert.Equal("1.5", connection.MinClientVersion);
    }
}

public class CarSyncTests : SceneTest
{
    static NetCarSync Car(string name, int hash)
    {
        var go = new GameObject(name);
        // The object stays inactive while the component is added so netIDHash is set before
        // activation runs the component's start-up code.
        go.SetActive(false);
        var car = go.AddComponent<NetCarSync>();
        car.netIDHash = hash;
        go.SetActive(true);
        return car;
    }

    /// <summary>
    /// Returns the payload of the most recent GameKit send.
    /// </summary>
    static byte[] LastSent() { return GameKitManager.sentData.Last().Value; }

    [Fact]
    public void LocalCarBytesMoveTheRemoteCar()
    {
        NetService.StartSession(NetService.ConnectionMode.GameKit, NetConnection.SessionMode.Server);
        NetCarSync local = Car("local", NetService.netIDHash);
        local.SetLocalPlayerFlag(true);
        local.transform.position = new Vector3(1, 2, 3);
        local.transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 1, 0));
        NetService.SendNetSerializedData("G:peer");
        byte[] sent = LastSent();
        // 36 bytes for one car: a 4-byte header, then the int hash (4), the position as three
        // floats (12) and the rotation as four floats (16).
        Assert.Equal(4 + 4 + 12 + 16, sent.Length);

        // The same bytes as the peer would see them: its remote car carries the sender's hash.
        int senderHash = NetService.netIDHash;
        // The receiving side now acts as the peer: the local car is gone, and a remote car carries
        // the sender's hash.
        Object.Destroy(local.gameObject);
        GameKitManager.localPlayerId = "G:peer";
        NetCarSync remote = Car("remote", senderHash);
        NetService.RecieveNetSerializeData("G:local", sent);
        Host.Frame(0.02f);

        Assert.Equal(new Vector3(1, 2, 3), remote.transform.position);
        Assert.Equal(local.transform.rotation.y, remote.transform.rotation.y, 4);

        // Delivering the same bytes again is not newer, so the state is dropped as out of order.
        NetService.RecieveNetSerializeData("G:local", sent);
        Assert.True(Host.Log.Any(l => l.StartsWith("Drop out of order state")));
        // Restores the player id so later tests send as the local player.
        GameKitManager.localPlayerId = "G:local";
    }

    [Fact]
    public void ServerForwardsRemoteCarsExceptTheReceiversOwn()
    {
        NetService.StartSession(NetService.ConnectionMode.GameKit, NetConnection.SessionMode.Server);
        Car("local", NetService.netIDHash);
        Car("p1", "G:p1".GetHashCode());
        Car("p2", "G:p2".GetHashCode());
        // A send addressed to p1 packs every car except p1's own, leaving the local car and p2.
        NetService.SendNetSerializedData("G:p1");

        var stream = new NetReadBitStream();
        // Reading starts at offset 4 to skip the header, then takes hash, position and rotation
        // per car until the stream ends.
        stream.Assign(LastSent(), 4);
        var hashes = new List<int>();
        while (!stream.isEof)
        {
            int hash = 0; Vector3 pos = Vector3.zero; Quaternion rot = Quaternion.identity;
            stream.Serialize(ref hash); stream.Serialize(ref pos); stream.Serialize(ref rot);
            hashes.Add(hash);
        }
        Assert.Equal(new[] { NetService.netIDHash, "G:p2".GetHashCode() }, hashes);
    }

    [Fact]
    public void BitStreamRoundTrip()
    {
        var write = new NetWriteBitStream();
        float f = 1.5f; int i = -7; Vector3 v = new Vector3(1, 2, 3); Quaternion q = new Quaternion(0.1f, 0.2f, 0.3f, 0.9f);
        for (int n = 0; n < 10; n++) { write.Serialize(ref f); write.Serialize(ref i); write.Serialize(ref v); write.Serialize(ref q); }
        // The buffer can be larger than what was written, so only the first size bytes are kept.
        byte[] bytes = write.bytes.Take(write.size).ToArray();
        // 10 × (4 + 4 + 12 + 16) = 360: every value is written at full size.
        Assert.Equal(360, bytes.Length);

        var read = new NetReadBitStream();
        read.Assign(bytes, 0);
        for (int n = 0; n < 10; n++)
        {
            float f2 = 0; int i2 = 0; Vector3 v2 = Vector3.zero; Quaternion q2 = Quaternion.identity;
            read.Serialize(ref f2); read.Serialize(ref i2); read.Serialize(ref v2); read.Serialize(ref q2);
            // The quaternion is compared on w only.
            Assert.Equal((f, i, v, q.w), (f2, i2, v2, q2.w));
        }
        Assert.True(read.isEof);
    }

    [Fact]
    public void PipeKeepsOrderAndDropsTheOldestHalfOnOverrun()
    {
        var pipe = new NetDataPipe();
        // Reading is first-in first-out: of states 1, 2 and 3, the first read gives 1.
        for (int n = 1; n <= 3; n++) pipe.PutState(new NetCarSync.State { pos = new Vector3(n, 0, 0) });
        var state = NetCarSync.State.zero;
        Assert.True(pipe.GetState(ref state));
        Assert.Equal(1f, state.pos.x);

        pipe = new NetDataPipe();
        // Eight puts overrun the pipe. Four states remain, and they are the newest (4 to 7), read
        // back in order.
        for (int n = 0; n < 8; n++) pipe.PutState(new NetCarSync.State { pos = new Vector3(n, 0, 0) });
        Assert.Equal(4, pipe.GetNumStates());
        var read = new List<float>();
        while (pipe.GetState(ref state)) read.Add(state.pos.x);
        Assert.Equal(new[] { 4f, 5f, 6f, 7f }, read);
    }

    [Fact]
    public void NameTagFollowsTheCarThroughTheMainCamera()
    {
        NetCarSync car = Car("car", 1);
        var tag = new GameObject("tag");
        car.SetTransformMPPlayerName(tag.transform);
        car.transform.position = new Vector3(0, -3, 10);
        Host.Frame(0.02f);
        // The tag is placed from the car through the main camera. With the car at depth 10 it
        // lands at (0.5, 0.5, 10), so z keeps the car's distance.
        Assert.Equal(new Vector3(0.5f, 0.5f, 10), tag.transform.position);
    }
}

public class NetworkRigidbodyTests : SceneTest
{
    /// <summary>
    /// Writes a position and rotation into a BitStream, switches it to reading, then invokes the
    /// private OnSerializeNetworkView by reflection with the given timestamp, as a network update
    /// would arrive.
    /// </summary>
    static void Receive(NetworkRigidbody body, double time, Vector3 position)
    {
        var stream = new BitStream { isWriting = true };
        Quaternion rotation = Quaternion.identity;
        stream.Serialize(ref position);
        stream.Serialize(ref rotation);
        stream.isWriting = false;
        typeof(NetworkRigidbody).GetMethod("OnSerializeNetworkView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(body, new object[] { stream, new NetworkMessageInfo { timestamp = time } });
    }

    [Fact]
    public void RemoteCarInterpolatesThenHoldsTheNewestState()
    {
        var body = MainMenuScene.Add("car", typeof(Rigidbody), typeof(NetworkRigidbody)).GetComponent<NetworkRigidbody>();
        body.isRemote = true;
        Receive(body, 1.0, new Vector3(0, 0, 0));
        Receive(body, 1.1, new Vector3(10, 0, 0));

        // Advances Time.time to 1.25. The expected x of 5 is halfway from 0 to 10, so the
        // displayed time falls halfway between the stamps 1.0 and 1.1.
        Host.Frame(1.25f - Time.time);
        Assert.Equal(5f, body.transform.localPosition.x, 3);

        // A further 0.25 s passes the newest state. The body holds at (10, 0, 0) and logs that it
        // hit the interpolation limit.
        Host.Frame(0.25f);
        Assert.Equal(new Vector3(10, 0, 0), body.transform.localPosition);
        Assert.Contains(Host.Log, l => l.StartsWith("Hit interpolation limit"));
    }
}
