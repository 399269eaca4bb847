/*
 * Maps game-side achievement and leaderboard names to Google Play Games identifiers through two
 * static dictionaries, then reports scores, updates achievements and opens the platform UIs
 * through Unity's Social API and PlayGamesPlatform. Every public call that takes a name translates
 * it first with GetAchievementId or GetLeaderboardId. An unknown name becomes an empty string and
 * the call stops there. Achievement reports need a signed-in local user, while the show methods
 * log in first through MMRGameCenterFacilitator when needed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms;
/// <summary>
/// Google play services wrapper
/// </summary>
/// 
public static class GameCenterBinding {

    static Action<bool> _authenticateLocalUserSignedInCompleteAction;
    static Action<bool> _authenticateLocalUserSignedOutCompleteAction;
    static List<IAchievement> _achievements = new List<IAchievement>();

    /// <summary>
    /// Keys are the names callers pass to reportAchievement; values are the identifiers handed to
    /// Achievements.UpdateAchievement. A name missing here makes reportAchievement return without
    /// reporting.
    /// </summary>
    static Dictionary<string, string> googleAchievementIds = new Dictionary<string, string>() {
        {"FlyMeToTheMoon", "CgkIo_2zlbUEEAIQLA" },
        {"UpNOver", "CgkIo_2zlbUEEAIQLQ" },
        {"Collector", "CgkIo_2zlbUEEAIQJg" },
        {"Juicy", "CgkIo_2zlbUEEAIQJw" },
        {"HoHoHo", "CgkIo_2zlbUEEAIQLw" },
        {"Completionist", "CgkIo_2zlbUEEAIQLg" },
        {"MiniMotorChampion", "CgkIo_2zlbUEEAIQIg" },
        {"MiniMotorMaster", "CgkIo_2zlbUEEAIQIw" },
        {"First", "CgkIo_2zlbUEEAIQAQ" },
        {"Tuner", "CgkIo_2zlbUEEAIQJA" },
        {"ProTuner", "CgkIo_2zlbUEEAIQJQ" },
        {"Pwned", "CgkIo_2zlbUEEAIQKw" },
        {"Tourer", "CgkIo_2zlbUEEAIQKQ" },
        {"ProTourer", "CgkIo_2zlbUEEAIQKg" },
        {"MoneyBags", "CgkIo_2zlbUEEAIQKA" },
        {"CupGet", "CgkIo_2zlbUEEAIQIQ" },
    };
    
    /// <summary>
    /// Keys are names such as "Track1" or "Track1_Night"; a name not listed here is neither
    /// reported nor shown.
    /// </summary>
    static Dictionary<string, string> googleLeaderboardsIds = new Dictionary<string, string>
    {
        {"Track1","CgkIo_2zlbUEEAIQAg" },
        {"Track1_Night","CgkIo_2zlbUEEAIQAw" },
        {"Track2","CgkIo_2zlbUEEAIQBA" },
        {"Track2_Night","CgkIo_2zlbUEEAIQBQ" },
        {"Track3","CgkIo_2zlbUEEAIQBg" },
        {"Track3_Night","CgkIo_2zlbUEEAIQBw" },
        {"Track4","CgkIo_2zlbUEEAIQCA" },
        {"Track4_Night","CgkIo_2zlbUEEAIQCQ" },
        {"Track5","CgkIo_2zlbUEEAIQCg" },
        {"Track5_Night","CgkIo_2zlbUEEAIQCw" },
        {"Track7","CgkIo_2zlbUEEAIQDQ" },
        {"Track7_Night","CgkIo_2zlbUEEAIQDg" },
        {"Track8","CgkIo_2zlbUEEAIQDw" },
        {"Track8_Night","CgkIo_2zlbUEEAIQEA" },
        {"Track9","CgkIo_2zlbUEEAIQEQ" },
        {"Track9_Night","CgkIo_2zlbUEEAIQEg" },
        {"Track10","CgkIo_2zlbUEEAIQEw" },
        {"Track10_Night","CgkIo_2zlbUEEAIQFA" },
        {"Track11","CgkIo_2zlbUEEAIQFQ" },
        {"Track11_Night","CgkIo_2zlbUEEAIQFg" },
        {"Track12","CgkIo_2zlbUEEAIQFw" },
        {"Track12_Night","CgkIo_2zlbUEEAIQGA" },
        {"Track13","CgkIo_2zlbUEEAIQGQ" },
        {"Track13_Night","CgkIo_2zlbUEEAIQGg" },
        {"Track14","CgkIo_2zlbUEEAIQGw" },
        {"Track14_Night","CgkIo_2zlbUEEAIQHA" },
        {"Track15","CgkIo_2zlbUEEAIQHQ" },
        {"Track15_Night","CgkIo_2zlbUEEAIQHg" },
        {"Track16","CgkIo_2zlbUEEAIQHw" },
        {"Track16_Night","CgkIo_2zlbUEEAIQIA" },
        {"Track17","CgkIo_2zlbUEEAIQMA" },
        {"Track17_Night","CgkIo_2zlbUEEAIQMQ" },
        {"Track18","CgkIo_2zlbUEEAIQMg" },
        {"Track18_Night","CgkIo_2zlbUEEAIQMw" },
        {"Track19","CgkIo_2zlbUEEAIQNA" },
        {"Track19_Night","CgkIo_2zlbUEEAIQNQ" },
        {"Track20","CgkIo_2zlbUEEAIQNg" },
        {"Track20_Night","CgkIo_2zlbUEEAIQNw" },
        {"Track21","CgkIo_2zlbUEEAIQOA" },
        {"Track21_Night","CgkIo_2zlbUEEAIQOQ" },
        {"Track22","CgkIo_2zlbUEEAIQOg" },
        {"Track22_Night","CgkIo_2zlbUEEAIQOw" },
        {"Track23","CgkIo_2zlbUEEAIQPA" },
        {"Track23_Night","CgkIo_2zlbUEEAIQPQ" },
        {"Track24","CgkIo_2zlbUEEAIQPg" },
        {"Track24_Night","CgkIo_2zlbUEEAIQPw" },
        {"Track25","CgkIo_2zlbUEEAIQQA" },
        {"Track25_Night","CgkIo_2zlbUEEAIQQQ" },
        {"Track26","CgkIo_2zlbUEEAIQQg" },
        {"Track26_Night","CgkIo_2zlbUEEAIQQw" },
        {"Track27","CgkIo_2zlbUEEAIQRA" },
        {"Track27_Night","CgkIo_2zlbUEEAIQRQ" }
    };
    
    public static void authenticateLocalPlayer()
    {
    
	}
    
    /// <summary>
    /// Returns true unconditionally, so callers that combine it with isPlayerAuthenticated depend
    /// only on sign-in state.
    /// </summary>
    public static bool isGameCenterAvailable()
    {
        return true;
    }
    
    public static bool isPlayerAuthenticated()
    {
        return Social.localUser.authenticated;
    }
    
    public static string playerAlias()
    {
        return Social.localUser.userName;
    }

    /// <summary>
    /// Translates the name, then submits the score multiplied by ten; for example 1234 becomes
    /// 12340. The outcome is only logged, never returned.
    /// </summary>
    public static void reportScore( long score, string id )
    {
        id = GetLeaderboardId(id);
        // The log runs before the empty check, so an unknown name logs an empty id.
        Debug.Log("reporting score to leaderboard: " + id);

        if (string.IsNullOrEmpty(id))
            return;

            score *= 10L;

        Social.ReportScore(score, id, (bool succeeded) => {
            Debug.Log("Saved highscore succeeded : " + succeeded);
        });
    }


    /// <summary>
    /// Reports the achievement at 100 percent.
    /// </summary>
    public static void reportAchievement(string id, Action<bool> callback)
    {
        reportAchievement(id, 100, callback);
    }


    /// <summary>
    /// The authentication check comes before translation, so a signed-out call always gets
    /// callback(false), even for an unknown name.
    /// </summary>
    public static void reportAchievement(string id, double percent, Action<bool> callback)
    {
        if (!isPlayerAuthenticated()) {
            if (callback != null)
                callback(false);

            return;
        }
        
        id = GetAchievementId(id);
        Debug.Log("Updating achievment: " + id);

        // When signed in but the name is unknown, the method returns without invoking the
        // callback, so the caller gets no result at all.
        if (string.IsNullOrEmpty(id))
            return;

        Achievements.UpdateAchievement(id, percent, callback);
    }
    /// <summary>
    /// Shows the leaderboard with the given leaderboardID.
    /// If the user is not authenticated, a login is attempted first.
    /// </summary>
    public static void showLeaderboard(string id)
    {
		
		// An unknown name returns before any login is started.
		id = GetLeaderboardId (id);
		Debug.Log("Showing leaderboard: " + id);
		if (string.IsNullOrEmpty(id)) return;
		
		if (isPlayerAuthenticated()) 
		{
            // Opens the single board identified by id rather than the full leaderboard list.
            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(id);
		} 
		else 
		{
			// Login success is only known in this callback, which captures the already translated
			// id; on failure nothing is shown.
			MMRGameCenterFacilitator.LoginGameService( (bool succeeded) => {
                if (succeeded)
                    GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(id);
			});
		};
	
	}

	/// <summary>
	/// Needs no id and uses Social.ShowAchievementsUI rather than PlayGamesPlatform directly; when
	/// signed out it shows the list only if login succeeds.
	/// </summary>
	public static void showAchievements()
	{

		if (isPlayerAuthenticated()) 
		{
            Social.ShowAchievementsUI();
		} 
		else
		{
			MMRGameCenterFacilitator.LoginGameService( (bool succeeded) => {
				if (succeeded)
                    Social.ShowAchievementsUI();
			});
		}
	}
    
	/// <summary>
	/// Returns the mapped identifier or string.Empty, which callers test with string.IsNullOrEmpty.
	/// A null id makes ContainsKey throw ArgumentNullException.
	/// </summary>
	private static string GetAchievementId(string id)
	{
        if (!googleAchievementIds.ContainsKey(id))
            return string.Empty;

		return googleAchievementIds[id];
	}

	/// <summary>
	/// Same lookup rules as GetAchievementId, over the leaderboard table.
	/// </summary>
	private static string GetLeaderboardId(string id)
	{
        if (!googleLeaderboardsIds.ContainsKey(id))
            return string.Empty;

		return googleLeaderboardsIds[id];
	}

}
