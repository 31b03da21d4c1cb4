/*
 * Runs a single scene-wide tooltip driven by trigger components. Show calls set the text and a
 * reveal time, and each frame the visuals appear once that time has passed. They are positioned at
 * the mouse, with an offset that flips near the screen edges. HideTooltip only clears the flag,
 * and Update deactivates the visuals on the next frame.
 */
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public class UITooltip : MonoBehaviour
    {
        private const float TOOLTIP_BOTTOM_POSITION = -30f;
        private const float TOOLTIP_TOP_POSITION = 30f;
        private const float TOOLTIP_LEFT_POSITION = -5f;
        private const float TOOLTIP_RIGHT_POSITION = 25f;

        /// <summary>
        /// Set by the first instance to wake; triggers reach the tooltip only through this
        /// property.
        /// </summary>
        public static UITooltip Instance { get; private set; }

        [SerializeField] private float _showDelay = 0.5f;

        [SerializeField]
        private TextMeshProUGUI _tooltipText;

        [SerializeField] private RectTransform _visualsRectTransform;
        [SerializeField] private RectTransform _containerRectTransform;
        [SerializeField] private RectTransform _canvas;

        private string _currentConfigKey;
        private float _currentTooltipShowTime;
        private bool _show;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // On a duplicate this destroys only the component, not its game object.
                Destroy(this);
            }
        }

        private void Start()
        {
            _show = false;
        }

        private void Update()
        {
            // Example: Show at 10.0 with the default 0.5 delay keeps the visuals off until a frame
            // after 10.5. Calling Show again restarts the wait and hides the visuals in the
            // meantime.
            if (_show && Time.time > _currentTooltipShowTime)
            {
                _visualsRectTransform.gameObject.SetActive(true);
                transform.position = SetTooltipPosition();
            }
            else
            {
                _visualsRectTransform.gameObject.SetActive(false);
            }
        }

        public void ShowTooltipByConfigKey(string configKey)
        {
            _show = true;
            // Looks up <configKey>.<locale>; a value that is not a string becomes null text.
            _tooltipText.text = LocalizationManagerScript.GetFieldValue(configKey+"."+LocalizationManagerScript.Instance.CurrentLocalization.ToString()) as string;
            _currentTooltipShowTime = Time.time + _showDelay;
        }

        public void ShowTooltipByText(string text)
        {
            _show = true;
            _tooltipText.text = text;
            _currentTooltipShowTime = Time.time + _showDelay;
        }

        public void HideTooltip()
        {
            _show = false;
        }

        private Vector2 SetTooltipPosition()
        {
            // Flips the offset by the box height when the box plus the 30-unit gap, scaled by the
            // canvas, would fall below the screen bottom.
            var yPosition = ExceedsScreenHeight() ? TOOLTIP_BOTTOM_POSITION + _containerRectTransform.rect.height : TOOLTIP_BOTTOM_POSITION;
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
    }
}
