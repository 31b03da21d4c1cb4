/*
 * Acts as a selectable on/off switch for a boolean setting (fullscreen, logging or autosave) and
 * uses a Slider only as its visual knob. A left click or a submit calls Press, which fires a
 * private UnityEvent whose listener asks GameSettingsManager to change the setting. Visualize then
 * reads the manager's flag back and moves the slider to 0 or 1. Start and OnEnable set the knob at
 * once, while clicks animate it with DOTween.
 */
using Taldatec.CoAdapt.Settings;
using System;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.UI
{
    public class SettingsButtonToggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        #region SerializeFields
        [Space(25)]
        [SerializeField] private GameSettingsManager.Function2CallEnum _functionToCall;
        [SerializeField] private Slider _slider = null;
        #endregion

        #region Fields
        // Configs
        private const float _toggleDuration = 0.2f;
        #endregion

        #region Unity
        protected override void Start()
        {
            base.Start();
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            Visualize(true);
            SubscribeGameSettingsManager();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            Visualize(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnsubcribeGameSettingsManager();
        }
        #endregion

        #region Events
        public void OnPointerClick(PointerEventData eventData)
        {
            // Right and middle clicks are ignored, so only the primary button toggles.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            Press();
            // Visualize runs even when Press returned early, in which case the knob simply shows
            // the manager's current flag again.
            Visualize();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Press();
            Visualize();
        }

        private void Press()
        {
            // Inactive or non-interactable toggles do nothing on a press.
            if (!IsActive() || !IsInteractable())
                return;

            // The marker makes the press show up in Unity's UI profiler under the Button.onClick
            // label.
            UISystemProfilerApi.AddMarker("Button.onClick", this);
            m_OnValueChanged.Invoke();
        }
        #endregion

        #region SettingsMagic
        private void Visualize(bool skipTween = false)
        {
            // Stops any running tween without completing it, so a quick second press starts from
            // the knob's current position instead of competing with the earlier animation.
            _slider.DOKill(false);
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.Fullscreen:
                    if (skipTween)
                        _slider.value = GameSettingsManager.Instance.IsFullscreen ? 1 : 0;
                    else
                        _slider.DOValue(GameSettingsManager.Instance.IsFullscreen ? 1 : 0, _toggleDuration);
                    break;
                case GameSettingsManager.Function2CallEnum.Logging:
                    if (skipTween)
                        _slider.value = GameSettingsManager.Instance.Logging ? 1 : 0;
                    else
                        _slider.DOValue(GameSettingsManager.Instance.Logging ? 1 : 0, _toggleDuration);
                    break;
                case GameSettingsManager.Function2CallEnum.Autosave:
                    if (skipTween)
                        _slider.value = GameSettingsManager.Instance.Autosave ? 1 : 0;
                    else
                        _slider.DOValue(GameSettingsManager.Instance.Autosave ? 1 : 0, _toggleDuration);
                    break;
            }
        }

        private void SubscribeGameSettingsManager()
        {
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.Fullscreen:
                    // Both arguments are true in every case; the new state is read back from the
                    // manager, not taken from the slider.
                    m_OnValueChanged.AddListener(() => GameSettingsManager.Instance.ChangeValue_Fullscreen(true, true));
                    break;
                case GameSettingsManager.Function2CallEnum.Logging:
                    m_OnValueChanged.AddListener(() => GameSettingsManager.Instance.ChangeValue_Logging(true, true));
                    break;
                case GameSettingsManager.Function2CallEnum.Autosave:
                    m_OnValueChanged.AddListener(() => GameSettingsManager.Instance.ChangeValue_Autosave(true, true));
                    break;
            }
        }
        private void UnsubcribeGameSettingsManager()
        {
            m_OnValueChanged.RemoveAllListeners();
        }
        #endregion
        /// <summary>
        /// This field is not serialized, so on a press only the listeners added in
        /// SubscribeGameSettingsManager ever run.
        /// </summary>
        private ValueChangedEvent m_OnValueChanged = new ValueChangedEvent();

        /// <summary>
        /// A parameterless UnityEvent subclass; the Serializable attribute lets Unity serialize it
        /// wherever a field of this type is serialized.
        /// </summary>
        [Serializable]
        public class ValueChangedEvent : UnityEngine.Events.UnityEvent
        { }
    }
}
