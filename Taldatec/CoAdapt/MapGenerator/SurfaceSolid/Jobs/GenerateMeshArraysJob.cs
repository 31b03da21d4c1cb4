/*
 * Builds the vertex, UV and triangle arrays for one terrain chunk as a grid mesh, in a single
 * Burst-compiled job. Each grid point gets a vertex whose height comes from a shared height map.
 * Each point also gets a UV equal to its horizontal position and, unless it sits on the last row
 * or column, two triangles joining it to its neighbours. Each scalar setting arrives as a
 * one-element NativeArray read at index 0. VerticesArray and UvArray need ChunkWidth*ChunkLength
 * entries, and TrianglesArray needs six times that.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.SurfaceSolid.Jobs {
    [BurstCompile(CompileSynchronously = true)]
    public struct GenerateMeshArraysJob : IJob {
        /// <summary>
        /// Row stride of HeightMap for whole-number lookups, so terrain point (x, y) is HeightMap[x
        /// + y * TerrainWidth].
        /// </summary>
        [ReadOnly] public NativeArray<int> TerrainWidth;
        [ReadOnly] public NativeArray<int> TileSize;
        [ReadOnly] public NativeArray<int> ChunkWidthStartPosition;
        [ReadOnly] public NativeArray<int> ChunkLengthStartPosition;
        [ReadOnly] public NativeArray<int> ChunkWidth;
        [ReadOnly] public NativeArray<int> ChunkLength;

        [ReadOnly] public NativeArray<float> HeightMap;

        /// <summary>
        /// Left readable because the UV step reads each vertex back right after writing it.
        /// </summary>
        public NativeArray<Vector3> VerticesArray;
        [WriteOnly] public NativeArray<Vector2> UvArray;
        [WriteOnly] public NativeArray<int> TrianglesArray;

        public void Execute() {
            for (int x = 0; x < ChunkWidth[0]; x++) {
                for (int y = 0; y < ChunkLength[0]; y++) {
                    // Row-major index; with ChunkWidth 4, point (1, 2) is index 9.
                    int index = x + y * ChunkWidth[0];

                    // X and Z are local to the chunk and scaled by tile size, while the height is
                    // sampled at global coordinates offset by the chunk start.
                    VerticesArray[index] = new Vector3(x * TileSize[0],
                        GetPointHeight(x + ChunkWidthStartPosition[0], y + ChunkLengthStartPosition[0]),
                        y * TileSize[0]);
                    // UVs grow with tile size rather than spanning 0 to 1.
                    UvArray[index] = new Vector2(VerticesArray[index].x, VerticesArray[index].z);

                    // Points on the last row or column have no quad beyond them, so the job leaves
                    // their six triangle slots unwritten.
                    if (x < ChunkWidth[0] - 1 && y < ChunkLength[0] - 1) {
                        // Two triangles cover the quad; with ChunkWidth 4, point 0 gives 0,4,5 and
                        // 5,1,0.
                        TrianglesArray[index * 6]     = x + y * ChunkWidth[0];
                        TrianglesArray[index * 6 + 1] = x + (y + 1) * ChunkWidth[0];
                        TrianglesArray[index * 6 + 2] = x + 1 + (y + 1) * ChunkWidth[0];

                        TrianglesArray[index * 6 + 3] = x + 1 + (y + 1) * ChunkWidth[0];
                        TrianglesArray[index * 6 + 4] = x + 1 + y * ChunkWidth[0];
                        TrianglesArray[index * 6 + 5] = x + y * ChunkWidth[0];
                    }
                }
            }
        }

        private float GetPointHeight(float x, float y) {
            var heightArray = HeightMap;
            // An empty height map yields a flat mesh at height 0.
            if(heightArray.Length == 0)
                return 0;
            
            // Clamps to the chunk's global range; with start 16 and width 17, x is capped at 32.
            if (x < 0)
                x = 0;
            else if (x > ChunkWidth[0] + ChunkWidthStartPosition[0] - 1)
                x = ChunkWidth[0] + ChunkWidthStartPosition[0] - 1;

            if (y < 0)
                y = 0;
            else if (y > ChunkLength[0] + ChunkLengthStartPosition[0] - 1)
                y = ChunkLength[0] + ChunkLengthStartPosition[0] - 1;

            // Execute adds whole numbers, so its calls always take this direct lookup.
            if (x % 1 == 0f && y % 1 == 0f) {
                return heightArray[(int) x + (TerrainWidth[0] * (int) y)];
                }

            int xFloor = Mathf.FloorToInt(x);
            int xCeil = Mathf.CeilToInt(x);
            int yFloor = Mathf.FloorToInt(y);
            int yCeil = Mathf.CeilToInt(y);

            if (x % 1 == 0f) {
                return (heightArray[(int) x + (ChunkWidth[0] * yFloor)] + heightArray[(int) x + (ChunkWidth[0] * yCeil)]) /
                    2;
            }

            if (y % 1 == 0f)
                return (heightArray[xFloor + (ChunkWidth[0] * (int) y)] +
                        heightArray[xCeil + (ChunkWidth[0] * (int) y)]) /
                    2;

            // Bilinear blend: interpolate along x on both rows, then between rows; x = 2.25
            // weights the floor sample 75%.
            var xFrac = x - xFloor;
            var yFrac = y - yFloor;

            var interpolation = Mathf.Lerp(Mathf.Lerp(heightArray[xFloor + (ChunkWidth[0] * yFloor)],
                    heightArray[xCeil + (ChunkWidth[0] * yFloor)],
                    xFrac),
                Mathf.Lerp(heightArray[xFloor + (ChunkWidth[0] * yCeil)],
                    heightArray[xCeil + (ChunkWidth[0] * yCeil)],
                    xFrac),
                yFrac);
            
            return interpolation;
        }
    }
}
