// Stand-in for DOTween's tween types (DG.Tweening: Tween, Tweener, Sequence; DG.Tweening.Core: TweenerCore,
// DOGetter, DOSetter; DG.Tweening.Plugins.Options: VectorOptions) (the library is not available here).
// A tween moves a value from where it is when it starts (after its delay) to its end value over its
// duration, shaped by its ease, advanced by the frame loop; it ends exactly on the end value.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Unlike DOTween's Tween, this one has no loops, ids, or start and update callbacks; only a
    /// completion callback is kept.
    /// </summary>
    public abstract class Tween
    {
        internal object _target;
        internal float _duration;
        internal float _delay;
        internal float _delayElapsed;
        internal float _position;
        internal Ease _ease = Ease.OutQuad;
        internal bool _playing = true;
        internal bool _backwards;
        internal bool _autoKill = true;
        internal bool _killed;
        internal bool _started;
        internal bool _completed;
        internal bool _unscaled;
        internal bool _nested;
        internal TweenCallback _onComplete;

        internal Tween()
        {
            TweenManager.Add(this);
        }

        /// <summary>Takes the start values when the tween first runs.</summary>
        internal virtual void Startup()
        {
            _started = true;
        }

        /// <summary>Sets the tweened values for an eased ratio (0 = start, 1 = end).</summary>
        internal abstract void Apply(float eased);

        internal void Render(float ratio) => Apply(EaseFunctions.Evaluate(_ease, ratio));

        internal void Advance(float dt)
        {
            if (!_playing || _killed)
            {
                return;
            }
            if (!_backwards && _delayElapsed < _delay)
            {
                _delayElapsed += dt;
                if (_delayElapsed < _delay)
                {
                    return;
                }
                dt = _delayElapsed - _delay;
                _delayElapsed = _delay;
            }
            if (!_started)
            {
                Startup();
            }
            _position = Mathf.Clamp(_position + (_backwards ? -dt : dt), 0f, _duration);
            bool ended = _backwards ? _position <= 0f : _position >= _duration;
            Render(_duration > 0f ? _position / _duration : _backwards ? 0f : 1f);
            if (!ended)
            {
                return;
            }
            _playing = false;
            if (!_backwards)
            {
                Complete();
            }
            if (_autoKill)
            {
                _killed = true;
            }
        }

        internal void Complete()
        {
            if (_completed)
            {
                return;
            }
            _completed = true;
            _onComplete?.Invoke();
        }

        internal void Kill(bool complete)
        {
            if (_killed)
            {
                return;
            }
            if (complete)
            {
                if (!_started)
                {
                    Startup();
                }
                _position = _duration;
                Render(1f);
                Complete();
            }
            _killed = true;
        }

        internal void Rewind(bool includeDelay)
        {
            _playing = false;
            _backwards = false;
            _completed = false;
            _position = 0f;
            if (includeDelay)
            {
                _delayElapsed = 0f;
            }
            if (_started)
            {
                Render(0f);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A sequence of tweens laid on one timeline; its ease shapes the whole timeline.</summary>
    public sealed class Sequence : Tween
    {
        private readonly System.Collections.Generic.List<(Tween tween, float start)> _children = new System.Collections.Generic.List<(Tween, float)>();

        internal Sequence()
        {
            _ease = Ease.Linear;
        }

        /// <summary>
        /// Only Append is offered here; DOTween's Sequence also has Join, Insert, Prepend,
        /// AppendInterval and callback insertion.
        /// </summary>
        public Sequence Append(Tween tween)
        {
            if (tween == null || tween._killed)
            {
                return this;
            }
            tween._nested = true;
            _children.Add((tween, _duration));
            _duration += tween._delay + tween._duration;
            return this;
        }

        internal override void Apply(float eased)
        {
            float time = eased * _duration;
            // Children not yet reached go back to their start (latest first), then the others play up to the time.
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                var (tween, start) = _children[i];
                if (time < start + tween._delay && tween._started)
                {
                    tween._completed = false;
                    tween.Render(0f);
                }
            }
            foreach (var (tween, start) in _children)
            {
                float local = time - start - tween._delay;
                if (local < 0f)
                {
                    continue;
                }
                if (!tween._started)
                {
                    tween.Startup();
                }
                float ratio = tween._duration > 0f ? Mathf.Clamp01(local / tween._duration) : 1f;
                tween._position = ratio * tween._duration;
                tween.Render(ratio);
                if (ratio >= 1f)
                {
                    tween.Complete();
                }
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly Func<T1, T2, float, T1> _lerp;
        private T1 _startValue;

        public T2 endValue;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> lerp)
        {
            _getter = getter;
            _setter = setter;
            _lerp = lerp;
            this.endValue = endValue;
            _duration = Math.Max(0f, duration);
        }

        internal override void Startup()
        {
            base.Startup();
            _startValue = _getter();
        }

        internal override void Apply(float eased) => _setter(_lerp(_startValue, endValue, eased));
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Empty in this stub, unlike DOTween's VectorOptions, which carries an axis constraint and a
    /// snapping flag; these tweens never constrain or snap.
    /// </summary>
    public struct VectorOptions
    {
    }
}
