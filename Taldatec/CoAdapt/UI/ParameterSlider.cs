/*
 * Shows a parameter value against its start value using two sliders placed side by side. The lower
 * slider spans min..start and the upper spans start..max, and their widths are proportional to
 * those ranges. Setup stores the range and runs the layout one frame later in a coroutine.
 * UpdateSliders tweens both sliders over one second and refreshes an optional info label.
 * ShowAdditionalInfo must set the shown flag first; the label then displays the value, its
 * localized unit and the colored change, while an arrow tracks the moving handle.
 */
using DG.Tweening;
using Taldatec.Localization_v2;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Taldatec.CoAdapt.UI
{
    public class ParameterSlider : MonoBehaviour
    {
        private const string CONFIG_KEY_PREFIX = "game.parameters.";

        [SerializeField]
        private Slider _lowerSlider;
        [SerializeField]
        private Slider _upperSlider;
        [SerializeField]
        private Image _changeIcon;
        [SerializeField]
        private Color _positiveChangeColor = Color.green;
        [SerializeField]
        private Color _negativeChangeColor = Color.red;

        [Header("Additional info")]
        [SerializeField]
        private CanvasGroup _additionalInfoValueGroup;
        [SerializeField]
        private RectTransform _additionalInfoArrow;
        [SerializeField]
        private TextMeshProUGUI _additionalInfoValue;

        [Space(10f)]
        [SerializeField]
        private string _configKey;

        private float _startValue;
        private float _minValue;
        private float _maxValue;
        private float _value;
        /// <summary>
        /// _valueSeted records that UpdateSliders has already supplied a value, so the deferred
        /// setup will not overwrite it with the start value.
        /// </summary>
        private bool _reversed, _valueSeted;

        protected bool _isAdditionalInfoShown = false;

        public string ConfigKey => _configKey;
        public float Value => _value;


        #region Setup

        public void Setup(float minVal, float maxVal, float startVal, bool reversed = false)
        {
            // An out-of-range start value is only logged; it is still stored, and SetSliderLengths
            // clamps its share.
            if(startVal < minVal || startVal > maxVal)
            {
                Debug.LogWarning($"Start value of slider {gameObject.name} not in min-max range!");
            }
            // Equal bounds would make SetSliderLengths divide by zero, so max is pushed to min +
            // 1.
            if (Math.Abs(minVal - maxVal) < 0.001f)
            {
                Debug.LogError($"Slider {gameObject.name} have equal min and max!");
                maxVal = minVal + 1;
            }
            _minValue = minVal;
            _maxValue = maxVal;
            _startValue = startVal;
            _reversed = reversed;

            // StartCoroutine needs this GameObject to be active.
            StartCoroutine(SetupCoroutine());
        }

        private IEnumerator SetupCoroutine()
        {
            yield return null;

            SetSliderLengths();
            if (_reversed)
                SetSlidersBounds01();
            else
                SetSlidersBounds();
            // If UpdateSliders ran before this deferred step, the value it set wins over the start
            // value.
            UpdateSliders(_valueSeted ? _value : _startValue, _reversed);
        }

        public void UpdateSliders(float value, bool reversed = false)
        {
            _valueSeted = true;
            _value = value;
            if(reversed)
            {
                // Reversed mode maps values to 0..1 fractions. With min 0, start 4 and max 10, a
                // value of 7 gives the lower slider (7-10)/(4-10)=0.5, the value 10 gives 0, and
                // the value 4 gives 1.
                if (_startValue - _maxValue != 0)
                    _lowerSlider.DOValue((_value - _maxValue) / (_startValue - _maxValue), 1f);
                else
                    _lowerSlider.DOValue(0f, 1f);
                // Same example: a value of 2 gives the upper slider (2-4)/(0-4)=0.5. Values above
                // the start give negative fractions, which the slider clamps to 0.
                if (_minValue - _startValue != 0)
                    _upperSlider.DOValue((_value - _startValue) / (_minValue - _startValue), 1f);
                else
                    _upperSlider.DOValue(0f, 1f);
            }
            else
            {
                // Each slider clamps the raw value to its own bounds. With min 0, start 4, max 10
                // and value 7, the lower slider stays full at 4 and the upper slider shows 7.
                _lowerSlider.DOValue(_value, 1f);
                _upperSlider.DOValue(_value, 1f);
            }
            SetupAdditionalInfo();
        }

        private void SetSliderLengths()
        {
            // Example: min 0, start 4, max 10 gives 0.4. With a width of 500, the lower slider
            // gets 200 and the upper gets 300. Clamping prevents negative widths.
            float lowerRel = (_startValue - _minValue) / (_maxValue - _minValue);
            lowerRel = Mathf.Clamp01(lowerRel);

            var rt = (RectTransform)transform;
            var lowerRT = (RectTransform)_lowerSlider.transform;

            lowerRT.sizeDelta = new Vector2(rt.rect.width * lowerRel, lowerRT.sizeDelta.y);
            ((RectTransform)_upperSlider.transform).sizeDelta = new Vector2(rt.rect.width * (1 - lowerRel), lowerRT.sizeDelta.y);
        }

        private void SetSlidersBounds()
        {
            _lowerSlider.minValue = _minValue;
            _lowerSlider.maxValue = _startValue;
            _upperSlider.minValue = _startValue;
            _upperSlider.maxValue = _maxValue;
        }

        private void SetSlidersBounds01()
        {
            _lowerSlider.minValue = 0f;
            _lowerSlider.maxValue = 1f;
            _upperSlider.minValue = 0f;
            _upperSlider.maxValue = 1f;
        }

        #endregion

        #region Change additional value

        public void SetChangeIcon(float value)
        {
            // A zero change hides the icon.
            if (value == 0f)
            {
                _changeIcon.gameObject.SetActive(false);
            }
            else
            {
                _changeIcon.gameObject.SetActive(true);

                // The > comparison binds before ^, so reversed mode flips the direction: an
                // increase gets the negative color and a 180° rotation about X.
                bool positive = value > 0f ^ _reversed;

                _changeIcon.color = positive ? _positiveChangeColor : _negativeChangeColor;
                _changeIcon.transform.rotation = positive ? Quaternion.identity : Quaternion.Euler(180f, 0, 0);
            }
        }

        public void SetupAndShowAdditionalInfo()
        {
            // Showing first sets the flag; otherwise SetupAdditionalInfo would return early.
            ShowAdditionalInfo();
            SetupAdditionalInfo();
        }

        public void HideAdditionalInfo()
        {
            // The fade always starts from fully visible. Clearing the flag makes later
            // UpdateSliders calls skip the label.
            _additionalInfoValueGroup.alpha = 1f;
            _additionalInfoValueGroup.DOFade(0f, 1.2f);

            _isAdditionalInfoShown = false;
        }
        protected virtual void SetupAdditionalInfo()
        {
            if (!_isAdditionalInfoShown) 
                return;

            // Looks up a key such as "game.parameters.<configKey>.Unit.<localization>".
            string unit = LocalizationManagerScript.GetFieldValue<string>($"{CONFIG_KEY_PREFIX}{_configKey}.Unit.{LocalizationManagerScript.Instance.CurrentLocalization}");
            float relativeChange = _value - _startValue;

            bool positive = relativeChange > 0f ^ _reversed;

            // A positive change tracks the upper handle and any other change tracks the lower
            // handle.
            StartCoroutine(FollowSlider(positive ? _upperSlider.handleRect : _lowerSlider.handleRect));

            var color = positive ? _positiveChangeColor : _negativeChangeColor;
            // For example, value 1234.5 with start 1000 shows "1,234.5 <unit>" followed by a
            // colored "(234.5)". A change below 0.001 shows only the value and unit.
            _additionalInfoValue.text = Math.Abs(relativeChange) < 0.001f ?
                $"{_value:#,##0.##} {unit}" :
                $"{_value:#,##0.##} {unit} <color=#{ColorUtility.ToHtmlStringRGB(color)}>({relativeChange:#,##0.##})";
        }

        protected void ShowAdditionalInfo()
        {
            _additionalInfoValueGroup.alpha = 0f;
            _additionalInfoValueGroup.DOFade(1f, 1.2f);
            _isAdditionalInfoShown = true;
        }

        private IEnumerator FollowSlider(RectTransform followRT)
        {
            float startTime = Time.time;
            float duration = 1.2f;
            // Copies the handle position every frame for 1.2 seconds, which covers the 1-second
            // DOValue tween.
            while (startTime + duration > Time.time)
            {
                _additionalInfoArrow.position = followRT.position;
                yield return null;
            }

        }

        #endregion
    }
}
