/*
 * Raises costs each tick by setting the costs multiplier to EffectMultiplier. It counts months
 * from 1 and posts the cumulative raise on months 1, 3, 6 and 12.
 */
using System.Linq;
using Taldatec.CoAdapt.Simulator;
using UnityEngine;

namespace Taldatec.CoAdapt.StoryMode
{
    public class TaxRaiseScenario : Scenario
    {
        #region Consts
        private readonly int[] MESSAGE_MONTHS = new[] { 1, 3, 6, 12 };
        private const string APPLIED_CONFIG_KEY = "TaxApplied";

        #endregion

        #region Internals
        private SimulationListener _simulationListener;
        private int _currentMonth;

        #endregion


        public override ID GetID => ID.taxRaise;

        #region Initializer

        public override void InitializeWithData(ScenarioDataHolder scenarioDataHolder)
        {
            base.InitializeWithData(scenarioDataHolder);

            _simulationListener = MonoBehaviour.FindObjectOfType<SimulationListener>();

            _currentMonth = 1;
        }

        #endregion

        #region Abstract Implementation

        public override void InvokeScenarioEffect()
        {
            _simulationListener.SetCostsMultiplier(_data.EffectMultiplier);

            if (MESSAGE_MONTHS.Contains(_currentMonth))
            {
                // The raise is (TickMultiplier^month − 1) × 100 to two decimals. TickMultiplier
                // 1.02 at month 3 reads 6.12%.
                OnScenarioMessage?.Invoke(GetScenarioPopupText(APPLIED_CONFIG_KEY) + ((Mathf.Pow(_data.TickMultiplier , _currentMonth) - 1) * 100).ToString("F2") + "%.");
            }
            _currentMonth++;
        }

        public override float SetupCurrentTimerStep(float currentTime)
        {
            // Restores the saved multiplier, then counts ticks already passed into _currentMonth.
            // FirstTickDelay 10, TickTime 5 and currentTime 22 pass ticks 10, 15 and 20, leave
            // month 4 and return 3.
            _simulationListener.SetCostsMultiplier(_data.CurrentEffect);

            if (currentTime < _data.FirstTickDelay)
            {
               return _data.FirstTickDelay - currentTime;
            }

            float toInvokeTime = _data.FirstTickDelay;

            while (toInvokeTime < currentTime)
            {
                toInvokeTime += _data.TickTime;
                _currentMonth++;
            }

            return toInvokeTime - currentTime;
        }

        public override void Unload()
        {
        }

        #endregion
    }
}
