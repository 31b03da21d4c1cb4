/*
 * Shows a parameter slider's localized name on one line and its current value with the localized
 * unit on the next, reading the slider each time the pointer enters.
 */
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    [RequireComponent(typeof(ParameterSlider))]
    public class UITooltipTriggerParameterSlider : UITooltipTrigger
    {
        private const string CONFIG_KEY_PREFIX = "game.parameters.";
        private const string CONFIG_KEY_SUFFIX_NAME = ".Name"; 
        private const string CONFIG_KEY_SUFFIX_UNIT = ".Unit";
        
        /// <summary>
        /// RequireComponent keeps a ParameterSlider on this object, but this field is still
        /// assigned in the inspector.
        /// </summary>
        [SerializeField] private ParameterSlider _parameterSlider;

        protected override void ShowTooltip()
        {
            UITooltip.Instance.ShowTooltipByText(MakeParameterTooltip());
        }

        private string MakeParameterTooltip()
        {
            string tooltip = "";
            
            // Keys are game.parameters.<ConfigKey>.Name and .Unit, each followed by the current
            // locale.
            var parameterNameData = CONFIG_KEY_PREFIX + _parameterSlider.ConfigKey + CONFIG_KEY_SUFFIX_NAME;
            var parameterUnitData = CONFIG_KEY_PREFIX + _parameterSlider.ConfigKey + CONFIG_KEY_SUFFIX_UNIT;
            
            tooltip += LocalizationManagerScript.GetFieldValue(parameterNameData+"."+LocalizationManagerScript.Instance.CurrentLocalization.ToString()) as string;
            tooltip += "\n";
            
            // Example: 1234.567 prints as 1,234.57 and 3 prints as 3; the separators follow the
            // current culture.
            tooltip += _parameterSlider.Value.ToString("#,##0.##");
            tooltip += " ";
            tooltip += LocalizationManagerScript.GetFieldValue(parameterUnitData+"."+LocalizationManagerScript.Instance.CurrentLocalization.ToString()) as string;
            tooltip += "\n";

            return tooltip;
        }
    }
}
