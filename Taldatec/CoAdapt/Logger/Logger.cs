/*
 * Records the game's indicators twice: when the area finishes initializing, and when the scenario
 * finishes or CollectEndData is called. Each time it keeps eight indicators as strings and a copy
 * of the temperature map. With Logging on, the start saves a map picture into a folder named after
 * the start time. The end writes log.json and both temperature maps into that same folder through
 * LogSaver and adds a second picture. After two frames it zips the folder and posts it from a pool
 * thread. OnLogsSaved follows the end collection at once, whether or not anything was written;
 * OnLogsSent follows the post, whether it succeeded or failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;

namespace Taldatec.CoAdapt.Logger
{
    /// <summary>
    /// The game's log: the eight indicators and the temperature map when the game starts and when it ends (the player
    /// leaves a sandbox game, the scenario or the workshop finishes). With the Logging setting on, the log is written
    /// under <see cref="LogSaver.SAVE_PATH_LOGS"/> and sent to the log server.
    /// </summary>
    public class Logger : MonoBehaviour
    {
        /// <summary>
        /// Static, so every Logger shares one client and its connections.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public delegate void LogsSavedEvent();
        public delegate void LogsSentEvent(HttpResponseMessage response);

        #region Events

        public event LogsSavedEvent OnLogsSaved;

        /// <summary>Raised from the thread that sent the logs.</summary>
        public event LogsSentEvent OnLogsSent;

        #endregion

        [Header("Dependencies")]
        [SerializeField] private SimulationData _simulationData;
        [SerializeField] private MapData _mapData;
        [SerializeField] private AreaInitializer _areaInitializer;
        [SerializeField] private StoryModeController _storyModeController;
        [SerializeField] private LogScreenshotCamera _screenshotCamera;

        [Header("Log server")]
        [SerializeField] private string _logServerUrl;

        /// <summary>
        /// Set when the start data is taken. Both the start picture and the end files find their
        /// folder through it, so they land in one folder whose name is precise to the second.
        /// </summary>
        private DateTime _gameStart;

        #region Properties

        public Dictionary<string, string> StartLog { get; private set; }
        public Dictionary<string, string> EndLog { get; private set; }
        public Texture2D StartHeatmap { get; private set; }
        public Texture2D EndHeatmap { get; private set; }

        #endregion

        #region UnityCycle

        private void Awake()
        {
            _areaInitializer.OnInitializationFinished += CollectStartData;
            _storyModeController.OnScenarioFinished += CollectEndData;
        }

        #endregion

        #region Public

        /// <summary>
        /// Expects CollectStartData to have run first: the folder comes from _gameStart, and the
        /// start log and map are saved beside the end ones.
        /// </summary>
        public void CollectEndData()
        {
            EndLog = MakeLog(_simulationData.AverageTemperature, _simulationData.OxygenProduction, _simulationData.CarbonDioxideAbsorbtion,
                _simulationData.TotalEnergyConsumption, _simulationData.WaterInterception, _simulationData.BiologicalDiversityAverage,
                _simulationData.SocialBenefitsAverage, _simulationData.TotalMaintanceCosts);
            EndHeatmap = CopyHeatmap(_simulationData.TemperatureMap);

            if (GameSettingsManager.Instance.Logging)
            {
                string folder = LogSaver.GameFolder(_gameStart);
                LogSaver.SaveLogs(folder, StartLog, EndLog, StartHeatmap, EndHeatmap, _mapData.LogGrid);
                _screenshotCamera.SaveScreenshot(Path.Combine(folder, "end_map.png"));
                StartCoroutine(SendLogs(folder));
            }

            // Raised even with Logging off, and before the zip is built or sent.
            OnLogsSaved?.Invoke();
        }

        #endregion

        #region Private

        private void CollectStartData()
        {
            _gameStart = DateTime.Now;
            // StartingData holds the values from the game's start, while the end reads the same
            // eight indicators from the live data, so both logs carry the same keys in the same
            // order.
            StartingSimulationData start = _simulationData.StartingData;
            StartLog = MakeLog(start.AverageTemperature, start.OxygenProduction, start.CarbonDioxideAbsorbtion, start.EnergyConsumption,
                start.WaterInterception, start.BiologicalDiversityAverage, start.SocialBenefitsAverage, start.MaintanceCosts);
            StartHeatmap = CopyHeatmap(start.TemperatureMap);

            if (GameSettingsManager.Instance.Logging)
            {
                _screenshotCamera.SaveScreenshot(Path.Combine(LogSaver.GameFolder(_gameStart), "start_map.png"));
            }
        }

        /// <summary>The values as SummaryRow reads them: "." decimals, no thousands separator.</summary>
        private static Dictionary<string, string> MakeLog(float temperature, float oxygen, float carbonDioxide, float energy, float water,
            float diversity, float socialBenefits, float cost)
        {
            // For example, 1234.5 gives "1234.50" and 0.5 gives "0.50".
            string Number(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
            return new Dictionary<string, string>
            {
                ["Average Temperature"] = Number(temperature),
                ["Oxygen Production"] = Number(oxygen),
                ["Carbon Dioxide Absorbtion"] = Number(carbonDioxide),
                ["Energy Consumption"] = Number(energy),
                ["Water Interception"] = Number(water),
                ["Biological Diversity Average"] = Number(diversity),
                ["Social Benefits Average"] = Number(socialBenefits),
                ["Maintenance Cost"] = Number(cost)
            };
        }

        /// <summary>The map keeps changing: the log keeps the pixels of the moment.</summary>
        private static Texture2D CopyHeatmap(Texture2D heatmap)
        {
            var copy = new Texture2D(heatmap.width, heatmap.height);
            copy.SetPixels(heatmap.GetPixels());
            copy.Apply();
            return copy;
        }

        private IEnumerator SendLogs(string folder)
        {
            // The screenshot camera writes its picture a frame later.
            yield return null;
            yield return null;

            // By now end_map.png is in the folder. The zip is built here on the main thread, and
            // only the upload goes to a pool thread. Nothing awaits that task, so its outcome
            // reaches listeners only through OnLogsSent.
            byte[] zip = LogSaver.Zip(folder);
            Task.Run(() => Send(zip));
        }

        private async Task Send(byte[] zip)
        {
            HttpResponseMessage response;
            try
            {
                var content = new ByteArrayContent(zip);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                response = await _httpClient.PostAsync(_logServerUrl, content);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException)
            {
                Debug.LogWarning($"{nameof(Logger)}: {_logServerUrl}: {e.Message}");
                // A failed post is reported as a 503 response, so listeners get a response for
                // these failures too. The caught exceptions cover network errors, timeouts
                // (TaskCanceledException) and an address HttpClient cannot use.
                response = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
            OnLogsSent?.Invoke(response);
        }

        #endregion
    }
}
