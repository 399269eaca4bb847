// Stand-in for Unity's WWW and UnityWebRequest: nothing is sent; every request finishes with an error.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        public readonly string url;
        public WWW(string url) { this.url = url; }
        public string error { get { return "Could not resolve " + url + ": no network here"; } }
        public bool isDone { get { return true; } }
        public AssetBundle assetBundle { get { return null; } }
        public override bool keepWaiting { get { return false; } }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { public string text { get { return string.Empty; } } }

    public class UnityWebRequest : IDisposable
    {
        public readonly string url;
        private bool sent;
        private UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }
        public AsyncOperation Send() { sent = true; return new AsyncOperation(); }
        public bool isDone { get { return sent; } }
        public bool isError { get { return sent; } }
        public string error { get { return sent ? "Cannot resolve destination host" : null; } }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public void Abort() { }
        public void Dispose() { }
    }
}
