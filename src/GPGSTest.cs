/*
 * Provides an on-screen button panel for trying Google Play Games real-time multiplayer by hand:
 * initialise, sign in, open the invitation screen or inbox, and send a reliable string to everyone
 * in the room. Init must run before the other buttons, since they use the activated platform
 * instance. Received messages are deserialized as strings and appended to a buffer that the last
 * button displays.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using LANTAVAN.Utilities;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GPGSTest : MonoBehaviour, RealTimeMultiplayerListener
{
    private bool showingWaitingRoom = false;

    private string recievedMsgs = string.Empty;

    /// <summary>
    /// OnGUI runs on every GUI event, so a button's action fires on the event it is clicked and the
    /// message label is rebuilt from recievedMsgs each time.
    /// </summary>
    private void OnGUI()
    {
        if (GUILayout.Button("\n     Init      \n"))
        {
            Init();
        }

        if (GUILayout.Button("\n     Login     \n"))
        {
            Login();
        }

        if (GUILayout.Button("\n     Inivite     \n"))
        {
            InviteToGame();
        }

        if (GUILayout.Button("\n     See Invites     \n"))
        {
            SeeInvites();
        }

        if (GUILayout.Button("\n     Send Reliable msg     \n"))
        {
            SendReliableMsg();
        }

        // This button serves only as a label; its click result is ignored.
        GUILayout.Button("RecievedMessages\n     " + recievedMsgs + "    \n");

    }

    public void Init()
    {

        PlayGamesPlatform.DebugLogEnabled = true;
        // Registering InvitationCallback here makes incoming invitations get logged while the app
        // runs.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().WithInvitationDelegate(InvitationCallback).Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        Debug.Log("initialised gpgs");
    }

    private void InvitationCallback(Invitation invitation, bool shouldAutoAccept)
    {
        Debug.Log("Invitation recieved " + invitation);
    }

    public void Login()
    {
        Social.localUser.Authenticate((bool signedIn, string error) =>
            {
                Debug.Log("game service authenticate returned with " + signedIn + " and " + error);
            });
    }

    private void InviteToGame()
    {
        // Requests 1 to 3 opponents with variant 0, with this object receiving the room callbacks.
        PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1,3,0, this);
    }

    private void SeeInvites()
    {
        PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(this);
    }

    private void SendReliableMsg()
    {
        // The string is serialized with FileIO so OnRealTimeMessageReceived can reverse it with
        // Deserialize<string>.
        byte[] msg = FileIO.SerializeToBytes("Hello world");
        PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, msg);
    }

    #region rtmm callbacks

    public void OnRoomSetupProgress(float percent)
    {
        Debug.Log("OnRoomSetupProgress: " + percent);
        // Keeps ShowWaitingRoomUI to one call per room setup; OnRoomConnected clears the flag.
        if (!showingWaitingRoom)
        {
            showingWaitingRoom = true;
            PlayGamesPlatform.Instance.RealTime.ShowWaitingRoomUI();
        }
    }

    private static Action<bool, string> tb;

    public void OnRoomConnected(bool success)
    {
        Debug.Log("OnRoomConnected: " + success);
        showingWaitingRoom = false;

        Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();
        Debug.Log("My participant ID is " + self.ParticipantId);

        Invitation i = PlayGamesPlatform.Instance.RealTime.GetInvitation();
        // A room made through the invitation screen has no invitation
        if (i != null) Debug.Log("room id: " + i.InvitationId);
    }

    public void OnLeftRoom()
    {
        Debug.Log("OnLeftRoom");

    }

    public void OnParticipantLeft(Participant participant)
    {
        Debug.Log("OnParticipantLeft: " + participant);
    }

    public void OnPeersConnected(string[] participantIds)
    {
        Debug.Log("OnPeersConnected: " + participantIds.Length);
    }

    public void OnPeersDisconnected(string[] participantIds)
    {
        Debug.Log("OnPeersDisconnected: " + participantIds.Length);
    }

    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
    {
        Debug.Log(string.Format("OnRealTimeMessageReceived, reliable: {0}, sender: {1}, data: {2}", isReliable, senderId, data));
        string msg = FileIO.Deserialize<string>(data);
        // Each message is appended on its own line, and nothing in this class clears the buffer.
        recievedMsgs += msg + "\n";
    }


    #endregion

}
