using TMPro;
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class FlexibleTextWidthBackground : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _tmp;

        private RectTransform _rt;
        
        // Start is called before the first frame update
        void Start()
        {
            _rt = (RectTransform) transform;
        }

        // Update is called once per frame
        void Update()
        {
            // width is the text's width plus left and right margins, e.g. 120 + 8 + 8 = 136; a y
            // of 0 leaves height to the anchors
            _rt.sizeDelta = new Vector2(_tmp.textBounds.size.x + _tmp.margin.x + _tmp.margin.z, 0);

        }
    }
}
