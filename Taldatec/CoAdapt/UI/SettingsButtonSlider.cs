/*
 * Drives one numeric setting, either a camera sensitivity or a volume, through a UI slider and
 * shows the slider position as a percentage label. Start first hooks the label to the slider and
 * sets the slider's range for the chosen setting. It then copies in the manager's current value
 * and only after that adds the listener that writes changes back to GameSettingsManager, so
 * loading the value does not send it back into the manager. OnEnable refreshes the label and value
 * each time the panel is shown, and OnDestroy removes every listener added from code.
 */
using Taldatec.CoAdapt.Settings;
using Taldatec.CoAdapt.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class SettingsButtonSlider : MonoBehaviour
    {
        #region SerializeFields
        [Space(25)]
        [SerializeField] private GameSettingsManager.Function2CallEnum _functionToCall;
        [SerializeField] private Slider _slider = null;
        [SerializeField] private TextMeshProUGUI _value = null;
        #endregion

        #region Unity
        protected void Start()
        {
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            // The range must be set before Visualize, because assigning a value clamps it to the
            // slider's current limits.
            SetUpSlider();
            // The label is set directly here because the slider raises no change event when the
            // value it is given is already its current value.
            UpdateTextValue(_slider.value);
            Visualize(true);
            SubscribeGameSettingsManager();
        }

        protected void OnEnable()
        {
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            // On the first activation Unity calls this before Start, so the range is not set yet;
            // Start repeats the sync once the range is in place.
            UpdateTextValue(_slider.value);
            Visualize(true);
        }

        protected void OnDestroy()
        {
            UnsubcribeGameSettingsManager();
        }
        #endregion

        #region SettingsMagic
        private void SetUpSlider()
        {
            // Added before the range is set, so the label also updates when the new limits clamp
            // the value.
            _slider.onValueChanged.AddListener((value) => UpdateTextValue(value));

            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.CameraMoveSensitivity:
                    _slider.minValue = GameSettingsManager.RANGE_CAMERA_MOVE_SENSITIVITY.x;
                    _slider.maxValue = GameSettingsManager.RANGE_CAMERA_MOVE_SENSITIVITY.y;
                    break;
                case GameSettingsManager.Function2CallEnum.CameraRotateSensitivity:
                    _slider.minValue = GameSettingsManager.RANGE_CAMERA_ROTATE_SENSITIVITY.x;
                    _slider.maxValue = GameSettingsManager.RANGE_CAMERA_ROTATE_SENSITIVITY.y;
                    break;
                case GameSettingsManager.Function2CallEnum.CameraZoomSensitivity:
                    _slider.minValue = GameSettingsManager.RANGE_CAMERA_ZOOM_SENSITIVITY.x;
                    _slider.maxValue = GameSettingsManager.RANGE_CAMERA_ZOOM_SENSITIVITY.y;
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeMusic:
                case GameSettingsManager.Function2CallEnum.VolumeMaster:
                case GameSettingsManager.Function2CallEnum.VolumeSFX:
                    // Volume sliders stop at 0.001 instead of 0, so the lowest position still
                    // passes a positive value to the manager.
                    _slider.minValue = 0.001f;
                    _slider.maxValue = 1.0f;
                    break;
            }
        }

        /// <summary>
        /// Assigning the value raises onValueChanged only when it differs from the current one;
        /// after Start, that event also reaches the manager's ChangeValue listener with the value
        /// just read from it.
        /// </summary>
        private void Visualize(bool skipTween = false)
        {
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.CameraMoveSensitivity:
                    _slider.value = GameSettingsManager.Instance.CameraMoveSensitivity;
                    break;
                case GameSettingsManager.Function2CallEnum.CameraRotateSensitivity:
                    _slider.value = GameSettingsManager.Instance.CameraRotateSensitivity;
                    break;
                case GameSettingsManager.Function2CallEnum.CameraZoomSensitivity:
                    _slider.value = GameSettingsManager.Instance.CameraZoomSensitivity;
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeMaster:
                    _slider.value = GameSettingsManager.Instance.VolumeMaster;
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeMusic:
                    _slider.value = GameSettingsManager.Instance.VolumeMusic;
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeSFX:
                    _slider.value = GameSettingsManager.Instance.VolumeSFX;
                    break;
            }
        }

        private void UpdateTextValue(float value)
        {
            // Reads the slider itself rather than the argument and measures only against maxValue,
            // not the span from min to max, truncating toward zero: volume 0.5 of 1 gives 50%, the
            // volume minimum 0.001 gives 0%, and a sensitivity of 1 on a range ending at 2 gives
            // 50% whatever the minimum is.
            int percent = (int)(_slider.value / _slider.maxValue * 100);
            _value.text = percent.ToString() + "%";
        }

        /// <summary>
        /// Each case passes the raw slider value unchanged, so the manager receives values within
        /// the range set in SetUpSlider.
        /// </summary>
        private void SubscribeGameSettingsManager()
        {
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.CameraMoveSensitivity:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_CameraMoveSensitivity(value));
                    break;
                case GameSettingsManager.Function2CallEnum.CameraRotateSensitivity:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_CameraRotateSensitivity(value));
                    break;
                case GameSettingsManager.Function2CallEnum.CameraZoomSensitivity:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_CameraZoomSensitivity(value));
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeMaster:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_VolumeMaster(value));
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeMusic:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_VolumeMusic(value));
                    break;
                case GameSettingsManager.Function2CallEnum.VolumeSFX:
                    _slider.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_VolumeSFX(value));
                    break;
            }
        }

        private void UnsubcribeGameSettingsManager()
        {
            // This also removes the label listener added in SetUpSlider; listeners assigned in the
            // inspector are not affected.
            _slider.onValueChanged.RemoveAllListeners();
        }
        #endregion
    }
}
