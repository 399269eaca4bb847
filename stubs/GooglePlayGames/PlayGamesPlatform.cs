// Stand-in for the Google Play Games plug-in: sign-in succeeds for a local player; scores, progress and
// the leaderboard/achievement screens are recorded and logged. Real-time rooms: this player is alone.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }
        public string userName { get { return authenticated ? "LocalPlayer" : string.Empty; } }
        public void Authenticate(Action<bool> callback) { Authenticate((ok, error) => callback(ok)); }
        /// <summary>
        /// Always succeeds at once, with no sign-in screen and no error, unlike the plug-in, where
        /// sign-in can fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool, string> callback)
        {
            authenticated = true;
            Debug.Log("GPGS: signed in as " + userName);
            callback?.Invoke(true, null);
        }
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();
        public static bool DebugLogEnabled;
        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        /// <summary>What was sent to the service or shown, one line each ("score id value", ...).</summary>
        public readonly List<string> Reports = new List<string>();
        public PlayGamesClientConfiguration Configuration { get; private set; }
        public RealTimeMultiplayerClient RealTime { get; private set; }
        public ILocalUser localUser { get { return user; } }

        private PlayGamesPlatform() { RealTime = new RealTimeMultiplayerClient(user); }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { Instance.Configuration = configuration; }
        public static PlayGamesPlatform Activate() { Social.Active = Instance; return Instance; }
        public void SignOut() { user.authenticated = false; }

        void Record(string line) { Reports.Add(line); Debug.Log("GPGS: " + line); }
        /// <summary>
        /// Only recorded and logged, and only when signed in; the plug-in submits scores and
        /// progress to the Play Games service.
        /// </summary>
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated) Record("score " + board + " " + score);
            callback?.Invoke(user.authenticated);
        }
        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            if (user.authenticated) Record("progress " + id + " " + progress);
            callback?.Invoke(user.authenticated);
        }
        public void ShowAchievementsUI() { Record("achievements screen"); }
        public void ShowLeaderboardUI(string leaderboardId) { Record("leaderboard screen " + leaderboardId); }

        internal static void Reset() { Instance = new PlayGamesPlatform(); Social.Active = null; DebugLogEnabled = false; }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public InvitationReceivedDelegate InvitationDelegate { get; private set; }
        public class Builder
        {
            private readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();
            public Builder EnableSavedGames() { return this; }
            public Builder WithInvitationDelegate(InvitationReceivedDelegate invitationDelegate) { config.InvitationDelegate = invitationDelegate; return this; }
            public PlayGamesClientConfiguration Build() { return config; }
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public delegate void InvitationReceivedDelegate(Invitation invitation, bool shouldAutoAccept);

    public class Participant
    {
        public Participant(string displayName, string participantId) { DisplayName = displayName; ParticipantId = participantId; }
        public string DisplayName { get; }
        public string ParticipantId { get; }
        public override string ToString() { return "[Participant: '" + DisplayName + "' (id " + ParticipantId + ")]"; }
    }

    public class Invitation
    {
        public Invitation(string invitationId, Participant inviter) { InvitationId = invitationId; Inviter = inviter; }
        public string InvitationId { get; }
        public Participant Inviter { get; }
        public override string ToString() { return "[Invitation: id " + InvitationId + " from " + Inviter + "]"; }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
    }

    /// <summary>No invitations arrive, a room never fills, and messages reach nobody.</summary>
    public class RealTimeMultiplayerClient
    {
        private readonly PlayGamesLocalUser user;
        private RealTimeMultiplayerListener listener;
        private Participant self;
        internal RealTimeMultiplayerClient(PlayGamesLocalUser user) { this.user = user; }

        /// <summary>
        /// Always an empty list in this stub.
        /// </summary>
        public void GetAllInvitations(Action<Invitation[]> callback) { callback(new Invitation[0]); }
        public List<Participant> GetConnectedParticipants() { return self == null ? new List<Participant>() : new List<Participant> { self }; }
        public Participant GetSelf() { return self; }
        public Invitation GetInvitation() { return null; }
        /// <summary>
        /// Only logged here; the plug-in delivers messages to the other participants.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data) { Debug.Log("GPGS: message of " + data.Length + " bytes sent to nobody"); }
        public void SendMessage(bool reliable, string participantId, byte[] data) { Debug.Log("GPGS: message of " + data.Length + " bytes to " + participantId + " reached nobody"); }
        public void ShowWaitingRoomUI() { Debug.Log("GPGS: showing the waiting room"); }
        public void AcceptFromInbox(RealTimeMultiplayerListener listener) { Debug.Log("GPGS: showing the invitation inbox (no invitations)"); }
        public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener)
        {
            Debug.Log("GPGS: no invitation " + invitationId + " to accept");
            listener.OnRoomConnected(false);
        }
        /// <summary>
        /// No screen is shown here. This player becomes the only participant, and the listener gets
        /// 20 percent and then a failed connection, whereas with the plug-in the room connects once
        /// opponents join.
        /// </summary>
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOppponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Debug.Log("GPGS: showing the invitation screen");
            this.listener = listener;
            self = new Participant(user.userName, "p_1");
            listener.OnRoomSetupProgress(20f);
            listener.OnRoomConnected(false);
        }
        public void LeaveRoom()
        {
            if (listener == null) return;
            var left = listener;
            listener = null; self = null;
            left.OnLeftRoom();
        }
    }
}
