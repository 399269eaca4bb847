/// <summary>
/// The Facebook race invitation currently held.
/// </summary>
public static class FacebookHandler
{
    public static event System.Action OnInvRecieved;
    public static RaceInv CurrentInv;

    public static void ClearInvite()
    {
        CurrentInv = new RaceInv();
    }
}
