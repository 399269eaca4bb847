// Stand-in for Unity's old iPhoneSettings/iPhoneNetworkReachability: reports the engine's reachability.
using UnityEngine;

public enum iPhoneNetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaWiFiNetwork }

public static class iPhoneSettings
{
    public static iPhoneNetworkReachability internetReachability
    {
        get { return (iPhoneNetworkReachability)(int)Application.internetReachability; }
    }
}
