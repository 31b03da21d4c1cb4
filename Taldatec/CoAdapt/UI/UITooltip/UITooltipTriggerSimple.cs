/*
 * Shows the shared tooltip from a localization key set in the inspector or by SetConfigKey; the
 * key is read on each pointer enter.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public class UITooltipTriggerSimple : UITooltipTrigger
    {
        [SerializeField] private string _tooltipConfigKey;

        protected override void ShowTooltip()
        {
            UITooltip.Instance.ShowTooltipByConfigKey(_tooltipConfigKey);
        }

        public void SetConfigKey(string key)
        {
            _tooltipConfigKey = key;
        }
    }
}
