/*
 * Turns OpenStreetMap building ways and multipolygon relations into extruded mesh objects.
 * LoadData runs an XPath query on a worker task and parses each matching node into an
 * OpenStreetMapBuildingData entry in _elementsData. BuildElementsCoroutine waits until
 * IsGenerating is false, then starts one BuildElementCoroutine per entry. Each of those
 * triangulates the footprint with Triangle.NET, lifts it to terrain height plus building height,
 * and runs BuildWallsJob and GenerateUvArrayJob over shared native lists. It then creates a
 * GameObject with renderer, collider, BuildingElement and RoofPVSpawner, and lowers
 * _workingCoroutinesNumber on every exit path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.CityElements;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapEditor;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using TriangleNet.Geometry;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
	public class BuildingElementsBuilder : OpenStreetMapElementsBuilder
	{
		/// <summary>
		/// XPath predicate on a tag's key, used inside tag[...], so it matches elements carrying
		/// either building key whatever the value.
		/// </summary>
		private const string XPATH_BUILDING_TAGS = "@k=\"building\" or @k=\"building:part\"";
		/// <summary>
		/// Fallback heights in scene units, used when no height was parsed: a building with one
		/// level or fewer gets 4, otherwise BUILDING_LEVEL_HEIGHT per level.
		/// </summary>
		private const int SINGLE_FLOOR_BUILDING_HEIGHT = 4;
		private const int BUILDING_LEVEL_HEIGHT = 3;

		[SerializeField]
		protected ElementData _elementData;
		[SerializeField]
		protected Material _material;

		[SerializeField]
		private ElementData _roofData;
		[SerializeField]
		private GameObject _pvPrefab;

		/// <summary>
		/// Filled by LoadData on a worker thread and read by BuildElementsCoroutine on the main
		/// thread; each load replaces it with a new list.
		/// </summary>
		protected List<OpenStreetMapBuildingData> _elementsData;

		public void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
		{
			// The query runs on the thread-pool task, not the caller's thread. The union selects
			// building ways plus relations that are multipolygons carrying a building key. The
			// running task is kept in _loadDataTask.
			_loadDataTask = Task.Run(() => LoadData(data.SelectNodes("//way[tag[" + XPATH_BUILDING_TAGS + "]]" +
			                                         "| //relation[tag[@k=\"type\"][@v=\"multipolygon\"] and tag[" + XPATH_BUILDING_TAGS + "]]"), cancelationTokenSource)
			);
		}

		#region data generating

		protected override void LoadData(XmlNodeList elementsData, CancellationTokenSource cancelationTokenSource)
		{
			_elementsData = new List<OpenStreetMapBuildingData>();

			for(int i = 0; i < elementsData.Count; i++)
			{
				// Cancellation is checked once per node; returning here keeps the entries parsed
				// so far in _elementsData.
				if(cancelationTokenSource.IsCancellationRequested)
					return;


				OpenStreetMapBuildingData elementData = null;

				XmlNode node = elementsData.Item(i);
				// A node that throws while parsing is logged and skipped, so one malformed element
				// does not stop the rest.
				try
				{
					switch(node.Name)
					{
						case "way":
							elementData = ParseWayElement(node);
							break;
						case "relation":
							elementData = ParseRelationElement(node);
							break;
					}
				}
				catch(Exception e)
				{
					Debug.LogException(e);
				}

				// Unknown node names and parsers that return null leave elementData null, so
				// nothing is added.
				if(elementData != null)
					_elementsData.Add(elementData);
			}
		}
		#endregion

		protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag)
		{
			// Building starts only once IsGenerating is false; a missing or empty list ends the
			// coroutine with nothing built.
			yield return new WaitUntil(() => IsGenerating == false);
			if(_elementsData == null || _elementsData.Count == 0)
				yield break;

			// Per-element coroutines are started without waiting on them, so they run side by side
			// across frames.
			foreach(var elementData in _elementsData)
				StartCoroutine(BuildElementCoroutine(elementData, objectNamePrefix, parent, layer, tag));

			_buildElementsCoroutine = null;
		}

		private OpenStreetMapBuildingData ParseWayElement(XmlNode elementNode)
		{
			OpenStreetMapBuildingData elementData = new OpenStreetMapBuildingData();
			//parse way id
			if(long.TryParse(elementNode.Attributes?["id"]?.Value, out long id))
				elementData.Id = id;

			//parse building levels
			XmlNode levelsElementNode = elementNode.SelectSingleNode("tag[@k=\"building:levels\"]");
			// int.TryParse writes 0 on failure, so a value like "2.5" leaves Levels at 0, the same
			// as a missing tag.
			if(levelsElementNode != null)
				int.TryParse(levelsElementNode.Attributes?["v"]?.Value, out elementData.Levels);

			//parse height
			XmlNode heightElementNode = elementNode.SelectSingleNode("tag[@k=\"height\"]");
			// Non-integer heights such as "12.5" also end as 0, which later triggers the
			// level-based fallback.
			if(heightElementNode != null)
				int.TryParse(heightElementNode.Attributes?["v"]?.Value, out elementData.Height);

			elementData.Contours.Add(GetNodesFromElementXmlNode(elementNode, true));
			// A way whose nodes could not be resolved gives a null contour; returning null makes
			// LoadData drop it.
			if(elementData.Contours[0] == null)
				return null;

			return elementData;
		}

		private OpenStreetMapBuildingData ParseRelationElement(XmlNode elementNode)
		{
			OpenStreetMapBuildingData elementData = new OpenStreetMapBuildingData();
			//parse relation id
			if(long.TryParse(elementNode.Attributes?["id"]?.Value, out long id))
				elementData.Id = id;

			//parse ways for relation:
			//--outers
			XmlNodeList members = elementNode.SelectNodes("member[@type=\"way\"][@role=\"outer\"]");
			if(members == null)
				return null;

			// Relations read no levels or height tags, so their Height stays 0 and they get the
			// fallback height. Each outer ref is looked up among the way children of the
			// relation's parent node, and refs absent from the document are skipped. A member
			// without a ref attribute throws, which drops the whole relation through LoadData's
			// catch.
			for(int i = 0; i < members.Count; i++)
			{
				//find outside way in the whole XmlDocument
				XmlNode wayNode = elementNode.ParentNode.SelectSingleNode("way[@id=\"" + members[i].Attributes["ref"].Value + "\"]");
				if(wayNode != null)
				{
					elementData.Contours.Add(GetNodesFromElementXmlNode(wayNode, true));
				}
			}
			//--inners
			XmlNodeList innerMembers = elementNode.SelectNodes("member[@type=\"way\"][@role=\"inner\"]");
			if(innerMembers != null)
			{
				// ParseHoleContour may return several contours for one inner way. All collected
				// holes are merged by MergeOverlappingHoles before triangulation.
				elementData.Holes = new List<List<Vertex>>();
				foreach(XmlNode innerMember in innerMembers)
				{
					//find inside way in the whole XmlDocument
					XmlNode wayNode = elementNode.ParentNode.SelectSingleNode("way[@id=\"" + innerMember.Attributes["ref"].Value + "\"]");
					if(wayNode != null)
						elementData.Holes.AddRange(ParseHoleContour(GetNodesFromElementXmlNode(wayNode, true)));
				}

				MergeOverlappingHoles(elementData.Holes);
			}

			// A relation whose outer ways were all missing still returns here with no contours;
			// BuildElementCoroutine then exits at its point-count check.
			return elementData;
		}

		/// <summary>
		/// Sums the terrain height at the vertex GetPivot returns for each triangle. The caller
		/// checks that the mesh has at least one triangle, since a count of 0 would give 0/0.
		/// </summary>
		private float CalculateAverageTrianglesHeight(IEnumerable<TriangleNet.Topology.Triangle> triangles)
		{
			int count = 0;
			float height = 0;
			foreach(TriangleNet.Topology.Triangle triangle in triangles)
			{
				count++;
				TriangleNet.Geometry.Vertex vertex = triangle.GetPivot();
				height += MapGeneratorData.Instance.GetPointHeight((float) vertex.X, (float) vertex.Y);
			}

			return height / count;
		}

		private IEnumerator BuildElementCoroutine(OpenStreetMapBuildingData elementData, string objectNamePrefix, Transform parent, int layer, string tag)
		{
			_workingCoroutinesNumber++;
			Polygon polygon = new Polygon();
			foreach(var contour in elementData.Contours)
			{
				// A contour with fewer than three points cannot bound an area and is skipped.
				if(contour.Count < 3)
					continue;
				polygon.Add(new Contour(contour));
			}

			if(polygon.Points.Count < 3)
			{
				_workingCoroutinesNumber--;
				yield break;
			}

			//add inside contours for triangulation
			if(elementData.Holes != null && elementData.Holes.Count > 0)
			{
				// Holes are emptied after being copied into the polygon, so the same
				// OpenStreetMapBuildingData cannot be built again with its holes.
				for(int i = elementData.Holes.Count - 1; i >= 0; i--)
				{
					Contour holeContour = new Contour(elementData.Holes[i]);
					polygon.Add(holeContour, true);
					elementData.Holes[i].Clear();
				}

				elementData.Holes.Clear();
			}

			TriangleNet.Meshing.IMesh mesh = polygon.Triangulate();
			if(mesh.Triangles.Count == 0)
			{
				_workingCoroutinesNumber--;
				yield break;
			}

			// Persistent allocation, because these lists live across the frames the coroutine
			// yields while the jobs run.
			NativeList<Vector3> vertices = new NativeList<Vector3>(Allocator.Persistent);
			NativeList<int> triangles = new NativeList<int>(Allocator.Persistent);

			// Indices come from vertex IDs, which must match the enumeration order of
			// mesh.Vertices used below. The 2,1,0 order reverses Triangle.NET's winding; for
			// example, a triangle with IDs (4,7,9) is written as 9,7,4.
			foreach(var t in mesh.Triangles)
			{
				triangles.Add(t.GetVertexID(2));
				triangles.Add(t.GetVertexID(1));
				triangles.Add(t.GetVertexID(0));
			}

			// Every roof vertex gets the same y, so the roof is flat at the average terrain height
			// plus the building height.
			float avgHeight = CalculateAverageTrianglesHeight(mesh.Triangles);
			foreach(var v in mesh.Vertices)
			{
				// Only the first pass changes Height, because the fallback is never 0. For
				// example, Levels 5 gives 15, while Levels 1 or 0 gives 4.
				if(elementData.Height == 0)
					elementData.Height = elementData.Levels > 1 ? BUILDING_LEVEL_HEIGHT * elementData.Levels : SINGLE_FLOOR_BUILDING_HEIGHT;

				vertices.Add(new Vector3((float) v.X, avgHeight + elementData.Height, (float) v.Y));
			}

			// The job gets the roof lists, which are read again after it completes. When the
			// shared height map does not exist, an empty TempJob array is passed in its place.
			var buildWallsJob = new BuildWallsJob()
			              {
				              VerticesList = vertices,
				              TrianglesList = triangles,
				              TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
				              HeightMapWidth = MapGeneratorData.Instance.HeightMapWidthNativeArray,
				              HeightMapLength = MapGeneratorData.Instance.HeightMapLengthNativeArray,
				              HeightMap = MapGeneratorData.Instance.HeightMapNativeArray.IsCreated ? MapGeneratorData.Instance
					              .HeightMapNativeArray : new NativeArray<float>(0, Allocator.TempJob)
			              };
			JobHandle buildWallsJobHandle = buildWallsJob.Schedule();
			// Polling IsCompleted yields frames instead of blocking the main thread; Complete is
			// still called before the lists are touched.
			yield return new WaitUntil(() => buildWallsJobHandle.IsCompleted);
			buildWallsJobHandle.Complete();
			if(!MapGeneratorData.Instance.HeightMapNativeArray.IsCreated)
				buildWallsJob.HeightMap.Dispose();


			// Allocated after BuildWallsJob completes, so its size matches the vertex count the
			// list holds at that point.
			NativeArray<Vector2> uvArray = new NativeArray<Vector2>(vertices.Length, Allocator.Persistent);

			GenerateUvArrayJob generateUvArrayJob = new GenerateUvArrayJob()
			{
				VerticesList = vertices,
				UvArray = uvArray
			};

			// The dependency handle is already complete here, so the UV job can start at once over
			// every vertex index.
			JobHandle generateUvArrayJobHandle = generateUvArrayJob.Schedule(vertices.Length, buildWallsJobHandle);
			yield return new WaitUntil(() => generateUvArrayJobHandle.IsCompleted);
			generateUvArrayJobHandle.Complete();

			Mesh buildingMesh = new Mesh
			{
				name = $"{objectNamePrefix} {elementData.Id} mesh",
				vertices = vertices.AsArray().ToArray(),
				uv = uvArray.ToArray(),
			};
			buildingMesh.SetTriangles(triangles.AsArray().ToArray(), 0);
			buildingMesh.RecalculateNormals();
			buildingMesh.RecalculateBounds();
			buildingMesh.RecalculateTangents();

			// The mesh already holds managed copies of this data, so the native buffers can be
			// released; skipping this would leak Persistent memory for each building.
			vertices.Dispose();
			triangles.Dispose();
			uvArray.Dispose();

			GameObject buildingObject = new GameObject($"{objectNamePrefix} {elementData.Id}")
										{transform = {parent = parent}, layer = layer, tag = tag};
			buildingObject.AddComponent<MeshRenderer>().sharedMaterial = _material;
			buildingObject.AddComponent<MeshFilter>().sharedMesh = buildingMesh;
			buildingObject.AddComponent<MeshCollider>().sharedMesh = buildingMesh;
			// Every building from this builder shares the same _elementData, _roofData and
			// _pvPrefab.
			BuildingElement newBuildingElement = buildingObject.AddComponent<BuildingElement>();
			newBuildingElement.SetData(_elementData);
			newBuildingElement.SetRoofData(_roofData);
			var rps = buildingObject.AddComponent<RoofPVSpawner>();
			rps.PvPrefab = _pvPrefab;

			_workingCoroutinesNumber--;
		}
	}
}
