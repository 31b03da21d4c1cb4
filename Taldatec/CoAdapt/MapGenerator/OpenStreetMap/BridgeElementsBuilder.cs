/*
 * Selects the OpenStreetMap ways tagged as highways with bridge=yes on a background task and, once
 * loading ends, builds each one as its own game object in a coroutine. Each way's outline is
 * triangulated with Triangle.NET. Its vertices are raised along a straight slope between the road
 * heights at its first and last node, never below the road height on the ground beneath, and the
 * deck is made double-sided. Each result is a finished area element with a mesh collider and an
 * AreaColisionHelper. _workingCoroutinesNumber counts the bridges still being built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using TriangleNet.Geometry;
using Unity.Collections;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Gera malhas de Elementos de Pontes no terreno.
    /// </summary>
    /// <remarks>
    /// The roads the highway builder leaves out (bridge=yes): each a deck running straight from the height of the road at
    /// its one end to that at its other, never below the road over the ground, seen from above and from below.
    /// </remarks>
    public class BridgeElementsBuilder : HighwayElementsBuilder
    {
        /// <summary>
        /// Carrega os dados do mapa.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        /// <param name="cancelationTokenSource">Token para desligar a operação.</param>
        public override void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
        {
            // Runs the XPath selection and parsing through Task.Run, off Unity's main thread,
            // keeping the task in _loadDataTask.
            _loadDataTask = Task.Run(() => LoadData(data.SelectNodes("//way[tag[@k=\"highway\"] and tag[@k=\"bridge\"][@v=\"yes\"]]"), cancelationTokenSource));
        }

        protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag)
        {
            // Waits for loading to end before _elementsData is read.
            yield return new WaitUntil(() => !IsGenerating);

            if (_elementsData == null || _elementsData.Count == 0)
            {
                yield break;
            }

            foreach (OpenStreetMapHighwayData elementData in _elementsData)
            {
                // Bridges are built side by side, one coroutine each, with their handles kept in
                // _buildElementCoroutineList.
                _buildElementCoroutineList.Add(StartCoroutine(BuildBridgeElementCoroutine(elementData, objectNamePrefix, parent, layer, tag)));
            }

            // Cleared once all the coroutines are started, not when they finish;
            // _workingCoroutinesNumber tracks their finishing.
            _buildElementsCoroutine = null;
        }

        private IEnumerator BuildBridgeElementCoroutine(OpenStreetMapHighwayData highwayElementData, string objectNamePrefix, Transform parent, int layer, string tag)
        {
            List<Vertex> way = highwayElementData.Contours[0];
            // Leaves before the counter is raised, so no decrement is needed here.
            if (way.Count < 2)
            {
                yield break;
            }

            _workingCoroutinesNumber++;

            var polygon = new Polygon();
            List<Vertex>[] elementContour = GenerateContour(highwayElementData);
            polygon.Add(new Contour(elementContour[0]));
            // The second contour is cut out as a hole only when it has at least three points.
            if (elementContour[1].Count >= 3)
            {
                polygon.Add(new Contour(elementContour[1]), true);
            }

            TriangleNet.Meshing.IMesh mesh = polygon.Triangulate();
            if (mesh.Triangles.Count == 0)
            {
                // Every exit after the increment lowers the counter again.
                _workingCoroutinesNumber--;
                yield break;
            }

            // The deck runs from its first node to its last, at the height of the road on the ground there.
            float heightOffset = GetHighwayHeightOffset(highwayElementData);
            Vector2 start = way[0].ToVector2();
            Vector2 end = way[^1].ToVector2();
            float startHeight = MapGeneratorData.Instance.GetPointHeight(start.x, start.y) + heightOffset;
            float endHeight = MapGeneratorData.Instance.GetPointHeight(end.x, end.y) + heightOffset;
            Vector2 span = end - start;

            var verticesArray = new NativeArray<Vector3>(mesh.Vertices.Count, Allocator.TempJob);
            var uvVector = new Vector2[verticesArray.Length];
            int i = 0;
            foreach (Vertex vertex in mesh.Vertices)
            {
                Vector2 point = vertex.ToVector2();
                // How far along the start-to-end line the vertex projects, clamped to 0..1.
                // Example: start (0,0), end (10,0), point (4,3) gives 40 / 100 = 0.4. A
                // zero-length span gives 0, the start height.
                float along = span.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - start, span) / span.sqrMagnitude) : 0f;
                // The slope height, raised wherever the ground road height under the point is
                // higher, so the deck never sinks into a rise between the ends.
                float height = Mathf.Max(Mathf.Lerp(startHeight, endHeight, along), MapGeneratorData.Instance.GetPointHeight(point.x, point.y) + heightOffset);
                verticesArray[i] = new Vector3(point.x, height, point.y);
                // The UV is the vertex's plane position, so the texture repeats in world units.
                uvVector[i] = point;
                i++;
            }

            var trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.TempJob);
            i = 0;
            foreach (var triangle in mesh.Triangles)
            {
                // Each triangle's vertex order is reversed when written into the index array.
                trianglesArray[i * 3 + 2] = triangle.GetVertexID(0);
                trianglesArray[i * 3 + 1] = triangle.GetVertexID(1);
                trianglesArray[i * 3] = triangle.GetVertexID(2);
                i++;
            }

            var deckMesh = new Mesh();
            deckMesh.vertices = verticesArray.ToArray();
            deckMesh.uv = uvVector;
            deckMesh.SetTriangles(trianglesArray.ToArray(), 0);
            deckMesh.RecalculateNormals();

            Mesh elementMesh = null;
            // The conversion may take several frames; it returns the double-sided mesh through the
            // callback and uses the native arrays, so those are disposed only after it ends.
            yield return ConvertMeshToDoubleSided(doubleSidedMesh => elementMesh = doubleSidedMesh, deckMesh, verticesArray, trianglesArray);
            elementMesh.name = $"{objectNamePrefix} {highwayElementData.Id} mesh";
            elementMesh.RecalculateBounds();

            HighwayElementData elementData = GetElementData(highwayElementData);
            var element = new GameObject($"{objectNamePrefix} {highwayElementData.Id}")
            {
                transform = { parent = parent },
                layer = layer,
                tag = tag
            };

            element.AddComponent<MeshRenderer>().sharedMaterial = elementData.Material;
            element.AddComponent<MeshFilter>().sharedMesh = elementMesh;
            element.AddComponent<MeshCollider>().sharedMesh = elementMesh;
            AreaElement areaElement = element.AddComponent<AreaElement>();
            areaElement.SetData(elementData.ElementDataReference);
            // Marked finished at once: a generated bridge has no build time.
            areaElement.FinishConstruction();
            // CheckTile in GridBuildingTool only accepts areas that carry this helper.
            element.AddComponent<AreaColisionHelper>();

            // The contours are not needed once the mesh is built.
            highwayElementData.Contours.Clear();

            verticesArray.Dispose();
            trianglesArray.Dispose();

            _workingCoroutinesNumber--;
        }
    }
}
