// Stand-in for UnityEngine.Networking.UnityWebRequest: GET requests for file:// URLs, read from disk.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] Data = new byte[0];

        public string text => Encoding.UTF8.GetString(Data);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly string _url;

        private UnityWebRequest(string url) { _url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Only file:// URLs can be served: the machine has no network.
            if (!_url.StartsWith("file://") || !File.Exists(_url.Substring(7)))
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            else
            {
                downloadHandler.Data = File.ReadAllBytes(_url.Substring(7));
                result = Result.Success;
            }
            // The operation comes back already done, unlike Unity, where the request completes on
            // a later frame.
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }
}
