/*
 * Places trees and shrubs for OSM tree nodes and for wood, garden, forest or nature reserve areas.
 * Parsing runs on a background Task, and the build coroutine then starts one coroutine per
 * element. An element whose contour has a single point gets one tree at terrain height. Polygon
 * elements go through jobs that produce tree and shrub candidate positions inside the contours and
 * then remove those inside holes. Each candidate is then tested with four downward raycasts at the
 * corners of its prefab's mesh bounds, and it is instantiated only when all four rays land on
 * colliders tagged Grass or Ground.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using TriangleNet.Geometry;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Gera malhas de Elementos de Vegetação no terreno.
    /// </summary>
    public class VegetationElementsBuilder : OpenStreetMapElementsBuilder
    {
        /// <summary>
        /// XPath predicate fragment used inside tag[...], so it matches these values under any key.
        /// </summary>
        private const string XPATH_FOREST_TAGS = "@v=\"wood\"or @v=\"garden\"or @v=\"forest\"or @v=\"nature_reserve\"";

        /// <summary>
        /// Tree and shrub scales are drawn uniformly from these ranges, for example 0.9 to 1.1 for
        /// trees.
        /// </summary>
        private const float TREE_MIN_SCALE = 0.9f;
        private const float TREE_MAX_SCALE = 1.1f;
        private const float SCRUB_MIN_SCALE = 1.5f;
        private const float SCRUB_MAX_SCALE = 2.3f;

        /// <summary>
        /// Each ray starts 15 units above the candidate height and runs 30 units down, so it covers
        /// from 15 above to 15 below the point.
        /// </summary>
        private const int RAYCAST_OFFSET = 15;
        private const int RAYCAST_LENGTH = 30;

        /// <summary>
        /// Every prefab needs a MeshFilter in its children, because its mesh bounds set where the
        /// raycasts are placed. Single trees always use the first tree prefab.
        /// </summary>
        [SerializeField] private GameObject[] _shrubPrefabs;
        [SerializeField] private GameObject[] _treePrefabs;

        /// <summary>
        /// Carrega os dados do mapa.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        /// <param name="cancelationTokenSource">Token para desligar a operação.</param>
        public void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
        {
            // Selects the union of tree nodes, matching ways and matching multipolygon relations,
            // and parses them off the main thread into _loadDataTask.
            _loadDataTask = System.Threading.Tasks.Task.Run(() => 
                LoadData(data.SelectNodes("//node[tag[@v=\"tree\"]]"
                    + "| //way[tag[" + XPATH_FOREST_TAGS + "]]"
                    + "| //relation[tag[@k=\"type\"][@v=\"multipolygon\"] and tag[" + XPATH_FOREST_TAGS + "]]"),
                    cancelationTokenSource)
            );
        }

        protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag)
        {
            // Waits for this builder's own IsGenerating to turn false before it reads the element
            // list.
            yield return new WaitUntil(() => !IsGenerating);

            if (_openStreetMapElementDataList == null || _openStreetMapElementDataList.Count == 0)
                yield break;

            foreach (var elementData in _openStreetMapElementDataList)
            {
                // Each element gets its own coroutine, tracked in the list, so elements are
                // processed interleaved across frames rather than one after another.
                _buildElementCoroutineList.Add(StartCoroutine(BuildElementCoroutine(elementData, parent)));
            }

            _buildElementsCoroutine = null;
        }

        /// <summary>
        /// Elements with null Contours are skipped, and an empty list ends the coroutine before the
        /// counter is touched.
        /// </summary>
        private IEnumerator BuildElementCoroutine(OpenStreetMapElementData elementData, Transform parent)
        {
            if (elementData.Contours != null)
            {
                if (elementData.Contours.Count == 0)
                    yield break;

                // Incremented here and decremented after the contours are cleared, so the count
                // brackets the placement work.
                _workingCoroutinesNumber++;

                foreach (var contour in elementData.Contours)
                {
                    // For contours of sizes [1, 5, 7], the first gives one tree. The 5-point
                    // contour then starts a wood over all three contours, and the loop ends.
                    if (contour.Count == 1)
                    {
                        PlaceSingleTree(elementData, parent);
                        continue;
                    }

                    // PlaceWoodCoroutine itself iterates all contours, so the loop breaks after
                    // the first call to avoid repeating the work.
                    yield return PlaceWoodCoroutine(elementData, parent);
                    break;
                }

                // Clearing the contours means that a later run over the same data sees an empty
                // list and exits early.
                elementData.Contours.Clear();

                _workingCoroutinesNumber--;
            }
        }

        private void PlaceSingleTree(OpenStreetMapElementData elementData, Transform parent)
        {
            // Uses the first point of the first contour: map X becomes world x, and map Y becomes
            // world z, with the terrain height at that point. The integer Random.Range gives a yaw
            // from 0 to 359 degrees.
            var instance = Instantiate(_treePrefabs[0], 
                new Vector3((float)elementData.Contours[0][0].X, MapGeneratorData.Instance.GetPointHeight((float)elementData.Contours[0][0].X, (float)elementData.Contours[0][0].Y), (float)elementData.Contours[0][0].Y),
                Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0),
                parent);
            instance.transform.localScale = Vector3.one * UnityEngine.Random.Range(TREE_MIN_SCALE, TREE_MAX_SCALE);
            if (instance.TryGetComponent<MapElement>(out var element))
                element.FinishConstruction();
        }

        /// <summary>
        /// Hits are laid out as four per candidate: index i*4+j is corner j of candidate i.
        /// </summary>
        private void InstantiateElements(GameObject[] elementPrefabs, Transform parent, NativeArray<int> elementsPrefabNumber, NativeList<Vector3> elementsPositionVertices, NativeArray<float> elementsScale, NativeArray<RaycastHit> elementsRaycastHitResult)
        {
            for (var i = elementsPositionVertices.Length - 1; i >= 0; i--)
            {
                var hit = false;
                // A ray that misses, or that hits anything not tagged Grass or Ground, rejects the
                // candidate, so it is placed only when all four corners land on those surfaces.
                for (var j = 0; j < 4; j++)
                {
                    if (elementsRaycastHitResult[i * 4 + j].collider != null && elementsRaycastHitResult[i * 4 + j].collider.CompareTag("Grass"))
                        continue;
                    if (elementsRaycastHitResult[i * 4 + j].collider != null && elementsRaycastHitResult[i * 4 + j].collider.CompareTag("Ground"))
                        continue;

                    hit = true;

                    break;
                }
                if (!hit)
                {
                    var instance = Instantiate(elementPrefabs[elementsPrefabNumber[i]],
                        elementsPositionVertices[i],
                        Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0),
                        parent);
                    instance.transform.localScale = Vector3.one * elementsScale[i];
                    if (instance.TryGetComponent<MapElement>(out var element))
                        element.FinishConstruction();
                }
            }
        }

        private IEnumerator PlaceWoodCoroutine(OpenStreetMapElementData elementData, Transform parent)
        {
            // Persistent lists that collect candidates from every contour's job and are disposed
            // only at the end of this coroutine.
            var woodTreesPositionVertices = new NativeList<Vector3>(Allocator.Persistent);
            var woodShrubsPositionVertices = new NativeList<Vector3>(Allocator.Persistent);

            foreach (var contour in elementData.Contours)
            {
                var contourVertices = new NativeArray<Vector2>(contour.Count, Allocator.Persistent);
                for (int i = 0; i < contour.Count; i++)
                {
                    contourVertices[i] = new Vector2((float)contour[i].X, (float)contour[i].Y);
                }

                // If the shared height map is not created, an empty TempJob array stands in for it
                // and is disposed after the job.
                var getContourWoodTreesVerticesJob = new GetContourWoodTreesVerticesJob()
                {
                    ContourVertices = contourVertices,
                    TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
                    HeightMapWidth = MapGeneratorData.Instance.HeightMapWidthNativeArray,
                    HeightMapLength = MapGeneratorData.Instance.HeightMapLengthNativeArray,
                    HeightMap = MapGeneratorData.Instance.HeightMapNativeArray.IsCreated ? MapGeneratorData.Instance.HeightMapNativeArray : new NativeArray<float>(0, Allocator.TempJob),
                    WoodTreesPositionVertices = woodTreesPositionVertices,
                    WoodShrubsPositionVertices = woodShrubsPositionVertices
                };
                var getContourWoodTreesVerticesJobHandle = getContourWoodTreesVerticesJob.Schedule();
                // Polls once per frame instead of blocking. Complete is still required before the
                // lists are read or the inputs are disposed.
                yield return new WaitUntil(() => getContourWoodTreesVerticesJobHandle.IsCompleted);
                getContourWoodTreesVerticesJobHandle.Complete();
                // Disposes only the fallback array, because the real height map belongs to
                // MapGeneratorData.
                if (!MapGeneratorData.Instance.HeightMapNativeArray.IsCreated)
                    getContourWoodTreesVerticesJob.HeightMap.Dispose();

                contourVertices.Dispose();
            }

            if (elementData.Holes != null && elementData.Holes.Count > 0)
            {
                foreach (var hole in elementData.Holes)
                {
                    var contourVertices = new NativeArray<Vector2>(hole.Count, Allocator.Persistent);
                    for (int i = 0; i < hole.Count; i++)
                    {
                        contourVertices[i] = new Vector2((float)hole[i].X, (float)hole[i].Y);
                    }

                    // Runs over both candidate lists with the outline of each hole in turn.
                    var removeWoodTreesHoleVerticesJob = new RemoveWoodTreesHoleVerticesJob()
                    {
                        WoodTreesPositionVertices = woodTreesPositionVertices,
                        WoodShrubsPositionVertices = woodShrubsPositionVertices,
                        HoleContourVertices = contourVertices,
                        TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
                        HeightMapWidth = MapGeneratorData.Instance.HeightMapWidthNativeArray,
                        HeightMapLength = MapGeneratorData.Instance.HeightMapLengthNativeArray
                    };
                    var removeWoodTreesHoleVerticesJobHandle = removeWoodTreesHoleVerticesJob.Schedule();
                    yield return new WaitUntil(() => removeWoodTreesHoleVerticesJobHandle.IsCompleted);
                    removeWoodTreesHoleVerticesJobHandle.Complete();

                    contourVertices.Dispose();
                }
            }

            // Each candidate has four raycast commands and four results, but only one prefab index
            // and one scale, so 10 trees give 40 commands.
            var treesRaycastHitResult = new NativeArray<RaycastHit>(woodTreesPositionVertices.Length * 4, Allocator.TempJob);
            var treesRaycastCommands = new NativeArray<RaycastCommand>(woodTreesPositionVertices.Length * 4, Allocator.TempJob);
            var treesPrefabNumber = new NativeArray<int>(woodTreesPositionVertices.Length, Allocator.TempJob);
            var treesScale = new NativeArray<float>(woodTreesPositionVertices.Length, Allocator.TempJob);
            var shrubsRaycastHitResult = new NativeArray<RaycastHit>(woodShrubsPositionVertices.Length * 4, Allocator.TempJob);
            var shrubRaycastCommands = new NativeArray<RaycastCommand>(woodShrubsPositionVertices.Length * 4, Allocator.TempJob);
            var shrubsPrefabNumber = new NativeArray<int>(woodShrubsPositionVertices.Length, Allocator.TempJob);
            var shrubsScale = new NativeArray<float>(woodShrubsPositionVertices.Length, Allocator.TempJob);

            for (var i = 0; i < woodTreesPositionVertices.Length; i++)
            {
                treesScale[i] = UnityEngine.Random.Range(TREE_MIN_SCALE, TREE_MAX_SCALE);
                treesPrefabNumber[i] = UnityEngine.Random.Range(0, _treePrefabs.Length);
                // Extents are half the size of the mesh's local bounds and are not multiplied by
                // the chosen scale.
                var extents = _treePrefabs[treesPrefabNumber[i]].GetComponentInChildren<MeshFilter>().sharedMesh.bounds.extents;
                // Corners go in the order (-x,-z), (+x,-z), (+x,+z), (-x,+z). For a candidate at
                // (100, 5, 200) with extents x=1 and z=2, the first ray starts at (99, 20, 198)
                // and ends at y=-10.
                treesRaycastCommands[i * 4] = new(new Vector3(woodTreesPositionVertices[i].x - extents.x, woodTreesPositionVertices[i].y + RAYCAST_OFFSET, woodTreesPositionVertices[i].z - extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                treesRaycastCommands[i * 4 + 1] = new(new Vector3(woodTreesPositionVertices[i].x + extents.x, woodTreesPositionVertices[i].y + RAYCAST_OFFSET, woodTreesPositionVertices[i].z - extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                treesRaycastCommands[i * 4 + 2] = new(new Vector3(woodTreesPositionVertices[i].x + extents.x, woodTreesPositionVertices[i].y + RAYCAST_OFFSET, woodTreesPositionVertices[i].z + extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                treesRaycastCommands[i * 4 + 3] = new(new Vector3(woodTreesPositionVertices[i].x - extents.x, woodTreesPositionVertices[i].y + RAYCAST_OFFSET, woodTreesPositionVertices[i].z + extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
            }
            // One command per job and at most one hit per ray. The shrub batch is scheduled before
            // this one is awaited, so both run together.
            var treesRaycastJobHandle = RaycastCommand.ScheduleBatch(treesRaycastCommands, treesRaycastHitResult, 1, 1);


            for (var i = 0; i < woodShrubsPositionVertices.Length; i++) 
            {
                shrubsScale[i] = UnityEngine.Random.Range(SCRUB_MIN_SCALE, SCRUB_MAX_SCALE);
                shrubsPrefabNumber[i] = UnityEngine.Random.Range(0, _shrubPrefabs.Length);
                var extents = _shrubPrefabs[shrubsPrefabNumber[i]].GetComponentInChildren<MeshFilter>().sharedMesh.bounds.extents;
                shrubRaycastCommands[i * 4] = new(new Vector3(woodShrubsPositionVertices[i].x - extents.x, woodShrubsPositionVertices[i].y + RAYCAST_OFFSET, woodShrubsPositionVertices[i].z - extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                shrubRaycastCommands[i * 4 + 1] = new(new Vector3(woodShrubsPositionVertices[i].x + extents.x, woodShrubsPositionVertices[i].y + RAYCAST_OFFSET, woodShrubsPositionVertices[i].z - extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                shrubRaycastCommands[i * 4 + 2] = new(new Vector3(woodShrubsPositionVertices[i].x + extents.x, woodShrubsPositionVertices[i].y + RAYCAST_OFFSET, woodShrubsPositionVertices[i].z + extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
                shrubRaycastCommands[i * 4 + 3] = new(new Vector3(woodShrubsPositionVertices[i].x - extents.x, woodShrubsPositionVertices[i].y + RAYCAST_OFFSET, woodShrubsPositionVertices[i].z + extents.z), Vector3.down, QueryParameters.Default, RAYCAST_LENGTH);
            }
            var shrubsRaycastJobHandle = RaycastCommand.ScheduleBatch(shrubRaycastCommands, shrubsRaycastHitResult, 1, 1);

            yield return new WaitUntil(() => treesRaycastJobHandle.IsCompleted && shrubsRaycastJobHandle.IsCompleted);
            treesRaycastJobHandle.Complete();
            shrubsRaycastJobHandle.Complete();

            // The commands are no longer needed once the batches are complete, while the hit
            // results are still read below.
            treesRaycastCommands.Dispose();
            shrubRaycastCommands.Dispose();

            // Instantiation happens on the main thread after all jobs are done.
            InstantiateElements(_treePrefabs, parent, treesPrefabNumber, woodTreesPositionVertices, treesScale, treesRaycastHitResult);
            InstantiateElements(_shrubPrefabs, parent, shrubsPrefabNumber, woodShrubsPositionVertices, shrubsScale, shrubsRaycastHitResult);

            treesRaycastHitResult.Dispose();
            treesPrefabNumber.Dispose();
            treesScale.Dispose();

            shrubsRaycastHitResult.Dispose();
            shrubsPrefabNumber.Dispose();
            shrubsScale.Dispose();
            
            // Disposed last, because InstantiateElements reads positions from these lists.
            woodTreesPositionVertices.Dispose();
            woodShrubsPositionVertices.Dispose();
        }
    }
}
