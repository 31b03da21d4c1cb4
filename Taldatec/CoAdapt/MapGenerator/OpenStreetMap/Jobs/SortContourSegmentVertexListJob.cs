/*
 * Reorders ContourSegmentVertices in place into a nearest-neighbour chain that starts from the
 * first vertex and drops near-duplicates. For each position i it searches the unplaced vertices
 * from i onward for the one closest to vertex i - 1. If that vertex is within MIN_DISTANCE it is
 * removed and position i is tried again; otherwise it is passed to Move with i as its destination.
 */
using Taldatec.CoAdapt.Extensions;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
    /// <summary>
    /// Job used to sort the given contour segments vertices list using Nearest Neighbour algorithm.
    /// </summary>
    [BurstCompile(CompileSynchronously = true)]
    public struct SortContourSegmentVertexListJob : IJob
    {
        private const float MIN_DISTANCE = 0.1f;

        public NativeList<Vector2> ContourSegmentVertices;

        /*********************************************************************************************/
        /****************************************** METHODS ******************************************/
        /*********************************************************************************************/
        #region Methods
        /// <summary>
        /// Executes the job to sort the given contour segments vertices list using Nearest Neighbour algorithm.
        /// </summary>
        public void Execute()
        {
            for (int i = 1; i < ContourSegmentVertices.Length; i++)
            {
                int targetIndex = -1;
                float minDistance = float.MaxValue;

                for (int j = i; j < ContourSegmentVertices.Length; j++)
                {
                    float distance = Vector2.Distance(ContourSegmentVertices[i - 1], ContourSegmentVertices[j]);
                    // The targetIndex == -1 test makes the first candidate win even if its
                    // distance is not below float.MaxValue.
                    if (targetIndex == -1 || distance < minDistance)
                    {
                        targetIndex = j;
                        minDistance = distance;
                    }
                }

                if (minDistance <= MIN_DISTANCE)
                {
                    ContourSegmentVertices.RemoveAt(targetIndex);
                    // Cancels the loop increment, so position i is filled again from the shortened
                    // list.
                    i--;
                }
                else
                {
                    ContourSegmentVertices.Move(targetIndex, i);
                }
            }
        }
        #endregion Methods
    }
}
