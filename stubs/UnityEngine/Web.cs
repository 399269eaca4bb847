// Stand-in for Unity's WWW and UnityWebRequest: nothing is sent or read; every request finishes with an error.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public readonly string url;
        public WWW(string url) { this.url = url; }
        public string error { get { return "Couldn't open " + url + ": not on this machine"; } }
        public bool isDone { get { return true; } }
        public AssetBundle assetBundle { get { return null; } }
        public override bool keepWaiting { get { return false; } }
        /// <summary>
        /// The version is ignored and nothing is cached, unlike Unity, which keeps a downloaded
        /// bundle per version. This only returns a new WWW that fails.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler { public string text { get { return string.Empty; } } }

    public class UnityWebRequest : IDisposable
    {
        public readonly string url;
        private int sentFrame = -1;
        private UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }
        public AsyncOperation Send() { sentFrame = Time.frameCount; return new AsyncOperation(); }
        /// <summary>The request fails on the frame after it is sent.</summary>
        public bool isDone { get { return sentFrame >= 0 && Time.frameCount > sentFrame; } }
        public bool isError { get { return isDone; } }
        public string error { get { return isDone ? "Cannot resolve destination host" : null; } }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public void Abort() { }
        public void Dispose() { }
    }
}
