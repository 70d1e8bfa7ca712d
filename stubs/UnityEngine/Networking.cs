// Stand-in for Unity's UnityWebRequest: a real HTTP GET on a worker task; with env WEB_REQUEST_HOST set, requests go to
// that scheme and host with the URL's path and query. Only GET with a buffered body; no upload, certificates or progress.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        private volatile bool done;

        public string url;
        public DownloadHandler downloadHandler = new DownloadHandlerBuffer();

        public bool isDone => done;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        // The body lands in downloadHandler.text (any status); a request that fails leaves it empty.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    string host = Environment.GetEnvironmentVariable("WEB_REQUEST_HOST");
                    if (!string.IsNullOrEmpty(host))
                        uri = new Uri(new Uri(host), uri.PathAndQuery);
                    var message = new HttpRequestMessage(HttpMethod.Get, uri);
                    foreach (var h in headers)
                        message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using var response = await client.SendAsync(message);
                    string body = await response.Content.ReadAsStringAsync();
                    if (downloadHandler != null)
                        downloadHandler.text = body;
                }
                catch (Exception)
                {
                }
                done = true;
            });
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public override bool isDone => webRequest.isDone;
    }
}
