/*
 * Keeps the host's lobby rows in step with the host lobby table. A full content update rebuilds
 * every row, while a soft update only refreshes readiness by position. Start is enabled only while
 * the host reports all players ready. It tells the host to start loading, sets the map source and
 * opens the loading screen.
 */
using System.Collections.Generic;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class of the host's lobby: a row for each player of TableContentHostLobby, with its readiness and a kick
    /// start, once all are ready, has the players load the host's map and loads it here too, as the host's Client gets it
    /// </summary>
    public class HostLobby : MonoBehaviour
    {
        [SerializeField] private WorkshopPanel _workshopPanel;
        [SerializeField] private LoadingScreen _loadingScreen;
        [SerializeField] private Host _host;
        [SerializeField] private TableContentHostLobby _tableContent;
        [SerializeField] private PlayerListRow _playerListRowPrefab;
        [SerializeField] private RectTransform _playersContainer;
        [SerializeField] private Button _startGameButton;

        private readonly List<PlayerListRow> _rows = new List<PlayerListRow>();

        private void Start()
        {
            // Full updates can change who is listed, so rows are rebuilt; soft updates match rows
            // to readiness by index.
            _tableContent.OnContentUpdated += SpawnRows;
            _tableContent.OnContentSoftUpdated += UpdateRows;
            _startGameButton.onClick.AddListener(StartGame);
        }

        private void Update()
        {
            _startGameButton.interactable = _host.AreAllPlayersReady();
        }

        private void SpawnRows()
        {
            foreach (PlayerListRow row in _rows)
            {
                Destroy(row.gameObject);
            }
            _rows.Clear();

            var rows = _tableContent.GetContentAsRows();
            for (int i = 0; i < rows["Name"].Count; i++)
            {
                // Copied into a local so each kick callback captures its own player's name.
                string playerName = rows["Name"][i];
                PlayerListRow row = Instantiate(_playerListRowPrefab, _playersContainer);
                // Readyness holds a bool as text; bool.Parse throws on any other text.
                row.Setup(playerName, bool.Parse(rows["Readyness"][i]), () => _host.KickPlayer(playerName));
                _rows.Add(row);
            }
        }

        private void UpdateRows()
        {
            var readyness = _tableContent.GetContentAsRows()["Readyness"];
            // Stops at the shorter list, so a row count that differs from the table's skips the
            // extra entries instead of throwing.
            for (int i = 0; i < _rows.Count && i < readyness.Count; i++)
            {
                _rows[i].UpdateReadyness(bool.Parse(readyness[i]));
            }
        }

        private void StartGame()
        {
            _host.StartLoading();
            _workshopPanel.SetMapSource();
            _loadingScreen.gameObject.SetActive(true);
            _loadingScreen.LoadGame();
        }
    }
}
