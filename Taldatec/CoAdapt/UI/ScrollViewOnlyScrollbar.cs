/*
 * A ScrollRect whose drag handlers are all emptied, so dragging the content never scrolls it; the
 * position changes only through the scrollbar or ScrollRect input not overridden here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class ScrollViewOnlyScrollbar : ScrollRect, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        // Do nothing
        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {}

        // Do nothing
        public override void OnBeginDrag(PointerEventData data)
        {}

        // Do nothing
        public override void OnDrag(PointerEventData eventData) 
        {}

        // Do nothing
        public override void OnEndDrag(PointerEventData eventData) 
        {}
    }
}
