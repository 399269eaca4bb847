/*
 * Per-game lookup of leaderboard and achievement identifiers; SocialKit calls Init before lookups.
 */
using UnityEngine;

public abstract class SocialKitGameDescription
{
  public abstract void Init();
  public abstract string GetGameCenterLeaderboardId(string levelName);
  public abstract string GetGameCenterAchievementId(string achievementName);
}
