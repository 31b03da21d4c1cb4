/*
 * Drives the grid building tool's tooltip from three tool events that must arrive in order.
 * BuildingStarted stores the chosen element and its unit cost. The start and end position
 * broadcasts then read that stored element to format the text. The start handler shows the cost of
 * one tile, the tile area and the cursor position. The end handler shows the total area, the total
 * cost and the drag dimensions for the whole dragged block.
 */
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using TMPro;
using UnityEngine;
using Taldatec.CoAdapt.Data;
using Taldatec.Localization_v2;
using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI
{
    public class BuildGridTooltip : ToolToolTip
    {
        private GridBuildingTool _gridBuildingTool;
        /// <summary>
        /// Cost of one tile, copied from the element when building starts.
        /// </summary>
        private float _costValue;
        /// <summary>
        /// Read by both position handlers, so BuildingStarted with a non-null element must come
        /// before either broadcast.
        /// </summary>
        private SpawningData _currentSpawningData;

        protected override void Start()
        {
            base.Start();
            _gridBuildingTool = (GridBuildingTool)_tool;
            _gridBuildingTool.BuildingStarted += SetTooltipText;
            _gridBuildingTool.StartPositionBroadcast += SetTooltipTextStartPosition;
            _gridBuildingTool.EndPositionBroadcast += SetTooltipTextEndPosition;
        }

        private void SetTooltipText(SpawningData spawningData)
        {
            // A null element clears the text and leaves the previously stored element and cost as
            // they were.
            if (spawningData == null)
            {
                _tooltipText.text = "";
                return;
            }

            _currentSpawningData = spawningData;
            _costValue = spawningData.data.BuildCost;
        }
        private void SetTooltipTextStartPosition(Vector3 startPos)
        {
            string element = GetLocalizationBasic(_currentSpawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationForArea = GetLocalizationForToolTooltip("TileArea");

            // One tile is square with side data.size, so a size of 2 gives a tile area of 4 m^2.
            float area = _currentSpawningData.data.size * _currentSpawningData.data.size;
            // Only the x and z coordinates are shown, with z labelled "y", because the ground
            // plane is x/z.
            string tooltipText = string.Format("{0}\n{1}: {2:N1} zł\n{3}: {4:N0}m^2\nx: {5:N1}y: {6:N1}", element, localizationFoCost, _costValue, localizationForArea, area, startPos.x, startPos.z);

            string error = tooltipText.Length > 0 ? "\n" : "";
            error += "<color=#ff0000>"
                     + GetLocalizationForToolTooltip($"actionBlockedReasons.{_tool.OperationBlockedReasonKey}") +
                     "</color>";

            _tooltipText.text = _tool.OperationBlockedReasonKey == EditorTool.ActionBlockedReasonKey.none
                ? tooltipText
                : tooltipText + error;
        }

        /// <summary>
        /// Unlike the start handler, this one never appends a blocked reason.
        /// </summary>
        private void SetTooltipTextEndPosition(Vector3 position, Vector2Int dimensionsValue, int quantityValue)
        {
            string element = GetLocalizationBasic(_currentSpawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationFoQuantity = GetLocalizationForToolTooltip("Area");
            string localizationFoDimensions = GetLocalizationForToolTooltip("Dimensions");

            // Totals scale with the tile count: with size 2 and quantityValue 10, the area is 10 *
            // 4 = 40 m^2 and the cost is 10 times the per-tile cost.
            float area = _currentSpawningData.data.size * _currentSpawningData.data.size;
            string tooltipText = string.Format("{0}\n{1}: {2:N1} m^2\n{3}: {4:N1} zł", element,
                localizationFoQuantity, quantityValue * area, localizationFoCost, _costValue * quantityValue);

            // The signs of the dimensions are dropped, so a drag reported as (-3, 2) is shown as
            // (3, 2).
            tooltipText += string.Format("\n{0}: ({1},{2})\nx: {3:N1}y: {4:N1}", localizationFoDimensions, Mathf.Abs(dimensionsValue.x),
                Mathf.Abs(dimensionsValue.y), position.x, position.z);
            _tooltipText.text = tooltipText;
        }
    }
}
