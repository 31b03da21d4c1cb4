/*
 * Connects the game scene to a workshop host client. Init finds the Client, registers the command
 * and end-game callbacks, and starts a one-second state report loop. Update mirrors the host's
 * pause and waiting flags onto the panels and the game timer, and turns host messages into popups.
 * Outside workshop mode the object is deactivated.
 */
using System.Collections;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Logger;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.CoAdapt.Workshop;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class WorkshopUI : MonoBehaviour
    {
        /// <summary>
        /// Lifetime passed to each host-message popup.
        /// </summary>
        private const float MESSAGE_LIFETIME = 20f;
        [Header("Dependencies")]
        [SerializeField]
        private SummaryPanel _summaryPanel;

        [SerializeField]
        private Logger.Logger _logger;

        [SerializeField]
        private LogPopupsDisplayer _popupsDisplayer;

        [SerializeField] 
        private GeneralData _generalData;
        
        [SerializeField]
        private GameTimer _gameTimer;

        [SerializeField]
        private StoryModeController _storyModeController;

        [SerializeField]
        private Color _connectedColor = Color.green;
        [SerializeField]
        private Color _disconnectedColor = Color.red;

        [Header("Elements")]
        [SerializeField]
        private GameObject _waitingPanel;

        [SerializeField]
        private GameObject _pausePanel;
        
        [SerializeField]
        private GameObject _endGamePanel;

        [SerializeField]
        private Image _connectedIcon;

        private Client _client;
        private bool _connected;
        private bool _lastFramePause;
        private bool _lastFrameWaiting;

        /// <summary>
        /// Guards EndGameCallback so repeated end-game messages run the shutdown steps only once.
        /// </summary>
        private bool _finished;

        private void Start()
        {
            // The null-conditional call covers a missing client, since _client stays null unless
            // Init found one.
            _storyModeController.OnScenarioFinished += () => _client?.SendScenarioFinishedRequest();
            _finished = false;
        }

        void Update()
        {
            // Stays false without a client, so Update does nothing in that case.
            if (_connected)
            {
                _connectedIcon.color = _client.IsConnected() ? _connectedColor : _disconnectedColor;
                
                // Acts only when the host pause flag changes, pausing or resuming the timer once
                // per change.
                if (_lastFramePause != _client.IsPausedByHost())
                {
                    _lastFramePause = _client.IsPausedByHost();
                    _pausePanel.SetActive(_lastFramePause);
                    
                    if(_lastFramePause)
                        _gameTimer.Pause();
                    else
                        _gameTimer.Resume();
                }

                _waitingPanel.SetActive(_client.IsWaiting());
                
                // Leaving the waiting state resumes the timer only if the host is not also
                // pausing.
                if (_client.IsWaiting() != _lastFrameWaiting)
                {
                    _lastFrameWaiting = _client.IsWaiting();
                    if(_lastFrameWaiting)
                        _gameTimer.Pause();
                    else if (!_lastFramePause)
                        _gameTimer.Resume();
                }

                // At most one queued message becomes a popup per frame.
                if (_client.TryGetMessage(out var message))
                {
                    _popupsDisplayer.MakeLogPopup(new LogPopupsDisplayer.PopupData("Host Message",
                        message, MESSAGE_LIFETIME));
                }
            }
        }

        public void Init(bool isWorkshopMode)
        {
            if (isWorkshopMode)
            {
                _client = FindObjectOfType<Client>();
                _connected = _client != null;
                // Without a client the UI stays visible but inert, with no callbacks and no
                // reporting.
                if (!_connected)
                    return;
                _client.SetCommandCallback(CommandCallback);
                _client.SetEndGameCallback(EndGameCallback);

                StartCoroutine(SendStateDataRequester());
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void CommandCallback(string response)
        {
            string[] readCommand = NetworkCommands.ReadCommand(response);
            
            // Only GCM is handled: its second field is parsed as an int and added to money.
            // int.Parse throws on non-numeric text, and other commands are ignored.
            switch (readCommand[0])
            {
                case "GCM":
                    _generalData.AddMoney(int.Parse(readCommand[1]), "fromHost");
                    break;
            }

        }

        private void EndGameCallback(string response)
        {
            if (_finished)
                return;
            
            _finished = true;
            _gameTimer.Pause();
            _endGamePanel.SetActive(true);
            _logger.CollectEndData();
            _summaryPanel.Show();
            _client.SendLogsRequest();
            // The date is StartDate plus CurrentTime days; for example, a CurrentTime of 2.5 gives
            // two and a half days after the start.
            _client.SendStateDataRequest(_storyModeController.StartDate.AddDays(_storyModeController.CurrentTime), _generalData.Money);
        }

        private IEnumerator SendStateDataRequester()
        {
            // Runs while connected and sends one state report after each one-second wait, so the
            // first report goes out a second after Init.
            while (_connected)
            {
                yield return new WaitForSeconds(1);
                _client.SendStateDataRequest(_storyModeController.StartDate.AddDays(_storyModeController.CurrentTime), _generalData.Money);
            }
        }
    }
}
