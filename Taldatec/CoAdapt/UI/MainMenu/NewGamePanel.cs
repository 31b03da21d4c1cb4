/*
 * Drives the new-game menu as a four-state flow: map source, area boundaries, game mode and
 * scenario, with exactly one sub-panel visible at a time. Each button records its choice in
 * ConfigurationCollector and either moves to the next state or starts loading. Back steps one
 * state toward the map choice, and from there hides the panel.
 */
using System.Security.Cryptography;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine.SceneManagement;
using Taldatec.CoAdapt.Workshop;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class NewGamePanel : MainMenuPanel
    {
        private enum State
        {
            map,
            boundaries,
            gameMode,
            scenario
        }
        
        [Space(10)]
        [SerializeField] private LoadingScreen _loadingScreen;
        
        [Header("Buttons")]
        [SerializeField] private Button _addNewMapButton;
        [SerializeField] private Button _choosePreparedMapButton;
        [SerializeField] private Button _chooseUserMapButton;
        [SerializeField] private Button _confirmBoundariesButton;
        [SerializeField] private Button _storyModeButton;
        [SerializeField] private Button _sandboxModeButton;
        
        [Header("SubPanels")]
        [SerializeField] private GameObject _mapChoice;
        [SerializeField] private GameObject _mapBoundariesChoice;
        [SerializeField] private GameObject _gameModeChoice;
        [SerializeField] private ScenarioChoice _scenarioChoice;

        private State _activeState;

        
        void Start()
        {
            // UnityEvent listeners run in the order they were added, so the panel switch comes
            // before the configuration write for each button.
            _choosePreparedMapButton.onClick.AddListener(()=>SetActiveChoice(State.gameMode));
            _choosePreparedMapButton.onClick.AddListener(()=> ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.Prepared);
            
            _chooseUserMapButton.onClick.AddListener(()=>SetActiveChoice(State.gameMode));
            _chooseUserMapButton.onClick.AddListener(()=> ConfigurationCollector.Instance.ActiveMapSource = ConfigurationCollector.MapSource.User);
                        
            _addNewMapButton.onClick.AddListener(() => SetActiveChoice(State.boundaries));
            _addNewMapButton.onClick.AddListener(() => ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.Editor);
            _addNewMapButton.onClick.AddListener(()=>MainMenuInitializer.Instance.InitConfiguration = MainMenuInitializer.InitConfig.NewMap);

            _confirmBoundariesButton.onClick.AddListener(StartEditor);
            
            _storyModeButton.onClick.AddListener(() => SetActiveChoice(State.scenario));
            _storyModeButton.onClick.AddListener(() => ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.StoryMode);
            
            // The mode must be set to Sandbox before LoadGame runs, because LoadGame checks it to
            // decide which callback to pass.
            _sandboxModeButton.onClick.AddListener(()=>ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.Sandbox);
            _sandboxModeButton.onClick.AddListener(LoadGame);

            _scenarioChoice.ScenarioChosen+=OnChooseScenarioButtonClicked;
        }

        public override void Show()
        {
            base.Show();
            SetActiveChoice(State.map);
        }

        protected override void OnBackButtonClicked()
        {
            switch (_activeState)
            {
                case State.boundaries:
                case State.gameMode:
                    SetActiveChoice(State.map);
                    break;
                case State.scenario:
                    // Leaving the scenario step clears the StoryMode setting made when that step
                    // was entered.
                    ConfigurationCollector.Instance.ActiveGameMode = ConfigurationCollector.GameMode.None;
                    SetActiveChoice(State.gameMode);
                    break;
                case State.map:
                    Hide();
                    break;
            }
        }

        /// <summary>
        /// Shows only the sub-panel for the given state, then records the state for
        /// OnBackButtonClicked.
        /// </summary>
        private void SetActiveChoice(State state)
        {
            _mapChoice.SetActive(state==State.map);
            _gameModeChoice.SetActive(state==State.gameMode);
            _scenarioChoice.gameObject.SetActive(state == State.scenario);
            _mapBoundariesChoice.SetActive(state==State.boundaries);
            _activeState = state;
        }

        private void LoadGame()
        {
            _loadingScreen.gameObject.SetActive(true);
            if (ConfigurationCollector.Instance.ActiveGameMode == ConfigurationCollector.GameMode.Sandbox)
            {
                // In sandbox mode, the loading screen is given a callback that finds the
                // StoryModeController and removes its scenario; other modes pass no callback.
                _loadingScreen.LoadGame(FindAndRemoveScenario);
                return;
            }
            _loadingScreen.LoadGame(null);
        }

        private void StartEditor()
        {
            _loadingScreen.gameObject.SetActive(true);
            _loadingScreen.LoadGame(null);
        }

        private void OnChooseScenarioButtonClicked()
        {
            // Copies the chosen scenario into the configuration before loading, so the load sees
            // the choice.
            ConfigurationCollector.Instance.ActiveScenario = _scenarioChoice.ActiveScenario;
            LoadGame();
        }

        private void FindAndRemoveScenario()
        {
            FindObjectOfType<StoryModeController>().RemoveScenario();
        }
        
    }
}
