/// <summary>
/// What a peer tells the others when an online match starts, so the best host can be chosen.
/// </summary>
[System.Serializable]
public class HandshakeData
{
    public int ping;
    public string guid;
    public bool natCapable;

    public HandshakeData(int ping, string guid, bool natCapable)
    {
        this.ping = ping;
        this.guid = guid;
        this.natCapable = natCapable;
    }
}
