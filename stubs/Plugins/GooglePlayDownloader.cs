// Stand-in for the Google Play expansion-file downloader plug-in: downloads nothing.
using UnityEngine;

public static class GooglePlayDownloader
{
    public static void FetchOBB() { Debug.Log("GooglePlayDownloader: no expansion file to fetch here"); }
}
