/*
 * Extends ParameterSlider with five category rows, each showing an emoji sprite and the category
 * value in a matching color with two decimals.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Taldatec.CoAdapt.UI
{
    public class SocialBenefitsSlider : ParameterSlider
    {
        [Header("Emoji")]
        [SerializeField] private Sprite[] _emojiValues;
        [SerializeField] private Image[] _categoryEmoji;
        [SerializeField] private TextMeshProUGUI[] _categoryTMP;
        [SerializeField] private Color[] _valueColors;
        private float[] _categories;

        protected override void SetupAdditionalInfo()
        {
            if (!_isAdditionalInfoShown) return;
            for (int i = 0; i < 5; i++)
            {
                // Each value is rounded to choose both the sprite and the color, so 2.6 uses index
                // 3 and shows "2.60". Values must stay within both arrays, and Mathf.RoundToInt
                // rounds 2.5 down to 2.
                _categoryEmoji[i].sprite = _emojiValues[Mathf.RoundToInt(_categories[i])];
                _categoryTMP[i].color = _valueColors[Mathf.RoundToInt(_categories[i])];
                _categoryTMP[i].text = _categories[i].ToString("F2");
            }
            ShowAdditionalInfo();
        }

        public void SetCategoriesAverage(float[] socialBenefits)
        {
            // Stores the caller's array itself, so later changes to it appear at the next refresh.
            _categories = socialBenefits;
            SetupAdditionalInfo();
        }
    }
}
