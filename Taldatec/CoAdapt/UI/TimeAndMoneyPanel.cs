/*
 * Keeps the top bar's date, days left and money in step with the story-mode simulation. It also
 * wires the play and pause buttons. At Start it shows the start date and the current money and
 * subscribes to money updates. Timer and button hookup wait until the area initializer reports it
 * has finished, then two more frames. Outside story mode the whole panel is hidden. Dates are
 * formatted with a culture whose name is read from the localization table for the current
 * language.
 */
using System;
using System.Collections;
using DG.Tweening;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Simulator;
using Taldatec.CoAdapt.StoryMode;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Taldatec.CoAdapt.UI
{
    public class TimeAndMoneyPanel : MonoBehaviour
    {

        [Header("Dependencies")]
        [SerializeField] private StoryModeController _storyModeController;
        [SerializeField] private GameTimer _timer;
        [SerializeField] private GeneralData _generalData;

        [SerializeField] private TextMeshProUGUI _timeText;
        [SerializeField] private TextMeshProUGUI _timeToEndText;
        [SerializeField] private TextMeshProUGUI _moneyText;

        [SerializeField]
        private UnityEngine.UI.Button _playButton;
        [SerializeField] private UnityEngine.UI.Button _pauseButton;
        [SerializeField] private GameObject _dateGroup;
        [SerializeField] private AreaInitializer _areaInitializer;
        [SerializeField] private GameObject _timePausedIndicator;

        private void Start()
        {
            // The "y" pattern shows year and month only, so the initial text differs from the
            // day-month-year format used once ticks arrive.
            _timeText.text = _storyModeController.StartDate.ToString("y",
                new System.Globalization.CultureInfo(
                    LocalizationManagerScript.GetFieldValue("common.CultureInfoName." +
                                                            LocalizationManagerScript.Instance.CurrentLocalization
                                                                .ToString()))
            );

            // Money is shown with thousands separators and no decimals.
            _moneyText.text = _generalData.Money.ToString("N0");

            _generalData.OnMoneyUpdated += TemporaryTimeAndMoney_OnMoneyChanged;
            _areaInitializer.OnInitializationFinished += InitTimeGroup;
            // The indicator starts in the controller's pause state; afterwards the button
            // listeners and Update keep it current.
            _timePausedIndicator.SetActive(_storyModeController.IsTimePaused());
        }

        private void Update()
        {
            // Update can only hide the indicator once the timer runs; only the button listeners
            // can turn it back on.
            if (!_timer.IsPaused())
                _timePausedIndicator.SetActive(false);
        }

        private void InitTimeGroup()
        {
            StartCoroutine(TimeGroupInitializerCoroutine());
        }

        /// <summary>
        /// daysSinceStart may be fractional; AddDays keeps the fraction, but the "d MMM yyyy"
        /// format drops the time of day.
        /// </summary>
        private void OnTimeChanged(float daysSinceStart)
        {
            DateTime date = _storyModeController.StartDate.AddDays(daysSinceStart);

            // A new CultureInfo is built on each tick, so a language change shows up in the date
            // from the next tick onward.
            var currentCulture =
                new System.Globalization.CultureInfo(
                    LocalizationManagerScript.GetFieldValue("common.CultureInfoName." +
                                                            LocalizationManagerScript.Instance.CurrentLocalization
                                                                .ToString()));

            _timeText.text = date
                .ToString("d MMM yyyy", currentCulture);
            // Days left are rounded to a whole number before the suffix is added.
            _timeToEndText.text = _storyModeController.ScenarioTimeLeft.ToString("N0") + " d.";
        }

        private void TemporaryTimeAndMoney_OnMoneyChanged(int value, string reasonKey)
        {
            _moneyText.text = value.ToString("N0");

            // Pulses the money text to 1.2x scale and back, 0.3 s each way, 0.6 s in all, easing
            // the whole sequence with OutSine.
            var seq = DG.Tweening.DOTween.Sequence();
            seq.Append(_moneyText.transform.DOScale(1.2f, 0.3f)).Append(_moneyText.transform.DOScale(1f, 0.3f))
                .SetEase(DG.Tweening.Ease.OutSine)
                .Play();
        }

        private IEnumerator TimeGroupInitializerCoroutine()
        {
            // Two frames pass after initialization finishes before the timer and button handlers
            // are attached.
            yield return null;
            yield return null;

            if (_storyModeController.IsStoryMode)
            {
                _timer.OnTimerTick += OnTimeChanged;
                _playButton.onClick.AddListener(_storyModeController.ResumeTime);
                // Each button first changes the time state, then sets the indicator from the
                // timer; listeners run in the order they were added.
                _playButton.onClick.AddListener(() => _timePausedIndicator.SetActive(_timer.IsPaused()));

                _pauseButton.onClick.AddListener(_storyModeController.PauseTime);
                _pauseButton.onClick.AddListener(() => _timePausedIndicator.SetActive(_timer.IsPaused()));
            }
            else
            {
                // Outside story mode the panel deactivates itself, and none of the timer or button
                // handlers are attached.
                gameObject.SetActive(false);
            }
        }
    }
}
