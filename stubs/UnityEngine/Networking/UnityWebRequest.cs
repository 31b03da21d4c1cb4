// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity is not available here): a GET handed on to HttpClient
// on a background task; the frame loop sees it finish and then marks its operation done.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient Client = new HttpClient();

        private readonly string _url;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Task<(long code, byte[] data)> _task;
        private UnityWebRequestAsyncOperation _operation;

        private UnityWebRequest(string url)
        {
            _url = url;
        }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call here starts another request, whereas Unity throws
            // InvalidOperationException for a request that has already been sent.
            _operation = new UnityWebRequestAsyncOperation();
            CancellationToken token = _cancellation.Token;
            _task = Task.Run(async () =>
            {
                using HttpResponseMessage response = await Client.GetAsync(_url, token);
                return ((long)response.StatusCode, await response.Content.ReadAsByteArrayAsync(token));
            }, token);
            Engine.FrameUpdate += Observe;
            return _operation;
        }

        /// <summary>Once a frame: when the task has ended, its outcome becomes the request's.</summary>
        private void Observe()
        {
            if (!_task.IsCompleted)
            {
                return;
            }
            if (_task.IsCompletedSuccessfully)
            {
                (responseCode, downloadHandler.data) = _task.Result;
                bool ok = responseCode < 400;
                result = ok ? Result.Success : Result.ProtocolError;
                // The error holds the status code only, whereas Unity's also carries the reason
                // phrase, as in HTTP/1.1 404 Not Found.
                error = ok ? null : $"HTTP/1.1 {responseCode}";
            }
            else
            {
                result = Result.ConnectionError;
                error = _task.Exception?.GetBaseException().Message ?? "Request aborted";
            }
            Finish();
        }

        private void Finish()
        {
            Engine.FrameUpdate -= Observe;
            if (!_operation.isDone)
            {
                _operation.Finish();
            }
        }

        public void Abort()
        {
            if (_operation == null || _operation.isDone)
            {
                return;
            }
            _cancellation.Cancel();
            result = Result.ConnectionError;
            error = "Request aborted";
            Finish();
        }

        public void Dispose()
        {
            Abort();
            Engine.FrameUpdate -= Observe;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() : base(null, SceneManagement.LoadSceneMode.Single)
        {
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }
}
