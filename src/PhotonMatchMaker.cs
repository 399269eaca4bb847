/*
 * Matchmaking over Photon for up to four players, plus a raw message channel between them. Each
 * request first connects if needed, storing a callback that OnConnectedToMaster or
 * OnFailedToConnectToPhoton fires later, which re-runs the request. A random search joins any open
 * room or else creates a public one. The player with the lowest ID then closes the room at four
 * players or after a 30-second wait and tells everyone, through an RPC, to start. Invite matches
 * use a hidden room under the ID from SetCustomMatchDetails, and raw messages travel as RPCs that
 * are handed to MMRGameCenterFacilitator on arrival.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotonMatchMaker : Photon.MonoBehaviour, IMatchMake, IPunCallbacks
{

    #region Class Variables

    /// <summary>
    /// This is true only between OnConnectedToMaster and a disconnect or failed connect, and
    /// requests made while it is false connect first.
    /// </summary>
    bool _initialised = false;
    /// <summary>
    /// This count is reported through matchmakerFoundMatch when an invite room is joined, while
    /// random matches report 0.
    /// </summary>
    int _customRoomPlayerAmount = 0;
    /// <summary>
    /// This flag selects random-match handling (host countdown, no playerConnected events) or
    /// invite handling in the callbacks below.
    /// </summary>
    bool _isRandMatch = false;
    bool _isCustomRoomHost = false;

    string _customRoomId = string.Empty;

    /// <summary>
    /// This holds the most recently awakened instance.
    /// </summary>
    public static PhotonMatchMaker Instance = null;

    public event System.Action <int> matchmakerFoundMatch;
    public event System.Action<string> playerConnected;

    private bool _debug = false;
    #endregion
    #region Init

    /// <summary>
    /// OnConnectedToMaster fires this with true and OnFailedToConnectToPhoton fires it with false;
    /// it is not cleared after use.
    /// </summary>
    System.Action<bool> _initCallback;
    /// <summary>
    /// This answers one JoinRoomFromInvite request and is cleared in OnJoinedRoom or
    /// OnPhotonJoinRoomFailed.
    /// </summary>
    System.Action<bool> _joinRoomCallback;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// This only starts connecting; the result arrives later through the Photon callbacks, which
    /// fire the stored callback.
    /// </summary>
    void Init(System.Action<bool> callback)
    {
        if(_debug)
            Debug.Log ("Initialising Photon");
        PhotonNetwork.ConnectUsingSettings ("2.0.0");
        _initCallback = callback;
    }

    #endregion
    #region Pun.Video.IMatchMake implementation

    public void JoinRoomFromInvite (string roomId, System.Action<bool> callback)
    {
        if (!_initialised)
        {
            // When not yet connected, the request re-runs itself after connecting, and a failed
            // connect reports false to the caller.
            Init (
                delegate (bool succeeded)
                {
                    if (succeeded)
                        JoinRoomFromInvite (roomId, callback);
                    else if (callback != null)
                        callback(false);
                }
            );
            return;
        }
        _joinRoomCallback = callback;

        PhotonNetwork.JoinRoom (roomId);
    }

    public void SetCustomMatchDetails(string roomId, bool isHost, int playerAmount)
    {
        _customRoomId = roomId;
        _isCustomRoomHost = isHost;
        _customRoomPlayerAmount = playerAmount;   
    }

    public string[] getAllConnectedPlayerIds()
    {
        // Returns the ID of every other player as a string, leaving out this player, or null if
        // Photon has no player list.
        if (PhotonNetwork.playerList == null)
            return null;

        List<string> list = new List<string>();
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList [i].ID == PhotonNetwork.player.ID)
                continue;

            list.Add (PhotonNetwork.playerList [i].ID.ToString ());
        }

        return list.ToArray ();
    }

    public string getPlayerName()
    {
        return "testName";
    }

    public void sendRawMessageToAllPeers(string gameObject, string method, byte[] param, bool reliably)
    {
        if(_debug)
            Debug.Log("Sending raw message: " + method);
        // The RPC goes to every other player in the room, so this player does not receive its own
        // message.
        photonView.RPC("_sendRawMessageToAllPeers", PhotonTargets.Others, gameObject, method, param);
    }

    [PunRPC]
    private void _sendRawMessageToAllPeers(string gameObject, string method, byte[] param)
    {
        if(_debug)
            Debug.Log("Recieved raw message: " + method);
        MMRGameCenterFacilitator.Instance.ForwardRecievedMessage(gameObject, method, param);

    }

    public void sendRawMessageToPeers(string[] playerIds, string gameObject, string method, byte[] param, bool reliably)
    {
        if(_debug)
            Debug.Log("Sending raw message to peers: " + method);
        // Each requested ID is matched against the room's players and sent to the first match,
        // while IDs not in the room are skipped without notice.
        for (int i = 0; i < playerIds.Length; i++) 
        {
            for (int u = 0; u < PhotonNetwork.playerList.Length; u++)
            {
                if (playerIds [i] == PhotonNetwork.playerList [u].ID.ToString ())
                {
                    photonView.RPC ("_sendRawMessageToPeer", PhotonNetwork.playerList [u], gameObject, method, param);
                    break;
                }        
            }
        }
    }

    [PunRPC]
    private void _sendRawMessageToPeer(string gameObject, string method, byte[] param)
    {
        if(_debug)
            Debug.Log("received raw peer message: " + method);
        MMRGameCenterFacilitator.Instance.ForwardRecievedMessage(gameObject, method, param);

    }

    public void FindRandomMatch (int min, int max)
    {
        if (!_initialised)
        {
            // Unlike JoinRoomFromInvite, a failed connect here simply ends the request.
            Init (
                delegate (bool succeeded)
                {
                    if (succeeded)
                        FindRandomMatch(min, max);
                }
            );
            return;
        }

        if(_debug)
            Debug.Log("Photon Find random match");

        // This starts the 30-second window used by WaitForMoreRandPlayers, measured from the
        // search rather than from when a second player arrives.
        _randomMatchStartTime = Time.time;
        _isRandMatch = true;
        // If no room is available, OnPhotonRandomJoinFailed creates a public one.
        PhotonNetwork.JoinRandomRoom ();
    }

    public void FindMatchWithInviter (int min, int max)
    {
        if (!_initialised)
        {
            Init (
                delegate (bool succeeded)
                {
                    if (succeeded)
                        FindMatchWithInviter(min, max);
                }
            );
            return;
        }

        _isRandMatch = false;
        // Hidden rooms are not offered to random searches, so only players given the same room ID
        // can join, and JoinOrCreateRoom makes the first caller create it.
        RoomOptions ro = new RoomOptions ();
        ro.IsVisible = false;
        ro.MaxPlayers = 4;
        if(_debug)
            Debug.Log ("Creating room with id " + _customRoomId);
        PhotonNetwork.JoinOrCreateRoom (_customRoomId, ro, new TypedLobby ());

        MMRGameCenterFacilitator.facebookMatchHost = true;
    }

    public void disconnectFromMatch ()
    {
        if(_debug)
            Debug.Log ("Photon - Disconnect");
        // Clearing the flag makes the next request reconnect before doing anything else.
        _initialised = false;
        MMRGameCenterFacilitator.facebookMatchHost = false;
        MMRGameCenterFacilitator.CustomLoadingString = string.Empty;
        if(PhotonNetwork.connected)
        PhotonNetwork.Disconnect ();
    }

    public void cancelMatchRequest ()
    {
        if(_debug)
            Debug.Log ("Photon - Cancel");
        _initialised = false;
        MMRGameCenterFacilitator.facebookMatchHost = false;
        MMRGameCenterFacilitator.CustomLoadingString = string.Empty;
        PhotonNetwork.Disconnect ();
    }
    #endregion
    #region Random Match


    Coroutine _WaitForRandPlayersCountdown = null;
    float _randomMatchStartTime = 0;
    IEnumerator WaitForMoreRandPlayers()
    {
        // This waits only what remains of 30 s since FindRandomMatch. For example, a search
        // started at 10 s waits 15 s at 25 s, and past 40 s it closes at once.
        float timeout = 30f - (Time.time - _randomMatchStartTime);
        if (timeout > 0f)
            yield return new WaitForSeconds (timeout);
        ClosePublicRoom ();
    }

    void ClosePublicRoom()
    {
        if(_debug)
            Debug.Log ("Closing Random Match Room");
        // Closing and hiding the room stops further joins before the start is announced.
        PhotonNetwork.room.IsOpen = false;
        PhotonNetwork.room.IsVisible = false;
        _WaitForRandPlayersCountdown = null;

        // PhotonTargets.All includes the sender, so the host also runs _startRandomGame.
        photonView.RPC("_startRandomGame", PhotonTargets.All);
    }

    [PunRPC]
    void _startRandomGame()
    {
        if(_debug)
            Debug.Log ("Starting Random Game");

        // Random matches always report 0 here rather than a player count.
        if (matchmakerFoundMatch != null)
            matchmakerFoundMatch (0);
    }

    #endregion
    #region PUNCALLBACKS

    public void OnJoinedRoom()
    {
        if(_debug)
            Debug.Log ("Photon - OnJoinedRoom()");
        
        if(_debug)
            Debug.Log ("people in room: " + PhotonNetwork.playerList.Length);

        // An invite room counts as found as soon as it is joined. A random room waits for the
        // host's _startRandomGame and only updates the loading text if others are already in.
        if (!_isRandMatch)
        {
            if (matchmakerFoundMatch != null)
                matchmakerFoundMatch(_customRoomPlayerAmount);
        }
        else if(PhotonNetwork.playerList.Length > 1)
        {
            MMRGameCenterFacilitator.CustomLoadingString = "Found match, checking for more players";
        }

        if (_joinRoomCallback != null) 
        {
            _joinRoomCallback(true);
            _joinRoomCallback = null;
        }
    }

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if(_debug)
            Debug.Log ("Photon - OnPhotonPlayerConnected() - " + newPlayer.ID);

        // The host is recomputed on every connect as the player with the lowest ID in the room;
        // for example, IDs 1, 2 and 3 make player 1 the host.
        int hostId = int.MaxValue;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList [i].ID < hostId)
                hostId = PhotonNetwork.playerList [i].ID;
        }

        if(_debug)
            Debug.Log("Room Visible: " + PhotonNetwork.room.IsVisible + " host id: " + hostId + " my id: " + PhotonNetwork.player.ID);

        // Joins after the room has been closed are ignored here.
        if (PhotonNetwork.room.IsOpen)
        {
        

            if (_isRandMatch && hostId == PhotonNetwork.player.ID)
            {
                
                // At four players the host stops any countdown and starts at once. Otherwise the
                // first arrival starts the countdown, and later arrivals leave it running.
                if (PhotonNetwork.playerList.Length == 4)
                {
                    if (_WaitForRandPlayersCountdown != null)
                        StopCoroutine (_WaitForRandPlayersCountdown);

                    ClosePublicRoom ();
                }
                else if(_WaitForRandPlayersCountdown == null)
                {
                    MMRGameCenterFacilitator.CustomLoadingString = "Found match, checking for more players";
                    _WaitForRandPlayersCountdown = StartCoroutine (WaitForMoreRandPlayers());
                }
            }

            // Random matches never raise playerConnected, while invite rooms raise it on each
            // member with the newcomer's ID.
            if(_isRandMatch)
                return;

            if (playerConnected != null)
                playerConnected (newPlayer.ID.ToString ());
        }
    }

    public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if(_debug)
            Debug.Log (string.Format ("Photon - OnPhotonRandomJoinFailed() {0} : {1}", codeAndMsg [0], codeAndMsg [1]));

        // The created room is public with four seats and no name, so Photon assigns a name and
        // later random searches can find it.
        RoomOptions ro = new RoomOptions ();
        ro.IsVisible = true;
        ro.MaxPlayers = 4;
        PhotonNetwork.CreateRoom (null, ro, TypedLobby.Default);

    }

    public void OnConnectedToMaster()
    {
        if(_debug)
            Debug.Log ("Photon - OnConnectedToMaster()");
        if(_debug)
            Debug.Log ("Connected to master");
        // The connection is marked ready before the stored callback fires, so the re-run request
        // goes ahead instead of connecting again.
        _initialised = true;
        if (_initCallback != null) _initCallback.Invoke (true);
    }

    public void OnFailedToConnectToPhoton (DisconnectCause cause)
    {
        if(_debug)
            Debug.LogWarning (string.Format ("Photon - OnFailedToConnectToPhoton() : {0}", cause));
        _initialised = false;
        if (_initCallback != null) _initCallback.Invoke (false);
    }

    public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if(_debug)
            Debug.LogWarning ("Photon - OnPhotonCustomRoomPropertiesChanged()");

        for (int i = 0; i < propertiesThatChanged.Count; i++) 
        {
            if(_debug)
                Debug.Log("Property Changed: " + propertiesThatChanged[i]);
        }

    }
    public void OnConnectedToPhoton()
    {
        if(_debug)
            Debug.Log ("Photon - OnConnectedToPhoton()");
    }

    public void OnLeftRoom()
    {
        if(_debug)
            Debug.Log ("Photon - OnLeftRoom()");
        // The countdown closes this room, so it ends with it
        if (_WaitForRandPlayersCountdown != null)
        {
            StopCoroutine (_WaitForRandPlayersCountdown);
            _WaitForRandPlayersCountdown = null;
        }
    }
    

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if(_debug)
            Debug.Log (string.Format ("Photon - OnMasterClientSwitched() {0}", newMasterClient.NickName));
    }

    public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        if(_debug)
            Debug.LogWarning (string.Format ("Photon - OnPhotonCreateRoomFailed() {0} : {1}", codeAndMsg [0], codeAndMsg [1]));
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if(_debug)
            Debug.LogWarning (string.Format ("Photon - OnPhotonJoinRoomFailed() {0} : {1}", codeAndMsg [0], codeAndMsg [1]));

        // This tells the invite caller that the join failed, and only once.
        if (_joinRoomCallback != null) 
        {
            _joinRoomCallback (false);
            _joinRoomCallback = null;
        }

   
    }

    public void OnCreatedRoom()
    {
        if(_debug)
            Debug.Log ("Photon - OnCreatedRoom()");
    }

    public void OnJoinedLobby()
    {
    }

    public void OnLeftLobby()
    {
    }

    public void OnConnectionFail(DisconnectCause cause)
    {
        if(_debug)
            Debug.LogWarning (string.Format ("Photon - OnConnectionFail() : {0}", cause));
    }

    public void OnDisconnectedFromPhoton()
    {
        if(_debug)
            Debug.Log ("Photon - OnDisconnectedFromPhoton()");
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        if(_debug)
            Debug.Log ("Photon - OnPhotonInstantiate() : " + info.photonView.name);
    }

    public void OnReceivedRoomListUpdate()
    {
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if(_debug)
            Debug.Log ("Photon - OnPhotonPlayerDisconnected() - " + otherPlayer.NickName);
    }

    public void OnPhotonMaxCccuReached()
    {
        if(_debug)
            Debug.LogWarning ("Photon - OnPhotonMaxCccuReached()");
    }

    public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // The callback's array holds the player first and then the changed properties.
        PhotonPlayer player = (PhotonPlayer)playerAndUpdatedProps [0];
        ExitGames.Client.Photon.Hashtable props = (ExitGames.Client.Photon.Hashtable)playerAndUpdatedProps [1];

        if(_debug)
            Debug.LogWarning ("Photon - OnPhotonPlayerPropertiesChanged() - Player: " + player.NickName);

        for (int i = 0; i < props.Count; i++) 
        {
            if(_debug)
                Debug.Log("Property Changed: " + props[i]);
        }
    }

    public void OnUpdatedFriendList()
    {
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    public void OnWebRpcResponse(ExitGames.Client.Photon.OperationResponse response)
    {
    }
    public void OnOwnershipRequest(object[] viewAndPlayer)
    {
    }

    public void OnLobbyStatisticsUpdate()
    {
    }
    //------------------------//
    #endregion
    #region Helper Methods

    private T ExtractProperty<T>(PhotonPlayer input, string key, T fallback)
    {
        object val;
        // Returns the player's custom property only when the key exists and the value has type T;
        // otherwise it returns fallback.
        if (input.CustomProperties.TryGetValue (key, out val) == true && val is T)
            return (T)val;
        return fallback;
    }
    #endregion
}
