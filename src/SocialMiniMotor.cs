/*
 * Maps game names for tracks and achievements to service identifiers for the social layer. Init
 * fills two tables keyed by name with long ids, leaderboards first and then achievements. The two
 * Get methods build their result from the name string alone, without reading either table. So they
 * can be called before Init without failing, while the tables stay null until Init runs.
 */
using UnityEngine;
using System.Collections;

public class SocialMiniMotor : SocialKitGameDescription 
{
  /// <summary>
  /// Values are stored as boxed longs, so a reader must cast back to long; a missing key such as
  /// "Track6" yields null from the indexer.
  /// </summary>
  private System.Collections.Hashtable _mapOpenFeintLeaderboards;  
  private System.Collections.Hashtable _mapOpenFeintAchievements;  
  
  /// <summary>
  /// Fills both tables on every call, replacing any earlier contents.
  /// </summary>
  public override void Init () 
  {
    InitOpenFeintLeaderbordsMap ();
    InitOpenFeintAchievementsMap ();
  }
  private void InitOpenFeintLeaderbordsMap () {
    _mapOpenFeintLeaderboards = new System.Collections.Hashtable ();
    
    // Each track has a day entry and a "_Night" entry. Indexer assignment overwrites a duplicate
    // key instead of throwing as Add would.
    _mapOpenFeintLeaderboards ["Track1"] = 998216L;
    _mapOpenFeintLeaderboards ["Track1_Night"] = 998226L;

    _mapOpenFeintLeaderboards ["Track2"] = 998236L;
    _mapOpenFeintLeaderboards ["Track2_Night"] = 998246L;

    _mapOpenFeintLeaderboards ["Track3"] = 998256L;
    _mapOpenFeintLeaderboards ["Track3_Night"] = 998266L;

    _mapOpenFeintLeaderboards ["Track4"] = 998276L;
    _mapOpenFeintLeaderboards ["Track4_Night"] = 998286L;

    _mapOpenFeintLeaderboards ["Track5"] = 998296L;
    _mapOpenFeintLeaderboards ["Track5_Night"] = 998306L;

    _mapOpenFeintLeaderboards ["Track7"] = 998316L;
    _mapOpenFeintLeaderboards ["Track7_Night"] = 998326L;

    _mapOpenFeintLeaderboards ["Track8"] = 998336L;
    _mapOpenFeintLeaderboards ["Track8_Night"] = 998346L;

    _mapOpenFeintLeaderboards ["Track9"] = 998356L;
    _mapOpenFeintLeaderboards ["Track9_Night"] = 998366L;

    _mapOpenFeintLeaderboards ["Track10"] = 998376L;
    _mapOpenFeintLeaderboards ["Track10_Night"] = 998386L;

    _mapOpenFeintLeaderboards ["Track11"] = 998396L;
    _mapOpenFeintLeaderboards ["Track11_Night"] = 998406L;

    _mapOpenFeintLeaderboards ["Track12"] = 998416L;
    _mapOpenFeintLeaderboards ["Track12_Night"] = 998426L;
  }

  private void InitOpenFeintAchievementsMap () {
    _mapOpenFeintAchievements = new System.Collections.Hashtable ();

    // Keys are bare achievement names, without the "ach_" prefix that GetGameCenterAchievementId
    // adds.
    _mapOpenFeintAchievements ["FlyMeToTheMoon"]= 1384762L;
    _mapOpenFeintAchievements ["UpNOver"]		= 1384772L;
    _mapOpenFeintAchievements ["Collector"]		= 1384702L;
    _mapOpenFeintAchievements ["Juicy"]			= 1384712L;
    _mapOpenFeintAchievements ["HoHoHo"]		= 1388512L;
    _mapOpenFeintAchievements ["Completionist"]	= 1384782L;
    _mapOpenFeintAchievements ["MiniMotorChampion"]	= 1384662L;
    _mapOpenFeintAchievements ["MiniMotorMaster"]	= 1384672L;
    _mapOpenFeintAchievements ["First"]			= 1384642L;
    _mapOpenFeintAchievements ["Tuner"]			= 1384682L;
    _mapOpenFeintAchievements ["ProTuner"]		= 1384692L;
    _mapOpenFeintAchievements ["Pwned"]			= 1384752L;
    _mapOpenFeintAchievements ["Tourer"]		= 1384732L;
    _mapOpenFeintAchievements ["ProTourer"]		= 1384742L;
    _mapOpenFeintAchievements ["MoneyBags"]		= 1384722L;
    _mapOpenFeintAchievements ["CupGet"]		= 1384652L;
  }
  
  /// <summary>
  /// Prepends "ach_", e.g. "First" becomes "ach_First".
  /// </summary>
  public override string GetGameCenterAchievementId(string achievementName) 
  {
  	// A null name gives just "ach_", because C# string concatenation treats null as empty.
  	string achievementPrefix = "ach_";
	return achievementPrefix + achievementName;
  }
  /// <summary>
  /// Returns the name as is, e.g. "Track3_Night" stays "Track3_Night".
  /// </summary>
  public override string GetGameCenterLeaderboardId(string trackName) 
  {
    // A null track name comes back as null.
    return trackName;
  }
  
}
