using System;
using Taldatec.Localization.Json;
using TMPro;
using UnityEngine;

namespace Taldatec.Localization_v2
{
    /// <summary>
    /// Shows the text at <see cref="ConfigElementKey"/> (a key without the language) on the TextMeshProUGUI of its object,
    /// in the current language, and again whenever the language changes. A key the file does not hold is shown as it is.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TranslationTextElementScript : MonoBehaviour
    {
        [SerializeField] private string _configElementKey;

        /// <summary>
        /// The instance subscribed to in OnEnable, so OnDisable unsubscribes from that same one
        /// even if Instance has changed since.
        /// </summary>
        private LocalizationManagerScript _subscribedManager;

        public string ConfigElementKey
        {
            get => _configElementKey;
            set
            {
                _configElementKey = value;
                UpdateText();
            }
        }

        #region Functions

        void OnEnable()
        {
            _subscribedManager = LocalizationManagerScript.Instance;
            // With no manager at this point nothing is subscribed, so language changes reach this
            // text only after it is enabled again.
            if (_subscribedManager != null)
            {
                _subscribedManager.LocalizationUpdated += LocalizationManager_OnLocalizationUpdated;
            }
            UpdateText();
        }

        void OnDisable()
        {
            if (_subscribedManager != null)
            {
                _subscribedManager.LocalizationUpdated -= LocalizationManager_OnLocalizationUpdated;
                _subscribedManager = null;
            }
        }

        private void LocalizationManager_OnLocalizationUpdated(object src, EventArgs args)
        {
            UpdateText();
        }

        private void UpdateText()
        {
            if (string.IsNullOrEmpty(_configElementKey))
            {
                return;
            }
            LocalizationManagerScript manager = LocalizationManagerScript.Instance;
            Language language = manager != null ? manager.CurrentLocalization : Language.pl;
            // Looks up the key, a dot and the language name ("title" in pl reads "title.pl"); a
            // null result shows the bare key.
            GetComponent<TextMeshProUGUI>().text = LocalizationManagerScript.GetFieldValue(_configElementKey + "." + language) ?? _configElementKey;
        }

        #endregion
    }
}
