/*
 * Each frame, moves this UI element to the mouse's screen position and casts a ray from the main
 * camera through the cursor onto the horizontal plane y=0. It writes the hit point's x and z into
 * the text label.
 */
using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class MouseIcon : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI coordinatesText;

        /// <summary>
        /// Plane with an upward normal passing through the origin, which is the ground at height 0.
        /// </summary>
        private Plane _plane = new Plane(Vector3.up, 0f);
        private RectTransform _rectTransform;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            _rectTransform.anchoredPosition = Input.mousePosition;

            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            // Raycast fails when the ray is parallel to the plane or points away from it; the
            // label then keeps its last text.
            if (_plane.Raycast(ray, out float distance))
            {
                var position = ray.GetPoint(distance);
                // N1 gives one decimal place, e.g. "x: 12.3, z: -4.0".
                coordinatesText.text = $"x: {position.x:N1}, z: {position.z:N1}";
            }
        }
    }
}
