/*
 * Removes every tree and shrub position that falls inside one hole, given as the closed ring
 * HoleContourVertices. Execute computes the ring's bounding box and then runs the same even-odd
 * test over both position lists. For each position it casts a horizontal ray toward the box's left
 * edge and counts the ring edges that ray crosses. An odd count marks the position as inside the
 * hole, and it is removed. Each position's z is compared against the ring's y.
 */
using Taldatec.CoAdapt.MapGenerator.Data;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
    /// <summary>
    /// Job used to remove trees positions from the holes.
    /// </summary>
    public struct RemoveWoodTreesHoleVerticesJob : IJob
    {
        /// <summary>
        /// Both lists are edited in place.
        /// </summary>
        public NativeList<Vector3> WoodTreesPositionVertices;
        public NativeList<Vector3> WoodShrubsPositionVertices;

        [ReadOnly]
        public NativeArray<Vector2> HoleContourVertices;
        [ReadOnly]
        public NativeArray<int> TileSize;
        [ReadOnly]
        public NativeArray<int> HeightMapWidth;
        [ReadOnly]
        public NativeArray<int> HeightMapLength;

        /*********************************************************************************************/
        /****************************************** METHODS ******************************************/
        /*********************************************************************************************/
        #region Methods
        /// <summary>
        /// Executes the job to remove trees positions from holes.
        /// </summary>
        public void Execute()
        {
            // The box is seeded from index 0, so the ring needs at least one vertex. Only Left is
            // read later, as the ray's far end.
            BoundingBox holeContourBoundingBox = new BoundingBox();
            holeContourBoundingBox.Left = holeContourBoundingBox.Right = HoleContourVertices[0].x;
            holeContourBoundingBox.Bottom = holeContourBoundingBox.Top = HoleContourVertices[0].y;

            for (int i = 1; i < HoleContourVertices.Length; i++)
            {
                if (HoleContourVertices[i].x < holeContourBoundingBox.Left)
                {
                    holeContourBoundingBox.Left = HoleContourVertices[i].x;
                }
                else if (HoleContourVertices[i].x > holeContourBoundingBox.Right)
                {
                    holeContourBoundingBox.Right = HoleContourVertices[i].x;
                }

                if (HoleContourVertices[i].y < holeContourBoundingBox.Bottom)
                {
                    holeContourBoundingBox.Bottom = HoleContourVertices[i].y;
                }
                else if (HoleContourVertices[i].y > holeContourBoundingBox.Top)
                {
                    holeContourBoundingBox.Top = HoleContourVertices[i].y;
                }
            }

            RemoveTreesPositions(holeContourBoundingBox);
            RemoveShrubsPositions(holeContourBoundingBox);
        }

        private void RemoveTreesPositions(BoundingBox holeContourBoundingBox)
        {
            // Walks backward, so every element that can move after a RemoveAt has already been
            // tested.
            for (int i = WoodTreesPositionVertices.Length - 1; i >= 0; i--)
            {
                Vector2 rayCastEndPoint = new Vector2(holeContourBoundingBox.Left, WoodTreesPositionVertices[i].z);
                int totalIntesectionCount = 0;

                for (int j = 0; j < HoleContourVertices.Length; j++)
                {
                    // Pairs the last vertex with the first to close the ring.
                    Vector2 segmentEndPoint = j + 1 >= HoleContourVertices.Length ? HoleContourVertices[0] : HoleContourVertices[j + 1];

                    if (IsSegmentItersectsWithPointRaycast(
                        new Vector2(WoodTreesPositionVertices[i].x, WoodTreesPositionVertices[i].z),
                        rayCastEndPoint,
                        HoleContourVertices[j],
                        segmentEndPoint))
                    {
                        totalIntesectionCount++;
                    }
                }

                // Even-odd rule: a point inside a square hole crosses only its left edge (one
                // crossing) and is removed. A point right of the square crosses two edges and is
                // kept.
                if (totalIntesectionCount > 0 && totalIntesectionCount % 2 != 0)
                {
                    //Remove tree position from the list
                    WoodTreesPositionVertices.RemoveAt(i);
                }
            }
        }

        private void RemoveShrubsPositions(BoundingBox holeContourBoundingBox)
        {
            for (int i = WoodShrubsPositionVertices.Length - 1; i >= 0; i--)
            {
                Vector2 rayCastEndPoint = new Vector2(holeContourBoundingBox.Left, WoodShrubsPositionVertices[i].z);
                int totalIntesectionCount = 0;

                for (int j = 0; j < HoleContourVertices.Length; j++)
                {
                    Vector2 segmentEndPoint = j + 1 >= HoleContourVertices.Length ? HoleContourVertices[0] : HoleContourVertices[j + 1];

                    if (IsSegmentItersectsWithPointRaycast(new Vector2(WoodShrubsPositionVertices[i].x, WoodShrubsPositionVertices[i].z), rayCastEndPoint, HoleContourVertices[j], segmentEndPoint))
                    {
                        totalIntesectionCount++;
                    }
                }

                if (totalIntesectionCount > 0 && totalIntesectionCount % 2 != 0)
                {
                    //Remove shrub position from the list
                    WoodShrubsPositionVertices.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Counts a crossing only when the segment spans point.y, endpoints included, and meets
        /// that horizontal line at or left of point.x. raycastPoint only fixes the line's
        /// direction.
        /// </summary>
        private bool IsSegmentItersectsWithPointRaycast(Vector2 point, Vector2 raycastPoint, Vector2 segmentStart, Vector2 segmentEnd)
        {
            bool intersects = false;

            if ((segmentStart.y <= point.y && segmentEnd.y >= point.y) || (segmentEnd.y <= point.y && segmentStart.y >= point.y))
            {
                // With both endpoints at or left of the point, the crossing must be too, so no
                // intersection is computed.
                if (segmentStart.x <= point.x && segmentEnd.x <= point.x)
                {
                    return true;
                }

                // With one endpoint on each side, the crossing comes from the full lines. E.g.
                // point (5, 3), segment (2, 1)–(8, 7): the line x = y + 1 meets y = 3 at x = 4 ≤
                // 5, so it counts.
                if (segmentStart.x <= point.x || segmentEnd.x <= point.x)
                {
                    Vector2 intersectionPoint = IntersectionPointOfTwoLines(raycastPoint, point, segmentStart, segmentEnd);

                    // -Vector2.one is returned when the two lines are parallel. That also happens
                    // when the position sits on the box's left edge and the ray has zero length.
                    // Such segments are not counted.
                    if (intersectionPoint != -Vector2.one)
                    {
                        if (intersectionPoint.x <= point.x)
                        {
                            return true;
                        }
                    }
                }
            }

            return intersects;
        }

        /// <summary>
        /// Writes each line through its two points as A·x + B·y = C and solves the 2×2 system by
        /// Cramer's rule. A zero determinant returns -Vector2.one.
        /// </summary>
        private Vector2 IntersectionPointOfTwoLines(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointA, Vector2 line2PointB)
        {
            float line1A, line1B, line1C, line2A, line2B, line2C;

            line1A = line1PointB.y - line1PointA.y;
            line1B = line1PointA.x - line1PointB.x;
            line1C = line1A * line1PointA.x + line1B * line1PointA.y;

            line2A = line2PointB.y - line2PointA.y;
            line2B = line2PointA.x - line2PointB.x;
            line2C = line2A * line2PointA.x + line2B * line2PointA.y;

            float denominator = line1A * line2B - line2A * line1B;

            if (denominator == 0)
            {
                return -Vector2.one;
            }
            else
            {
                return new Vector2()
                {
                    x = (line2B * line1C - line1B * line2C) / denominator,
                    y = (line1A * line2C - line2A * line1C) / denominator
                };
            }
        }
        #endregion Methods
    }
}
