/*
 * Fills TrianglesInnerVertices with the points of a square grid, spaced TileSize[0] apart on both
 * axes, that lie inside the triangles given by index triples in Triangles over Vertices. Execute
 * handles the triangles three indices at a time and builds each one's axis-aligned bounding box.
 * It then tests every grid point in that box. A point is kept only if the list does not already
 * hold it, IsTriangleContainsPoint accepts it and IsPointValid finds no vertex near it.
 */
using Taldatec.CoAdapt.MapGenerator.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
    /// <summary>
    /// Job to generate the inner vertices of the given triangles.
    /// </summary>
    public struct GetTriangleInnerGridVerticesJob : IJob
    {
        /// <summary>
        /// Half-width of the square around a grid point in which any vertex gets the point
        /// rejected; 0.5 gives a 1 × 1 square.
        /// </summary>
        private const float POINT_COLLISTION_RANGE = 0.5f;

        [ReadOnly]
        public NativeArray<Vector2> Vertices;
        [ReadOnly]
        public NativeArray<int> Triangles;
        [ReadOnly]
        public NativeArray<int> TileSize;
        /// <summary>
        /// Only appended to, and searched on every candidate, so a grid point shared by
        /// neighbouring triangles is stored once.
        /// </summary>
        public NativeList<Vector2> TrianglesInnerVertices;

        /*********************************************************************************************/
        /****************************************** METHODS ******************************************/
        /*********************************************************************************************/
        #region Methods
        /// <summary>
        /// Executes the job to generate the inner vertices of the given trinagles.
        /// </summary>
        public void Execute()
        {
            for (int i = 0; i < Triangles.Length; i += 3)
            {
                BoundingBox boundingBox = new BoundingBox();
                Vector2[] points = new Vector2[3]
                {
                    new Vector2(Vertices[Triangles[i]].x, Vertices[Triangles[i]].y),
                    new Vector2(Vertices[Triangles[i + 1]].x, Vertices[Triangles[i + 1]].y),
                    new Vector2(Vertices[Triangles[i + 2]].x, Vertices[Triangles[i + 2]].y),
                };
                // Both sides start at the first corner, so the else-if branches below suffice: a
                // coordinate cannot be both below Left and above Right.
                boundingBox.Left = boundingBox.Right = points[0].x;
                boundingBox.Bottom = boundingBox.Top = points[0].y;

                if (points[1].x < boundingBox.Left)
                {
                    boundingBox.Left = points[1].x;
                }
                else if (points[1].x > boundingBox.Right)
                {
                    boundingBox.Right = points[1].x;
                }

                if (points[1].y < boundingBox.Bottom)
                {
                    boundingBox.Bottom = points[1].y;
                }
                else if (points[1].y > boundingBox.Top)
                {
                    boundingBox.Top = points[1].y;
                }

                if (points[2].x < boundingBox.Left)
                {
                    boundingBox.Left = points[2].x;
                }
                else if (points[2].x > boundingBox.Right)
                {
                    boundingBox.Right = points[2].x;
                }

                if (points[2].y < boundingBox.Bottom)
                {
                    boundingBox.Bottom = points[2].y;
                }
                else if (points[2].y > boundingBox.Top)
                {
                    boundingBox.Top = points[2].y;
                }

                // The start snaps the box edge to a multiple of the tile size by truncating the
                // quotient. E.g. Left 13.7, Right 27.2, tile 5: (int)2.74 = 2 gives 10, and x
                // takes 10, 15, 20, 25 while it stays at or below (int)27.2 = 27.
                for (int xIndex = ((int)(boundingBox.Left / TileSize[0])) * TileSize[0]; xIndex <= (int)(boundingBox.Right); xIndex += TileSize[0])
                {
                    for (int yIndex = ((int)(boundingBox.Bottom / TileSize[0])) * TileSize[0]; yIndex <= (int)(boundingBox.Top); yIndex += TileSize[0])
                    {
                        Vector2 checkPoint = new Vector2(xIndex, yIndex);

                        // && short-circuits, so the scan over every vertex in IsPointValid runs
                        // only for new points inside the triangle.
                        if (!TrianglesInnerVertices.Contains(checkPoint) && IsTriangleContainsPoint(points, checkPoint) && IsPointValid(checkPoint))
                        {
                            TrianglesInnerVertices.Add(checkPoint);
                        }
                    }
                }
            }
        }

        private bool IsPointValid(Vector2 point)
        {
            BoundingBox pointBoundingBox = new BoundingBox
            {
                Left = point.x - POINT_COLLISTION_RANGE,
                Right = point.x + POINT_COLLISTION_RANGE,
                Bottom = point.y - POINT_COLLISTION_RANGE,
                Top = point.y + POINT_COLLISTION_RANGE
            };

            // Checks every vertex of the mesh, not just this triangle's corners, per axis rather
            // than by distance. E.g. vertex (10.3, 4.8) is within 0.5 of (10, 5) on both axes, so
            // (10, 5) is rejected.
            foreach (var item in Vertices)
            {
                if (item.x >= pointBoundingBox.Left && item.x <= pointBoundingBox.Right && item.y >= pointBoundingBox.Bottom && item.y <= pointBoundingBox.Top)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check if the triangle contains the target point.
        /// </summary>
        /// <param name="triangleVertices">The triangle's vertices.</param>
        /// <param name="point">The target point.</param>
        /// <returns>True if the triangle contains the target point and false if not.</returns>
        private bool IsTriangleContainsPoint(Vector2[] triangleVertices, Vector2 point)
        {
            // Solves P = A + w1·AB + w2·AC: taking the dot product of AP with a perpendicular of
            // AC removes the AC term and leaves w1, and likewise for w2.
            Vector2 ab = new Vector2(triangleVertices[1].x - triangleVertices[0].x, triangleVertices[1].y - triangleVertices[0].y);
            Vector2 ac = new Vector2(triangleVertices[2].x - triangleVertices[0].x, triangleVertices[2].y - triangleVertices[0].y);
            Vector2 ap = new Vector2(point.x - triangleVertices[0].x, point.y - triangleVertices[0].y);

            Vector2 perpAB = new Vector2(-ab.y, ab.x);
            Vector2 perpAC = new Vector2(-ac.y, ac.x);

            // E.g. A(0,0), B(4,0), C(0,4), P(1,1): w1 = -4 / -16 = 0.25 and w2 = 4 / 16 = 0.25, so
            // the sum is 0.5 and P is inside. Points on an edge pass too.
            double w1 = DotProduct(ap, perpAC) / DotProduct(ab, perpAC);
            double w2 = DotProduct(ap, perpAB) / DotProduct(ac, perpAB);

            if (w1 >= 0 && w2 >= 0 && w1 + w2 <= 1)
            {
                return true;
            }

            return false;
        }

        private double DotProduct(Vector2 p, Vector2 q)
        {
            return p.x * q.x + p.y * q.y;
        }
        #endregion Methods
    }
}
