using System.Collections;
using System.Globalization;
using System.IO;
using Taldatec.CoAdapt.MapGenerator.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace Taldatec.CoAdapt.Downloader
{
    /// <summary>
    /// Downloads the data of the map's bounding box from a map service; the generators read it from DataStream.
    /// </summary>
    public abstract class DataDownloader : MonoBehaviour
    {
        public event RequestCompleteDelegate OnRequestComplete;

        public bool IsDataDownloading { get; private set; }

        public Stream DataStream { get; private set; }

        [SerializeField]
        private string _url = null;

        private UnityWebRequest _request;
        private Coroutine _downloadCoroutine;

        public delegate void RequestCompleteDelegate(UnityWebRequest.Result result);

        public void DownloadData()
        {
            // A call while a download runs is ignored; it does not restart or queue another
            // download.
            if (IsDataDownloading)
            {
                return;
            }

            IsDataDownloading = true;
            // Cleared so readers never see the previous download's data; it stays null if this one
            // fails.
            DataStream = null;
            _downloadCoroutine = StartCoroutine(DownloadCoroutine(_url + GetQuery(MapGeneratorData.Instance)));
        }

        public void Stop()
        {
            if (_downloadCoroutine != null)
            {
                StopCoroutine(_downloadCoroutine);
                _downloadCoroutine = null;
            }

            // A stopped download never raises OnRequestComplete and leaves DataStream null.
            _request?.Dispose();
            _request = null;
            IsDataDownloading = false;
        }

        /// <summary>The query that asks the service for the data of the map.</summary>
        protected abstract string GetQuery(MapGeneratorData data);

        /// <summary>"?bbox=left,bottom,right,top": longitudes and latitudes with '.' decimals.</summary>
        protected static string GetBoundingBoxQuery(BoundingBox box)
        {
            return string.Format(CultureInfo.InvariantCulture, "?bbox={0},{1},{2},{3}", box.Left, box.Bottom, box.Right, box.Top);
        }

        private IEnumerator DownloadCoroutine(string url)
        {
            _request = UnityWebRequest.Get(url);

            yield return _request.SendWebRequest();

            UnityWebRequest.Result result = _request.result;
            if (result == UnityWebRequest.Result.Success)
            {
                // The whole response body is held in memory.
                DataStream = new MemoryStream(_request.downloadHandler.data);
            }
            else
            {
                Debug.LogWarning($"{GetType().Name}: {url}: {_request.error}");
            }

            // The request is disposed before listeners run, so they must read DataStream, not the
            // request.
            _request.Dispose();
            _request = null;
            _downloadCoroutine = null;

            // Raised while the download still counts as running, so that a failure stops the map generator.
            OnRequestComplete?.Invoke(result);
            IsDataDownloading = false;
        }
    }
}
