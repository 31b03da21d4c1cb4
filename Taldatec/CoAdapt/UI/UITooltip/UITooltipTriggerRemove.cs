/*
 * Shows the removal cost of a map element set through SetMapElement when the pointer enters, or
 * logs a warning if no element was set.
 */
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.Localization_v2;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public class UITooltipTriggerRemove : UITooltipTrigger
    {
        /// <summary>
        /// Null until SetMapElement runs.
        /// </summary>
        private MapElement _mapElement;

        protected override void ShowTooltip()
        {
            if (_mapElement == null)
            {
                Debug.LogWarning("Map element for tooltip not set");
                return;
            }

            UITooltip.Instance.ShowTooltipByText(ParametersChange());
        }

        public void SetMapElement(MapElement mapElement)
        {
            _mapElement = mapElement;
        }
        
        private string ParametersChange() {
            var result = "";

            float removeCost = _mapElement.RemovalCost();
            // A zero cost adds nothing and leaves the tooltip text empty; otherwise F1 prints, for
            // example, 1234.56 as 1234.6.
            if (removeCost != 0)
            {
                result += LocalizationManagerScript.GetFieldValue("game.parameters.removalCost.Name." + LocalizationManagerScript.Instance.CurrentLocalization) as string;
                result += $": {removeCost:F1} zł\n";
            }
            
            return result;
        }
    }
}
