using UnityEngine;

/// <summary>
/// Multiplayer choices made on the results screen.
/// </summary>
public static class GlobalEventController
{
    /// <summary>
    /// The host launches the same race again with the lobby's settings.
    /// </summary>
    public static void RestartMPRace()
    {
        ConnectionGUI_NEW.MPMenu.HostLaunchGame();
    }

    public static void MPBackToMenu()
    {
        ConnectionGUI_NEW.MPMenu.ReactivateLobby();
    }
}
