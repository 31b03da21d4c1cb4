/*
 * Shows the comparison table at the end of a scenario. Each time the logger saves its logs, the
 * panel rebuilds its rows, pairing each parameter's start and end log values, and adds a heatmap
 * row. It also picks the status key for log sending from the current Logging setting. The panel
 * fades in when the story-mode controller finishes a scenario. A response from log sending is
 * stored by its event handler and applied to the status text on the next Update. The continue
 * button loads the main menu, and a second button opens the log folder.
 */
using System.Collections.Generic;
using System.Net.Http;
using DG.Tweening;
using Taldatec.Localization_v2;
using Taldatec.CoAdapt.Logger;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.StoryMode;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
	public class SummaryPanel : MonoBehaviour
	{
		[Header("Objects")]
		[SerializeField] private Transform _table;
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private Button _continueButton;


		[Header("LogsSending")]
		[SerializeField] private TranslationTextElementScript _logsSendingStatus;
		[SerializeField] private TextMeshProUGUI _logsSendingStatusText;
		[SerializeField] private Button _showInExplorerButton;
		[SerializeField] private Color _positiveColor = Color.green;
		[SerializeField] private Color _negativeColor = Color.red;
		
		
		[Header("Prefabs")]
		[SerializeField] private SummaryRow _rowPrefab;
		[SerializeField] private SummaryImageRow _imageRowPrefab;
		
		[Header("Dependencies")]
		[SerializeField] private Logger.Logger _logger;
		[SerializeField] private StoryModeController _storyModeController;
		
		/// <summary>
		/// Keyed by the parameter names used in the logger's dictionaries; rebuilt on every
		/// GenerateTable call and then read by SpawnRows.
		/// </summary>
		private Dictionary<string, ParameterRowData> _parameters;
		/// <summary>
		/// Copies of the logger's heatmaps that this panel owns; CopyHeatmap destroys the previous
		/// copy before it replaces it.
		/// </summary>
		private Texture2D _startHeatmap;
		private Texture2D _endHeatmap;

		/// <summary>
		/// Set by LoggerOnLogsSent and cleared by Update, which then applies _lastResponse, so the
		/// response passes from the event handler to a frame update.
		/// </summary>
		private bool _logsSentOnSecondThread;
		private HttpResponseMessage _lastResponse;

		private void Start()
		{
			// Both OnLogsSaved handlers run on each save: the table is rebuilt, and the status key
			// is chosen from the Logging setting as it is at that moment.
			_logger.OnLogsSaved += GenerateTable;
			_logger.OnLogsSaved += () => _logsSendingStatus.ConfigElementKey =
				GameSettingsManager.Instance.Logging ? "UI.summary.SendingLogs" : "UI.summary.NotSendingLogs";
			_logger.OnLogsSent += LoggerOnLogsSent;
			_storyModeController.OnScenarioFinished += Show;
			_continueButton.onClick.AddListener(SceneLoader.Instance.LoadMainMenu);

			_logsSentOnSecondThread = false;
			// Opens the log save folder through a file URL, so the operating system shows it.
			_showInExplorerButton.onClick.AddListener(() => Application.OpenURL("file://" + LogSaver.SAVE_PATH_LOGS));
		}
		
		
		private void Update()
		{
			// Unity runs Update on its main thread, so the status UI is changed here rather than
			// inside the OnLogsSent handler, whatever thread raises that event.
			if (_logsSentOnSecondThread)
			{
				_logsSentOnSecondThread = false;
				SetLogsStatusText(_lastResponse);
			}
		}

		public void GenerateTable()
		{
			// The order matters: old rows are cleared first, and SetData must fill _parameters and
			// both heatmap copies before SpawnRows reads them.
			RemoveOldRows();
			SetData();
			SpawnRows();
		}

		public void Show()
		{
			// Raycast blocking switches at once while the alpha tweens over one second, so Hide
			// releases input while the panel is still fading out.
			_canvasGroup.blocksRaycasts = true;
			_canvasGroup.DOFade(1, 1);
		}

		public void Hide()
		{
			_canvasGroup.blocksRaycasts = false;
			_canvasGroup.DOFade(0, 1);
		}

		private void SpawnRows()
		{
			// i is the row index that SetUp uses for alternating backgrounds; after the eight
			// parameter rows, the heatmap row gets index 8.
			int i = 0;
			foreach (var row in _parameters.Values)
			{
				// Instantiate on the component prefab returns a clone, and the SummaryRow is
				// fetched from that clone's GameObject to call SetUp.
				GameObject go = Instantiate(_rowPrefab, _table).gameObject;
				SummaryRow result = go.GetComponent<SummaryRow>();
				
				result.SetUp(row.nameTranslationKey, row.startValue, row.endValue, row.isToMinimize, i++);
			}

			GameObject imageRow = Instantiate(_imageRowPrefab, _table).gameObject;
			SummaryImageRow imageRowResult = imageRow.GetComponent<SummaryImageRow>();
			imageRowResult.SetUp("TemperatureMap", _startHeatmap, _endHeatmap, i);
		}

		private void SetData()
		{
			// Temperature, energy and cost are flagged as to-minimize, so SummaryRow counts a
			// decrease in them as an improvement; the dictionary indexers throw
			// KeyNotFoundException if a log lacks one of these keys.
			_parameters = new Dictionary<string, ParameterRowData>();
		        
			Dictionary<string, string> startLog = _logger.StartLog;
			_parameters["Average Temperature"] = new ParameterRowData("temperature", startLog["Average Temperature"], "°C", true);
			_parameters["Oxygen Production"] = new ParameterRowData("oxygen", startLog["Oxygen Production"], "kg/rok");
			_parameters["Carbon Dioxide Absorbtion"] = new ParameterRowData("co2", startLog["Carbon Dioxide Absorbtion"], "kg/rok");
			_parameters["Energy Consumption"] = new ParameterRowData("energy", startLog["Energy Consumption"], "mWh", true);
			_parameters["Water Interception"] = new ParameterRowData("water", startLog["Water Interception"], "m3");
			_parameters["Biological Diversity Average"] = new ParameterRowData("diversity", startLog["Biological Diversity Average"], "%");
			_parameters["Social Benefits Average"] =
				new ParameterRowData("socialBenefits", startLog["Social Benefits Average"], "");
			_parameters["Maintenace Cost"] =
				new ParameterRowData("cost", startLog["Maintenance Cost"], "zł", true);

			CopyHeatmap(_logger.StartHeatmap, ref _startHeatmap);
			
			// End values are written onto the same ParameterRowData objects, found by the keys
			// used above.
			Dictionary<string, string> endLog = _logger.EndLog;
			_parameters["Average Temperature"].endValue = endLog["Average Temperature"];
			_parameters["Oxygen Production"].endValue = endLog["Oxygen Production"];
			_parameters["Carbon Dioxide Absorbtion"].endValue = endLog["Carbon Dioxide Absorbtion"];
			_parameters["Energy Consumption"].endValue = endLog["Energy Consumption"];
			_parameters["Water Interception"].endValue = endLog["Water Interception"];
			_parameters["Biological Diversity Average"].endValue = endLog["Biological Diversity Average"];
			_parameters["Social Benefits Average"].endValue = endLog["Social Benefits Average"];
			_parameters["Maintenace Cost"].endValue = endLog["Maintenance Cost"];
			
			CopyHeatmap(_logger.EndHeatmap, ref _endHeatmap);
		}

		private void CopyHeatmap(Texture2D heatmap, ref Texture2D target)
		{
			// Destroying the earlier copy frees its texture; the new texture copies the pixels, so
			// later changes to the logger's heatmap don't alter the summary; Apply uploads the
			// pixels.
			if (target != null)
				Destroy(target);
			target = new Texture2D(heatmap.width, heatmap.height);
			target.SetPixels(heatmap.GetPixels());
			target.Apply();
		}

		private void RemoveOldRows()
		{
			// Unity defers Destroy until the end of the frame, so old rows disappear after this
			// frame's new rows have been spawned.
			foreach (Transform row in _table)
			{
				Destroy(row.gameObject);
			}
		}

		/// <summary>
		/// Only stores the response and raises the flag; Update applies them.
		/// </summary>
		private void LoggerOnLogsSent(HttpResponseMessage response)
		{
			_lastResponse = response;
			_logsSentOnSecondThread = true;
		}

		private void SetLogsStatusText(HttpResponseMessage response)
		{
			// IsSuccessStatusCode is true only for 2xx codes; every other code shows the failure
			// key in _negativeColor.
			_logsSendingStatus.ConfigElementKey = response.IsSuccessStatusCode ? "UI.summary.LogsSentToServer" : "UI.summary.SendingLogsFailed";
			_logsSendingStatusText.color = response.IsSuccessStatusCode ? _positiveColor : _negativeColor;
		}

		/// <summary>
		/// One table row: the translation key part, start and end values as log strings, a unit
		/// key, and whether lower is better; endValue is filled in after construction.
		/// </summary>
		private class ParameterRowData
		{
			public string nameTranslationKey;
			public string startValue;
			public string endValue;
			public string unitTranslationKey;
			public bool isToMinimize;

			public ParameterRowData(string nameTranslationKey, string startValue, string unitTranslationKey, bool isToMinimize = false)
			{
				this.nameTranslationKey = nameTranslationKey;
				this.startValue = startValue;
				this.unitTranslationKey = unitTranslationKey;
				this.isToMinimize = isToMinimize;
			}
		}
	}
}
