using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    /// <summary>
    /// class of the participant's join form: address, port, player name and password go to Client.JoinLobby
    /// the host's answer (or that it cannot be reached) is shown by its localization key; a joined lobby is shown
    /// </summary>
    public class WorkshopChoice : MonoBehaviour
    {
        /// <summary>
        /// Message keys are this prefix plus a suffix, e.g. the prefix followed by "WrongPassword".
        /// </summary>
        private const string POPUPS_PREFIX = "UI.mainMenu.workshopPanel.clientWorkshopPanel.lobbyJoinPopups.";

        [SerializeField] private WorkshopPanel _workshopPanel;
        [SerializeField] private Client _client;
        [SerializeField] private TMP_InputField _addressInputField;
        [SerializeField] private TMP_InputField _portInputField;
        [SerializeField] private TMP_InputField _playerNameInputField;
        [SerializeField] private TMP_InputField _passwordInputField;
        [SerializeField] private Button _joinButton;
        [SerializeField] private TranslationTextElementScript _message;

        private void Start()
        {
            _joinButton.onClick.AddListener(Join);
        }

        private void OnEnable()
        {
            // back from the lobby (kicked, left or closed by the host): no longer connected
            if (_message.ConfigElementKey == POPUPS_PREFIX + "ConnectSuccess")
            {
                _message.ConfigElementKey = "UI.mainMenu.workshopPanel.clientWorkshopPanel.Disconnected";
            }
        }

        private void Join()
        {
            // This stays shown until OnJoinAnswer replaces it.
            _message.ConfigElementKey = POPUPS_PREFIX + "Connecting";
            // a port that is no number is port 0, which no host answers on
            ushort.TryParse(_portInputField.text, out ushort port);
            _client.JoinLobby(_addressInputField.text, port, _playerNameInputField.text, _passwordInputField.text, OnJoinAnswer);
        }

        private void OnJoinAnswer(string response)
        {
            // Any answer not listed here, null included, shows UnknownError.
            _message.ConfigElementKey = POPUPS_PREFIX + response switch
            {
                NetworkCommands.Responses.JOIN_LOBBY_SUCCESS => "ConnectSuccess",
                NetworkCommands.Responses.JOIN_LOBBY_WRONG_PASSWORD => "WrongPassword",
                NetworkCommands.Responses.JOIN_LOBBY_NO_PASSWORD => "LobbyNoPassword",
                NetworkCommands.Responses.JOIN_LOBBY_INVALID_NAME => "InvalidName",
                NetworkCommands.Responses.JOIN_LOBBY_FULL => "LobbyFull",
                NetworkCommands.Responses.JOIN_LOBBY_GAME_STARTED => "GameStarted",
                NetworkCommands.Responses.HOST_UNAVAILABLE => "Unavailable",
                _ => "UnknownError"
            };

            // Only success moves on to the lobby; every other answer keeps the form open for
            // another try.
            if (response == NetworkCommands.Responses.JOIN_LOBBY_SUCCESS)
            {
                _workshopPanel.JoinLobby();
            }
        }
    }
}
