using Taldatec.CoAdapt.MapGenerator.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
    /// <summary>
    /// Job used to insert vertical segment vertices in to the given contours' vertices.
    /// </summary>
    [BurstCompile(CompileSynchronously = true)]
    public struct InsertContourVerticalSegmentVerticesJob : IJob
    {
        [ReadOnly]
        public NativeArray<int> TileSize;
        [ReadOnly]
        public NativeArray<bool> IsFirstLine;
        /// <summary>
        /// Each line array holds one element and is written by the job, so afterwards the probe
        /// line holds the last row visited.
        /// </summary>
        public NativeArray<Vector2> Line1PointA;
        public NativeArray<Vector2> Line1PointB;
        public NativeArray<Vector2> Line2PointC;
        public NativeArray<Vector2> Line2PointD;
        [ReadOnly]
        public NativeArray<BoundingBox> ContourLineBoundingBox;
        /// <summary>
        /// Hits are appended; existing contents are kept.
        /// </summary>
        [WriteOnly]
        public NativeList<Vector2> SegmentVectors;

        /*********************************************************************************************/
        /****************************************** METHODS ******************************************/
        /*********************************************************************************************/
        #region Methods
        /// <summary>
        /// Executes the job to add vertical segments into the contour segment vertex list.
        /// </summary>
        public void Execute()
        {
            // The start snaps down to a multiple of TileSize[0]: Bottom 23.7 with spacing 10
            // starts at 20. Top is exclusive. Rows beyond the segment give t outside (0,1) and add
            // nothing.
            for (int yIndex = ((int)(ContourLineBoundingBox[0].Bottom / TileSize[0])) * TileSize[0]; yIndex < ContourLineBoundingBox[0].Top; yIndex += TileSize[0])
            {
                if (IsFirstLine[0])
                {
                    Line2PointC[0] = new Vector2(Line1PointA[0].x > Line1PointB[0].x ? Line1PointB[0].x : Line1PointA[0].x, yIndex);
                    Line2PointD[0] = new Vector2(Line1PointA[0].x > Line1PointB[0].x ? Line1PointA[0].x : Line1PointB[0].x, yIndex);
                }
                else
                {
                    Line1PointA[0] = new Vector2(Line2PointC[0].x > Line2PointD[0].x ? Line2PointD[0].x : Line2PointC[0].x, yIndex);
                    Line1PointB[0] = new Vector2(Line2PointC[0].x > Line2PointD[0].x ? Line2PointC[0].x : Line2PointD[0].x, yIndex);
                }

                Vector2 intersectionVector = GetLinesSegmentsIntersectionVector(Line1PointA[0], Line1PointB[0], Line2PointC[0], Line2PointD[0]);

                // Vector2.negativeInfinity marks no hit; a lerp between finite points cannot
                // produce it.
                if (!intersectionVector.Equals(Vector2.negativeInfinity))
                {
                    SegmentVectors.Add(intersectionVector);
                }
            }
        }

        /// <summary>
        /// Gets the given lines' intersection vector.
        /// </summary>
        /// <param name="line1PointA">The first line's first vector.</param>
        /// <param name="line1PointB">The first line's second vector.</param>
        /// <param name="line2PointC">The second line's first vector.</param>
        /// <param name="line2PointD">The second line's second vector.</param>
        /// <returns>the two line's intersection vector.</returns>
        private Vector2 GetLinesSegmentsIntersectionVector(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointC, Vector2 line2PointD)
        {
            float divider = CalculateLinesSegmentsIntersectionValue(line1PointA, line1PointB, line2PointC, line2PointD);

            // This must come before the range check: NaN from 0/0 compares false with everything
            // and would pass it.
            if (float.IsNaN(divider))
            {
                return Vector2.negativeInfinity;
            }

            // The exclusive bounds drop hits exactly at A or B, along with the infinity from
            // parallel lines.
            if ((divider <= 0f) || (1f <= divider))
            {
                return Vector2.negativeInfinity;
            }

            //Calculate interseciton vector
            Vector2 segmentVector = new Vector2(
                Mathf.Lerp(line1PointA.x, line1PointB.x, divider),
                Mathf.Lerp(line1PointA.y, line1PointB.y, divider));

            return segmentVector;
        }

        /// <summary>
        /// Calculates the given lines' intersection value range 0 - 1.
        /// </summary>
        /// <param name="line1PointA">The first line's first vector.</param>
        /// <param name="line1PointB">The first line's second vector.</param>
        /// <param name="line2PointC">The second line's first vector.</param>
        /// <param name="line2PointD">The second line's second vector.</param>
        /// <returns>The intersection value.</returns>
        private float CalculateLinesSegmentsIntersectionValue(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointC, Vector2 line2PointD)
        {
            // Gives t along A→B where it meets the infinite line through C and D. Example: A
            // (0,0), B (10,10), C (0,4), D (10,4) give -40 / -100 = 0.4, i.e. (4,4).
            return ((line1PointA.x - line2PointC.x) * (line2PointC.y - line2PointD.y) - (line1PointA.y - line2PointC.y) * (line2PointC.x - line2PointD.x)) /
                    ((line1PointA.x - line1PointB.x) * (line2PointC.y - line2PointD.y) - (line1PointA.y - line1PointB.y) * (line2PointC.x - line2PointD.x));
        }
        #endregion Methods
    }
}
