// Stand-in for DOTween's entry points and tween manager (DG.Tweening.DOTween, DOVirtual) (the library is not
// available here). Live tweens advance once a frame from the engine's frame loop, with Time.deltaTime, or
// Time.unscaledDeltaTime when they ignore the time scale. A tween whose target object is destroyed stops.
// When the engine restarts (Engine.Reset turns the clock back), the tweens of the previous run are dropped.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    internal sealed class Interval : Tween
    {
        internal override void Apply(float eased)
        {
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static float _lastTime;

        static TweenManager()
        {
            Engine.FrameUpdate += Update;
        }

        internal static void Add(Tween tween)
        {
            CheckRestart();
            _tweens.Add(tween);
        }

        private static void CheckRestart()
        {
            if (Time.unscaledTime < _lastTime)
            {
                _tweens.ForEach(t => t._killed = true);
                _tweens.Clear();
            }
            _lastTime = Time.unscaledTime;
        }

        private static void Update()
        {
            CheckRestart();
            foreach (Tween tween in _tweens.ToArray())
            {
                if (tween._killed || tween._nested)
                {
                    continue;
                }
                if (tween._target is UnityEngine.Object target && target == null)
                {
                    tween._killed = true;
                    continue;
                }
                try
                {
                    tween.Advance(tween._unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _tweens.RemoveAll(t => t._killed || t._nested);
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in _tweens.ToArray())
            {
                if (!tween._killed && !tween._nested && ReferenceEquals(tween._target, target))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, VectorOptions>(getter, setter, endValue, duration, Lerp.Float);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, Lerp.Vector2);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Lerp.Vector3);
        }

        internal static Tweener To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return new TweenerCore<Vector4, Vector4, VectorOptions>(getter, setter, endValue, duration, Lerp.Vector4);
        }

        public static Sequence Sequence() => new Sequence();
    }

    public static class DOVirtual
    {
        /// <summary>Calls the callback once after the delay (in unscaled time unless told otherwise).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new Interval { _duration = Math.Max(0f, delay), _ease = Ease.Linear, _unscaled = ignoreTimeScale, _onComplete = callback };
        }
    }

    /// <summary>Unclamped interpolations that land exactly on the end value at 1.</summary>
    internal static class Lerp
    {
        public static float Float(float a, float b, float t) => t == 1f ? b : a + (b - a) * t;
        public static Vector2 Vector2(Vector2 a, Vector2 b, float t) => t == 1f ? b : a + (b - a) * t;
        public static Vector3 Vector3(Vector3 a, Vector3 b, float t) => t == 1f ? b : a + (b - a) * t;
        public static Vector4 Vector4(Vector4 a, Vector4 b, float t) => t == 1f ? b : a + (b - a) * t;
    }
}
