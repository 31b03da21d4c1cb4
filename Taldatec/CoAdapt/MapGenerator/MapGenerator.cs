/*
 * Generates a map for a geographic bounding box. It records the box, sizes the world from the
 * terrain dimensions, then starts the surface-solid and OpenStreetMap downloads at the same time.
 * A coroutine then waits on each stage's busy flag in turn. The surface solid is generated when
 * its data arrives, and the OpenStreetMap XML is parsed when its download ends. Elements are
 * generated only after the surface solid is done, and areas are initialized last. If either
 * download reports a non-success result, all stages stop and the completion event fires with
 * Error.
 */
using System.Collections;
using Taldatec.CoAdapt.Downloader;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap;
using Taldatec.CoAdapt.MapGenerator.SurfaceSolid;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;
using UnityEngine.Networking;

namespace Taldatec.CoAdapt.MapGenerator
{
    public class MapGenerator : MonoBehaviour
    {
        public event GeneratorCompleteDelegate OnGeneratorComplete;

        /// <summary>
        /// True while any downloader or generator is busy. This flag makes a second Generate call a
        /// no-op and makes StopGenerating do nothing when idle.
        /// </summary>
        public bool IsGenerating => _surfaceSolidDataDownloader.IsDataDownloading || _surfaceSolidGenerator.IsGenerating
         || _openStreetMapDataDownloader.IsDataDownloading || _openStreetMapElementsGenerator.IsGenerating;

        [SerializeField]
        private MapData _mapData = null;

        [SerializeField]
        private AreaInitializer _areaInitializer = null;

        [SerializeField]
        private SurfaceSolidDataDownloader _surfaceSolidDataDownloader = null;

        [SerializeField]
        private SurfaceSolidGenerator _surfaceSolidGenerator = null;

        [SerializeField]
        private OpenStreetMapDataDownloader _openStreetMapDataDownloader = null;

        [SerializeField]
        private OpenStreetMapElementsGenerator _openStreetMapElementsGenerator = null;

        private Coroutine _generateCoroutine;

        public enum Result
        {
            Success,
            Error
        }
        public delegate void GeneratorCompleteDelegate(Result result);

        private void Awake()
        {
            // Both downloaders share one handler, so a failure in either one aborts the whole run.
            _surfaceSolidDataDownloader.OnRequestComplete += DataDownloader_OnRequestComplete;
            _openStreetMapDataDownloader.OnRequestComplete += DataDownloader_OnRequestComplete;
        }

        public void Generate(float longitude1, float latitude1, float longitude2, float latitude2)
        {
            // A request made during a run is ignored, not queued.
            if (IsGenerating)
            {
                return;
            }

            _generateCoroutine = StartCoroutine(GenerateCoroutine(longitude1, latitude1, longitude2, latitude2));
        }

        public void StopGenerating()
        {
            if (!IsGenerating)
            {
                return;
            }

            if (_generateCoroutine != null)
            {
                StopCoroutine(_generateCoroutine);
            }

            _surfaceSolidDataDownloader.Stop();
            _openStreetMapDataDownloader.Stop();
            _surfaceSolidGenerator.Stop();
            _openStreetMapElementsGenerator.Stop();
            // Listeners get Error here. Because of the IsGenerating guard above, stopping while
            // idle raises no event.
            GeneratorComplete(Result.Error);
        }

        private IEnumerator GenerateCoroutine(float longitude1, float latitude1, float longitude2, float latitude2)
        {
            MapGeneratorData.Instance.UpdateMapBoundingBox(longitude1, latitude1, longitude2, latitude2);

            _mapData.WorldSize = new Vector2(MapGeneratorData.Instance.TerrainWidth, MapGeneratorData.Instance.TerrainLength);

            _surfaceSolidDataDownloader.DownloadData();
            _openStreetMapDataDownloader.DownloadData();

            yield return new WaitUntil(() => !_surfaceSolidDataDownloader.IsDataDownloading);
            _surfaceSolidGenerator.Generate(_surfaceSolidDataDownloader.DataStream);

            yield return new WaitUntil(() => !_openStreetMapDataDownloader.IsDataDownloading);
            var openStreetMapData = new System.Xml.XmlDocument();
            // A null resolver stops XmlDocument from fetching external resources, such as DTDs,
            // that the downloaded XML refers to.
            openStreetMapData.XmlResolver = null;
            openStreetMapData.Load(_openStreetMapDataDownloader.DataStream);

            // Element generation waits for the surface solid to finish, even if the XML was parsed
            // earlier.
            yield return new WaitUntil(() => !_surfaceSolidGenerator.IsGenerating);
            _openStreetMapElementsGenerator.Generate(openStreetMapData);

            yield return new WaitUntil(() => !_openStreetMapElementsGenerator.IsGenerating);
            _areaInitializer.FindAndInitialize();

            // Cleared so a later StopGenerating does not try to stop a coroutine that has already
            // finished.
            _generateCoroutine = null;
            GeneratorComplete(Result.Success);
        }

        private void GeneratorComplete(Result result)
        {
            // Skips the invoke when nobody is subscribed, because invoking a null event would
            // throw.
            if (OnGeneratorComplete == null)
            {
                return;
            }

            OnGeneratorComplete.Invoke(result);
        }

        private void DataDownloader_OnRequestComplete(UnityWebRequest.Result result)
        {
            // Only failures act here. On success, the coroutine's WaitUntil moves on by itself
            // once the download's busy flag clears.
            if (result != UnityWebRequest.Result.Success)
            {
                StopGenerating();
            }
        }
    }
}
