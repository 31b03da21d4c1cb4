using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class of the participant's lobby: the ready toggle and leaving (the players' table reads TableContentClientLobby)
    /// when the host starts loading, the host's map is loaded; when the connection ends, the join form is back
    /// </summary>
    public class ClientLobby : MonoBehaviour
    {
        [SerializeField] private WorkshopPanel _workshopPanel;
        [SerializeField] private LoadingScreen _loadingScreen;
        [SerializeField] private Client _client;
        [SerializeField] private Toggle _readyToggle;
        [SerializeField] private Button _leaveButton;

        private void Start()
        {
            _readyToggle.onValueChanged.AddListener(_client.SendReadyStateRequest);
            _leaveButton.onClick.AddListener(_client.LeaveLobby);
        }

        private void Update()
        {
            // the active loading screen shows that loading has started, so this runs once; the map
            // source is set before the load reads the collector
            if (_client.State == Host.Player.LobbyState.Loading && !_loadingScreen.gameObject.activeSelf)
            {
                _workshopPanel.SetMapSource();
                _loadingScreen.gameObject.SetActive(true);
                _loadingScreen.LoadGame();
            }
            else if (!_client.IsConnected())
            {
                _workshopPanel.DisconnectedFromLobby();
            }
        }
    }
}
