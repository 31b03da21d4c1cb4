/*
 * Drives the workshop menu as a small state machine in which each State shows exactly one
 * sub-panel, switched through SetActiveChoice, which also records the state for the back button.
 * Show picks the entry state from MainMenuInitializer's init configuration, then resets that
 * configuration to Normal and sets the workshop game mode. Button handlers step through choosing
 * client or host, picking a map, drawing new map boundaries, lobby settings and the lobbies. Along
 * the way they write the chosen map source and game mode into ConfigurationCollector. Leaving a
 * lobby goes through a confirmation dialog rather than switching state directly.
 */
using System;
using Taldatec.CoAdapt.Workshop;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class WorkshopPanel : MainMenuPanel
    {
        #region Fields

        /// <summary>
        /// Each value pairs with one sub-panel object in SetActiveChoice. A new state needs a panel
        /// there and a case in OnBackButtonClicked, or back does nothing for it.
        /// </summary>
        private enum State
        {
            clientHost,
            savedMap,
            mapBoundaries,
            lobbySettings,
            hostLobby,
            clientLobby,
            workshopChoice,
        }

        [Space(10)]
        [SerializeField]
        private LoadingScreen _loadingScreen;

        [SerializeField]
        private Host _host;

        [Header("Buttons")]
        [SerializeField]
        private Button _clientButton;

        [SerializeField]
        private Button _hostButton;

        [SerializeField]
        private Button _newMapButton;

        [SerializeField]
        private Button _chooseMapBoundaries;

        [SerializeField]
        private Button _choosePreparedMapButton;

        [SerializeField]
        private Button _chooseUserMapButton;

        [SerializeField]
        private Button _closeLobby;

        [Header("SubPanels")]
        [SerializeField]
        private GameObject _clientHostChoice;

        [SerializeField]
        private GameObject _savedMapChoice;

        [SerializeField]
        private GameObject _mapBoundariesChoice;

        [SerializeField]
        private GameObject _lobbySettings;

        [SerializeField]
        private GameObject _hostLobby;
        
        [SerializeField]
        private GameObject _workshopChoice;

        [SerializeField]
        private GameObject _clientLobby;

        [Header("BackMessages")]
        [SerializeField]
        private GameObject _areUSureHost;

        [SerializeField]
        private Button _areUSureHostYesButton;

        [SerializeField]
        private GameObject _areUSureClient;

        [SerializeField]
        private Button _areUSureClientYesButton;

        /// <summary>
        /// Last state passed to SetActiveChoice; OnBackButtonClicked uses it to pick the previous
        /// step.
        /// </summary>
        private State _activeState;

        #endregion

        #region Unity

        private void Start()
        {
            _clientButton.onClick.AddListener(() => SetActiveChoice(State.workshopChoice));
            _hostButton.onClick.AddListener(() => SetActiveChoice(State.savedMap));
            _newMapButton.onClick.AddListener(OnNewMapButtonClicked);
            _choosePreparedMapButton.onClick.AddListener(() => OnChooseMapButtonClicked("PreparedMaps"));
            _chooseUserMapButton.onClick.AddListener(() => OnChooseMapButtonClicked("UserMaps"));
            _chooseMapBoundaries.onClick.AddListener(StartEditor);
            _areUSureClientYesButton.onClick.AddListener(() => SetActiveChoice(State.workshopChoice));
            // Confirming to leave the host lobby first returns to lobby settings and then stops
            // hosting, because listeners run in the order they were added.
            _areUSureHostYesButton.onClick.AddListener(() => SetActiveChoice(State.lobbySettings));
            _areUSureHostYesButton.onClick.AddListener(_host.StopHost);
            // Closing the lobby opens the same confirmation as the back button rather than
            // stopping the host at once.
            _closeLobby.onClick.AddListener(() => _areUSureHost.SetActive(true));
        }

        public override void Show()
        {
            base.Show();

            // The configurations First, Normal, NewMap and Tutorial open on the client/host
            // choice. NewMapFromWorkshop, which OnNewMapButtonClicked sets, returns straight to
            // map selection, and any other value throws.
            switch (MainMenuInitializer.Instance.InitConfiguration)
            {
                case MainMenuInitializer.InitConfig.First:
                case MainMenuInitializer.InitConfig.Normal:
                case MainMenuInitializer.InitConfig.NewMap:
                case MainMenuInitializer.InitConfig.Tutorial:
                    SetActiveChoice(State.clientHost);
                    break;
                case MainMenuInitializer.InitConfig.NewMapFromWorkshop:
                    SetActiveChoice(State.savedMap);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Reset after use so the next Show opens normally unless a new map is started from
            // here again.
            MainMenuInitializer.Instance.InitConfiguration   = MainMenuInitializer.InitConfig.Normal;
            ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.Workshop;
        }

        public void JoinLobby()
        {
            SetActiveChoice(State.clientLobby);
        }

        public void CreateLobby()
        {
            SetActiveChoice(State.hostLobby);
        }

        public void DisconnectedFromLobby()
        {
            SetActiveChoice(State.workshopChoice);
        }

        public void SetMapSource()
        {
            ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.Host;
        }

        /// <summary>
        /// Back steps one stage toward the client/host choice and undoes what that stage set.
        /// Leaving map selection clears the map source, and leaving boundary drawing switches from
        /// Editor back to Workshop mode with source Save. In a lobby it only opens the matching
        /// leave dialog.
        /// </summary>
        protected override void OnBackButtonClicked()
        {
            switch (_activeState)
            {
                case State.clientHost:
                    // Back from the first stage leaves the panel and clears the game mode.
                    ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.None;
                    Hide();
                    break;
                case State.workshopChoice:
                    SetActiveChoice(State.clientHost);
                    break;
                case State.savedMap:
                    ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.None;
                    SetActiveChoice(State.clientHost);
                    break;
                case State.mapBoundaries:
                    ConfigurationCollector.Instance.ActiveGameMode  = ConfigurationCollector.GameMode.Workshop;
                    ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.Save;
                    SetActiveChoice(State.savedMap);
                    break;
                case State.lobbySettings:
                    SetActiveChoice(State.savedMap);
                    break;
                case State.hostLobby:
                    _areUSureHost.SetActive(true);
                    break;
                case State.clientLobby:
                    _areUSureClient.SetActive(true);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Every sub-panel is set on each call, so exactly one is active afterwards whatever was
        /// shown before.
        /// </summary>
        private void SetActiveChoice(State state)
        {
            _clientHostChoice.SetActive(state == State.clientHost);
            _savedMapChoice.SetActive(state           == State.savedMap);
            _mapBoundariesChoice.SetActive(state      == State.mapBoundaries);
            _lobbySettings.SetActive(state            == State.lobbySettings);
            _hostLobby.SetActive(state                == State.hostLobby);
            _workshopChoice.SetActive(state           == State.workshopChoice);
            _clientLobby.SetActive(state              == State.clientLobby);

            _activeState = state;
        }

        private void OnNewMapButtonClicked()
        {
            SetActiveChoice(State.mapBoundaries);

            // Editor mode and the NewMapFromWorkshop configuration together record that boundary
            // drawing started from the workshop, so Show returns to map selection next time.
            ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.Editor;
            
            MainMenuInitializer.Instance.InitConfiguration = MainMenuInitializer.InitConfig.NewMapFromWorkshop;
        }

        private void OnChooseMapButtonClicked(string childName)
        {
            // Only the exact name PreparedMaps means a prepared map; any other string, here
            // UserMaps, selects a save.
            ConfigurationCollector.Instance.ActiveMapSource = childName == "PreparedMaps"
                                                                  ? ConfigurationCollector.MapSource.Prepared
                                                                  : ConfigurationCollector.MapSource.Save;

            _host.SetIsMapPrepared(childName == "PreparedMaps");
            // Reads whatever path ConfigurationCollector currently holds, such as the one
            // UserMapChoice stores when a save is selected, and hands it to the host.
            var path = ConfigurationCollector.Instance.ActiveMapSourcePath;
            _host.SetMapPath(path);
            SetActiveChoice(State.lobbySettings);
        }

        private void StartEditor()
        {
            _loadingScreen.gameObject.SetActive(true);
            _loadingScreen.LoadGame(null);
        }
    }
}
