// Stand-in for UnityEngine.ColorUtility (Unity is not available here): a colour as an HTML hex string.
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>"RRGGBB", each channel rounded to 0..255.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            return $"{Channel(color.r):X2}{Channel(color.g):X2}{Channel(color.b):X2}";
        }

        private static int Channel(float value) => Mathf.RoundToInt(Mathf.Clamp01(value) * 255f);
    }
}
