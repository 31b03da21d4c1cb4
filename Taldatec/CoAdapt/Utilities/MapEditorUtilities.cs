using System.Collections.Generic;
using UnityEngine;

namespace Taldatec.CoAdapt.Utilities
{
    public static class MapEditorUtilities
    {
        /// <summary>
        /// Sums the areas of all triangles, each tuple holding three indices into vertices.
        /// </summary>
        public static float CalculateMeshArea(this Vector3[] vertices, List<(int, int, int)> triangles)
        {
            float result = 0f;
            for (int i = 0; i < triangles.Count; i++)
            {
                var arms = GetArms(vertices[triangles[i].Item1], vertices[triangles[i].Item2], vertices[triangles[i].Item3]);
                result += GetArea(arms);
            }
            return result;
        }
        
        /// <summary>
        /// Reads triangles as a flat index array, three per triangle: a length of 6 gives two
        /// triangles, at i = 0 and i = 3.
        /// </summary>
        public static float CalculateMeshArea(Vector3[] vertices, int[] triangles)
        {
            float result = 0f;
            for(int i=0;i<triangles.Length;i+=3)
            {
                var arms = GetArms(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
                result += GetArea(arms);
            }
            return result;
        }

        /// <summary>
        /// Side lengths in any order suffice, since Heron's formula is symmetric.
        /// </summary>
        private static (float, float, float) GetArms(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            return (Vector3.Distance(point1, point2), Vector3.Distance(point1, point3), Vector3.Distance(point2, point3));
        }

        private static float GetArea((float, float, float)triangle)
        {
            // Heron's formula, with s the semi-perimeter: sides 3, 4, 5 give s = 6 and
            // sqrt(6*3*2*1) = 6.
            float s = (triangle.Item1 + triangle.Item2 + triangle.Item3) / 2;
            float area = Mathf.Sqrt(s * (s - triangle.Item1) * (s - triangle.Item2) * (s - triangle.Item3));

            // For a flat (collinear) triangle, rounding can make the product slightly negative, so
            // Sqrt yields NaN, which is counted as zero area.
            if (float.IsNaN(area))
                return 0;
            else
                return area;
        }
    }
}
