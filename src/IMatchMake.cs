/// <summary>
/// An online match maker: finds a match and carries raw messages between its peers.
/// </summary>
public interface IMatchMake
{
    event System.Action<int> matchmakerFoundMatch;
    event System.Action<string> playerConnected;

    string[] getAllConnectedPlayerIds();
    string getPlayerName();
    void FindRandomMatch(int min, int max);
    void FindMatchWithInviter(int min, int max);
    void sendRawMessageToAllPeers(string gameObject, string method, byte[] param, bool reliably);
    void sendRawMessageToPeers(string[] playerIds, string gameObject, string method, byte[] param, bool reliably);
    void disconnectFromMatch();
    void cancelMatchRequest();
}
