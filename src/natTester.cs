/// <summary>
/// Whether servers behind NAT are left out when hosting.
/// </summary>
public static class natTester
{
    public static bool filterNATHosts = false;
}
