/*
 * Rebuilds the point building tool's tooltip on every BuildPositionBroadcast, showing the element
 * name, its flat build cost and the cursor's ground position. While the tool reports a blocked
 * operation, a red localized reason is appended.
 */
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using TMPro;
using UnityEngine;
using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI
{
    public class BuildPointTooltip : ToolToolTip
    {
        private PointBuildingTool _pointBuildingTool;

        protected override void Start()
        {
            base.Start();
            _pointBuildingTool = (PointBuildingTool)_tool;
            _pointBuildingTool.BuildPositionBroadcast += SetTooltipText;
        }

        private void SetTooltipText(SpawningData spawningData, Vector3 pos, bool canBuild)
        {
            // A null element clears the tooltip, so nothing is shown when no element is chosen.
            if (spawningData == null)
            {
                _tooltipText.text = "";
                return;
            }

            string element = GetLocalizationBasic(spawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            // A single placement costs exactly BuildCost, shown without decimals; the coordinates
            // use two decimal places.
            string cost = spawningData.data.BuildCost.ToString("N0");
            string tooltipText = $"{element}\n{localizationFoCost}: {cost} zł\nx:{pos.x:F2}, y:{pos.z:F2}";

            string error = tooltipText.Length > 0 ? "\n" : "";
            error += "<color=#ff0000>"
                     + GetLocalizationForToolTooltip($"actionBlockedReasons.{_tool.OperationBlockedReasonKey}") +
                     "</color>";

            _tooltipText.text = _tool.OperationBlockedReasonKey == EditorTool.ActionBlockedReasonKey.none
                ? tooltipText
                : tooltipText + error;
        }
    }
}
