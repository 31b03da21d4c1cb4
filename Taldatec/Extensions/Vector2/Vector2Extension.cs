/*
 * Adds an extension returning the unnormalized offset from one Unity 2D point to another, so its
 * length equals their distance.
 */
using UnityEngine;

namespace Taldatec.Extensions.Vector2
{
    public static class Vector2Extension
    {
        public static UnityEngine.Vector2 DirectionTo(this UnityEngine.Vector2 from, UnityEngine.Vector2 to)
            => to - from;
    }
}
