/// <summary>
/// Holds a network message's timestamp and sender identity, which default to zero and empty.
/// </summary>
public class NetMessageInfo
{
    public int timestamp;
    public string senderGameKitId;
    public int senderNetIDHash;

    public NetMessageInfo()
    {
        timestamp = 0;
        senderGameKitId = string.Empty;
        senderNetIDHash = 0;
    }
}
