// Stand-in for DOTween's UI shortcut extensions (DG.Tweening.DOTweenModuleUI) (the library is not available here):
// each tweens one value of a UI element from its current value to the end value.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration).On(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration).On(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v.y), new Vector2(0f, endValue), duration).On(target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration).On(target);
        }

        /// <summary>Sets the slider's value each frame (its onValueChanged fires as the value moves).</summary>
        public static Tweener DOValue(this Slider target, float endValue, float duration)
        {
            return DOTween.To(() => target.value, v => target.value = v, endValue, duration).On(target);
        }
    }
}
