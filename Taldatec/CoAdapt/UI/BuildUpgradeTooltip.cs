/*
 * Shows the upgrade tool's tooltip, pricing an upgrade of a building element each time the tool
 * raises BuildStarted. AreaForType picks the area of the building that the upgrade covers. That
 * area times the upgrade's BuildCost gives the shown cost. A red blocked reason is appended while
 * the tool reports one.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using System;
using TMPro;
using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI
{
    public class BuildUpgradeTooltip : ToolToolTip
    {
        private BuildingUpgradeTool _buildingUpgradeTool;

        protected override void Start()
        {
            base.Start();
            _buildingUpgradeTool = (BuildingUpgradeTool)_tool;
            _buildingUpgradeTool.BuildStarted += SetTooltipText;
        }

        private void SetTooltipText(ElementData elementData, BuildingElement buildingElement,
            BuildingUpgradeTool.UpgradeType type)
        {
            // The tooltip is cleared if either the upgrade data or the target building is missing.
            if (elementData == null || buildingElement == null)
            {
                _tooltipText.text = "";
                return;
            }

            string element = GetLocalizationBasic(elementData.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationFoArea = GetLocalizationForToolTooltip("Area");

            float area = AreaForType(buildingElement, type, elementData.elementID);
            // Cost is priced per square metre: 20 m^2 at a BuildCost of 15 gives 300.
            float cost = area * elementData.BuildCost;
            string tooltipText = string.Format("{0}\n{1}: {2:N1} m^2\n{3}: {4:N1} zł", element,
                localizationFoArea, area, localizationFoCost, cost);

            string error = tooltipText.Length > 0 ? "\n" : "";
            error += "<color=#ff0000>"
                     + GetLocalizationForToolTooltip($"actionBlockedReasons.{_tool.OperationBlockedReasonKey}") +
                     "</color>";

            _tooltipText.text = _tool.OperationBlockedReasonKey == EditorTool.ActionBlockedReasonKey.none
                ? tooltipText
                : tooltipText + error;
        }

        /// <summary>
        /// Maps the upgrade type to the building surface it covers. Roof and Ground both use
        /// RoofArea. Wall uses the full wall area for ID.Wood and the clamped wall area for every
        /// other ID. Any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        float AreaForType(BuildingElement buildingElement, BuildingUpgradeTool.UpgradeType type, ID id)
        {
            switch (type)
            {
                case BuildingUpgradeTool.UpgradeType.Roof:
                    return buildingElement.RoofArea;
                case BuildingUpgradeTool.UpgradeType.Wall:
                    // Exception ID for wood wall
                    return id == ID.Wood ? buildingElement.FullWallArea : buildingElement.ClampedWallArea;
                case BuildingUpgradeTool.UpgradeType.Ground:
                    return buildingElement.RoofArea;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
