/*
 * Keeps this RectTransform at its pin's world position each frame while the pin is active in the
 * hierarchy.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class PinFollow : MonoBehaviour
    {
        [SerializeField] private RectTransform _pin;

        private RectTransform _rt;

        private void Awake()
        {
            _rt = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (_pin.gameObject.activeInHierarchy)
            {
                _rt.position = _pin.position;
            }
            else
            {
                // When the pin is inactive, this element is parked at (0,0,-1000) rather than
                // deactivated.
                _rt.position = Vector3.back * 1000;
            }
        }
    }
}
