/*
 * Shows a touch confirmation popup with build, rotate and cancel buttons whenever the point, line
 * or grid building tool reports a position, and points those buttons at the tool that raised it.
 * Setup subscribes to the three tools and the tool selector. Each Show method records which tool
 * type owns the popup, resets the button listeners, then adds that tool's actions. The popup is
 * hidden again when the selector switches to a different tool type, or when a tool starts a new
 * placement.
 */
using System;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.CoAdapt.MapEditor.Tools.Building;
using UnityEngine;
using UnityEngine.UI;


namespace Taldatec.CoAdapt.UI
{
    public class BuildTouchControls : MonoBehaviour
    {
        [Header("Dependencies")]
        [SerializeField] private PointBuildingTool _pointBuildingTool;
        [SerializeField] private LineBuildingTool _lineBuildingTool;
        [SerializeField] private GridBuildingTool _gridBuildingTool;
        [SerializeField] private ToolSelector _toolSelector;

        [Header("UI Elements")][SerializeField]
        private RectTransform _confirmationPopup;
        [SerializeField] private Button _buildButton;
        [SerializeField] private Button _rotateButton;
        [SerializeField] private Button _cancelButton;
        
        private Type _currentToolType;

        /// <summary>
        /// Deactivating the object here defers Start, and with it every subscription in Setup,
        /// until something activates this object for the first time.
        /// </summary>
        private void Awake()
        {
            _confirmationPopup.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        private void Start()
        {
            Setup();
        }

        #region basicSetup
        
        private void Setup()
        {
            _confirmationPopup.gameObject.SetActive(false);
            
            // Before any popup has been shown, _currentToolType is null, so any non-null tool
            // change hides the popup.
            _toolSelector.OnToolChanged += ToolSelectorOnToolChanged;
            
            _pointBuildingTool.BuildPositionBroadcast += ShowPointBuildPopup;
            // A fresh point placement or line or grid drag hides the popup left from the previous
            // position.
            _pointBuildingTool.OnToolInit += () => _confirmationPopup.gameObject.SetActive(false);
            
            _lineBuildingTool.EndPositionBroadcast += ShowLineBuildPopup;
            _lineBuildingTool.BuildingStarted += (data) => _confirmationPopup.gameObject.SetActive(false);
            
            _gridBuildingTool.EndPositionBroadcast += ShowGridBuildPopup;
            _gridBuildingTool.BuildingStarted += (data) => _confirmationPopup.gameObject.SetActive(false);

            // Leaves build and cancel with only their popup-hiding listeners until a tool first
            // broadcasts.
            ClearButtonsListeners();
        }

        private void ToolSelectorOnToolChanged(Type tooltype)
        {
            // Reselecting the tool that owns the popup keeps it open; only a different tool type
            // closes it.
            if (tooltype != _currentToolType)
            {
                _confirmationPopup.gameObject.SetActive(false);
            }
        }

        #endregion

        #region PopupDisplay

        private void ShowPointBuildPopup(SpawningData spawningdata, Vector3 position, bool canBuild)
        {
            _confirmationPopup.gameObject.SetActive(true);
            // When placement is invalid the popup still opens, so cancel and rotate stay usable
            // while build is disabled.
            _buildButton.interactable = canBuild;
            _currentToolType = typeof(PointBuildingTool);
            
            // Without this reset, each broadcast would stack another listener, so one build tap
            // could call PlaceObject several times.
            ClearButtonsListeners();
            _cancelButton.onClick.AddListener(_pointBuildingTool.ClearPreview);
            _buildButton.onClick.AddListener(_pointBuildingTool.PlaceObject);
            _rotateButton.onClick.AddListener(_pointBuildingTool.RotatePreview);
            
            _cancelButton.gameObject.SetActive(true);
            _buildButton.gameObject.SetActive(true);
            _rotateButton.gameObject.SetActive(true);
        }
        
        private void ShowLineBuildPopup(Vector3 position, bool canBuild)
        {
            _confirmationPopup.gameObject.SetActive(true);
            _buildButton.interactable = canBuild;
            _currentToolType = typeof(LineBuildingTool);
            
            ClearButtonsListeners();
            _cancelButton.onClick.AddListener(_lineBuildingTool.ClearPreview);
            _buildButton.onClick.AddListener(_lineBuildingTool.PlaceObject);
            
            _cancelButton.gameObject.SetActive(true);
            _buildButton.gameObject.SetActive(true);
            // Line and grid tools offer no rotation, and their rotate button has no listener after
            // the reset.
            _rotateButton.gameObject.SetActive(false);
        }
        
        private void ShowGridBuildPopup(Vector3 position, Vector2Int dimensions, int quantity)
        {
            _confirmationPopup.gameObject.SetActive(true);
            // The grid tool reports how many objects fit rather than a flag, so zero fitting cells
            // disables build.
            _buildButton.interactable = quantity > 0;
            _currentToolType = typeof(GridBuildingTool);
            
            ClearButtonsListeners();
            _cancelButton.onClick.AddListener(_gridBuildingTool.ClearPreview);
            _buildButton.onClick.AddListener(_gridBuildingTool.PlaceObject);
            
            _cancelButton.gameObject.SetActive(true);
            _buildButton.gameObject.SetActive(true);
            _rotateButton.gameObject.SetActive(false);
        }

        #endregion

        private void ClearButtonsListeners()
        {
            // RemoveAllListeners drops only listeners added from code, not ones assigned in the
            // inspector.
            _buildButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.RemoveAllListeners();
            _rotateButton.onClick.RemoveAllListeners();

            // Added back after every reset, so build and cancel always close the popup as well as
            // calling the tool; rotate keeps it open.
            _buildButton.onClick.AddListener(() => _confirmationPopup.gameObject.SetActive(false));
            _cancelButton.onClick.AddListener(() => _confirmationPopup.gameObject.SetActive(false));
        }
    }
}
