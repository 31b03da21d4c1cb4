/*
 * Holds one instance of each editor tool and keeps exactly one of them active. It starts with the
 * selection tool, and every switch goes through SwitchToolTo, which disables the old tool, enables
 * the new one and raises OnToolChanged with the new tool's type. The building, upgrade, merging,
 * fill and cutting tools return to the selection tool when they report that their usage is
 * finished. The selection and demolish tools are not subscribed, so they stay active until another
 * switch.
 */
using UnityEngine;
using System;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Data;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
    public class ToolSelector : MonoBehaviour
	{
		public event ToolChangedEvent OnToolChanged;
		public delegate void ToolChangedEvent(Type toolType);

		[Header("Basic Tools")]
		[SerializeField]
		private SelectionTool _selectionTool;
		[SerializeField]
		private DemolishTool _demolishTool;
		[SerializeField]
		private CutingTool _cutingTool;
		[SerializeField]
		private FillAreaTool _fillAreaTool;
		[SerializeField]
		private MergingTool _mergingTool;

		[Header("Building Tools")]
		[SerializeField]
		private PointBuildingTool _pointBuildingTool;
		[SerializeField]
		private GridBuildingTool _gridBuildingTool;
		[SerializeField]
		private LineBuildingTool _lineBuildingTool;
		[SerializeField]
		private BuildingUpgradeTool _buildingUpgradeTool;

		/// <summary>
		/// Null until Start runs, and SwitchToolTo dereferences it, so no switch may happen before
		/// Start.
		/// </summary>
		private EditorTool _currentTool;
		private Type CurrentToolType => _currentTool.GetType();

		private void Start()
		{
			_pointBuildingTool.OnToolUsageFinished += BuildingFinished;
			_gridBuildingTool.OnToolUsageFinished += BuildingFinished;
			_lineBuildingTool.OnToolUsageFinished += BuildingFinished;
			_buildingUpgradeTool.OnToolUsageFinished += BuildingFinished;
			_mergingTool.OnToolUsageFinished += BuildingFinished;
			_fillAreaTool.OnToolUsageFinished += BuildingFinished;
			_cutingTool.OnToolUsageFinished += BuildingFinished;

			_currentTool = _selectionTool;
			_selectionTool.EnableEditorTool();
		}

		/// <summary>
		/// The merging tool is made active first. When it raises usage-finished at the end, control
		/// goes straight back to the selection tool.
		/// </summary>
		public void MergeAllAreas()
		{
			SwitchToolTo(_mergingTool);
			_mergingTool.MergeAllAreas();
		}

		public void EnableSelectionTool()
		{
			SwitchToolTo(_selectionTool);
		}

		public void EnableDemolishTool()
		{
			SwitchToolTo(_demolishTool);
		}

		/// <summary>
		/// Chooses a tool by the exact runtime type of the prefab's MapElement, so a subclass of
		/// these types matches no branch and leaves the tool unchanged. Each tool is switched to
		/// before it is cleared and initialized. The fill tool is the only one with no Clear call.
		/// </summary>
		public void SelectedElementToPlace(SpawningData spawningData)
		{
			Type elementType = spawningData.TargetPrefab.GetComponent<MapElement>().GetType();

			if (elementType == typeof(PointElement))
			{
				SwitchToolTo(_pointBuildingTool);
				_pointBuildingTool.Clear();
				_pointBuildingTool.InitializeWithElement(spawningData);
			}
			else if (elementType == typeof(GridElement))
			{
				SwitchToolTo(_gridBuildingTool);
				_gridBuildingTool.Clear();
				_gridBuildingTool.InitializeWithElement(spawningData);
			}
			else if (elementType == typeof(LineElement))
			{
				SwitchToolTo(_lineBuildingTool);
				_lineBuildingTool.Clear();
				_lineBuildingTool.InitializeWithElement(spawningData);
			}
			else if(elementType == typeof(AreaElement))
			{
				SwitchToolTo(_fillAreaTool);
				_fillAreaTool.InitializeWithData(spawningData);
			}
		}

		public void SelectCutingTool(AreaElement areaElement)
		{
			SwitchToolTo(_cutingTool);
			_cutingTool.SetElementToCut(areaElement);
		}

		public void EnableUpgradeTool(ElementData upgradeData)
		{
			SwitchToolTo(_buildingUpgradeTool);
			_buildingUpgradeTool.InitialieWithElement(upgradeData);
		}

		/// <summary>
		/// Switching to the tool that is already active does nothing and raises no event.
		/// </summary>
		private void SwitchToolTo(EditorTool tool)
		{
			if (_currentTool == tool) { return; }

			_currentTool.DisableEditorTool();
			_currentTool = tool;
			_currentTool.EnableEditorTool();

			OnToolChanged?.Invoke(CurrentToolType);
		}

		private void BuildingFinished()
		{
			EnableSelectionTool();
		}
	}
}
