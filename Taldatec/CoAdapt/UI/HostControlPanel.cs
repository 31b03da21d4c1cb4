using System.Collections.Generic;
using System.Linq;
using Taldatec.CoAdapt.Workshop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    /// <summary>
    /// The host's panel in its game: a row for each player (connected or not) with its state, game time and money from
    /// Host.GetPlayerStateData; start once all have loaded, pause and resume, a message, money for all, the end, and the
    /// number of players' logs collected. Shown only where a lobby is hosted.
    /// </summary>
    public class HostControlPanel : MonoBehaviour
    {
        [SerializeField] private HostControlPanelPlayerListRow _rowPrefab;
        [SerializeField] private RectTransform _rowsContainer;
        [SerializeField] private Button _startGameButton;
        [SerializeField] private Button _pauseButton;
        [SerializeField] private Button _unpauseButton;
        [SerializeField] private TMP_InputField _messageInputField;
        [SerializeField] private Button _sendButton;
        [SerializeField] private Button _moneyButton;
        [SerializeField] private Button _endGameButton;
        [SerializeField] private TextMeshProUGUI _collectedLogsText;

        private readonly List<HostControlPanelPlayerListRow> _rows = new List<HostControlPanelPlayerListRow>();
        private Host _host;

        public void Init(bool isWorkshopMode)
        {
            _host = FindObjectOfType<Host>();
            // shown only in a workshop with players in the lobby
            gameObject.SetActive(isWorkshopMode && _host.PlayersInLobby.Count > 0);
        }

        /// <summary>
        /// _host comes from Init, so Init must run before this object is first enabled
        /// </summary>
        private void Start()
        {
            _startGameButton.onClick.AddListener(_host.StartGame);
            _pauseButton.onClick.AddListener(_host.PauseGame);
            _unpauseButton.onClick.AddListener(_host.UnpauseGame);
            _sendButton.onClick.AddListener(() => _host.SendMessageToClients(_messageInputField.text));
            _moneyButton.onClick.AddListener(() => _host.SendCommandToClients(Host.HostInGameCommand.Money));
            _endGameButton.onClick.AddListener(_host.EndGame);
        }

        private void Update()
        {
            // checked every frame, so start unlocks as soon as the host reports every player
            // loaded
            _startGameButton.interactable = _host.AreAllPlayersLoaded();
            _collectedLogsText.text = _host.CollectedLogs.ToString();

            // players in the lobby first, then the disconnected ones; rows are made as the list
            // grows and are reused by position
            List<Host.Player> players = _host.PlayersInLobby.Concat(_host.DisconnectedPlayers).ToList();
            for (int i = 0; i < players.Count; i++)
            {
                // at most one row is added per index, so _rows never lags behind i
                if (i == _rows.Count)
                {
                    _rows.Add(Instantiate(_rowPrefab, _rowsContainer));
                }
                Host.PlayerStateData data = _host.GetPlayerStateData(players[i]);
                // the number shown is the 1-based position in this list, e.g. the third row shows
                // 3; any state but Disconnected counts as connected
                _rows[i].Setup(players[i].State != Host.Player.LobbyState.Disconnected, i + 1, players[i].Name, players[i].State, data.Time, data.Money);
            }
        }
    }
}
