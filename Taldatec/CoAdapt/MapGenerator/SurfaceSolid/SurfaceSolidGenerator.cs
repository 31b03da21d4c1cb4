using System;
using System.Collections;
using System.IO;
using System.Linq;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.SurfaceSolid.Jobs;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.SurfaceSolid
{
    /// <summary>
    /// Builds the ground of the map, the "Surface Solid", from the downloaded terrain heights: the height map goes to
    /// MapGeneratorData, and the ground is made of square chunks of the height grid, each a mesh with its collider.
    /// </summary>
    public class SurfaceSolidGenerator : MonoBehaviour
    {
        private const string ROOT_NAME = "Surface Solid";
        private const string CHUNK_NAME = "SurfaceSolid_Chunk_";
        /// <summary>
        /// Points per chunk side. Chunks step by 127 and share their edge row and column. For
        /// example, width 300 gives chunks at 0, 127 and 254, the last one 46 points wide. Width
        /// 255 gives 0 and 127 only, since the loop stops before a one-point chunk.
        /// </summary>
        private const int CHUNK_POINTS = 128;

        [SerializeField]
        private Material _material;

        private Coroutine _generateCoroutine;

        public bool IsGenerating { get; private set; }

        /// <summary>
        /// Builds the ground from the terrain data: JSON {"heights":[...]} with a height for each point of the height map,
        /// row by row from the south-west corner.
        /// </summary>
        public void Generate(Stream data)
        {
            // A call made while a generation runs is ignored.
            if (IsGenerating)
            {
                return;
            }

            IsGenerating = true;
            _generateCoroutine = StartCoroutine(GenerateCoroutine(data));
        }

        public void Stop()
        {
            if (_generateCoroutine != null)
            {
                StopCoroutine(_generateCoroutine);
                _generateCoroutine = null;
            }

            IsGenerating = false;
        }

        private IEnumerator GenerateCoroutine(Stream data)
        {
            MapGeneratorData mapData = MapGeneratorData.Instance;
            int width = mapData.HeightMapWidth;
            int length = mapData.HeightMapLength;

            float[] heights = JsonUtility.FromJson<TerrainData>(new StreamReader(data).ReadToEnd())?.heights;
            // The count must match the grid, since the jobs index the height map by width.
            if (heights == null || heights.Length != width * length)
            {
                // Without the ground there is no map: the generation ends in error.
                Debug.LogError($"Terrain data has {heights?.Length ?? 0} heights, {width * length} expected.");
                FindObjectOfType<MapGenerator>().StopGenerating();
                yield break;
            }

            // Disposed once the update has finished. The chunks then read
            // mapData.HeightMapNativeArray.
            var heightMap = new NativeArray<float>(heights, Allocator.Persistent);
            // The heights go to the map's data, lowered so that the lowest point of the map is at 0.
            yield return mapData.UpdateHeightMapCoroutine(heightMap);
            heightMap.Dispose();

            // The root and its chunks share layer 8. The chunks are tagged Ground, which the
            // vegetation raycasts accept.
            var root = new GameObject(ROOT_NAME) { layer = 8 };
            int chunkIndex = 0;
            for (int chunkY = 0; chunkY < length - 1; chunkY += CHUNK_POINTS - 1)
            {
                for (int chunkX = 0; chunkX < width - 1; chunkX += CHUNK_POINTS - 1)
                {
                    yield return BuildChunkCoroutine(root.transform, chunkIndex++, chunkX, chunkY,
                        Math.Min(CHUNK_POINTS, width - chunkX), Math.Min(CHUNK_POINTS, length - chunkY));
                }
            }

            _generateCoroutine = null;
            IsGenerating = false;
        }

        /// <summary>A chunk of the ground: the height grid's points from (x, y), sharing its edges with the next chunks.</summary>
        private IEnumerator BuildChunkCoroutine(Transform parent, int index, int x, int y, int width, int length)
        {
            MapGeneratorData mapData = MapGeneratorData.Instance;
            // The ints are passed as one-element arrays. These arrays, like the output arrays, are
            // disposed once the mesh is built.
            var job = new GenerateMeshArraysJob
            {
                TerrainWidth = mapData.HeightMapWidthNativeArray,
                TileSize = mapData.TileSizeNativeArray,
                ChunkWidthStartPosition = new NativeArray<int>(new[] { x }, Allocator.TempJob),
                ChunkLengthStartPosition = new NativeArray<int>(new[] { y }, Allocator.TempJob),
                ChunkWidth = new NativeArray<int>(new[] { width }, Allocator.TempJob),
                ChunkLength = new NativeArray<int>(new[] { length }, Allocator.TempJob),
                HeightMap = mapData.HeightMapNativeArray,
                VerticesArray = new NativeArray<Vector3>(width * length, Allocator.TempJob),
                UvArray = new NativeArray<Vector2>(width * length, Allocator.TempJob),
                TrianglesArray = new NativeArray<int>(width * length * 6, Allocator.TempJob)
            };
            JobHandle jobHandle = job.Schedule();
            yield return new WaitUntil(() => jobHandle.IsCompleted);
            jobHandle.Complete();

            // The job writes two triangles for each point but those of the last row and column: their slots stay empty.
            int[] triangles = job.TrianglesArray.ToArray();
            var mesh = new Mesh
            {
                name = $"{CHUNK_NAME}{index} mesh",
                vertices = job.VerticesArray.ToArray(),
                uv = job.UvArray.ToArray(),
                triangles = Enumerable.Range(0, triangles.Length / 3).Where(t => triangles[t * 3] != triangles[t * 3 + 1])
                    .SelectMany(t => new[] { triangles[t * 3], triangles[t * 3 + 1], triangles[t * 3 + 2] }).ToArray()
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            var chunk = new GameObject(CHUNK_NAME + index)
            {
                layer = 8,
                tag = "Ground",
                transform = { parent = parent, position = new Vector3(x * mapData.TileSize, 0f, y * mapData.TileSize) }
            };
            chunk.AddComponent<MeshRenderer>().sharedMaterial = _material;
            chunk.AddComponent<MeshFilter>().sharedMesh = mesh;
            chunk.AddComponent<MeshCollider>().sharedMesh = mesh;

            // The mesh already holds copies made by ToArray, so every job array can be freed.
            job.ChunkWidthStartPosition.Dispose();
            job.ChunkLengthStartPosition.Dispose();
            job.ChunkWidth.Dispose();
            job.ChunkLength.Dispose();
            job.VerticesArray.Dispose();
            job.UvArray.Dispose();
            job.TrianglesArray.Dispose();
        }

        [Serializable]
        private class TerrainData
        {
            public float[] heights;
        }
    }
}
