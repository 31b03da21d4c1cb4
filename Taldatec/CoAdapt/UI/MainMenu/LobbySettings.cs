using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class of the host's lobby form: port, lobby name, password and player limit go to Host.StartHost
    /// the host's answer is shown by its localization key; a created lobby is joined by the host's own Client
    /// (the host plays too and gets the map as every player does), ready at once, and the host lobby is shown
    /// </summary>
    public class LobbySettings : MonoBehaviour
    {
        private const string POPUPS_PREFIX = "UI.mainMenu.workshopPanel.hostWorkshopPanel.lobbyCreationPopups.";

        [SerializeField] private WorkshopPanel _workshopPanel;
        [SerializeField] private Host _host;
        [SerializeField] private Client _client;
        [SerializeField] private TMP_InputField _portInputField;
        [SerializeField] private TMP_InputField _lobbyNameInputField;
        [SerializeField] private TMP_InputField _passwordInputField;
        [SerializeField] private TMP_InputField _maxPlayersInputField;
        [SerializeField] private Button _createLobbyButton;
        [SerializeField] private TranslationTextElementScript _message;

        private void Start()
        {
            _createLobbyButton.onClick.AddListener(CreateLobby);
        }

        private void CreateLobby()
        {
            // a port that is not a number in 0 to 65535 is shown as not available, and the host is
            // not started
            if (!ushort.TryParse(_portInputField.text, out ushort port))
            {
                OnHostAnswer(NetworkCommands.Responses.CREATE_LOBBY_PORT_NOT_AVAILABLE);
                return;
            }
            // an unparsable limit leaves 0, which goes to StartHost as it is
            int.TryParse(_maxPlayersInputField.text, out int maxPlayers);
            _host.StartHost(port, _lobbyNameInputField.text, _passwordInputField.text, maxPlayers, OnHostAnswer);
        }

        private void OnHostAnswer(string response)
        {
            // any response not listed shows the unknown-failure key
            _message.ConfigElementKey = POPUPS_PREFIX + response switch
            {
                NetworkCommands.Responses.CREATE_LOBBY_SUCCESS => "LobbyCreateSuccess",
                NetworkCommands.Responses.CREATE_LOBBY_INVALID_NAME => "LobbyCreateInvalidName",
                NetworkCommands.Responses.CREATE_LOBBY_INVALID_PASSWORD => "LobbyCreateInvalidPassword",
                NetworkCommands.Responses.CREATE_LOBBY_INVALID_MAXPLAYERS => "LobbyCreateInvalidMaxplayers",
                NetworkCommands.Responses.CREATE_LOBBY_PORT_NOT_AVAILABLE => "LobbyCreatePortNotAvailable",
                _ => "LobbyCreateUnknownFail"
            };

            if (response == NetworkCommands.Responses.CREATE_LOBBY_SUCCESS)
            {
                // the host joins its own lobby through its Client with its address, name and
                // password; readiness true is sent when the join answer comes, whatever it says
                _client.JoinLobby(_host.IPEndPoint.Address.ToString(), _host.IPEndPoint.Port, _host.LobbyName, _host.LobbyPassword,
                    answer => _client.SendReadyStateRequest(true));
                // the host lobby is shown at once, not after the join answer
                _workshopPanel.CreateLobby();
            }
        }
    }
}
