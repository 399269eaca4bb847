/*
 * Implements matchmaking, peer messaging and invite handling on Google Play Games real-time
 * multiplayer. Init configures and activates the platform, then signs in unless an earlier failed
 * sign-in left the PreventGoogleLogin flag set. A successful sign-in polls for pending
 * invitations, and the invitation delegate catches new ones; both paths store the invite as
 * CurrentInvite. Outgoing calls pack a target object name, method name and payload into one
 * serialized parcel, and incoming messages are unpacked and handed to MMRGameCenterFacilitator.
 * The class is the room listener passed to every room call, so its callbacks drive the
 * waiting-room UI and raise matchmakerFoundMatch.
 */
using System.Collections.Generic;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using LANTAVAN.Utilities;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Linq;

public class GPGSMatchMaker : IMatchMake, RealTimeMultiplayerListener, IInviteListener
{
	public RaceInv CurrentInvite { get; private set; }

	/// <summary>
	/// Stops the waiting-room UI from opening again on every progress callback; it is reset only
	/// when a room connects successfully.
	/// </summary>
	private bool showingWaitingRoom = false;


	//IMatchMake
	public event Action<int> matchmakerFoundMatch;
	public event Action<string> playerConnected;

	public event Action OnInvRecieved;

	public bool Initialised
	{
		get
		{
			return Social.Active == PlayGamesPlatform.Instance;
		}
	}

	public bool IsLoggedIn
	{
		get { return Social.localUser.authenticated; }
	}

	public void Init(Action<bool> callback)
	{
		Debug.Log("Initialising gpgs");
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().WithInvitationDelegate(InvitationCallback).Build();
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();

		// Login writes this flag: a failed sign-in sets it to 1, so later Init calls skip the
		// sign-in prompt and report false until Login is called directly and succeeds.
		if (PlayerPrefs.GetInt("PreventGoogleLogin") == 1)
		{
			if (callback != null)
				callback(false);

			return;
		}

		Login(callback);
	}

	public void Login(Action<bool> callback)
	{
		Social.localUser.Authenticate((bool signedIn, string error) =>
			{
				Debug.Log("game service authenticate returned with " + signedIn + " and " + error);

				if (callback != null) callback(signedIn);

				if (signedIn)
					CheckForInv();

				// The analytics event fires only on the first successful sign-in on this device,
				// because the key is set right after it.
				if (!PlayerPrefs.HasKey("ReportedGameService") && signedIn)
				{
					AnalyticsMediator.FireEvent("Social:GameService:Authenticated");
					PlayerPrefs.SetInt("ReportedGameService", 1);
				}

				PlayerPrefs.SetInt("PreventGoogleLogin", signedIn ? 0 : 1);
			});
	}

	private void CheckForInv()
	{
		PlayGamesPlatform.Instance.RealTime.GetAllInvitations(invites =>
			{
				Debug.Log("Got " + invites.Length + " invites");

				// Only the first invitation is kept; an empty list leaves CurrentInvite unchanged.
				if (invites.Length == 0)
					return;

				SetCurrentInvite(invites[0]);
			});
	}

	private void InvitationCallback(Invitation invitation, bool shouldAutoAccept)
	{
		SetCurrentInvite(invitation);

		// Invitations found by CheckForInv do not raise this event; only ones arriving through the
		// delegate do.
		if (OnInvRecieved != null)
			OnInvRecieved();
	}

	private void SetCurrentInvite(Invitation invitation)
	{
		Debug.Log("Invitation recieved " + invitation);
		// raceCode stays empty for these invites, and time records when the invite was seen on
		// this device.
		CurrentInvite = new RaceInv
		{
			id = invitation.InvitationId,
			name = invitation.Inviter.DisplayName,
			raceCode = string.Empty,
			time = System.DateTime.Now.ToShortTimeString(),
			platform = "Google Play"
		};
	}

