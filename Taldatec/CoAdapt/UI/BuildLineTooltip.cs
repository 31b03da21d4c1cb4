/*
 * Shows the line building tool's tooltip through three tool events. BuildingStarted stores the
 * element and its cost per metre. The start broadcast shows that rate and records where the line
 * begins. The end broadcast measures the line from that recorded start and shows its length and
 * total cost. A blocked-operation reason is added in red to the end text only.
 */
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using UnityEngine;
using Taldatec.CoAdapt.MapEditor.Tools;

namespace Taldatec.CoAdapt.UI
{
    public class BuildLineTooltip : ToolToolTip
    {
        private LineBuildingTool _lineBuildingTool;
        /// <summary>
        /// Build cost per metre of line, taken from the element when building starts.
        /// </summary>
        private float _costValue;
        private SpawningData _currentSpawningData;

        /// <summary>
        /// Written by the start handler and read by the end handler; until a start position has
        /// arrived it holds the zero vector.
        /// </summary>
        private Vector3 _lastStartPosition;

        protected override void Start()
        {
            base.Start();
            _lineBuildingTool = (LineBuildingTool)_tool;
            _lineBuildingTool.BuildingStarted += SetTooltipText;
            _lineBuildingTool.StartPositionBroadcast += SetTooltipTextStartPosition;
            _lineBuildingTool.EndPositionBroadcast += SetTooltipTextEndPosition;
        }

        private void SetTooltipText(SpawningData spawningData)
        {
            // A null element clears the text without resetting the stored element, cost or start
            // position.
            if (spawningData == null)
            {
                _tooltipText.text = "";
                return;
            }

            _currentSpawningData = spawningData;
            _costValue = spawningData.data.BuildCost;
        }

        private void SetTooltipTextStartPosition(Vector3 startPos, bool canBuild)
        {
            string tooltipText = "";
            string element = GetLocalizationBasic(_currentSpawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationFoLenght = GetLocalizationForToolTooltip("Length");
            _lastStartPosition = startPos;
            // At the start point nothing has length yet, so the tooltip shows the per-metre rate
            // and not a total.
            tooltipText = string.Format("{0}\n{1}: {2:N1} zł/m\nx: {3:N1}y: {4:N1}", element, localizationFoCost, _costValue, startPos.x, startPos.z);

            _tooltipText.text = tooltipText;
        }

        private void SetTooltipTextEndPosition(Vector3 endPos, bool canBuild)
        {
            string element = GetLocalizationBasic(_currentSpawningData.data.TranslationKey + ".Name");
            string localizationFoCost = GetLocalizationForToolTooltip("BuildCost");
            string localizationFoLenght = GetLocalizationForToolTooltip("Length");

            // The straight 3D distance also counts height differences: from (0,0,0) to (3,0,4) it
            // is 5.
            float dist = Vector3.Distance(_lastStartPosition, endPos);

            string tooltipText = string.Format("{0}\n{1}: {2:N1} m\n{3}: {4:N1} zł\nx: {5:N1}y: {6:N1}", element,
                localizationFoLenght, dist, localizationFoCost, _costValue * dist, endPos.x, endPos.z);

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
