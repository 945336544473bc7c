// Stand-in for the Unity engine: UnityEngine.Networking. Only file:// URLs are served, read when the request
// is sent; any other address fails as a network error, since the scripts only load local files.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The downloaded picture as a texture, or null when the request failed or the data is no picture.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            var t = new Texture2D(2, 2);
            return www.downloadHandler?.data != null && t.LoadImage(www.downloadHandler.data) ? t : null;
        }
    }

    public sealed class UnityWebRequestAsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => false;

        public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }

        internal static string LocalPath(string url)
        {
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return null;
            string path = Uri.UnescapeDataString(url.Substring(7));
            while (path.StartsWith("//")) path = path.Substring(1);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            return path;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = LocalPath(url);
            if (path != null && File.Exists(path)) downloadHandler.data = File.ReadAllBytes(path);
            else isNetworkError = true;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
