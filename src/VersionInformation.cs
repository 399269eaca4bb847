/// <summary>
/// Client versions in a multiplayer game: this build's, the server's and the lowest one playing.
/// </summary>
public static class VersionInformation
{
    public static string currentLiveVersion = "1.8";
    public static string minClientVersion = "1.8";
    public static string serverVersion = string.Empty;
}
