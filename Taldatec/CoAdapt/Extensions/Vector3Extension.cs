/*
 * Converts between 3D positions and the flat XZ plane, where a Vector2's y maps to world z and
 * height is kept or dropped.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.Extensions
{
    public static class Vector3Extension
    {
        public static Vector2 ConvertToFlat2(this Vector3 vector3)
        {
            return new Vector2(vector3.x, vector3.z);
        }

        public static Vector3 ToVector3Pos(this Vector2 vector)
        {
            return new Vector3(vector.x, 0, vector.y);
        }

        public static Vector3 ToFlat3(this Vector3 vector)
        {
            return new Vector3(vector.x, 0, vector.z);
        }

        /// <summary>
        /// Keeps only the height, so (3,5,7) becomes (0,5,0).
        /// </summary>
        public static Vector3 ToHeightOnly(this Vector3 vector)
        {
            return new Vector3(0, vector.y, 0);
        }

    }
}
