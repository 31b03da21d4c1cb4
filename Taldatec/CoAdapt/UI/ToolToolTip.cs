/*
 * Serves as the base for tooltips that follow the cursor while a given editor tool is active.
 * Tool-change events set a show flag. Each frame the visuals are shown at the mouse unless the
 * pointer is over UI, and their offset flips when the box would leave the screen. Subclasses read
 * localized strings through the two helpers.
 */
using Taldatec.CoAdapt.MapEditor.Tools;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public abstract class ToolToolTip : MonoBehaviour
    {
        private const float TOOLTIP_BOTTOM_POSITION = -30f;
        private const float TOOLTIP_TOP_POSITION = 30f;
        private const float TOOLTIP_LEFT_POSITION = -5f;
        private const float TOOLTIP_RIGHT_POSITION = 25f;
        
        [Header("Dependencies")]
        [SerializeField]
        protected EditorTool _tool;
        [SerializeField]
        private ToolSelector _toolSelector;
        
        [Header("Flexible tooltip elements")]
        [SerializeField] 
        protected TextMeshProUGUI _tooltipText;

        [SerializeField] private RectTransform _visualsRectTransform;
        [SerializeField] private RectTransform _containerRectTransform;
        [SerializeField] private RectTransform _canvas;

        private bool _show;

        protected virtual void Start()
        {
            _show = false;
            
            _toolSelector.OnToolChanged += type =>
            {
                // True only when the newly selected tool's runtime type equals the assigned tool's
                // type.
                _show = (type == _tool.GetType());
            };

            _tooltipText.text = "";
        }

        private void Update()
        {
            if (_show && !_tool.IsMouseOverUI)
            {
                _visualsRectTransform.gameObject.SetActive(true);
                // The root follows the mouse while the child visuals carry the offset chosen in
                // SetTooltipPosition.
                transform.position = SetTooltipPosition();
            }
            else
            {
                _visualsRectTransform.gameObject.SetActive(false);
            }
        }
        
        private Vector2 SetTooltipPosition()
        {
            // Example: mouse y 100, height 120 and scale 1 give 100-150 < 0, so y becomes -30+120
            // = 90 instead of -30.
            var yPosition = ExceedsScreenHeight() ? TOOLTIP_BOTTOM_POSITION + _containerRectTransform.rect.height : TOOLTIP_BOTTOM_POSITION;
            // Example: mouse x 1800, width 200, scale 1 and screen 1920 give 1800+225 > 1920, so x
            // becomes -5-200 = -205, left of the cursor.
            var xPosition = ExceedsScreenWidth() ? TOOLTIP_LEFT_POSITION - _containerRectTransform.rect.width : TOOLTIP_RIGHT_POSITION;
            _visualsRectTransform.anchoredPosition = new Vector2(xPosition, yPosition);

            return Input.mousePosition;
        }

        private bool ExceedsScreenHeight()
        {
            return (Input.mousePosition.y - (_containerRectTransform.rect.height - TOOLTIP_BOTTOM_POSITION) *
                _canvas.localScale.y) < 0;
        }

        private bool ExceedsScreenWidth()
        {
            return (Input.mousePosition.x + (_containerRectTransform.rect.width + TOOLTIP_RIGHT_POSITION) *
                _canvas.localScale.x) > Screen.width;
        }
        
        protected string GetLocalizationForToolTooltip(string key)
        {
            // Keys take the form UI.toolTooltip.<key>.<locale>; the as cast yields null when the
            // value is not a string.
            return LocalizationManagerScript.GetFieldValue($"UI.toolTooltip.{key}.{LocalizationManagerScript.Instance.CurrentLocalization}") as string;
        }
        
        protected string GetLocalizationBasic(string key) {
            return LocalizationManagerScript.GetFieldValue($"{key}.{LocalizationManagerScript.Instance.CurrentLocalization}") as string;
        }
    }
}
