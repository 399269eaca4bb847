/*
 * Static tables map track and car numbers to names, files and prices, and static fields carry the
 * race being set up across scene loads. A race is set up by initisaliseGameState, which clears all
 * four entrant slots; setPlayer then fills each slot. The lookup helpers turn track and car
 * numbers into level, loading-screen and display names. Awake lifts quick-race locks from the
 * saved player, and the loading-screen calls only record and log a screen name.
 */
using LANTAVAN.DataStore.Public;
using UnityEngine;

public enum gameMode
{
    none,
    quickRace,
    career,
    multiplayer
}

/// <summary>
/// A multiplayer race entrant as the lobby set it up.
/// </summary>
[System.Serializable]
public class MPPlayer
{
    /// <summary>
    /// -1 marks a slot that setPlayer has not filled.
    /// </summary>
    public int playerID = -1;
    public string name = string.Empty;
    public NetworkPlayer networkPlayer;
    public NetworkViewID carNVID;
    public int carType;
    public int carSkin;
    /// <summary>
    /// Four upgrade values; setPlayer replaces this array rather than writing into it.
    /// </summary>
    public int[] upgrades = new int[4];
    public int wins;
    public GameObject carObject;
}

/// <summary>
/// The game's track and car data and the race being set up ("/GameManager").
/// Track numbers index levelDisplayName and the level names: 0 is the menu, then each track by day
/// and by night. Quick-race track i is track number i + 1.
/// </summary>
[System.Serializable]
public class GameManager : MonoBehaviour
{
    public static string[] levelDisplayName = {
        string.Empty,
        "Track 1 (Day)", "Track 1 (Night)", "Track 2 (Day)", "Track 2 (Night)", "Track 3 (Day)",
        "Track 3 (Night)", "Track 4 (Day)", "Track 4 (Night)", "Track 5 (Day)", "Track 5 (Night)"
    };
    /// <summary>
    /// Indexed by track number like levelDisplayName, so track 3 gives "Track2", the level that is
    /// loaded by name.
    /// </summary>
    private static string[] levelFileName = {
        "MainMenu",
        "Track1", "Track1_Night", "Track2", "Track2_Night", "Track3",
        "Track3_Night", "Track4", "Track4_Night", "Track5", "Track5_Night"
    };
    /// <summary>
    /// Has no menu entry, so TrackArt[i] and mapIndexes[i] belong to quick-race track i, which is
    /// track number i + 1; TrackArt[2] is "Track2".
    /// </summary>
    public static string[] TrackArt = {
        "Track1", "Track1_Night", "Track2", "Track2_Night", "Track3",
        "Track3_Night", "Track4", "Track4_Night", "Track5", "Track5_Night"
    };
    public static int[] mapIndexes = { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 };
    /// <summary>
    /// Quick-race tracks 0 to 3, the day and night runs of tracks 1 and 2, start open; Awake can
    /// open the rest.
    /// </summary>
    public static bool[] quickraceTrackLocked = { false, false, false, false, true, true, true, true, true, true };
    public static string[] carDisplayName = { "Buggy", "Truck", "Racer", "SuperCar" };
    /// <summary>
    /// Parallel to carDisplayName: the Buggy and the Truck cost nothing.
    /// </summary>
    public static int[] carPurchasePrice = { 0, 0, 20000, 50000 };
    private static string[] powerLevels = { "Slow", "Normal", "Fast" };

    /// <summary>
    /// These race fields are static, so they keep their values when Application.LoadLevel swaps
    /// scenes.
    /// </summary>
    public static gameMode game_Mode = gameMode.none;
    public static int race_Track;
    public static int race_Laps;
    public static int race_NumPlayers;
    public static int localPlayerID = -1;
    public static NetworkPlayer localPlayerNP;
    public static NetworkViewID localPlayerCarNVID;
    /// <summary>
    /// Always four slots, so setPlayer takes indexes 0 to 3.
    /// </summary>
    public static MPPlayer[] MPplayer = { new MPPlayer(), new MPPlayer(), new MPPlayer(), new MPPlayer() };
    public static bool mainMenu_LaunchAtQuickRaceTrackSelect;
    public static bool mainMenu_LaunchAtCareerCupSelect;
    public static GUIStyle device_LabelFontStyle = new GUIStyle();
    public static GUIStyle device_ButtonFontStyle = new GUIStyle();
    public static string minClientVersion = "1.8";
    /// <summary>
    /// The loading screen on show, empty when none is.
    /// </summary>
    public static string loadingScreen = string.Empty;

    /// <summary>
    /// A saved track unlock, or all access, unlocks every quick-race track as buying it did.
    /// </summary>
    void Awake()
    {
        // Any nonzero flag counts. This only unlocks and never relocks, and reading CurrentUser
        // here loads the save file if that has not happened yet.
        if (UserAssistant.CurrentUser.UnlockQuickRace != 0 || UserAssistant.CurrentUser.AllTheThings != 0)
            for (int i = 0; i < quickraceTrackLocked.Length; i++)
                quickraceTrackLocked[i] = false;
    }

    public static string levelFileNameString(int track)
    {
        // A track number out of range throws IndexOutOfRangeException, as it does in the other
        // lookups.
        return levelFileName[track];
    }

    public static string levelLoadingScreenNameString(int track)
    {
        // Track 3 gives "LoadingScreen_Track2" and track 0 gives "LoadingScreen_MainMenu".
        return "LoadingScreen_" + levelFileName[track];
    }

    public static string powerLevelString(int level)
    {
        return powerLevels[level];
    }

    public static string carTypeString(int carType)
    {
        return carDisplayName[carType];
    }

    public static void showLoadingScreen(string screenName)
    {
        loadingScreen = screenName;
        Debug.Log("Showing loading screen " + screenName);
    }

    public static void showLoadingScreen(int track)
    {
        showLoadingScreen(levelLoadingScreenNameString(track));
    }

    public static void fadeLoadingScreen(int track)
    {
        // There is no fade here: this shows the screen exactly as showLoadingScreen(track) does.
        showLoadingScreen(track);
    }

    public static void initisaliseGameState(gameMode mode, int track, int laps, int players)
    {
        game_Mode = mode;
        race_Track = track;
        race_Laps = laps;
        race_NumPlayers = players;
        // Fresh entries with playerID -1, so no entrant from an earlier race carries into this
        // one.
        for (int i = 0; i < MPplayer.Length; i++)
            MPplayer[i] = new MPPlayer();
    }

    public static void setPlayer(int index, int playerID, string name, NetworkPlayer networkPlayer, NetworkViewID carNVID, int carType, int carSkin, int upgrade0, int upgrade1, int upgrade2, int upgrade3)
    {
        MPPlayer player = MPplayer[index];
        player.playerID = playerID;
        player.name = name;
        player.networkPlayer = networkPlayer;
        player.carNVID = carNVID;
        player.carType = carType;
        player.carSkin = carSkin;
        // A new array each time, so an array handed out earlier keeps its old values.
        player.upgrades = new[] { upgrade0, upgrade1, upgrade2, upgrade3 };
    }

    void SetMinClientVersion(string version)
    {
        minClientVersion = version;
    }

    void showMultiplayerLoadingScreen()
    {
        // Track 0 is the menu, so this shows "LoadingScreen_MainMenu".
        showLoadingScreen(0);
    }
}
