/*
 * Links the tool bar's buttons, label and icon to the tool selector and the building menu. Clicks
 * on the selection and removal buttons, and choices from the building menu, are passed to the
 * ToolSelector to switch the active tool. Whenever the active tool changes, ToolSelector reports
 * its type back. _toolSelector_OnToolChanged then sets the localized tool name, the icon and the
 * highlighted button. SelectTool keeps a single button coloured as selected by recolouring the
 * previous one before marking the new one. A separate button flips the camera between top-down and
 * perspective views.
 */
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Taldatec.CoAdapt.Camera;
using DI = Taldatec.CoAdapt.MapEditor.Tools.DeleteOnCollide;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using System;
using Taldatec.CoAdapt.MapEditor.Interfaces;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.UI.Tutorial;
using SelectionTool = Taldatec.CoAdapt.MapEditor.Tools.SelectionTool;

namespace Taldatec.CoAdapt.UI
{
    public class ToolSelectorUI : MonoBehaviour
    {
        /// <summary>
        /// Prefix for the localization keys of the tool name label, for example "UI.tools.Select".
        /// </summary>
        private const string TOOLS_TRANSLATION_PREFIX = "UI.tools.";
     
        [Header("Dependencies")] [SerializeField]
        private BuildingGroupSelector _buildingGroupSelector;

        [SerializeField] private ToolSelector _toolSelector;
        [SerializeField] private CameraController _cameraController;

        [Header("UI Elements")] [SerializeField]
        private TranslationTextElementScript _toolName;

        [SerializeField] private Button _selectionToolButton;
        [SerializeField] private Button _removingToolButton;
        [SerializeField] private Button _cameraViewButton;

        [Header("Visuals")] [SerializeField] private UnityEngine.UI.Image _selectIconImage;
        [SerializeField] private Sprite _buildingIcon;
        [SerializeField] private Sprite _selectIcon;
        [SerializeField] private Sprite _cutIcon;
        [SerializeField] private Color _selectedToolColor;
        [SerializeField] private Color _notSelectedColor;

        /// <summary>
        /// The button drawn in the selected colour; it starts as the selection button and is
        /// changed only through SelectTool.
        /// </summary>
        private Button _currentlySelectedTool;

        /// <summary>
        /// Starts false, so the first press of the camera button calls CameraTopDownRotation.
        /// </summary>
        private bool _isCameraInTopDownMode = false;

        private void Start()
        {
            _buildingGroupSelector.OnSelectTool += SelectTool;
            _buildingGroupSelector.OnElementSelected += SetCurrentElement;
            // A menu tab change both highlights the selection button and switches the active tool
            // to selection.
            _buildingGroupSelector.OnMenuTabChanged += (subcategory) => SelectSelectionTool();
            _buildingGroupSelector.OnMenuTabChanged += (subcategory) => EnableSelectionTool();

            // The highlight changes before the tool switch, because the listeners run in the order
            // they were added.
            _selectionToolButton.onClick.AddListener(() => SelectTool(_selectionToolButton));
            _selectionToolButton.onClick.AddListener(EnableSelectionTool);

            _removingToolButton.onClick.AddListener(() => SelectTool(_removingToolButton));
            _removingToolButton.onClick.AddListener(EnableRemovingTool);

            _currentlySelectedTool = _selectionToolButton;
            // Only the initial button gets the selected colour here; the other buttons keep
            // whatever colour they had.
            _currentlySelectedTool.image.color = _selectedToolColor;

            _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Select");
            _toolSelector.OnToolChanged += _toolSelector_OnToolChanged;
            _cameraViewButton.onClick.AddListener(SwitchCameraView);
        }

        private void _toolSelector_OnToolChanged(Type toolType)
        {
            // The tutorial's selection tool is treated the same as the normal one: element
            // availability is refreshed and the select label and icon are shown.
            if (toolType == typeof(SelectionTool) || toolType == typeof(Taldatec.CoAdapt.UI.Tutorial.TutorialSelectionTool))
            {
                _buildingGroupSelector.UpdateElementsAvailability();
                _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Select");
                _selectIconImage.sprite = _selectIcon;
                SelectTool(_selectionToolButton);
            }
            else
            {
                // The demolish tool highlights the removal button.
                if (toolType == typeof(DemolishTool))
                {
                    _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Remove");
                    SelectTool(_removingToolButton);
                }
                else if(toolType == typeof(MergingTool))
                {
                    _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Merge");
                }
                else if(toolType == typeof(CutingTool))
                {
                    _selectIconImage.sprite = _cutIcon;
                    _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Cut");
                    SelectTool(_selectionToolButton);
                }
                else
                {
                    _toolName.ConfigElementKey = (TOOLS_TRANSLATION_PREFIX + "Build");
                    _selectIconImage.sprite = _buildingIcon;
                    SelectTool(_selectionToolButton);
                }
            }
        }

        private void SelectTool(Button tool)
        {
            // Clicking the already highlighted button changes nothing, so its colour is never
            // reset to not-selected.
            if (_currentlySelectedTool == tool)
                return;

            _currentlySelectedTool.image.color = _notSelectedColor;
            _currentlySelectedTool = tool;
            _currentlySelectedTool.image.color = _selectedToolColor;
        }

        private void SelectSelectionTool()
        {
            SelectTool(_selectionToolButton);
        }

        private void SetCurrentElement(object elementToPlace)
        {
            // The check compares exact runtime types, so only a plain SpawningData starts
            // placement. Anything else is cast to ElementData for an upgrade; that cast throws
            // InvalidCastException if it fails, and a null argument throws on GetType.
            if (elementToPlace.GetType() == typeof(SpawningData))
            {
                _toolSelector.SelectedElementToPlace((SpawningData)elementToPlace);
            }
            else
            {
                _toolSelector.EnableUpgradeTool((ElementData)elementToPlace);
            }
        }

        private void SwitchCameraView()
        {
            // Each press alternates the two rotations and then flips the flag. The flag only
            // tracks presses of this button, not camera changes made elsewhere.
            if (_isCameraInTopDownMode)
            {
                _cameraController.CameraPerspectiveRotation();
            }
            else
            {
                _cameraController.CameraTopDownRotation();
            }

            _isCameraInTopDownMode = !_isCameraInTopDownMode;
        }

        private void EnableSelectionTool()
        {
            _toolSelector.EnableSelectionTool();
        }

        private void EnableRemovingTool()
        {
            _toolSelector.EnableDemolishTool();
        }
    }
}
