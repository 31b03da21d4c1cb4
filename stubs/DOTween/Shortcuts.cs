// Stand-in for DOTween's shortcut extensions on engine objects (DG.Tweening.ShortcutExtensions) (the library is
// not available here): each tweens one value of its target from its current value to the end value.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static T On<T>(this T tween, object target) where T : Tween
        {
            tween._target = target;
            return tween;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.position, v => target.position = new Vector3(target.position.x, v.y, target.position.z), new Vector3(0f, endValue, 0f), duration).On(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = new Vector3(target.localPosition.x, v.y, target.localPosition.z), new Vector3(0f, endValue, 0f), duration).On(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration).On(target);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.To(() => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration).On(target);
        }

        public static Tweener DOVector(this Material target, Vector4 endValue, string property, float duration)
        {
            return DOTween.To(() => target.GetVector(property), v => target.SetVector(property, v), endValue, duration).On(target);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return DOTween.To(() => target.intensity, v => target.intensity = v, endValue, duration).On(target);
        }

        /// <summary>Kills the tweens started on this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            // Matches tweens by their target alone and passes over tweens appended to a Sequence;
            // DOTween's DOKill also matches tweens whose id is this target.
            return TweenManager.Kill(target, complete);
        }
    }
}
