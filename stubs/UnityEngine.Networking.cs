// Stand-in for the Unity engine API (UnityEngine.Networking web requests), written from the game's callers,
// not from Unity's source. Requests are real HTTP through HttpClient; a coroutine yielding the operation
// resumes once the response has arrived.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Every request gives up after 30 seconds and reports a ConnectionError, whereas Unity's
        /// UnityWebRequest has no timeout unless its timeout property is set.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string url, method, body, contentType;

        private UnityWebRequest(string url, string method, string body, string contentType)
        {
            this.url = url;
            this.method = method;
            this.body = body;
            this.contentType = contentType;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null, null);
        public static UnityWebRequest Post(string uri, string postData, string contentType) => new UnityWebRequest(uri, "POST", postData, contentType);

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Task.Run(SendAsync));

        private async Task SendAsync()
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null)
                {
                    request.Content = new StringContent(body, Encoding.UTF8);
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                }
                using HttpResponseMessage response = await client.SendAsync(request);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                if (responseCode < 400)
                {
                    result = Result.Success;
                }
                else
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
        }

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(Task task) : base(task) { }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }
}
