/*
 * Sets this object's height to the downward offset of an indicator element at the end of each of
 * three frames after every enable. Repeating over several frames lets the height follow layout
 * changes that settle after the first frame.
 */
using System.Collections;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class HeightIndicatorListener : MonoBehaviour
    {
        [SerializeField] private RectTransform _heightIndicator;

        private RectTransform _rectTransform;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // The coroutine yields before touching _rectTransform. On the first enable, Start has
            // assigned it by the time the end of the frame is reached.
            StartCoroutine(HeightCheckCoroutine());
        }

        private IEnumerator HeightCheckCoroutine()
        {
            for (int i = 0; i < 3; i++)
            {
                yield return new WaitForEndOfFrame();
                // A negative anchored y becomes a positive height; an indicator at y=-250 gives
                // sizeDelta.y=250.
                _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, -_heightIndicator.anchoredPosition.y);
            }
        }
    }
}
