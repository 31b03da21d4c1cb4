/*
 * Shows the shared tooltip on pointer enter through a subclass hook, and hides it on pointer exit
 * or when the component is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.UI.UITooltip
{
    public abstract class UITooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected abstract void ShowTooltip();

        public void OnPointerEnter(PointerEventData eventData)
        {
            ShowTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UITooltip.Instance.HideTooltip();
        }

        private void OnDisable()
        {
            UITooltip.Instance.HideTooltip();
        }
    }
}
