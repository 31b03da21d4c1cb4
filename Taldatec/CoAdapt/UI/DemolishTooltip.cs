/*
 * Fills the shared tool tooltip with details of the map element under the demolish tool: its
 * localized name, size and removal cost, plus a red reason line when removal is blocked. A hover
 * event rebuilds the description and then the text. A can-remove change reuses the stored
 * description, so no text appears until the first hover has set one.
 */
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class DemolishTooltip : ToolToolTip
    {
        [Header("Icons")]
        [SerializeField]
        private Image _icon;
        [SerializeField] private Sprite _cantDemolishIcon;
        
        private DemolishTool _demolishTool;
        private Sprite _canDemolishIcon;
        private string _descriptionCore;

        protected override void Start()
        {
            base.Start();
            // The cast throws if the inspector-assigned tool is not a DemolishTool.
            _demolishTool = (DemolishTool)_tool;
            _demolishTool.OnElementHovered += DemolishToolOnElementHovered;
            _demolishTool.OnCanRemoveChanged += DemolishToolOnCanRemoveChanged;
            // The sprite the image holds in the scene serves as the can-demolish icon, so it is
            // captured before any swap replaces it.
            _canDemolishIcon = _icon.sprite;
        }

        private void SetCanRemoveIcon(bool canRemove)
        {
            _icon.sprite = canRemove ? _canDemolishIcon : _cantDemolishIcon;
        }

        private void SetTooltipText()
        {
            if(_descriptionCore == null)
                return;
            
            // The newline only separates the reason from a non-empty description; with no
            // description the reason stands alone.
            var reasonString = _descriptionCore.Length > 0 ? "\n" : "";
            reasonString +=
                $"<color=#ff0000>{GetLocalizationForToolTooltip($"actionBlockedReasons.{_tool.OperationBlockedReasonKey}")}</color>";
            _tooltipText.text = _demolishTool.CanRemoveCurrent ? _descriptionCore : _descriptionCore + reasonString;
        }

        private void SetDescriptionCore(MapElement mapElement)
        {
            if (mapElement == null)
            {
                _descriptionCore = "";
                return;
            }
            
            var name = GetLocalizationBasic(mapElement.Data.TranslationKey+".Name");
            var size = MakeSizeValueWithUnit(mapElement);
            var removeCost = GetLocalizationForToolTooltip("RemoveCost");
            var removeCostValue = mapElement.RemovalCost().ToString("N0");
            
            // Elements that cannot be removed get an empty description, which leaves only the
            // reason line when removal is blocked.
            _descriptionCore = mapElement.CanBeRemoved ? $"{name}\n{size}{removeCost}: {removeCostValue} zł" : "";
        }

        private string MakeSizeValueWithUnit(MapElement mapElement)
        {
            var size = "";
            
            // These are exact type checks, so a subclass of these element types matches none of
            // them and yields an empty size line.
            if (mapElement.GetType() == typeof(AreaElement))
            {
                size += GetLocalizationForToolTooltip("Area");
                size += $": {mapElement.Size:N0} m^2\n";
            }

            if (mapElement.GetType() == typeof(LineElement))
            {
                size += GetLocalizationForToolTooltip("Length");
                size += $": {mapElement.Size:N0} m\n";
            }
            
            if (mapElement.GetType() == typeof(GridElement))
            {
                // Example: Data.size 2 and Size 10 give 2*2*10 = 40, printed with N0 as 40.
                var area = (mapElement.Data.size * mapElement.Data.size * mapElement.Size).ToString("N0");
                size += GetLocalizationForToolTooltip("Area");
                size += $": {area} m2\n";
            }

            return size;
        }
        
        private void DemolishToolOnElementHovered(MapElement elementHovered)
        {
            SetDescriptionCore(elementHovered);
            SetTooltipText();
            SetCanRemoveIcon(_demolishTool.CanRemoveCurrent);
        }

        private void DemolishToolOnCanRemoveChanged(bool canRemove)
        {
            SetTooltipText();
            SetCanRemoveIcon(canRemove);
        }
    }
}
