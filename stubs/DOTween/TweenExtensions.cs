// Stand-in for DOTween's tween settings and controls (DG.Tweening.TweenSettingsExtensions, TweenExtensions)
// (the library is not available here). Like the library, they do nothing on a null or killed tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t._ease = ease;
            }
            return t;
        }

        /// <summary>Waits this long before starting; the start values are taken after the delay.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t._started)
            {
                t._delay = delay;
            }
            return t;
        }

        /// <summary>With false the tween stays alive (paused) at its end, so it can be rewound or played back.</summary>
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null)
            {
                t._autoKill = autoKillOnCompletion;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t._onComplete = action;
            }
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t._killed)
            {
                t._playing = true;
            }
            return t;
        }

        /// <summary>Plays from where the tween is back to its start.</summary>
        public static void PlayBackwards(this Tween t)
        {
            if (t != null && !t._killed)
            {
                t._backwards = true;
                t._playing = true;
            }
        }

        /// <summary>Puts the values back to the start and pauses the tween.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t != null && !t._killed)
            {
                t.Rewind(includeDelay);
            }
        }
    }
}
