/*
 * Fills one row of a summary table with a localized parameter name, the previous and new heatmaps,
 * and a third heatmap that colors how each pixel's alpha changed between them. Rows alternate
 * their background color by index.
 */
using UnityEngine;
using UnityEngine.UI;
using Taldatec.Localization_v2;
using TMPro;

namespace Taldatec.CoAdapt.UI {
    public class SummaryImageRow : MonoBehaviour
    {
        [SerializeField] private TranslationTextElementScript _parameterName;
        [SerializeField] private Image _previousHeatmap;
        [SerializeField] private Image _newHeatmap;
        [SerializeField] private Image _differenceHeatmap;
        [SerializeField] private Image _backgroundImage;

        [Header("Colors")]
        [SerializeField] private Color _oddBackground;
        [SerializeField] private Color _evenBackground;

        [SerializeField] private Gradient _differenceHeatmapGradient;

        public void SetUp(string configKey, Texture2D previousHeatmap, Texture2D newHeatmap, int index)
        {
            _parameterName.ConfigElementKey = "UI.summary." + configKey;

            // Each sprite covers the whole texture, and a pivot of Vector2.zero places the pivot
            // at the bottom-left corner.
            _previousHeatmap.sprite = Sprite.Create(previousHeatmap, new Rect(0, 0, previousHeatmap.width, previousHeatmap.height), Vector2.zero);
            _newHeatmap.sprite = Sprite.Create(newHeatmap, new Rect(0, 0, newHeatmap.width, newHeatmap.height), Vector2.zero);
            Texture2D heatmapDifference = CalculateTextureDifference(previousHeatmap, newHeatmap);
            _differenceHeatmap.sprite = Sprite.Create(heatmapDifference, new Rect(0, 0, heatmapDifference.width, heatmapDifference.height), Vector2.zero);

            // Index 0 gets the even color, index 1 the odd color, and so on.
            _backgroundImage.color = (index % 2 == 0) ? _evenBackground : _oddBackground;
        }

        private Texture2D CalculateTextureDifference(Texture2D a, Texture2D b)
        {
            // GetPixels needs textures that can be read from the CPU.
            Color[] aPixels = a.GetPixels();
            Color[] bPixels = b.GetPixels();
            if (aPixels.Length != bPixels.Length)
                Debug.LogError("Can't compare heatmaps of different sizes!");
            Color[] differencePixels = new Color[aPixels.Length];

            for (int i = 0; i < aPixels.Length; i++)
            {
                // Only alpha is compared. The difference, which runs from -1 to 1, is shifted to
                // 0..1, so equal alphas give 0.5, a previous 0.2 with a new 0.8 gives 0.2, and the
                // reverse gives 0.8.
                float difference = (aPixels[i].a - bPixels[i].a + 1.0f) / 2;
                differencePixels[i] = _differenceHeatmapGradient.Evaluate(difference);
            }

            // The result takes the first texture's dimensions, and Apply uploads the pixels so the
            // sprite shows them.
            Texture2D texture = new Texture2D(a.width, a.height);
            texture.SetPixels(differencePixels);
            texture.Apply();
            return texture;
        }
    }
}
