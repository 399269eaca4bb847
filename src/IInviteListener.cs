/// <summary>
/// Hears race invitations from one service.
/// </summary>
public interface IInviteListener
{
    event System.Action OnInvRecieved;
    RaceInv CurrentInvite { get; }
    void OpenInvites();
    void GoToInvite();
    void ClearInvite();
}

/// <summary>
/// An invitation to a race; an empty id means none.
/// </summary>
public struct RaceInv
{
    public string id;
    public string name;
    public string raceCode;
    public string time;
    public string platform;
}
