/*
 * Casts TriangleNet vertex coordinates to float for Unity vectors.
 */
using UnityEngine;
using TriangleNet.Geometry;

namespace Taldatec.CoAdapt.Extensions
{
    public static class VertexExtensions
    {
        public static Vector2 ToVector2(this Vertex vertex)
        {
            return new Vector2((float)vertex.X, (float)vertex.Y);
        }

        /// <summary>
        /// The vertex Y becomes world z, so the point sits on the ground plane at height 0.
        /// </summary>
        public static Vector3 ToVector3(this Vertex vertex)
        {
            return new Vector3((float)vertex.X, 0f, (float)vertex.Y);
        }
    }

}