	public string[] getAllConnectedPlayerIds()
	{
		if (!Initialised || !IsLoggedIn)
		{
			return new string[] { };
		}

		var list = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
		if (list == null)
		{
			return new string[] { };
		}

		Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();
		string localID = string.Empty;
		if (self != null)
		{
			localID = self.ParticipantId;
		}

		List<string> ids = new List<string>();
		// Skips the local participant so only remote peers are returned; with no self, localID
		// stays empty.
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i].ParticipantId == localID)
			{
				continue;
			}
			ids.Add(list[i].ParticipantId);
		}

		return ids.ToArray();
	}

	public string getPlayerName()
	{
		if (!Initialised || !IsLoggedIn)
		{
			return "test name";
		}

		return "test name";
	}

	public void sendRawMessageToAllPeers(string gameObject, string method, byte[] param, bool reliably)
	{
		PlayGamesPlatform.Instance.RealTime.SendMessageToAll(true, PackMessage(gameObject, method, param));
	}

	public void sendRawMessageToPeers(string[] playerIds, string gameObject, string method, byte[] param, bool reliably)
	{
		byte[] message = PackMessage(gameObject, method, param);
		for (int i = 0; i < playerIds.Length; ++i)
		{
			PlayGamesPlatform.Instance.RealTime.SendMessage(true, playerIds[i], message);
		}
	}

	private struct MessageParcel
	{
		public string gameObject;
		public string method;
		public byte[] param;

		public MessageParcel(string gameObject, string method, byte[] param)
		{
			this.gameObject = gameObject;
			this.method = method;
			this.param = param;
		}
	}

	/// <summary>
	/// OnRealTimeMessageReceived decodes this back into the same MessageParcel, so both ends must
	/// share this struct's layout.
	/// </summary>
	private byte[] PackMessage(string gameObj, string method, byte[] param)
	{
		return FileIO.SerializeToBytes(new MessageParcel(gameObj, method, param));
	}

	public void OpenInvites()
	{
		PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(this);
	}

	public void GoToInvite()
	{
		PlayGamesPlatform.Instance.RealTime.AcceptInvitation(CurrentInvite.id, this);
	}

	public void ClearInvite()
	{
		// CurrentInvite is reset to a default RaceInv with default fields rather than left holding
		// the old invite.
		CurrentInvite = new RaceInv();
	}

	public void FindRandomMatch(int min, int max)
	{
	}

	public void FindMatchWithInviter(int min, int max)
	{
		if (!Initialised || !IsLoggedIn)
		{
			// When not ready, initialises and signs in first, then calls itself again on success;
			// a failed or skipped sign-in ends the request without further action.
			Init((bool succeeded) =>
				{
					if (succeeded) FindMatchWithInviter(min, max);
				});

			return;
		}

		Debug.Log("GPGS - invite to match");

		// Asks for 1 to 3 opponents through the platform's invitation screen, with variant 0 and
		// this object as listener.
		PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1, 3, 0, this);
	}

	public void disconnectFromMatch()
	{
		if (!Initialised || !IsLoggedIn)
			return;

		PlayGamesPlatform.Instance.RealTime.LeaveRoom();
	}

	public void cancelMatchRequest()
	{

	}




	#region rtmm callbacks

	public void OnRoomSetupProgress(float percent)
	{
		Debug.Log("OnRoomSetupProgress: " + percent);
		if (!showingWaitingRoom)
		{
			showingWaitingRoom = true;
			PlayGamesPlatform.Instance.RealTime.ShowWaitingRoomUI();
		}
	}

	public void OnRoomConnected(bool success)
	{
		Debug.Log("OnRoomConnected: " + success);
		if (!success) return;

		showingWaitingRoom = false;

		Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();
		if (self != null)
		{
			Debug.Log("My participant ID is " + self.ParticipantId);
		}

		if (matchmakerFoundMatch != null)
			matchmakerFoundMatch(0);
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
		// The data must be a MessageParcel packed by PackMessage; its object and method names tell
		// the facilitator where to route param.
		var parcel = FileIO.Deserialize<MessageParcel>(data);
		string gameObjName = parcel.gameObject;
		string methodName = parcel.method;
		byte[] param = parcel.param;

		MMRGameCenterFacilitator.Instance.ForwardRecievedMessage(gameObjName, methodName, param);
	}

	#endregion

}
