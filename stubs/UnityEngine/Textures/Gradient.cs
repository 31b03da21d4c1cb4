// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity is not available here):
// colour and alpha keys along 0..1, blended linearly between neighbouring keys and held past the ends.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// There is no limit on key count here, while a Unity gradient takes at most eight colour
        /// and eight alpha keys.
        /// </summary>
        [SerializeField] private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set => _colorKeys = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set => _alphaKeys = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// This always blends; Unity's gradient also has a fixed mode, which this stub lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color color = Blend(_colorKeys, time, k => k.time, k => k.color, Color.Lerp);
            color.a = Blend(_alphaKeys, time, k => k.time, k => k.alpha, Mathf.Lerp);
            return color;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var copy = (T[])keys.Clone();
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        private static V Blend<K, V>(K[] keys, float t, Func<K, float> time, Func<K, V> value, Func<V, V, float, V> lerp)
        {
            if (t <= time(keys[0]))
            {
                return value(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= time(keys[i]))
                {
                    float span = time(keys[i]) - time(keys[i - 1]);
                    return lerp(value(keys[i - 1]), value(keys[i]), span > 0f ? (t - time(keys[i - 1])) / span : 1f);
                }
            }
            return value(keys[keys.Length - 1]);
        }
    }
}
