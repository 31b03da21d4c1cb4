/*
 * Describes one upgrade of a building element on pointer enter. SetMapElement stores the building
 * and the upgrade kind, ParametersForCurrentUpgrade picks that kind's energy, cost and removal
 * cost, and ParametersChange turns the non-zero ones into localized lines. Without a building set,
 * only a warning is logged.
 */
using System;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.Localization_v2;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public class UITooltipTriggerUpgrade : UITooltipTrigger
    {
        public enum UpgradeType
        {
            Wall,
            Roof,
            PV
        }
        
        /// <summary>
        /// Both fields are set together by SetMapElement and stay until the next call.
        /// </summary>
        private BuildingElement _buildingElement;
        private UpgradeType _upgradeType;

        protected override void ShowTooltip()
        {
            if (_buildingElement == null)
            {
                Debug.LogWarning("Map element for tooltip not set");
                return;
            }

            UITooltip.Instance.ShowTooltipByText(ParametersChange());
        }

        public void SetMapElement(BuildingElement buildingElement, UpgradeType type)
        {
            _buildingElement = buildingElement;
            _upgradeType = type;
        }
        
        private string ParametersChange() {
            var result = "";

            // Every enum case assigns all three out values; an undefined value throws before any
            // text is built.
            ParametersForCurrentUpgrade(out var effEnergy, out var effCost, out var removeCost);

            // Zero values are omitted, so an upgrade with all three at zero yields an empty
            // tooltip.
            if (effEnergy != 0)
            {
                result += LocalizationManagerScript.GetFieldValue("game.parameters.energy.Name." + LocalizationManagerScript.Instance.CurrentLocalization) as string;
                // F1 keeps one decimal, so 12.345 prints as 12.3.
                result += $": {effEnergy:F1} kWH\n";
            }

            if (effCost != 0)
            {
                result += LocalizationManagerScript.GetFieldValue("game.parameters.cost.Name." + LocalizationManagerScript.Instance.CurrentLocalization) as string;
                result += $": {effCost:F1} zł\n";
            }

            if (removeCost != 0)
            {
                result += LocalizationManagerScript.GetFieldValue("game.parameters.removalCost.Name." + LocalizationManagerScript.Instance.CurrentLocalization) as string;
                result += $": {removeCost:F1} zł\n";
            }

            return result;
        }

        private void ParametersForCurrentUpgrade(out float energy, out float cost, out float removeCost)
        {
            // Maps the upgrade kind to the matching wall, roof or PV properties of the building.
            switch (_upgradeType)
            {
                case UpgradeType.Wall:
                    energy = _buildingElement.WallEnergy;
                    cost = _buildingElement.WallCost;
                    removeCost = _buildingElement.WallRemovalCost;
                    break;
                
                case UpgradeType.Roof:
                    energy = _buildingElement.RoofEnergy;
                    cost = _buildingElement.RoofCost;
                    removeCost = _buildingElement.RoofRemovalCost;
                    break;
                
                case UpgradeType.PV:
                    energy = _buildingElement.PvEnergy;
                    cost = _buildingElement.PvCost;
                    removeCost = _buildingElement.PvRemovalCost;
                    break;
                
                default:
                    // Reached only for enum values outside Wall, Roof and PV, such as an integer
                    // cast to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
