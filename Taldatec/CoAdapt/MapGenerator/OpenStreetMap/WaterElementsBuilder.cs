/*
 * Builds water surfaces from OpenStreetMap ways that have a tag whose value is "water". Loading
 * selects those ways on a background task and passes them to the base builder. A coroutine then
 * waits for generation to end and starts one coroutine per parsed element. Each element's contours
 * are triangulated with Triangle.NET and lifted to the lowest terrain height among the triangles
 * touching each vertex. The result becomes a GameObject with renderer, collider and area
 * components, and a shared working-coroutine counter is raised at start and lowered on every later
 * exit.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using Unity.Collections;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    public class WaterElementsBuilder: OpenStreetMapElementsBuilder
    {
        #region Constants

        /// <summary>
        /// Marks a vertex as not yet given a height, so the first triangle that uses it always
        /// overwrites it.
        /// </summary>
        private const int INITIAL_HEIGHT = -100;

        #endregion

        #region Inspector variables

        [SerializeField]
        protected ElementData _elementData;
        [SerializeField]
        protected Material _material;

        #endregion

        #region Public methods

        public void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
        {
            // The selection and base loading run off the main thread, and the task is kept in
            // _loadDataTask.
            _loadDataTask = Task.Run(() => {

                // The XPath matches any way element with at least one tag child whose v attribute
                // equals "water".
                base.LoadData(data.SelectNodes("//way[tag[@v=\"water\"]]"), cancelationTokenSource);
            });
        }

        #endregion

        /// <summary>Builds the element coroutine.</summary>
        /// <returns>The element coroutine.</returns>
        /// <param name="objectNamePrefix">Object name prefix.</param>
        /// <param name="parent">Parent.</param>
        /// <param name="layer">Layer.</param>
        /// <param name="tag">Tag.</param>
        protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, UnityEngine.Transform parent, int layer, string tag)
        {
            // Waits until IsGenerating is false, so building never overlaps generation.
            yield return new WaitUntil( () => { return !IsGenerating; });

            if (this._openStreetMapElementDataList == null || this._openStreetMapElementDataList.Count == 0)
            {
                yield break;
            }

            foreach (OpenStreetMapElementData elementData in this._openStreetMapElementDataList)
            {
                _buildElementCoroutineList.Add(base.StartCoroutine(BuildElementCoroutine(elementData, objectNamePrefix, parent, layer, tag)));
            }

            // Cleared once every per-element coroutine has been started, while those coroutines
            // may still be running.
            _buildElementsCoroutine = null;
        }

        /// <summary>Gets the height of the triangle.</summary>
        /// <returns>The triangle height.</returns>
        /// <param name="triangle">Triangle.</param>
        private float GetTriangleHeight(Triangle triangle)
        {
            // Starts at positive infinity so the first vertex height always replaces it. For
            // example, heights 2, 1.5 and 3 give 1.5 plus HEIGHT_WATER_OFFSET.
            float triangleHeight = float.PositiveInfinity;

            for (int i = 0; i < 3; i++)
            {
                Vertex vertex = triangle.GetVertex(i);

                float vertexHeight = MapGeneratorData.Instance.GetPointHeight((float)vertex.X, (float)vertex.Y);
                if (vertexHeight < triangleHeight)
                {
                    triangleHeight = vertexHeight;
                }
            }

            return triangleHeight + HEIGHT_WATER_OFFSET;
        }

        /// <summary>
        /// Builds the element coroutine.
        /// </summary>
        /// <param name="elementData">Element data.</param>
        /// <param name="objectNamePrefix">Object name prefix.</param>
        /// <param name="parent">Parent.</param>
        /// <param name="layer">Layer.</param>
        /// <param name="tag">Tag.</param>
        private IEnumerator BuildElementCoroutine(OpenStreetMapElementData elementData, string objectNamePrefix, Transform parent, int layer, string tag)
        {
            // Returns before the counter is raised, so no decrement is needed here.
            if (elementData.Contours.Count == 0)
            {
                yield break;
            }

            _workingCoroutinesNumber++;

            Polygon polygon = new Polygon();

            foreach (List<Vertex> contour in elementData.Contours)
            {
                // Contours with fewer than three points cannot enclose an area, so they are
                // dropped.
                if (contour.Count >= 3)
                {
                    polygon.Add(new Contour(contour));
                }
            }

            // Covers the case where every contour was dropped or the remaining points are too few
            // to triangulate.
            if (polygon.Points.Count < 3)
            {
                _workingCoroutinesNumber--;
                yield break;
            }

            IMesh mesh = polygon.Triangulate();

            if (mesh.Triangles.Count == 0)
            {
                _workingCoroutinesNumber--;
                yield break;
            }

            // Persistent native memory is disposed at the end of this method, after being copied
            // into managed arrays.
            NativeArray<Vector3> vertices = new NativeArray<Vector3>(mesh.Vertices.Count, Allocator.Persistent);
            Vector2[] uvs = new Vector2[vertices.Length];

            int index = 0;
            foreach (TriangleNet.Geometry.Vertex vertex in mesh.Vertices)
            {
                // The UVs come from the x and z coordinates, so the texture maps in map units.
                vertices[index] = new Vector3((float)vertex.X, INITIAL_HEIGHT, (float)vertex.Y);
                uvs[index].x = vertices[index].x;
                uvs[index].y = vertices[index].z;
                index++;
            }

            NativeArray<int> indexes = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.Persistent);

            index = 0;
            foreach (Triangle triangle in mesh.Triangles)
            {
                float triangleHeight = GetTriangleHeight(triangle);

                for (int i = 0; i < 3; i++)
                {
                    int vertexIndex = triangle.GetVertexID(i);

                    // A vertex shared by several triangles ends at the lowest of their heights.
                    // For example, triangles at 1.2 and 0.8 leave it at 0.8.
                    if (vertices[vertexIndex].y == INITIAL_HEIGHT ||
                        vertices[vertexIndex].y > triangleHeight)
                    {
                        vertices[vertexIndex] = new Vector3(vertices[vertexIndex].x, triangleHeight, vertices[vertexIndex].z);
                    }
                }
                // Indices are written in the order 2, 1, 0, which reverses each triangle's winding
                // relative to Triangle.NET. Each vertex ID is also used directly as an index into
                // the arrays filled above.
                indexes[(index * 3) + 2] = triangle.GetVertexID(0);
                indexes[(index * 3) + 1] = triangle.GetVertexID(1);
                indexes[(index * 3)] = triangle.GetVertexID(2);
                index++;
            }

            Mesh finalMesh = new Mesh();
            finalMesh.vertices = vertices.ToArray();
            finalMesh.uv = uvs;
            finalMesh.SetTriangles(indexes.ToArray(), 0);
            // Normals, bounds and tangents are recalculated only after the vertices, UVs and
            // triangles are set.
            finalMesh.RecalculateNormals();
            finalMesh.name = string.Format("{0} {1} mesh", objectNamePrefix, elementData.Id);
            finalMesh.RecalculateBounds();
            finalMesh.RecalculateTangents();

            // The object initializer sets the parent, layer and tag in one step.
            GameObject elementGO = new GameObject(string.Format("{0} {1}", objectNamePrefix, elementData.Id))
            {
                transform = {
                    parent = parent
                },
                layer = layer,
                tag = tag
            };

            MeshRenderer meshRenderer = elementGO.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = _material;

            MeshFilter meshFilter = elementGO.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = finalMesh;

            // The collider reuses the same mesh instance as the renderer.
            MeshCollider collider = elementGO.AddComponent<MeshCollider>();
            collider.sharedMesh = finalMesh;

            AreaElement area = elementGO.AddComponent<AreaElement>();
            // The area receives the inspector element data before FinishConstruction is called
            // with null.
            area.SetData(_elementData);
            area.FinishConstruction(null);

            elementGO.AddComponent<AreaColisionHelper>();

            vertices.Dispose();
            indexes.Dispose();
            // Clearing the contours makes any later build of this element stop at the
            // empty-contour check.
            elementData.Contours.Clear();
            _workingCoroutinesNumber--;
            yield break;
        }
    }
}
