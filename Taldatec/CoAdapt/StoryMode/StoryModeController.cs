/*
 * Owns the one active scenario and drives it through GameTimer. Loading schedules the first tick,
 * the start and tip popups, the finish and a yearly income chain, and each tick reschedules
 * itself. Without a holder, play runs outside story mode: money is fixed at int.MaxValue and timed
 * actions run at once. Editor tools get hooks so their timed actions and time queries go through
 * here. A load from a save is split between LoadScenarioFromSave and then
 * SetupScenarioEventFromSave.
 */
using System;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class StoryModeController : MonoBehaviour
    {
        #region Delegates

        public delegate void ScenarioFinishedEvent();
        public delegate void ScenarioLoadedEvent(Scenario activeScenario);

        #endregion


        [SerializeField] private GameTimer _gameTimer;
        [SerializeField] private GeneralDataCalculator _generalDataCalculator;
        [SerializeField] private EditorTool[] _dependantTools;
        [SerializeField] private ScenarioDataHolder _holder;
        [SerializeField] private AreaInitializer _areaInitializer;

        #region Events

        public ScenarioFinishedEvent OnScenarioFinished;
        public ScenarioLoadedEvent OnScenarioLoaded;

        #endregion

        #region Internals

        private Scenario _activeScenario;

        #endregion

        #region Properties

        public float CurrentTick => _gameTimer.CurrentTick;
        public float CurrentTime => _gameTimer.CurrentTime;

        /// <summary>
        /// Precondition: a scenario must be loaded, since with none, reading this throws
        /// NullReferenceException.
        /// </summary>
        public float ScenarioTimeLeft => _activeScenario.Duration - _gameTimer.CurrentTime;

        public bool IsStoryMode => _activeScenario != null;

        public float ScenarioEffectMultiplier => _activeScenario == null ? 0f : _activeScenario.CurrentEffect;
        public float ScenarioTickTime => _activeScenario == null ? 0f : _activeScenario.GetTickTime;

        public DateTime StartDate => DateTime.Today;


        #endregion

        #region Getters

        public Scenario.ID ScenarioId => _activeScenario != null ? _activeScenario.GetID : Scenario.ID.none;

        #endregion

        #region UnityCycle

        private void Awake()
        {
            // Scenario loading waits for area initialization and uses whatever holder SetScenario
            // or RemoveScenario left.
            _areaInitializer.OnInitializationFinished += LoadHolderScenario;
        }

        #endregion


        public bool IsTimePaused()
        {
            return _gameTimer.IsPaused();
        }


        #region GameTickStart

        public void PauseTime()
        {
            _gameTimer.Pause();
        }

        public void ResumeTime()
        {
            _gameTimer.Resume();
        }

        #endregion

        #region Public

        public void StartTimerForAction(float duration, TimedEvent.TimerActionEvent action, object parameters = null)
        {
            // Outside story mode the duration is ignored and the action runs immediately.
            if (!IsStoryMode)
            {
                action.Invoke(parameters);
                return;
            }

            _gameTimer.StartNewTimer(duration, action, parameters);
        }

        public void RemoveScenario()
        {
            _holder = null;
        }

        public void LoadHolderScenario()
        {
            LoadScenario(_holder);
        }

        public void LoadScenarioFromSave(Scenario.ID scenarioID, ScenarioDataHolder holder, ScenarioData data)
        {
            // A save without a scenario returns before any timer is set, so there is no income
            // chain or finish.
            if(scenarioID == Scenario.ID.none)
            {
                return;
            }

            _activeScenario = Scenario.GenerateScenario(scenarioID);
            _activeScenario.InitializeWithData(holder);
            _activeScenario.LoadWithData(data);

            InitializeAnnualIncome();
            SwitchToolsToStoryMode();

            // Reading TickTime steps the saved effect on to the one in force, as scheduling the next tick did before the save.
            _ = _activeScenario.TickTime;
            // No scenario tick is scheduled here. SetupScenarioEventFromSave must follow, once the
            // scenario is set.
            _gameTimer.StartNewTimer(_activeScenario.Duration, FinishScenario, null);
            _gameTimer.InitializeTimer();

            OnScenarioLoaded?.Invoke(_activeScenario);
        }

        public void SetScenario(ScenarioDataHolder newHolder)
        {
            _holder = newHolder;
        }

        public void SetupScenarioEventFromSave()
        {
            _gameTimer.StartNewTimer(_activeScenario.SetupCurrentTimerStep(CurrentTime), MakeScenarioTick, null);
        }

        public void LoadScenario(ScenarioDataHolder scenarioData)
        {
            // Only the first load takes effect; later calls are ignored while a scenario is
            // active.
            if (_activeScenario != null)
            {
                return;
            }

            if (scenarioData == null)
            {
                _generalDataCalculator.InitializeWithStaticMoney(int.MaxValue);
                return;
            }

            _activeScenario = Scenario.GenerateScenario(scenarioData.ID);
            _activeScenario.InitializeWithData(scenarioData);

            _gameTimer.StartNewTimer(_activeScenario.StartingTickDelay, MakeScenarioTick, null);

            // Example: StartingTickDelay 10 gives timer durations of 8 for the start popup, 10 for
            // the first tick and 20 for the tip.
            _gameTimer.StartNewTimer(_activeScenario.StartingTickDelay - 2, (object o) =>
            {
                _activeScenario.StartingPopup();
            }, null);

            _gameTimer.StartNewTimer(_activeScenario.StartingTickDelay*2, (object o) =>
            {
                _activeScenario.TipPopup();
            }, null);

            _gameTimer.StartNewTimer(_activeScenario.Duration, FinishScenario, null);

            SwitchToolsToStoryMode();

            _generalDataCalculator.CalculateStartingMoney();

            InitializeAnnualIncome();

            _gameTimer.InitializeTimer();

            OnScenarioLoaded?.Invoke(_activeScenario);
        }

        #endregion

        #region MonoBehaviour

        private void OnDestroy()
        {
            if (IsStoryMode)
            {
                _activeScenario.Unload();
            }
        }

        #endregion

        #region Private

        private void MakeScenarioTick(object parameters)
        {
            InvokeScenarioEffect();

            // TickTime is read only after the effect has run, so it sees any tick-frequency change
            // the effect made.
            float simulationDuration = _activeScenario.TickTime;

            _gameTimer.StartNewTimer(simulationDuration, MakeScenarioTick, null);
        }

        private void FinishScenario(object parameters)
        {
            OnScenarioFinished?.Invoke();

            _gameTimer.Pause();
        }

        private void InvokeScenarioEffect()
        {
            _activeScenario.InvokeScenarioEffect();
        }

        #endregion

        #region GameTickAction

        private void SwitchToolsToStoryMode()
        {
            foreach(EditorTool tool in _dependantTools)
            {
                tool.SetTimedBehaviourAction(QueueToolTimedAction);
                tool.SetTimerQuestionAction(GetTime);
            }
        }

        private void InitializeAnnualIncome()
        {
            // Needs an active scenario. Otherwise StartTimerForAction runs AddAnnualIncome at
            // once, and that calls straight back here.
            StartTimerForAction( 1f , AddAnnualIncome,null);
        }

        private void AddAnnualIncome(object parameters)
        {
            _generalDataCalculator.AddAnnualIncrease();

            // Re-arms itself, so income is added once per time unit while the timer runs.
            InitializeAnnualIncome();
        }

        private void QueueToolTimedAction(float duration,EditorTool.ActionEvent action,object parameters)
        {
            // Wraps the tool's action for the timer, so tool actions also run at once outside
            // story mode.
            StartTimerForAction(duration, action.Invoke,parameters);
        }
        private float GetTime()
        {
            return CurrentTime;
        }

        #endregion
    }
}
