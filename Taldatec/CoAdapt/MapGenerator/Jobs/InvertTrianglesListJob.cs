/*
 * Flips the winding order of triangles in a flat index array in place, as a Burst-compiled job, by
 * swapping the first and third index of each triple.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Taldatec.CoAdapt.MapGenerator.Jobs
{
    [BurstCompile(CompileSynchronously = true)]
    public struct InvertTrianglesListJob : IJob
    {
        public NativeArray<int> TrianglesArray;

        public void Execute()
        {
            for (int i = 0; i < TrianglesArray.Length; i += 3)
            {
                // The middle index stays put, so triple (4, 7, 9) becomes (9, 7, 4).
                int temp = TrianglesArray[i + 0];
                TrianglesArray[i + 0] = TrianglesArray[i + 2];
                TrianglesArray[i + 2] = temp;
            }
        }
    }
}
