/*
 * Raises OnMousePressed with itself as sender whenever Unity reports a mouse press on this
 * object's collider.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor
{
    public class MousePressListener : MonoBehaviour
    {
        public delegate void MousePressedEvent(MousePressListener sender);
        public event MousePressedEvent OnMousePressed;

        private void OnMouseDown()
        {
            OnMousePressed?.Invoke(this);
        }
    }
}
