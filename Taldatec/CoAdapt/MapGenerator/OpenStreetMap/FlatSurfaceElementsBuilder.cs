/*
 * Builds flat, terrain-following surface meshes from the element data list held by the base class.
 * BuildElementsCoroutine waits until IsGenerating is false, then starts one BuildElementCoroutine
 * per entry and keeps each handle in _buildElementCoroutineList. Each per-element coroutine
 * collects contours and holes through GetContourWithGridVertices and triangulates. It runs
 * GetTriangleInnerGridVerticesJob to get extra points inside the triangles, adds them and
 * triangulates again. It then samples terrain height at every vertex and creates a GameObject with
 * renderer, collider, AreaElement and AreaColisionHelper. Contours and holes are cleared as they
 * are used, and _workingCoroutinesNumber is lowered on every exit path.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Taldatec.CoAdapt.Data.CityElements;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using TriangleNet.Geometry;
using Taldatec.Extensions;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.Data;
using Unity.Collections;
using Unity.Jobs;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
	public class FlatSurfaceElementsBuilder : OpenStreetMapElementsBuilder
	{
		[SerializeField]
		protected ElementData _elementData;
		[SerializeField]
		protected Material _material;

		/// <summary>
		/// Added to every vertex on top of terrain height and HEIGHT_GRASS_OFFSET; at 0, surfaces
		/// sit exactly at that combined level.
		/// </summary>
		protected float _flatElementHeightOffset = 0;

		protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag)
		{
			yield return new WaitUntil(() => IsGenerating == false);
			if(_openStreetMapElementDataList == null || _openStreetMapElementDataList.Count == 0)
				yield break;

			foreach(var elementData in _openStreetMapElementDataList)
				_buildElementCoroutineList.Add(StartCoroutine(BuildElementCoroutine(elementData, objectNamePrefix, parent, layer, tag)));

			_buildElementsCoroutine = null;
		}
		private IEnumerator BuildElementCoroutine(OpenStreetMapElementData elementData, string objectName, Transform parent, int layer, string tag)
		{
			_workingCoroutinesNumber++;
			Polygon polygon = new Polygon();
			// Each contour goes through GetContourWithGridVertices and reaches the polygon only
			// through the callback. The coroutine waits on each call before moving to the next
			// contour.
			foreach(var contour in elementData.Contours)
				yield return GetContourWithGridVertices(contour => polygon.Add(contour), contour);

			// Contours are consumed here, so the same element cannot be rebuilt from this data.
			elementData.Contours.Clear();

			if(polygon.Points.Count < 3)
			{
				_workingCoroutinesNumber--;
			}
			else
			{
				//add inside contours for triangulation
				if(elementData.Holes != null && elementData.Holes.Count > 0)
				{
					for(int i = elementData.Holes.Count - 1; i >= 0; i--)
					{
						// The hole flag makes Triangle.NET leave these regions empty.
						yield return GetContourWithGridVertices(contour => polygon.Add(contour, true),
						       elementData.Holes[i]);
						elementData.Holes[i].Clear();
					}

					elementData.Holes.Clear();
				}

				TriangleNet.Meshing.IMesh mesh = polygon.Triangulate();
				if(mesh.Triangles.Count == 0)
				{
					_workingCoroutinesNumber--;
				}
				else
				{
					NativeArray<int> trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.Persistent);
					NativeArray<Vector2> verticesOryginalArray = new NativeArray<Vector2>(mesh.Vertices.Count, Allocator.Persistent);
					NativeList<Vector2> trianglesInnerVertices = new NativeList<Vector2>(Allocator.Persistent);

					int id = 0;
					// The same reversed winding as for buildings: vertex IDs (4,7,9) are stored as
					// 9,7,4. The index values assume IDs match the mesh.Vertices enumeration
					// order.
					foreach(var t in mesh.Triangles)
					{
						trianglesArray[id * 3 + 2] = t.GetVertexID(0);
						trianglesArray[id * 3 + 1] = t.GetVertexID(1);
						trianglesArray[id * 3] = t.GetVertexID(2);
						id++;
					}

					id = 0;
					foreach(var v in mesh.Vertices)
					{
						verticesOryginalArray[id] = new Vector2((float) v.X, (float) v.Y);
						id++;
					}

					// Fills TrianglesInnerVertices with extra 2D points for the first-pass mesh.
					// The input arrays are disposed right after completion, since only the new
					// points are kept.
					GetTriangleInnerGridVerticesJob job = new GetTriangleInnerGridVerticesJob()
					{
						Vertices = verticesOryginalArray,
						Triangles = trianglesArray,
						TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
						TrianglesInnerVertices = trianglesInnerVertices
					};

					JobHandle getTriangleInnerGridVerticesJobHandle = job.Schedule();
					yield return new WaitUntil(() => getTriangleInnerGridVerticesJobHandle.IsCompleted);
					getTriangleInnerGridVerticesJobHandle.Complete();

					verticesOryginalArray.Dispose();
					trianglesArray.Dispose();

					foreach(Vector2 v in trianglesInnerVertices)
					{
						TriangleNet.Geometry.Vertex innerVertex = new TriangleNet.Geometry.Vertex(v.x, v.y);
						// Each new point gets the next free ID, continuing the numbering after the
						// existing points.
						innerVertex.ID = polygon.Points.Count;
						polygon.Add(innerVertex);
					}

					trianglesInnerVertices.Dispose();

					// The second triangulation includes the inner points, so the mesh is denser
					// and can follow the terrain vertex by vertex.
					mesh = polygon.Triangulate();
					if(mesh.Triangles.Count == 0)
						_workingCoroutinesNumber--;
					else
					{
						foreach(var t in mesh.Triangles)
						{
							t.CorrectRotationInGrid();
						}

						NativeArray<Vector3> vertices = new NativeArray<Vector3>(mesh.Vertices.Count, Allocator.Persistent);
						Vector2[] uv = new Vector2[vertices.Length];

						id = 0;
						foreach(var v in mesh.Vertices)
						{
							// Unlike buildings, each vertex samples its own terrain height. The UV
							// equals world x and z, so a vertex at (12.5, y, 7) gets uv (12.5, 7).
							vertices[id] = new Vector3((float) v.X,
								MapGeneratorData.Instance.GetPointHeight((float) v.X, (float) v.Y) + HEIGHT_GRASS_OFFSET +
								_flatElementHeightOffset, (float) v.Y);
							uv[id].x = vertices[id].x;
							uv[id].y = vertices[id].z;
							id++;
						}

						// trianglesArray was disposed after the job, so it is allocated again for
						// the second mesh.
						trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.Persistent);

						id = 0;
						foreach(var t in mesh.Triangles)
						{
							trianglesArray[id * 3 + 2] = t.GetVertexID(0);
							trianglesArray[id * 3 + 1] = t.GetVertexID(1);
							trianglesArray[id * 3] = t.GetVertexID(2);
							id++;
						}

						Mesh areaMesh = new Mesh();
						areaMesh.vertices = vertices.ToArray();
						areaMesh.uv = uv;
						areaMesh.SetTriangles(trianglesArray.ToArray(), 0);
						areaMesh.RecalculateNormals();
						areaMesh.name = $"{objectName} {elementData.Id} mesh";
						areaMesh.RecalculateBounds();
						areaMesh.RecalculateTangents();

						GameObject areaObject =
							new GameObject($"{objectName} {elementData.Id}") {transform = {parent = parent}, layer = layer, tag = tag};
						areaObject.AddComponent<MeshRenderer>().sharedMaterial = _material;
						areaObject.AddComponent<MeshFilter>().sharedMesh = areaMesh;
						areaObject.AddComponent<MeshCollider>().sharedMesh = areaMesh;
						AreaElement newAreaElement = areaObject.AddComponent<AreaElement>();
						newAreaElement.SetData(_elementData);
						newAreaElement.FinishConstruction();
						areaObject.AddComponent<AreaColisionHelper>();

						vertices.Dispose();
						trianglesArray.Dispose();
						_workingCoroutinesNumber--;
					}
				}
			}
		}
	}		
}
