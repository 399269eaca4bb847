/*
 * Static facade through which the game reads the player name, submits scores and reports
 * achievements, forwarding each to GameCenterBinding. The first SocialKit to run Awake creates the
 * game descriptor that turns level and achievement names into identifiers. The methods that use
 * that descriptor need Awake to have run first, since it is otherwise null. Successful reports for
 * nine achievements are recorded as unlocked in PlayerPrefs.
 */
using UnityEngine;

public class SocialKit : MonoBehaviour 
{
  public enum Mode
  {
	GameCenter = 0
  };
  
  public static Mode preferableNetwork = Mode.GameCenter;

  private static SocialKit _instance;
  
  public static bool isGameCenterActive
  {
    get
    {
      return GameCenterBinding.isGameCenterAvailable () && 
      			GameCenterBinding.isPlayerAuthenticated ();
    }
  }

 

  private static SocialKitGameDescription _gameDescriptor;
  
  /// <summary>
  /// Falls back to "Player" when nobody is signed in; with the single Mode value both branches give
  /// the same result.
  /// </summary>
  public static string playerAlias 
  {
  	get
  	{
  		if (preferableNetwork == Mode.GameCenter) 
  		{
  			if (isGameCenterActive) 
  			{
  				return GameCenterBinding.playerAlias(); 
  			}
  			return "Player";
  			
  		}
  		
  		if (isGameCenterActive) 
  		{
  			return GameCenterBinding.playerAlias(); 
  		}
  		return "Player";
  	}
  }

  
  public static void SubmitHighScore(long score, string leaderboardName) 
  {
  	if (isGameCenterActive) 
  	{
		// The descriptor's result must be a key in GameCenterBinding's leaderboard table, or
		// reportScore drops the score.
		GameCenterBinding.reportScore(score, _gameDescriptor.GetGameCenterLeaderboardId(leaderboardName));
    }
  }

  public static void UpdateAchievement(float percentageComplete, string achievementName) 
  {
  	// achievementName reaches the binding unmapped, so it must be a key of its achievement table.
  	// The descriptor is used only on success, to get the identifier that GCAchievementFinished
  	// compares.
  	GameCenterBinding.reportAchievement(achievementName, percentageComplete, (bool succeeded) => {
  		
  		if (succeeded) 
  		{
            // Only a complete achievement is stored as unlocked
            if (percentageComplete >= 100) GCAchievementFinished(_gameDescriptor.GetGameCenterAchievementId(achievementName));
  		}
  		else 
  		{
            GCAchievementFailed("Couldn't report " + achievementName);
  		}
  		
	});
  }
  
  public static void UnlockAchievement(string achievementName) 
  {
    // Reports at 100 percent, so every success is recorded as unlocked.
    GameCenterBinding.reportAchievement(achievementName, (bool succeeded) => {
    
  		if (succeeded) 
  		{
            GCAchievementFinished(_gameDescriptor.GetGameCenterAchievementId(achievementName));
  		}
  		else 
  		{
            GCAchievementFailed("Couldn't report " + achievementName);
  		}
  		
  	});
  }
  
  static void GCAchievementFinished(string identifier) 
  {
  	Debug.Log("GCAchievementFinished: " + identifier);
  	
  	// Accepts both the "ach_" and "ach_pad_" form of each name and sets a matching PlayerPrefs
  	// flag to 1; any other identifier is only logged.
  	if (identifier == "ach_First" || identifier == "ach_pad_First") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_First", 1);
  	}
  	if (identifier == "ach_Tourer" || identifier == "ach_pad_Tourer") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_Tourer", 1);
  	}
  	if (identifier == "ach_ProTourer" || identifier == "ach_pad_ProTourer") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_ProTourer", 1);
  	}
  	if (identifier == "ach_MiniMotorChampion" || identifier == "ach_pad_MiniMotorChampion") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_MiniMotorChampion", 1);
  	}
  	if (identifier == "ach_Tuner" || identifier == "ach_pad_Tuner") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_Tuner", 1);
  	}
  	if (identifier == "ach_ProTuner" || identifier == "ach_pad_ProTuner") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_ProTuner", 1);
  	}
  	if (identifier == "ach_Collector" || identifier == "ach_pad_Collector") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_Collector", 1);
  	}
  	if (identifier == "ach_Juicy" || identifier == "ach_pad_Juicy") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_Juicy", 1);
  	}
  	if (identifier == "ach_Pwned" || identifier == "ach_pad_Pwned") 
  	{
  		PlayerPrefs.SetInt("achievmentUnlocked_Pwned", 1);
  	}
  	
  	
  }
  
  static void GCAchievementFailed(string error) 
  {
  	Debug.Log("GCAchievementFailed: " + error);
  }
  
  private void Awake()
  {
    // Only the first instance sets shared state; later instances leave the descriptor untouched.
    if (_instance == null) 
    {
      _instance = this;
	  preferableNetwork = Mode.GameCenter;
	  _gameDescriptor = new SocialMiniMotor();
	  // Init runs right after construction, before any lookup on the descriptor.
	  _gameDescriptor.Init();
    }
    
  }

  private void Start () 
  {
  }
  
}
