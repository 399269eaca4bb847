// Stand-in for Unity's Social API and UnityEngine.SocialPlatforms: every call goes to the active
// platform, the Google Play Games stand-in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }
    public interface IAchievement { }
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        /// <summary>Null until a platform is activated; calls then still reach the Google Play stand-in.</summary>
        public static ISocialPlatform Active { get; set; }
        static ISocialPlatform Platform { get { return Active ?? GooglePlayGames.PlayGamesPlatform.Instance; } }
        public static ILocalUser localUser { get { return Platform.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Platform.ReportScore(score, board, callback); }
        public static void ReportProgress(string id, double progress, Action<bool> callback) { Platform.ReportProgress(id, progress, callback); }
        public static void ShowAchievementsUI() { Platform.ShowAchievementsUI(); }
    }
}
