/*
 * Supplies column-major data for Table: each implementation returns a dictionary from column name
 * to a list of cell strings, and within one result all the lists have the same length. The save
 * list loads save headers lazily from the game loader and exposes each SavedMap by row index. The
 * host and client lobby versions poll their player lists every frame. They raise a full update
 * when the player count changes and a soft update otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.Workshop;
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
	public abstract class TableContent : MonoBehaviour
	{
		public delegate void ContentUpdateEvent();
		
		/// <summary>
		/// Requests a full rebuild; OnContentSoftUpdated requests an in-place text refresh.
		/// </summary>
		public ContentUpdateEvent OnContentUpdated;
		public ContentUpdateEvent OnContentSoftUpdated;

		public abstract Dictionary<string, List<string>> GetContentAsRows();
	}

	public class TableContentSaves : TableContent
	{
		[SerializeField] private GameLoader _gameLoader;

		public class SavedMap
		{
			public string Name;
			public DateTime LastPlayed;
			public Scenario.ID ScenarioID;
			public float Latitude1;
			public float Longitude1;
			public float Latitude2;
			public float Longitude2;
			public string Path;
			public Texture2D PreviewTex;

			public SavedMap(string name, string lastPlayed, Scenario.ID scenarioID, float latitude1, float longitude1,
				float latitude2, float longitude2, string path, Texture2D previewTex)
			{
				Name = name;
				// The save stores its time as text in the form HH.mm.dd.MM.yyyy; ParseExact throws
				// FormatException for any other form.
				LastPlayed = DateTime.ParseExact(lastPlayed, "HH.mm.dd.MM.yyyy", CultureInfo.InvariantCulture);
				ScenarioID = scenarioID;
				Latitude1 = latitude1;
				Longitude1 = longitude1;
				Latitude2 = latitude2;
				Longitude2 = longitude2;
				Path = path;
				PreviewTex = previewTex;
			}
		}

		private List<SavedMap> _maps;

		public override Dictionary<string, List<string>> GetContentAsRows()
		{
			// Saves are loaded only on the first request, and later calls reuse the list until
			// ForceReset reloads it.
			if (_maps == null)
			{
				_maps = LoadSaves();
			}
			
			var result = new Dictionary<string, List<string>>();
			var rowIds = new List<string>();
			var mapNames = new List<string>();
			var saveDates = new List<string>();
			var scenarios = new List<string>();

			for (int i = 0; i < _maps.Count; i++)
			{
				saveDates.Add(_maps[i].LastPlayed.ToString("dd.MM.yyyy HH:mm"));
				// Scenario translation keys are one-based, so an ID value of 0 gives
				// game.scenarios[1].Name.
				scenarios.Add($"game.scenarios[{(int) _maps[i].ScenarioID + 1}].Name");
				mapNames.Add(_maps[i].Name);
				// Displayed IDs start at 1, while row positions and GetSavedMap indexes start at
				// 0.
				rowIds.Add((i + 1).ToString());
			}
			
			result.Add("ID", rowIds);
			result.Add("Name", mapNames);
			result.Add("SaveDate", saveDates);
			result.Add("Scenario", scenarios);
			return result;
		}

		public SavedMap GetSavedMap(int i)
		{
			return _maps[i];
		}

		public void ForceReset()
		{
			// Reloads the saves and asks for a full rebuild, because the row count may have
			// changed.
			_maps = LoadSaves();
			OnContentUpdated?.Invoke();
		}

		public List<SavedMap> LoadSaves()
		{
			var result = new List<SavedMap>();
			foreach (GameLoader.SaveHeader file in _gameLoader.GetGameSaveFiles())
			{
				// Latitude1 and Longitude1 take the minimum bounds, and Latitude2 and Longitude2
				// take the maximum bounds.
				result.Add(new SavedMap(file.MapName,
					file.LastPlayed,
					(Scenario.ID)file.ScenarioId,
					file.LatitudeMin,
					file.LongitudeMin,
					file.LatitudeMax,
					file.LongitudeMax,
					file.File.FullName,
					file.PreviewTex));
			}

			return result;
		}
	}

	public class TableContentHostLobby : TableContent
	{
		[SerializeField] private Host _host;

		/// <summary>
		/// Starts at 0, so the first frame that has players triggers a full rebuild.
		/// </summary>
		private int _lastPlayersCount;

		private void Update()
		{
			// A change in count triggers a rebuild; otherwise a soft update runs every frame and
			// refreshes names and ready states in place.
			if (_lastPlayersCount != _host.PlayersInLobby.Count)
			{
				OnContentUpdated?.Invoke();
				_lastPlayersCount = _host.PlayersInLobby.Count;
			}
			else
			{
				OnContentSoftUpdated?.Invoke();
			}
		}

		public override Dictionary<string, List<string>> GetContentAsRows()
		{
			var result = new Dictionary<string, List<string>>();
			var ids = new List<string>();
			var names = new List<string>();
			var readyness = new List<string>();

			for (int i = 0; i < _host.PlayersInLobby.Count; i++)
			{
				ids.Add((i + 1).ToString());
				names.Add(_host.PlayersInLobby[i].Name);
				// Readiness is stored as the bool.ToString output, "True" or "False".
				readyness.Add((_host.PlayersInLobby[i].State == Host.Player.LobbyState.Ready).ToString());
			}
			
			result.Add("ID", ids);
			result.Add("Name", names);
			result.Add("Readyness", readyness);
			return result;
		}
	}

	public class TableContentClientLobby : TableContent
	{
		[SerializeField] private Client _client;

		private int _lastPlayersCount;

		private void Update()
		{
			// Same polling as the host lobby, but over the client's player list.
			if (_lastPlayersCount != _client.PlayersInLobby.Count)
			{
				OnContentUpdated?.Invoke();
				_lastPlayersCount = _client.PlayersInLobby.Count;
			}
			else
			{
				OnContentSoftUpdated?.Invoke();
			}
		}

		public override Dictionary<string, List<string>> GetContentAsRows()
		{
			var result = new Dictionary<string, List<string>>();
			var ids = new List<string>();
			var names = new List<string>();
			var readyness = new List<string>();

			for (int i = 0; i < _client.PlayersInLobby.Count; i++)
			{
				ids.Add((i+1).ToString());
				names.Add(_client.PlayersInLobby[i].name);
				// Here a player counts as ready only when the state string equals "Ready".
				readyness.Add((_client.PlayersInLobby[i].state == "Ready").ToString());
			}
			
			result.Add("ID", ids);
			result.Add("Name", names);
			result.Add("Readyness", readyness);
			return result;
		}
	}
}
