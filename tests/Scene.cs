using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from the example's main-menu scene on an empty engine, with its own data folder.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest(bool build = true)
    {
        Host.Echo = false;
        Host.Reset();
        ResetGame();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        if (build) Start();
    }

    /// <summary>Builds the scene and runs its first frame, as the example does.</summary>
    protected static void Start()
    {
        MainMenuScene.Build();
        Host.Frame(0.02f);
    }

    /// <summary>A new start of the game on the same data folder.</summary>
    protected static void Restart()
    {
        Host.Reset();
        ResetGame();
        Start();
    }

    static readonly bool[] trackLocks = (bool[])GameManager.quickraceTrackLocked.Clone();

    /// <summary>The game's own statics that a test run changes.</summary>
    static void ResetGame()
    {
        StateMachine.currentState = null;
        StoreState.exitState = null;
        StoreState.specialAdExit = -1;
        LANTAVAN.DataStore.Public.UserAssistant.CurrentUser = null;
        GameManager.quickraceTrackLocked = (bool[])trackLocks.Clone();
        GameManager.mainMenu_LaunchAtQuickRaceTrackSelect = false;
        GameManager.mainMenu_LaunchAtCareerCupSelect = false;
        GameManager.game_Mode = gameMode.none;
        VersionInformation.minClientVersion = "1.8";
        VersionInformation.serverVersion = string.Empty;
        MessageDialougeLite.initialized = false;
        OBBPackageInfo.unpacked = false;
        OpenFeintHandlers.isStartupCheckCompleted = false;
        MMRGameCenterFacilitator.facebookMatchHost = false;
        FacebookHandler.ClearInvite();
    }

    protected static T Find<T>(string name) where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(T), true).Cast<T>().First(c => c.name == name);
    }

    protected static bool Logged(string line) { return Host.Log.Contains(line); }

    /// <summary>A private field of the game's object.</summary>
    protected static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
    }

    protected static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>Runs a frame, so the IMGUI screens draw and take queued clicks.</summary>
    protected static void Click(string label)
    {
        Host.Click(label);
        Host.Frame(0.02f);
    }

    protected static System.Collections.Generic.List<string> Screen() { Host.Frame(0.02f); return Host.ScreenLines(); }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
    }
}

public class SceneTests : SceneTest
{
    [Fact]
    public void MainMenuSceneRunsASecondWithNoError()
    {
        Host.Run(1f);

        Assert.Equal(0, Host.ErrorCount);
        Assert.Contains("NetService is awake", Host.Log);
        Assert.Contains("OpenFeintHandler - Start", Host.Log);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }
}
