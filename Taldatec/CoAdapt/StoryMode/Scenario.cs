/*
 * Base of the story-mode scenarios. GenerateScenario makes the one for an ID, InitializeWithData
 * or LoadWithData gives it its running values, and subclasses apply the effect and restore it
 * after loading. Each read of TickTime also multiplies the effect multiplier once. Popup texts are
 * looked up by the scenario's numeric ID in the current localization.
 */
using System;
using Taldatec.Localization_v2;

namespace Taldatec.CoAdapt.StoryMode
{
    /// <summary>
    /// A story-mode scenario: an effect invoked on the game clock's ticks, from the first tick delay until its duration.
    /// </summary>
    public abstract class Scenario
    {
        #region Types

        /// <summary>
        /// The numeric values (rain 0, wind 1, taxRaise 2) are the indexes in the popup keys; none
        /// is -1 and has no scenario.
        /// </summary>
        public enum ID
        {
            none = -1,
            rain,
            wind,
            taxRaise
        }

        public delegate void ScenarioMessageEvent(string message);

        #endregion

        #region Events

        public ScenarioMessageEvent OnScenarioMessage;

        #endregion

        #region Internals

        protected ScenarioData _data;
        /// <summary>
        /// Set only by InitializeWithData; LoadWithData leaves it as it was.
        /// </summary>
        private float _duration;

        #endregion

        #region Properties

        public abstract ID GetID { get; }

        public float Duration => _duration;
        public float StartingTickDelay => _data.FirstTickDelay;
        public float GetTickTime => _data.TickTime;
        public float CurrentEffect => _data.CurrentEffect;

        /// <summary>Days to the next tick; scheduling it steps the effect by the tick multiplier.</summary>
        public float TickTime
        {
            get
            {
                // With tick time 1, frequency multiplier 2, tick multiplier 1.5 and effect 1, one
                // read returns 0.5 days and leaves the effect multiplier at 1.5.
                _data.EffectMultiplier *= _data.TickMultiplier;
                return _data.TickTime / _data.TickFrequencyMultiplier;
            }
        }

        #endregion

        public static Scenario GenerateScenario(ID id)
        {
            switch (id)
            {
                case ID.rain:
                    return new HeavyRainScenario();
                case ID.wind:
                    return new WindScenario();
                case ID.taxRaise:
                    return new TaxRaiseScenario();
                default:
                    // none and any value outside the three scenarios end here.
                    throw new ArgumentOutOfRangeException(nameof(id), id, "No scenario has this id.");
            }
        }

        #region Initializer

        public virtual void InitializeWithData(ScenarioDataHolder scenarioDataHolder)
        {
            // The duration is read from the holder directly and is not part of ScenarioData, so it
            // is not replaced on load.
            _duration = scenarioDataHolder._scenarioDuration;
            _data = new ScenarioData(scenarioDataHolder);
        }

        public void LoadWithData(ScenarioData data)
        {
            _data = data;
        }

        #endregion

        #region Popups

        public void StartingPopup()
        {
            // For rain the key becomes UI.popups.StartScenario[0] followed by the current
            // localization.
            OnScenarioMessage?.Invoke(GetScenarioPopupText("StartScenario[" + (int)GetID + "]"));
        }

        public void TipPopup()
        {
            OnScenarioMessage?.Invoke(GetScenarioPopupText("ScenarioTips[" + (int)GetID + "]"));
        }

        protected string GetScenarioPopupText(string key)
        {
            return LocalizationManagerScript.GetFieldValue<string>($"UI.popups.{key}.{LocalizationManagerScript.Instance.CurrentLocalization}");
        }

        #endregion

        #region Abstract

        public abstract void InvokeScenarioEffect();

        /// <summary>Restores the scenario's state at a loaded time; returns the days to its next tick.</summary>
        public abstract float SetupCurrentTimerStep(float currentTime);

        public abstract void Unload();

        #endregion
    }
}
