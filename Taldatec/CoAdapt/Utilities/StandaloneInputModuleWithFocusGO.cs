/*
 * Extends Unity's standalone input module so other code can read which GameObject currently has
 * pointer focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Taldatec.CoAdapt.Utilities
{
    public class StandaloneInputModuleWithFocusGO : StandaloneInputModule
    {
        public GameObject CurrentFocusedGameObject => GetCurrentFocusedGameObject();

        /// <summary>
        /// With no active touches it falls back to the module's focused object; otherwise it
        /// raycasts only the first touch and ignores its press and release flags.
        /// </summary>
        private GameObject GetTouchFocusedGO()
        {
            if (input.touchCount == 0)
            {
                return GetCurrentFocusedGameObject();
            }

            Touch theTouch = input.GetTouch(0);
            bool pressed, released;

            return GetTouchPointerEventData(theTouch, out pressed, out released).pointerCurrentRaycast.gameObject;
        }
    }
}
