// Stand-in for the game engine's web requests (not the engine itself): a real HTTP client behind the
// members that src/ calls.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Each request runs on a thread-pool task through one shared HttpClient with a 30-second
    /// timeout. Unity's requests have no timeout by default. isDone turns true only after
    /// responseCode, text and error are set.
    /// </summary>
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }
    public class DownloadHandler { public string text { get; internal set; } = ""; }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly string url, method;
        readonly System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>();
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler = new DownloadHandlerBuffer();
        public long responseCode { get; private set; }
        public string error { get; private set; }

        UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest PostWwwForm(string uri, string form) =>
            new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)) };
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null)
                    {
                        request.Content = new ByteArrayContent(uploadHandler.data);
                        if (headers.TryGetValue("Content-Type", out var type)) request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                    }
                    var response = await client.SendAsync(request);
                    responseCode = (long)response.StatusCode;
                    string body = await response.Content.ReadAsStringAsync();
                    if (downloadHandler != null) downloadHandler.text = body;
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode;
                }
                catch (Exception e)
                {
                    responseCode = 0;
                    error = e.Message;
                }
                op.isDone = true;
            });
            return op;
        }

        public void Dispose() { }
    }
}
