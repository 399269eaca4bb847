/*
 * Tests that scores, achievements and leaderboard or achievement screens reach the Google Play
 * Games platform. Reports lists what the platform recorded, and sign-out is used to cover the
 * unauthenticated paths. Also covers the game-service test screen's buttons, the build label and
 * the start-up of the OpenFeint handler.
 */
using System.Linq;
using GooglePlayGames;
using LANTAVAN.Utilities;
using UnityEngine;
using Xunit;

public class SocialTests : SceneTest
{
    /// <summary>
    /// Takes a snapshot copy, so later reports do not change an array already asserted on.
    /// </summary>
    static string[] Reports { get { return PlayGamesPlatform.Instance.Reports.ToArray(); } }

    [Fact]
    public void HighScoresGoToTheMappedLeaderboardTimesTen()
    {
        Assert.Equal("LocalPlayer", SocialKit.playerAlias);
        // A score for a mapped level is sent times ten (1234 becomes 12340). "Track6" sends
        // nothing.
        SocialKit.SubmitHighScore(1234, "Track3_Night");
        SocialKit.SubmitHighScore(99, "Track6");
        Assert.Equal(new[] { "score CgkIo_2zlbUEEAIQBw 12340" }, Reports);

        // Once signed out, no score is reported and the alias falls back to "Player".
        PlayGamesPlatform.Instance.SignOut();
        SocialKit.SubmitHighScore(1234, "Track3_Night");
        Assert.Single(Reports);
        Assert.Equal("Player", SocialKit.playerAlias);
    }

    [Fact]
    public void AchievementsReportProgressAndSetTheirFlag()
    {
        // Unlock reports progress 100 and sets the PlayerPrefs flag "achievmentUnlocked_" plus the
        // name. Update reports the given 50 and sets no flag.
        SocialKit.UnlockAchievement("First");
        SocialKit.UpdateAchievement(50, "Tuner");
        SocialKit.UnlockAchievement("Pwned");
        Assert.Equal(new[] { "progress CgkIo_2zlbUEEAIQAQ 100", "progress CgkIo_2zlbUEEAIQJA 50", "progress CgkIo_2zlbUEEAIQKw 100" }, Reports);
        Assert.Equal(1, PlayerPrefs.GetInt("achievmentUnlocked_First"));
        Assert.False(PlayerPrefs.HasKey("achievmentUnlocked_Tuner"));
        Assert.Equal(1, PlayerPrefs.GetInt("achievmentUnlocked_Pwned"));
    }

    [Fact]
    public void UnknownOrSignedOutAchievementsSetNoFlag()
    {
        // An unknown name reports and logs nothing.
        SocialKit.UnlockAchievement("Nobody");
        Assert.Empty(Reports);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("GCAchievement"));

        PlayGamesPlatform.Instance.SignOut();
        // Signed out, the unlock logs a failure and sets no flag.
        SocialKit.UnlockAchievement("First");
        Assert.Contains("GCAchievementFailed: Couldn't report First", Host.Log);
        Assert.False(PlayerPrefs.HasKey("achievmentUnlocked_First"));
    }

    [Fact]
    public void LeaderboardAndAchievementScreensSignInFirstWhenSignedOut()
    {
        GameCenterBinding.showLeaderboard("Track1");
        PlayGamesPlatform.Instance.SignOut();
        // Opening a screen while signed out signs in first, then shows it, so all three screens
        // appear in the reports.
        GameCenterBinding.showAchievements();
        Assert.True(Social.localUser.authenticated);
        PlayGamesPlatform.Instance.SignOut();
        GameCenterBinding.showLeaderboard("Track2_Night");
        Assert.Equal(new[] { "leaderboard screen CgkIo_2zlbUEEAIQAg", "achievements screen", "leaderboard screen CgkIo_2zlbUEEAIQBQ" }, Reports);
    }

    [Fact]
    public void GameServiceTestScreenButtons()
    {
        var screen = MainMenuScene.Add("GPGSTest", typeof(GPGSTest)).GetComponent<GPGSTest>();
        Host.Frame(0.02f);
        // Buttons are clicked by their on-screen labels.
        Click("Init");
        Click("Login");
        Click("See Invites");
        Click("Send Reliable msg");
        Assert.Contains("initialised gpgs", Host.Log);
        Assert.Contains("game service authenticate returned with True and ", Host.Log);
        Assert.Contains("GPGS: showing the invitation inbox (no invitations)", Host.Log);
        Assert.Contains("GPGS: message of 13 bytes sent to nobody", Host.Log);

        // A received message shows up under the RecievedMessages label.
        screen.OnRealTimeMessageReceived(true, "p_2", FileIO.SerializeToBytes("Hello world"));
        Assert.Contains("button: RecievedMessages\n     Hello world", Screen());
    }

    [Fact]
    public void BuildLabelAndOpenFeintStartUp()
    {
        // The search includes inactive objects, because the build label is expected to be hidden.
        GameObject label = GameObject.FindObjectsOfType(typeof(BuildVersion), true).Cast<BuildVersion>().Single().gameObject;
        Assert.False(label.activeSelf);
        Assert.Equal("Build_Custom", label.GetComponent<SpriteText>().text);

        Assert.True(OpenFeintHandlers.isStartupCheckCompleted);
        // The start-up check has already run once. A second handler instance can still launch the
        // dashboard.
        Assert.Single(Host.Log, "OpenFeintHandler - Start");
        new GameObject("again").AddComponent<OpenFeintHandlers>().LaunchDashboard();
        Assert.Contains("Launch OpenFeint Dashboard", Host.Log);
    }
}
