/*
 * Shows the name, area and total price of an area fill in the fill tool's tooltip, rebuilt each
 * time the tool raises BuildStarted. Price is the element's unit build cost times the area's size,
 * and a red reason line is added while the tool reports a blocked operation.
 */
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using TMPro;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.Data.MapElements;

namespace Taldatec.CoAdapt.UI
{
    public class BuildFillTooltip : ToolToolTip
    {
        private FillAreaTool _fillAreaTool;

        protected override void Start()
        {
            base.Start();
            // The cast assumes the tool assigned to this tooltip is a FillAreaTool; with any other
            // tool it throws InvalidCastException.
            _fillAreaTool = (FillAreaTool)_tool;
            _fillAreaTool.BuildStarted += SetTooltipText;
        }

        private void SetTooltipText(SpawningData spawningData, AreaElement areaElement)
        {
            // A null element or area clears the tooltip instead of showing stale text.
            if (spawningData == null || areaElement == null)
            {
                _tooltipText.text = "";
                return;
            }

            string element = GetLocalizationBasic(spawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationFoDimensions = GetLocalizationForToolTooltip("Length");

            // Cost grows linearly with area: a BuildCost of 12 over a Size of 50 gives 600, shown
            // as "600.0".
            float cost = spawningData.data.BuildCost * areaElement.Size ;
            string tooltipText = string.Format("{0}\n{1}: {2:N1} m^2\n{3}: {4:N1} zł", element,
                localizationFoDimensions, areaElement.Size, localizationFoCost, cost);

            string error = tooltipText.Length > 0 ? "\n" : "";
            error += "<color=#ff0000>"
                     + GetLocalizationForToolTooltip($"actionBlockedReasons.{_tool.OperationBlockedReasonKey}") +
                     "</color>";

            // The blocked reason is read from the tool when the event arrives, so it matches the
            // state at that moment.
            _tooltipText.text = _tool.OperationBlockedReasonKey == EditorTool.ActionBlockedReasonKey.none
                ? tooltipText
                : tooltipText + error;
        }
    }
}
