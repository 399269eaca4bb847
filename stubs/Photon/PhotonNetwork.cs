// Stand-in for Photon PUN: connecting reaches the master; there are no rooms to join at random; creating
// or joining by name gives a room with this player alone; RPCs to Others reach nobody. Callbacks come
// on the next frame, as the service's answers would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
    public class OperationResponse { }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

[AttributeUsage(AttributeTargets.Method)] public class PunRPC : Attribute { }
public interface IPunCallbacks { }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }
public enum DisconnectCause { ExceptionOnConnect, DisconnectByServer, InternalReceiveException }

public class PhotonPlayer
{
    public PhotonPlayer(int id, string nickName) { ID = id; NickName = nickName; }
    public int ID { get; internal set; }
    public string NickName { get; }
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
}

public class RoomOptions
{
    public bool IsVisible = true;
    public byte MaxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class Room
{
    public string Name;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public int MaxPlayers;
}

public struct PhotonMessageInfo
{
    public PhotonView photonView;
}

public class PhotonView : UnityEngine.MonoBehaviour
{
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered) Call(methodName, parameters);
    }
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == PhotonNetwork.player) Call(methodName, parameters);
    }
    void Call(string methodName, object[] parameters)
    {
        MethodInfo m = Messages.FindRpc(gameObject, methodName, typeof(PunRPC), out UnityEngine.MonoBehaviour target);
        if (m != null) { Messages.Call(target, m, parameters); return; }
        Debug.LogError("PhotonView with ID " + name + " has no method \"" + methodName + "\" marked with the [PunRPC]");
    }
}

public static class PhotonNetwork
{
    public static bool connected { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(-1, string.Empty);
    public static Room room { get; private set; }
    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : new[] { player }; } }

    static void Callback(string name, params object[] args)
    {
        Scene.nextFrame.Add(() => Scene.Broadcast(name, args));
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        Debug.Log("Photon: connected to the master (version " + gameVersion + ")");
        connected = true;
        Callback("OnConnectedToPhoton");
        Callback("OnConnectedToMaster");
        return true;
    }

    /// <summary>
    /// Fails on the next frame even when not connected, and still returns true. PUN refuses with
    /// false unless the client is connected to the master.
    /// </summary>
    public static bool JoinRandomRoom()
    {
        Callback("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
        return true;
    }

    /// <summary>
    /// Always fails with "Game does not exist", even for a name that CreateRoom gave earlier, where
    /// the service would join that room. Only CreateRoom and JoinOrCreateRoom give a room here.
    /// </summary>
    public static bool JoinRoom(string roomName)
    {
        Callback("OnPhotonJoinRoomFailed", (object)new object[] { (short)32758, "Game does not exist" });
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString(), IsVisible = options.IsVisible, MaxPlayers = options.MaxPlayers };
        player.ID = 1;
        Debug.Log("Photon: created room " + room.Name + " with this player alone");
        Callback("OnCreatedRoom");
        Callback("OnJoinedRoom");
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby) { return CreateRoom(roomName, options, lobby); }

    public static void Disconnect()
    {
        bool wasConnected = connected;
        if (room != null) { room = null; Callback("OnLeftRoom"); }
        connected = false;
        player.ID = -1;
        if (!wasConnected) return;
        Debug.Log("Photon: disconnected");
        Callback("OnDisconnectedFromPhoton");
    }

    internal static void Reset() { connected = false; room = null; player = new PhotonPlayer(-1, string.Empty); }
}
