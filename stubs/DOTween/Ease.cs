// Stand-in for DOTween's Ease (DG.Tweening) (the library is not available here): the easing curves the game uses.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InQuad,
        OutQuad,
        OutQuint
    }

    internal static class EaseFunctions
    {
        /// <summary>Maps the elapsed ratio (0..1) to the eased ratio; 0 and 1 map to themselves exactly.</summary>
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine:
                    return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.OutQuint:
                    float u = t - 1f;
                    return u * u * u * u * u + 1f;
                default:
                    return t;
            }
        }
    }
}
