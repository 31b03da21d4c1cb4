/*
 * Supplies green, red and yellow at 0.3 alpha, and each property builds a new Color on every read.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Extensions
{
    public static class ColorExtension
    {
        public static Color hollowGreen { get { return new Color(0f, 1f, 0f, 0.3f); } }
        public static Color hollowRed { get { return new Color(1f, 0f, 0f, 0.3f); } }
        public static Color hollowYellow { get { return new Color(1f, 1f, 0f, 0.3f); } }
    }
}
