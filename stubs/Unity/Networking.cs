// Stand-in for Unity's web requests (UnityEngine.Networking): a real HTTP GET through HttpClient. The
// environment variable STEAM_STORE_URL, where set, takes the place of the Steam store's address, so
// the start program and the tests ask the store stand-in on loopback.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        // A frame that waits on a request lasts its step in real time, as a frame of the game does.
        public override bool isDone { get => task.Wait(TimeSpan.FromSeconds(Frame.Step)); internal set { } }
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        const string Store = "https://store.steampowered.com";
        static readonly HttpClient client = new HttpClient();

        public string url { get; private set; }
        public int timeout;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string url)
        {
            var store = Environment.GetEnvironmentVariable("STEAM_STORE_URL");
            if (!string.IsNullOrEmpty(store) && url.StartsWith(Store)) url = store.TrimEnd('/') + url.Substring(Store.Length);
            return new UnityWebRequest { url = url };
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Fetch() };

        async Task Fetch()
        {
            try
            {
                using var cancel = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30));
                using var response = await client.GetAsync(url, cancel.Token);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + (int)response.StatusCode;
            }
            catch (Exception e) { result = Result.ConnectionError; error = e.Message; }
        }

        public void Dispose() { }
    }
}
