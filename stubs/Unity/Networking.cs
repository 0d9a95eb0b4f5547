// Stand-in for UnityEngine.Networking's web requests and WWWForm, over HttpClient (real HTTP). The
// request runs in the background; a coroutine that yields the send operation resumes once it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields, posted as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }

        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private readonly WWWForm _form;
        private Task _task;

        private UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            _form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData);

        public string url { get; set; }

        /// <summary>Seconds before the request is given up (0: no limit).</summary>
        public int timeout { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isDone => _task != null && _task.IsCompleted;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _task = Send();
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            using (CancellationTokenSource cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
            {
                try
                {
                    HttpResponseMessage response = await Client.PostAsync(url, new FormUrlEncodedContent(_form?.fields ?? new List<KeyValuePair<string, string>>()), cancel.Token);
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        result = Result.Success;
                    }
                    else
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException)
                {
                    result = Result.ConnectionError;
                    error = "Request timeout";
                }
                catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host";
                }
            }
        }

        public void Dispose() { }
    }
}
