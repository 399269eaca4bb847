/// <summary>
/// The host's server details as they travel to the other peers.
/// </summary>
[System.Serializable]
public class SerializableHostData
{
    public bool useNat;
    public string gameType;
    public string gameName;
    public int connectedPlayers;
    public int playerLimit;
    public string[] ip;
    public int port;
    public bool passwordProtected;
    public string comment;
    public string guid;
}
