/*
 * Fills a TMP dropdown with either the resolution or the language enum, keeps its selection
 * matching GameSettingsManager, and sends the player's choice back to the manager. Start builds
 * the options and sets the selection before it adds the change listener, so the initial sync never
 * calls into the manager. OnEnable sets the selection again whenever the panel reappears. For the
 * language variant, a LocalizationUpdated handler resets the selection after the language changes,
 * and OnDestroy removes both subscriptions.
 */
using Taldatec.CoAdapt.Settings;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{

    public class SettingsButtonDropdown : MonoBehaviour
    {
        #region SerializeFields
        [Space(25)]
        [SerializeField] private GameSettingsManager.Function2CallEnum _functionToCall;
        [SerializeField] private TMP_Dropdown _dropdown = null;
        #endregion

        #region Unity
        protected void Start()
        {
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            SetUpDropdown();
            Visualize();
            SubscribeGameSettingsManager();
        }

        protected void OnEnable()
        {
            // Safeguard to prevent stupid unity from initializing sliders on play mode anywhere but in game scene.
            // Otherwise it can act up on some scenes in rare occurences.
            if (GameSettingsManager.Instance == null) return;
            // Unity calls OnEnable before Start on the first activation, so this first sync runs
            // before the options are built; Start repeats it afterwards.
            Visualize();
        }

        protected void OnDestroy() {
            UnsubcribeGameSettingsManager();
            // Removing a handler that was never added is harmless in C#, so this line also runs
            // safely for the Resolution variant.
            if (Localization_v2.LocalizationManagerScript.Instance != null)
                Localization_v2.LocalizationManagerScript.Instance.LocalizationUpdated -= LocalizationManager_OnLocalizationUpdated;
        }
        #endregion

        #region SettingsMagic
        private void SetUpDropdown()
        {
            // The option index must equal the enum's integer value, because the code casts between
            // them in both directions; this holds only while the enum members run from 0 in
            // declaration order.
            _dropdown.value = 0;
            _dropdown.options.Clear();

            switch(_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.Resolution:
                    _dropdown.options.Clear();
                    List<string> listResolutions = new List<string>();
                    // Each option shows the enum member name without its first character.
                    foreach (GameSettingsManager.ResolutionEnum resolution in Enum.GetValues(typeof(GameSettingsManager.ResolutionEnum)))
                        listResolutions.Add(resolution.ToString().Substring(1));
                    _dropdown.AddOptions(listResolutions);
                    _dropdown.value = (int) GameSettingsManager.Instance.Resolution;
                    break;
                case GameSettingsManager.Function2CallEnum.Language:
                    _dropdown.options.Clear();
                    List<string> listLanguages = new List<string>();
                    foreach (Localization.Json.Language language in Enum.GetValues(typeof(Localization.Json.Language)))
                        listLanguages.Add(language.ToString());
                    _dropdown.AddOptions(listLanguages);
                    _dropdown.value = (int)GameSettingsManager.Instance.Language;
                    // Subscribed here rather than in OnEnable, so it happens once per instance and
                    // is undone in OnDestroy.
                    Localization_v2.LocalizationManagerScript.Instance.LocalizationUpdated += LocalizationManager_OnLocalizationUpdated;
                    break;
            }
        }

        private void Visualize()
        {
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.Resolution:
                    _dropdown.value = (int)GameSettingsManager.Instance.Resolution;
                    break;
                case GameSettingsManager.Function2CallEnum.Language:
                    _dropdown.value = (int)GameSettingsManager.Instance.Language;
                    break;
            }
        }

        private void SubscribeGameSettingsManager()
        {
            switch (_functionToCall)
            {
                case GameSettingsManager.Function2CallEnum.Resolution:
                    _dropdown.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_Resolution((GameSettingsManager.ResolutionEnum) value));
                    break;
                case GameSettingsManager.Function2CallEnum.Language:
                    _dropdown.onValueChanged.AddListener((value) => GameSettingsManager.Instance.ChangeValue_Language((Localization.Json.Language)value));
                    break;
            }
        }
        private void UnsubcribeGameSettingsManager()
        {
            // Clears the listeners added from code, which here is the one added in
            // SubscribeGameSettingsManager.
            _dropdown.onValueChanged.RemoveAllListeners();
        }
        #endregion

        #region ExternalEvents
        private void LocalizationManager_OnLocalizationUpdated(object src, EventArgs args)
        {
            Visualize();
        }
        #endregion
    }
}
