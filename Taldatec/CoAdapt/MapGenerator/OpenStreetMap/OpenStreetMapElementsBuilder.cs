/*
 * Turns OpenStreetMap XML elements (node, way, relation) into terrain-space vertex contours and
 * holes, and gives derived builders geometry and coroutine helpers. LoadData sends each element,
 * by name, to a parser. Ways resolve their nd references against node siblings under the same
 * parent, and relations collect outer ways as contours and inner ways as holes. Coordinates go
 * through the bounding box in MapGeneratorData.Instance, contours lose repeated and collinear
 * points, and holes are cut at the map edge and merged where they share vertices. Job-backed
 * coroutines add grid vertices along segments and build double-sided meshes, and Stop halts the
 * coroutines that IsGenerating counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.Jobs;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using TriangleNet.Geometry;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Derived builders implement BuildElementsCoroutine. Deriving from MonoBehaviour is what lets
    /// StartCoroutine and StopCoroutine be called here.
    /// </summary>
    public abstract class OpenStreetMapElementsBuilder : MonoBehaviour
    {
        /// <summary>
        /// Vertical offsets that rise from grass to water. GetHighwayHeightOffset returns the path,
        /// footway and road values, so their relative order decides which highway surfaces sit
        /// above others.
        /// </summary>
        protected const float HEIGHT_GRASS_OFFSET = 0.2F;
        protected const float HEIGHT_PATH_OFFSET = 0.25F;
        protected const float HEIGHT_FOOTWAY_OFFSET = 0.3F;
        protected const float HEIGHT_ROAD_OFFSET = 0.35F;
        protected const float HEIGHT_WATER_OFFSET = 0.5F;

        /// <summary>
        /// Together with _workingCoroutinesNumber, this feeds IsGenerating. A null or completed
        /// task counts as idle.
        /// </summary>
        protected Task _loadDataTask;
        /// <summary>
        /// LoadData replaces this list with a new one on every call, so earlier results are dropped
        /// rather than appended to.
        /// </summary>
        protected List<OpenStreetMapElementData> _openStreetMapElementDataList;
        /// <summary>
        /// Nothing here increments this counter; Stop resets it to zero. It gates whether Stop
        /// walks _buildElementCoroutineList at all.
        /// </summary>
        protected int _workingCoroutinesNumber;

        protected Coroutine _buildElementsCoroutine;
        /// <summary>
        /// Per-element coroutines that Stop halts. BuildElements clears the list before it starts a
        /// new run.
        /// </summary>
        protected List<Coroutine> _buildElementCoroutineList = new List<Coroutine>();

        /// <summary>
        /// Bit flags that can be OR-combined. A vertex clamped to a corner gets two flags, for
        /// example OutLeft | OutBottom = 5, which matches none of the single values.
        /// </summary>
        private enum OutOfMapBoundingBoxBytesEnum
        {
            InsideBoundingBox = 0,
            OutLeft = 1,
            OutRight = 2,
            OutBottom = 4,
            OutTop = 8
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||: this reads as (task exists and is not finished) or
        /// (counted coroutines &gt; 0).
        /// </summary>
        public bool IsGenerating => _loadDataTask != null && !_loadDataTask.IsCompleted || _workingCoroutinesNumber > 0;

        /// <summary>
        /// Stops the top-level build coroutine first, then the per-element ones. The per-element
        /// list is only cleared when the counter says some are still running.
        /// </summary>
        public virtual void Stop()
        {
            if (_buildElementsCoroutine != null)
            {
                StopCoroutine(_buildElementsCoroutine);
            }

            if (_workingCoroutinesNumber > 0)
            {
                // Stops coroutines from the end of the list back to the start. The list is cleared
                // in one step afterwards, so no element is removed inside the loop.
                for (int x = _buildElementCoroutineList.Count - 1; x >= 0; x--)
                {
                    StopCoroutine(_buildElementCoroutineList[x]);
                }

                _buildElementCoroutineList.Clear();
                // Zeroing the counter is what makes IsGenerating turn false after a stop, provided
                // no load task is still running.
                _workingCoroutinesNumber = 0;
            }
        }

        /// <summary>
        /// Clears the per-element list and keeps the handle of the new top-level coroutine, so a
        /// later Stop can halt it.
        /// </summary>
        public void BuildElements(string objectNamePrefix, Transform parent, int layer = 0, string tag = "Untagged")
        {
            _buildElementCoroutineList.Clear();
            _buildElementsCoroutine = StartCoroutine(BuildElementsCoroutine(objectNamePrefix, parent, layer, tag));
        }

        protected abstract IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag);

        /// <summary>
        /// Builds a fresh element list from the given XML nodes. Elements with names other than
        /// node, way or relation leave data null and are skipped.
        /// </summary>
        protected virtual void LoadData(XmlNodeList elementsData, CancellationTokenSource cancelationTokenSource)
        {
            _openStreetMapElementDataList = new List<OpenStreetMapElementData>();

            for (int x = 0; x < elementsData.Count; x++)
            {
                // Cancellation is checked once per element. An early return leaves the elements
                // parsed so far in the list.
                if (cancelationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                OpenStreetMapElementData data = null;
                XmlNode itemNode = elementsData.Item(x);

                // A parse exception is logged and only that element is skipped, so one malformed
                // element does not end the whole load.
                try
                {
                    switch (itemNode.Name)
                    {
                        case "node":
                            data = ParseNodeElement(itemNode);
                            break;
                        case "way":
                            data = ParseWayElement(itemNode);
                            break;
                        case "relation":
                            data = ParseRelationElement(itemNode);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                if (data != null)
                {
                    _openStreetMapElementDataList.Add(data);
                }
            }
        }

        /// <summary>
        /// Maps longitude to X and latitude to Y as fractions of the bounding box, scaled to
        /// terrain width and length.
        /// </summary>
        protected Vertex ConvertGeographicCoordinatesToWorldPosition(float latitude, float longitude)
        {
            Vertex result = new Vertex();
            // Mathf.InverseLerp clamps to 0..1. With Left 10, Right 11 and TerrainWidth 1000,
            // longitude 10.25 gives X 250, and longitude 9 clamps to X 0. That clamping is why
            // off-map points later test as on the edge.
            result.X = Mathf.InverseLerp(MapGeneratorData.Instance.MapBoundingBox.Left, MapGeneratorData.Instance.MapBoundingBox.Right, longitude) * MapGeneratorData.Instance.TerrainWidth;
            result.Y = Mathf.InverseLerp(MapGeneratorData.Instance.MapBoundingBox.Bottom, MapGeneratorData.Instance.MapBoundingBox.Top, latitude) * MapGeneratorData.Instance.TerrainLength;
            return result;
        }

        /// <summary>
        /// Returns null when the element has no nd children or the first ref is not numeric.
        /// Otherwise it returns a possibly empty list of filtered terrain vertices.
        /// </summary>
        protected List<Vertex> GetNodesFromElementXmlNode(XmlNode itemNode, bool isContour)
        {
            XmlNodeList ndElements = itemNode.SelectNodes("nd");

            if (ndElements == null || ndElements.Count == 0)
            {
                return null;
            }

            // The first ref id is kept so that a closed contour's repeated final ref can be
            // spotted below.
            if (!long.TryParse(ndElements[0].Attributes["ref"].Value, out long ndElementsFirstElementIdValue))
            {
                return null;
            }

            List<Vertex> vertices = new List<Vertex>();

            for (int x = 0; x < ndElements.Count; x++)
            {
                // Each nd ref is resolved by an XPath search for the node element with that id
                // among the siblings under the same parent.
                XmlNode nodeElement = itemNode.ParentNode.SelectSingleNode("node[@id=" + ndElements[x].Attributes["ref"].Value + "]");

                // Nodes whose id, lat or lon do not parse are skipped. Values are read with the
                // invariant culture, so a dot is always the decimal separator.
                if (!long.TryParse(nodeElement.Attributes["id"].Value, out long nodeElementId) || !float.TryParse(nodeElement.Attributes["lat"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float latitude) || !float.TryParse(nodeElement.Attributes["lon"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float longitude))
                {
                    continue;
                }

                // OSM closed ways repeat the first node ref as the last one. For contours, only
                // the final ref is compared with the first id, and dropping it avoids a duplicate
                // closing vertex.
                if (isContour && x >= ndElements.Count - 1 && nodeElementId == ndElementsFirstElementIdValue)
                {
                    break;
                }

                Vertex vertex = ConvertGeographicCoordinatesToWorldPosition(latitude, longitude);

                // Consecutive identical vertices are collapsed here. Vertices that are equal but
                // not adjacent are left for FilterVerticesList.
                if (vertices.Count == 0 || vertices[^1] != vertex)
                {
                    vertices.Add(vertex);
                }
            }

            // Filtering mutates the list in place before it is returned.
            FilterVerticesList(vertices, isContour);

            return vertices;
        }

        /// <summary>
        /// Maps a highway surface tag, ignoring case, to a height offset. Loose surfaces (unpaved,
        /// ground, gravel, dirt, grass, sand) get the path height, hard paving gets the footway
        /// height, and asphalt or any unlisted surface gets the road height.
        /// </summary>
        protected float GetHighwayHeightOffset(OpenStreetMapHighwayData data)
        {
            if (string.Equals(data.Surface, "asphalt", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_ROAD_OFFSET;
            }

            if (string.Equals(data.Surface, "unpaved", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            if (string.Equals(data.Surface, "paved", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            if (string.Equals(data.Surface, "ground", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            // This is a prefix match, so any surface value that begins with "concrete" gets the
            // footway offset.
            if (data.Surface.StartsWith("concrete", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            if (string.Equals(data.Surface, "paving_stones", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            if (string.Equals(data.Surface, "gravel", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            if (string.Equals(data.Surface, "dirt", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            if (string.Equals(data.Surface, "grass", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            if (string.Equals(data.Surface, "compacted", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            if (string.Equals(data.Surface, "sand", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_PATH_OFFSET;
            }

            if (string.Equals(data.Surface, "footway", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            if (string.Equals(data.Surface, "sett", StringComparison.OrdinalIgnoreCase))
            {
                return HEIGHT_FOOTWAY_OFFSET;
            }

            // Unrecognised surfaces fall back to the highest of the three highway offsets.
            return HEIGHT_ROAD_OFFSET;
        }

        /// <summary>
        /// Splits a hole contour into open runs that start and end at a vertex outside the map on
        /// exactly one side. Runs are then joined where their endpoints meet or overlap. A contour
        /// that yields no runs but has more than two vertices is returned whole.
        /// </summary>
        protected List<List<Vertex>> ParseHoleContour(List<Vertex> holeContour)
        {
            List<List<Vertex>> result = new List<List<Vertex>>();

            int vertexCounter = holeContour.Count;
            int bytesInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(holeContour[0]);

            // Moves the last vertex to index 0 until index 0 is outside the box, so a scan
            // starting from the end does not split an inside run at the list start. vertexCounter
            // limits this to Count passes, which ends the loop for a fully inside contour.
            while (bytesInfo == (int)OutOfMapBoundingBoxBytesEnum.InsideBoundingBox && vertexCounter > 0)
            {
                holeContour.Move(holeContour.Count - 1, 0);
                bytesInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(holeContour[0]);
                vertexCounter--;
            }

            // Starts at 1 and grows by one for each vertex since the last single-side outside
            // vertex. A value above 1 means at least one such vertex lies between two outside
            // ones.
            int lastHoleOutsideBoundingBoxVertexIndex = 1;

            for (int x = holeContour.Count - 1; x >= 0; x--)
            {
                bytesInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(holeContour[x]);

                // Corner vertices carry two flags, so they are counted like inside vertices here.
                if (bytesInfo != (int)OutOfMapBoundingBoxBytesEnum.OutLeft && bytesInfo != (int)OutOfMapBoundingBoxBytesEnum.OutRight && bytesInfo != (int)OutOfMapBoundingBoxBytesEnum.OutTop && bytesInfo != (int)OutOfMapBoundingBoxBytesEnum.OutBottom)
                {
                    lastHoleOutsideBoundingBoxVertexIndex++;
                    continue;
                }

                // Example with [O0, I1, I2, O3, O4]: x=4 and x=3 are outside with the counter at
                // 1, so nothing is cut; I2 and I1 raise it to 3; at O0 it becomes 4 and
                // GetRange(0, 4) yields [O0, I1, I2, O3].
                if (lastHoleOutsideBoundingBoxVertexIndex > 1)
                {
                    lastHoleOutsideBoundingBoxVertexIndex++;

                    if (x + lastHoleOutsideBoundingBoxVertexIndex < holeContour.Count)
                    {
                        result.Add(holeContour.GetRange(x, lastHoleOutsideBoundingBoxVertexIndex));
                    }
                    else
                    {
                        // The run passes the end of the list and continues from index 0. For [O0,
                        // O1, I2, I3], at x=1 the counter is 4, so the tail [O1, I2, I3] is
                        // followed by [O0].
                        int fromEndRangeLength = holeContour.Count - x;

                        result.Add(holeContour.GetRange(x, fromEndRangeLength));
                        result[^1].AddRange(holeContour.GetRange(0, lastHoleOutsideBoundingBoxVertexIndex - fromEndRangeLength));
                    }

                    lastHoleOutsideBoundingBoxVertexIndex = 1;
                }
            }

            // Runs are visited from last to first, and each is compared with the one before it,
            // wrapping to the last run when x is 0. Merged runs are removed, so prevListIndex is
            // worked out from the current Count.
            if (result.Count > 1)
            {
                for (int x = result.Count - 1; x >= 0; x--)
                {
                    int prevListIndex = x != 0 ? x - 1 : result.Count - 1;

                    Vertex thisListFirstPoint = result[x][0];
                    Vertex thisListLastPoint = result[x][^1];
                    Vertex prevListFirstPoint = result[prevListIndex][0];
                    Vertex prevListLastPoint = result[prevListIndex][^1];

                    // When this run ends where the previous run begins, the shared vertex is
                    // dropped from the previous run and this run is put in front of it, forming
                    // one polyline.
                    if (thisListLastPoint == prevListFirstPoint)
                    {
                        result[prevListIndex].RemoveAt(0);
                        result[prevListIndex].InsertRange(0, result[x]);
                        result.RemoveAt(x);

                        continue;
                    }

                    // Compares the first and last X of the two runs in four fixed orderings. Only
                    // when one of these X orderings and one of the same four Y orderings hold is
                    // this run prepended to the previous one without dropping a vertex.
                    if (thisListFirstPoint.X <= prevListFirstPoint.X && thisListFirstPoint.X <= prevListLastPoint.X && thisListLastPoint.X >= prevListFirstPoint.X && thisListLastPoint.X <= prevListLastPoint.X ||
                        thisListFirstPoint.X >= prevListFirstPoint.X && thisListFirstPoint.X >= prevListLastPoint.X && thisListLastPoint.X <= prevListFirstPoint.X && thisListLastPoint.X <= prevListLastPoint.X ||
                        thisListFirstPoint.X >= prevListFirstPoint.X && thisListFirstPoint.X >= prevListLastPoint.X && thisListLastPoint.X <= prevListFirstPoint.X && thisListLastPoint.X >= prevListLastPoint.X ||
                        thisListFirstPoint.X <= prevListFirstPoint.X && thisListFirstPoint.X <= prevListLastPoint.X && thisListLastPoint.X >= prevListFirstPoint.X && thisListLastPoint.X >= prevListLastPoint.X)
                    {
                        bool yCoordsIntersection = true;

                        if (thisListFirstPoint.Y <= prevListFirstPoint.Y &&
                            thisListFirstPoint.Y <= prevListLastPoint.Y &&
                            thisListLastPoint.Y >= prevListFirstPoint.Y &&
                            thisListLastPoint.Y <= prevListLastPoint.Y ||
                            (thisListFirstPoint.Y >= prevListFirstPoint.Y &&
                             thisListFirstPoint.Y >= prevListLastPoint.Y &&
                             thisListLastPoint.Y <= prevListFirstPoint.Y &&
                             thisListLastPoint.Y <= prevListLastPoint.Y) ||
                            (thisListFirstPoint.Y >= prevListFirstPoint.Y &&
                             thisListFirstPoint.Y >= prevListLastPoint.Y &&
                             thisListLastPoint.Y <= prevListFirstPoint.Y &&
                             thisListLastPoint.Y >= prevListLastPoint.Y) ||
                            (thisListFirstPoint.Y <= prevListFirstPoint.Y &&
                             thisListFirstPoint.Y <= prevListLastPoint.Y &&
                             thisListLastPoint.Y >= prevListFirstPoint.Y &&
                             thisListLastPoint.Y >= prevListLastPoint.Y))
                        {
                            yCoordsIntersection = true;
                        }
                        else
                        {
                            yCoordsIntersection = false;
                        }

                        // The run is put in front of the previous run and removed from the result,
                        // so the next pass compares against the shortened list.
                        if (yCoordsIntersection)
                        {
                            result[prevListIndex].InsertRange(0, result[x]);
                            result.RemoveAt(x);
                        }
                    }
                }
            }
            else if (result.Count == 0 && holeContour.Count > 2)
            {
                // The same list instance is added, not a copy, so later changes to the hole are
                // seen through this reference.
                result.Add(holeContour);
            }

            return result;
        }

        /// <summary>
        /// Merges holes pairwise whenever GetContoursCommonVerticesIndexes finds at least two
        /// shared positions. The merged outline replaces the outer hole and the inner one is
        /// removed.
        /// </summary>
        protected void MergeOverlappingHoles(List<List<Vertex>> holesList)
        {
            if (holesList == null || holesList.Count <= 1)
            {
                return;
            }

            for (int ox = 0; ox < holesList.Count; ox++)
            {
                for (int oy = 0; oy < holesList.Count; oy++)
                {
                    if (ox == oy)
                    {
                        continue;
                    }

                    List<IndexesPair> commonVerticesIndexes = GetContoursCommonVerticesIndexes(holesList[ox], holesList[oy]);

                    if (commonVerticesIndexes != null && commonVerticesIndexes.Count > 1)
                    {
                        List<Vertex> result = MergeTwoHoles(holesList[ox], holesList[oy], commonVerticesIndexes);

                        if (result != null && result.Count > 0)
                        {
                            // After the removal, ox-- cancels the outer loop's increment and break
                            // restarts the inner scan, so the outer index is checked again against
                            // the shortened list.
                            holesList[ox] = result;
                            holesList.RemoveAt(oy);
                            ox--;

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One ray-casting step: tells whether the horizontal ray from raycastPoint towards point
        /// crosses the segment at or left of point. Endpoint Y values equal to point.y count as
        /// spanning.
        /// </summary>
        protected bool IsSegmentItersectsWithPointRaycast(Vector2 point, Vector2 raycastPoint, Vector2 segmentStart,
            Vector2 segmentEnd)
        {
            if ((segmentStart.y <= point.y && segmentEnd.y >= point.y) ||
                (segmentEnd.y <= point.y && segmentStart.y >= point.y))
            {
                // When both endpoints are at or left of point.x, any crossing of this Y lies left
                // of the point, so no intersection needs computing.
                if (segmentStart.x <= point.x && segmentEnd.x <= point.x)
                {
                    return true;
                }

                // When only one endpoint is left of the point, the crossing comes from
                // intersecting the infinite lines, and its X decides the result.
                if (segmentStart.x <= point.x || segmentEnd.x <= point.x)
                {
                    var intersectionPoint = IntersectionPointOfTwoLines(raycastPoint, point, segmentStart, segmentEnd);

                    // -Vector2.one is what IntersectionPointOfTwoLines returns for parallel lines,
                    // and that case counts as no crossing.
                    if (intersectionPoint != - Vector2.one && intersectionPoint.x <= point.x)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks every edge of the closed contour, including the edge from the last vertex back to
        /// the first. Each edge runs as a nested coroutine, and its output is added to one list in
        /// edge order.
        /// </summary>
        protected IEnumerator GetContourWithGridVertices(Action<Contour> callback, List<Vertex> contourVertices)
        {
            if (contourVertices == null || contourVertices.Count == 0)
            {
                yield break;
            }

            List<Vertex> resultVertices = new List<Vertex>();
            int nextPointIndex;
            Vector2 segmentStartVector = new Vector2();
            Vector2 segmentEndVector = new Vector2();

            for (int contourVertexIndex = 0; contourVertexIndex < contourVertices.Count; contourVertexIndex++)
            {
                // Wrapping to 0 for the last index is what closes the contour.
                nextPointIndex = contourVertexIndex < contourVertices.Count - 1 ? contourVertexIndex + 1 : 0;
                segmentStartVector.x = (float)contourVertices[contourVertexIndex].X;
                segmentStartVector.y = (float)contourVertices[contourVertexIndex].Y;
                segmentEndVector.x = (float)contourVertices[nextPointIndex].X;
                segmentEndVector.y = (float)contourVertices[nextPointIndex].Y;

                // Yielding the IEnumerator makes Unity run the segment coroutine to its end before
                // the next edge starts. The two Vector2 structs are passed by value, so reusing
                // them on the next pass does not change earlier segments.
                yield return GetContourSegmentVertices(contourSegmentVertices =>
                {
                    resultVertices.AddRange(contourSegmentVertices);
                }, segmentStartVector, segmentEndVector);
            }

            // Passes null rather than an empty Contour when no segment produced vertices.
            callback(resultVertices.Count > 0 ? new Contour(resultVertices) : null);
        }

        /// <summary>
        /// Builds a second mesh from the same vertices with the triangle array after the inversion
        /// job, and hands the combined mesh to the callback. The caller owns and disposes the two
        /// native arrays.
        /// </summary>
        protected IEnumerator ConvertMeshToDoubleSided(Action<Mesh> callback, Mesh originalMesh, NativeArray<Vector3> verticesArray, NativeArray<int> trianglesArray)
        {
            var invertTrianglesListJob = new InvertTrianglesListJob
            {
                TrianglesArray = trianglesArray
            };

            var invertTrianglesListJobHandle = invertTrianglesListJob.Schedule();

            // Polls once per frame instead of blocking the main thread. Complete is still needed
            // before the main thread reads the NativeArray the job wrote.
            while (!invertTrianglesListJobHandle.IsCompleted)
            {
                yield return null;
            }

            invertTrianglesListJobHandle.Complete();

            Mesh invertedMesh = new Mesh
            {
                vertices = verticesArray.ToArray(),
                triangles = trianglesArray.ToArray()
            };

            // Normals are recomputed from the triangles read back after the job.
            invertedMesh.RecalculateNormals();

            callback(CombineMeshes(originalMesh, invertedMesh));
        }

        /// <summary>
        /// Thins a vertex list in place. A point is removed if it repeats a neighbour, lies within
        /// 1 degree of the straight line between its neighbours inside their box, or, when it and
        /// both neighbours are off the map, is collinear with them anywhere along the line.
        /// </summary>
        private void FilterVerticesList(List<Vertex> data, bool isContour)
        {
            // Open lines start at 1 and stop before the last index, so their two endpoints are
            // kept. Contours start at 0 and wrap neighbours at both ends.
            int pointIndex = isContour ? 0 : 1;

            // Count is read again on each pass because removals shrink the list. Nothing more is
            // removed once only two points are left.
            while (pointIndex < (isContour ? data.Count : data.Count - 1) && data.Count > 2)
            {
                int prevPointIndex = pointIndex > 0 ? pointIndex - 1 : data.Count - 1;
                int nextPointIndex = pointIndex < data.Count - 1 ? pointIndex + 1 : 0;

                // After a removal the index stays put, so the next point is checked against the
                // new neighbours.
                if (data[prevPointIndex] == data[pointIndex] || data[pointIndex] == data[nextPointIndex])
                {
                    data.RemoveAt(pointIndex);
                    continue;
                }

                // Example: prev (0,0), point (5,0.04), next (10,0.1). The point is inside the
                // neighbours' box and the bend is about 0.23 degrees, so it is removed.
                if (IsPointLiesOnLineSegment(data[pointIndex], data[prevPointIndex], data[nextPointIndex]))
                {
                    data.RemoveAt(pointIndex);
                    continue;
                }

                int prevPointBoundingBoxInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(data[prevPointIndex]);
                int currentPointBoundingBoxInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(data[pointIndex]);
                int nextPointBoundingBoxInfo = GetCoordinateNodeOutOfMapBoundingBoxByteInfo(data[nextPointIndex]);

                // Three points all flagged off the map that lie on one line, even beyond a
                // neighbour, add nothing to the part inside the map.
                if (currentPointBoundingBoxInfo != (int)(OutOfMapBoundingBoxBytesEnum.InsideBoundingBox) &&
                    prevPointBoundingBoxInfo != (int)(OutOfMapBoundingBoxBytesEnum.InsideBoundingBox) &&
                    nextPointBoundingBoxInfo != (int)(OutOfMapBoundingBoxBytesEnum.InsideBoundingBox) &&
                    IsPointLiesOnLine(data[pointIndex], data[prevPointIndex], data[nextPointIndex]))
                {
                    data.RemoveAt(pointIndex);
                    continue;
                }

                pointIndex++;
            }

            // Removals near the end change the neighbours of index 0, which was checked first.
            // These two passes recheck the seam at both ends of the closed contour.
            if (isContour)
            {
                int firstPoint = 0;
                int firstPointPrev = firstPoint > 0 ? firstPoint - 1 : data.Count - 1;
                int firstPointNext = firstPoint < data.Count - 1 ? firstPoint + 1 : 0;

                // The index checks stop the loop once fewer than three distinct indices remain.
                while (IsPointLiesOnLineSegment(data[firstPoint], data[firstPointPrev], data[firstPointNext]) && firstPoint != firstPointPrev && firstPoint != firstPointNext && firstPointPrev != firstPointNext)
                {
                    data.RemoveAt(firstPoint);

                    firstPointPrev = firstPoint > 0 ? firstPoint - 1 : data.Count - 1;
                    firstPointNext = firstPoint < data.Count - 1 ? firstPoint + 1 : 0;
                }

                int lastPoint = data.Count - 1;
                int lastPointPrev = lastPoint > 0 ? lastPoint - 1 : data.Count - 1;
                int lastPointNext = lastPoint < data.Count - 1 ? lastPoint + 1 : 0;

                // Each removal at the end makes the new last index one smaller, so lastPoint steps
                // down before the neighbours are worked out again.
                while (IsPointLiesOnLineSegment(data[lastPoint], data[lastPointPrev], data[lastPointNext]) && lastPoint != lastPointPrev && lastPoint != lastPointNext && lastPointPrev != lastPointNext)
                {
                    data.RemoveAt(lastPoint);

                    lastPoint -= 1;
                    lastPointPrev = lastPoint > 0 ? lastPoint - 1 : data.Count - 1; 
                    lastPointNext = lastPoint < data.Count - 1 ? lastPoint + 1 : 0;
                }
            }

            if (!isContour && data.Count > 1 && data[^2] == data[^1])
            {
                data.RemoveAt(pointIndex);
            }
        }

        /// <summary>
        /// v1 runs from the first point to this point, v2 from this point to the second point, and
        /// v3 from the second point to this point. A v1/v2 angle under 1 degree means a
        /// near-straight path through the point. A v1/v3 angle under 1 degree means the point lies
        /// beyond an end on the same line.
        /// </summary>
        private bool IsPointLiesOnLine(Vertex point, Vertex segmentFirstPoint, Vertex segmentSecondPoint)
        {
            Vector2 v1 = new Vector2((float)(point.X - segmentFirstPoint.X), (float)(point.Y - segmentFirstPoint.Y));
            Vector2 v2 = new Vector2((float)(segmentSecondPoint.X - point.X), (float)(segmentSecondPoint.Y - point.Y));
            Vector2 v3 = new Vector2((float)(point.X - segmentSecondPoint.X), (float)(point.Y - segmentSecondPoint.Y));

            return Vector2.Angle(v1, v2) < 1F || Vector2.Angle(v1, v3) < 1F;
        }

        private bool IsPointLiesOnLineSegment(Vertex point, Vertex segmentFirstPoint, Vertex segmentSecondPoint)
        {
            // This axis-aligned box test comes first, so a point outside the box spanned by the
            // two ends is rejected. The angle test then mainly catches points between them.
            if ((point.X > segmentFirstPoint.X && point.X > segmentSecondPoint.X) || (point.X < segmentFirstPoint.X && point.X < segmentSecondPoint.X) || (point.Y > segmentFirstPoint.Y && point.Y > segmentSecondPoint.Y) || (point.Y < segmentFirstPoint.Y && point.Y < segmentSecondPoint.Y))
            {
                return false;
            }

            Vector2 v1 = new Vector2((float)(point.X - segmentFirstPoint.X), (float)(point.Y - segmentFirstPoint.Y));
            Vector2 v2 = new Vector2((float)(segmentSecondPoint.X - point.X), (float)(segmentSecondPoint.Y - point.Y));
            Vector2 v3 = new Vector2((float)(point.X - segmentSecondPoint.X), (float)(point.Y - segmentSecondPoint.Y));

            return Vector2.Angle(v1, v2) < 1F || Vector2.Angle(v1, v3) < 1F;
        }

        /// <summary>
        /// Joins the two meshes with identity transforms, so both keep their vertex positions. The
        /// inverted mesh comes first in the combine array.
        /// </summary>
        private Mesh CombineMeshes(Mesh mesh, Mesh invertedMesh)
        {
            CombineInstance[] combine = new[]
            {
                new CombineInstance
                {
                    mesh = invertedMesh,
                    transform = Matrix4x4.identity
                },
                new CombineInstance
                {
                    mesh = mesh,
                    transform = Matrix4x4.identity
                }
            };

            Mesh combinedMesh = new Mesh();
            combinedMesh.CombineMeshes(combine);
            return combinedMesh;
        }

        /// <summary>
        /// Gives a single-vertex contour for a node inside the map box. A node outside it returns
        /// null. A node whose id, lat or lon does not parse returns data with no vertex added.
        /// </summary>
        private OpenStreetMapElementData ParseNodeElement(XmlNode elementNode)
        {
            OpenStreetMapElementData data = new OpenStreetMapElementData();

            if (long.TryParse(elementNode.Attributes["id"]?.Value, out var elementNodeIdValue))
            {
                data.Id = elementNodeIdValue;
            }

            if (long.TryParse(elementNode.Attributes["id"].Value, out long nodeElementId) && float.TryParse(elementNode.Attributes["lat"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float latitude) && float.TryParse(elementNode.Attributes["lon"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float longitude))
            {
                // These comparisons are strict, so a node exactly on the box edge is rejected as
                // well.
                if (longitude <= MapGeneratorData.Instance.MapBoundingBox.Left || longitude >= MapGeneratorData.Instance.MapBoundingBox.Right || latitude <= MapGeneratorData.Instance.MapBoundingBox.Bottom || latitude >= MapGeneratorData.Instance.MapBoundingBox.Top)
                {
                    return null;
                }

                // A vertex is added to index 0 only after a contour list exists there.
                if (data.Contours.Count == 0)
                {
                    data.Contours.Add(new List<Vertex>());
                }

                data.Contours[0].Add(ConvertGeographicCoordinatesToWorldPosition(latitude, longitude));
            }

            return data;
        }

        /// <summary>
        /// A way becomes a single closed contour. The element is dropped only when node lookup
        /// returns null; an empty but non-null list is kept.
        /// </summary>
        private OpenStreetMapElementData ParseWayElement(XmlNode elementNode)
        {
            OpenStreetMapElementData data = new OpenStreetMapElementData();

            if (long.TryParse(elementNode.Attributes["id"]?.Value, out var elementNodeIdValue))
            {
                data.Id = elementNodeIdValue;
            }

            data.Contours.Add(GetNodesFromElementXmlNode(elementNode, true));

            return data.Contours[0] != null ? data : null;
        }

        /// <summary>
        /// A multipolygon-style relation: outer way members become contours, and inner way members
        /// become cut and merged holes.
        /// </summary>
        private OpenStreetMapElementData ParseRelationElement(XmlNode elementNode)
        {
            OpenStreetMapElementData data = new OpenStreetMapElementData();

            if (long.TryParse(elementNode.Attributes["id"]?.Value, out var elementNodeIdValue))
            {
                data.Id = elementNodeIdValue;
            }

            // A relation with no outer way member gives no element at all.
            if (elementNode.SelectSingleNode("member[@type=\"way\"][@role=\"outer\"]") == null)
            {
                return null;
            }

            XmlNodeList outerNodes = elementNode.SelectNodes("member[@type=\"way\"][@role=\"outer\"]");

            if (outerNodes == null)
            {
                return null;
            }

            for (int x = 0; x < outerNodes.Count; x++)
            {
                // Each member ref is looked up as a way element under the same parent, so members
                // missing from the document are skipped.
                XmlNode wayNode = elementNode.ParentNode.SelectSingleNode("way[@id=\"" + outerNodes[x].Attributes["ref"].Value + "\"]");

                if (wayNode != null)
                {
                    List<Vertex> landshapeContourData = GetNodesFromElementXmlNode(wayNode, true);

                    // Fewer than three vertices cannot enclose an area, so such outer rings are
                    // left out. The relation is still returned even if every outer ring is left
                    // out.
                    if (landshapeContourData != null && landshapeContourData.Count >= 3)
                    {
                        data.Contours.Add(landshapeContourData);
                    }
                }
            }

            XmlNodeList innerNodes = elementNode.SelectNodes("member[@type=\"way\"][@role=\"inner\"]");

            if (innerNodes != null)
            {
                // Holes is set to a new list whenever inner members are queried, even if none
                // resolve.
                data.Holes = new List<List<Vertex>>();

                foreach (XmlNode nodeElement in innerNodes)
                {
                    XmlNode wayNode = elementNode.ParentNode.SelectSingleNode("way[@id=\"" + nodeElement.Attributes["ref"].Value + "\"]");

                    if (wayNode != null)
                    {
                        List<Vertex> holesContourData = GetNodesFromElementXmlNode(wayNode, true);

                        if (holesContourData != null && holesContourData.Count > 0)
                        {
                            // One inner way can yield several hole pieces once ParseHoleContour
                            // cuts it at the map edge.
                            data.Holes.AddRange(ParseHoleContour(holesContourData));
                        }
                    }
                }

                // Runs once after all inner ways are added, so pieces from different ways can
                // merge with each other.
                MergeOverlappingHoles(data.Holes);
            }
            return data;
        }

        /// <summary>
        /// Flags which sides of the terrain a vertex touches or passes. Because positions are
        /// clamped, an off-map point lands exactly on 0 or the far edge, which is why the tests use
        /// &lt;= and &gt;=.
        /// </summary>
        private int GetCoordinateNodeOutOfMapBoundingBoxByteInfo(Vertex nodePosition)
        {
            int info = (int)OutOfMapBoundingBoxBytesEnum.InsideBoundingBox;

            if (nodePosition.X <= 0)
            {
                info |= (int)OutOfMapBoundingBoxBytesEnum.OutLeft;
            }

            // The right edge is taken as HeightMapWidth * TileSize, while the top edge uses
            // TerrainLength.
            if (nodePosition.X >= MapGeneratorData.Instance.HeightMapWidth * MapGeneratorData.Instance.TileSize)
            {
                info |= (int)OutOfMapBoundingBoxBytesEnum.OutRight;
            }

            if (nodePosition.Y <= 0)
            {
                info |= (int)OutOfMapBoundingBoxBytesEnum.OutBottom;
            }

            if (nodePosition.Y >= MapGeneratorData.Instance.TerrainLength)
            {
                info |= (int)OutOfMapBoundingBoxBytesEnum.OutTop;
            }

            return info;
        }
        
        /// <summary>
        /// Gives the order of the first two shared positions on the first hole. Example with Count
        /// 6 and indices 0 and 5: each index is shifted by one with wrap, giving 1 and 0, so the
        /// sign is 1, where the raw 0 - 5 would give -1.
        /// </summary>
        private float GetCommonVerticesFirstHoleDirectionSign(List<IndexesPair> commonVertices, List<Vertex> firstHole)
        {
            if (commonVertices[0].FirstIndex == 0 && commonVertices[1].FirstIndex == firstHole.Count - 1 || commonVertices[0].FirstIndex == firstHole.Count - 1 && commonVertices[1].FirstIndex == 0)
            {
                int secondIndex = commonVertices[0].FirstIndex < firstHole.Count - 1 ? commonVertices[0].FirstIndex + 1 : 0;
                int firstIndex = commonVertices[1].FirstIndex < firstHole.Count - 1 ? commonVertices[1].FirstIndex + 1 : 0;

                return Mathf.Sign(secondIndex - firstIndex);
            }

            // Mathf.Sign returns 1 for zero. This method is only reached with at least two pairs,
            // because MergeOverlappingHoles requires more than one.
            return Mathf.Sign(commonVertices[0].FirstIndex - commonVertices[1].FirstIndex);
        }

        /// <summary>
        /// Same rule as the first-hole version, applied to SecondIndex and the second hole's Count.
        /// </summary>
        private float GetCommonVerticesSecondHoleDirectionSign(List<IndexesPair> commonVertices, List<Vertex> secondHole)
        {
            if (commonVertices[0].SecondIndex == 0 && commonVertices[1].SecondIndex == secondHole.Count - 1 || commonVertices[0].SecondIndex == secondHole.Count - 1 && commonVertices[1].SecondIndex == 0)
            {
                int secondIndex = commonVertices[0].SecondIndex < secondHole.Count - 1 ? commonVertices[0].SecondIndex + 1 : 0;
                int firstIndex = commonVertices[1].SecondIndex < secondHole.Count - 1 ? commonVertices[1].SecondIndex + 1 : 0;

                return Mathf.Sign(secondIndex - firstIndex);
            }

            return Mathf.Sign(commonVertices[0].SecondIndex - commonVertices[1].SecondIndex);
        }

        /// <summary>
        /// Pairs each vertex of the first contour that also appears in the second with the index of
        /// its first match there. Duplicate pairs are skipped.
        /// </summary>
        private List<IndexesPair> GetContoursCommonVerticesIndexes(List<Vertex> firstContour, List<Vertex> secondContour)
        {
            List<IndexesPair> commonVertices = new List<IndexesPair>();

            for (int x = 0; x < firstContour.Count; x++)
            {
                if (!secondContour.Contains(firstContour[x]))
                {
                    continue;
                }

                IndexesPair newPair = new IndexesPair(x, secondContour.IndexOf(firstContour[x]));

                if (!commonVertices.Contains(newPair))
                {
                    commonVertices.Add(newPair);
                }
            }

            // With exactly one shared vertex, first-contour vertices lying on the second contour's
            // adjacent edges are added, so a hole touching another along an edge still gets two or
            // more pairs.
            InsertSegmentsCommonVerticesToContoursCommonVerticesList(commonVertices, firstContour, secondContour);

            if (commonVertices.Count == 0)
            {
                return null;
            }

            // Pairs at the end of the list whose FirstIndex counts down from the last index of the
            // first contour are passed to Move with index 0. The loop stops at the first pair that
            // breaks that descending run.
            for (int x = firstContour.Count - 1; x >= 0; x--)
            {
                if (commonVertices[^1].FirstIndex != x)
                {
                    break;
                }

                commonVertices.Move(commonVertices.Count - 1, 0);
            }

            return commonVertices;
        }

        /// <summary>
        /// Searches in the positive direction first, then the negative one. The negative search
        /// starts from the same single pair, since startIndex 0 still refers to it.
        /// </summary>
        private void InsertSegmentsCommonVerticesToContoursCommonVerticesList(List<IndexesPair> commonVertices, List<Vertex> firstContour, List<Vertex> secondContour)
        {
            if (commonVertices.Count == 1)
            {
                List<IndexesPair> positiveDirectionSegmentList = GetSegmentCommonIndexes(0, 1, commonVertices, firstContour, secondContour);

                if (positiveDirectionSegmentList != null)
                {
                    commonVertices.AddRange(positiveDirectionSegmentList);
                }

                List<IndexesPair> negativeDirectionSegmentList = GetSegmentCommonIndexes(0, -1, commonVertices, firstContour, secondContour);

                if (negativeDirectionSegmentList != null)
                {
                    commonVertices.AddRange(negativeDirectionSegmentList);
                }
            }
        }

        /// <summary>
        /// Walks the first contour away from a shared vertex, collecting vertices that lie on the
        /// second contour's edge from the shared vertex to its neighbour. secondI stays on that
        /// neighbour for the whole walk.
        /// </summary>
        private List<IndexesPair> GetSegmentCommonIndexes(int startIndex, int direction, List<IndexesPair> commonVertices, List<Vertex> firstContour, List<Vertex> secondContour)
        {
            List<IndexesPair> result = new List<IndexesPair>();
            // Only the sign is kept, so the walk moves one index per step.
            direction = (int)Mathf.Sign(direction);

            int firstI = commonVertices[startIndex].FirstIndex + direction;
            // Wraps the index into range. Example with 8 vertices: 0 - 1 becomes 7, and 7 + 1
            // becomes 0.
            firstI = firstI < 0 ? firstI + firstContour.Count : firstI >= firstContour.Count ? firstI - firstContour.Count : firstI;

            int secondI = commonVertices[startIndex].SecondIndex + direction;
            secondI = secondI < 0 ? secondI + secondContour.Count : secondI >= secondContour.Count ? secondI - secondContour.Count : secondI;

            // The walk ends at the neighbour vertex itself, at a pair already collected (which
            // ends a full lap), or at the first vertex off the edge.
            while (firstContour[firstI] != secondContour[secondI] && !result.Contains(new IndexesPair(firstI, secondI)) && IsPointLiesOnLineSegment(firstContour[firstI], secondContour[commonVertices[startIndex].SecondIndex], secondContour[secondI]))
            {
                result.Add(new IndexesPair(firstI, secondI));

                firstI += direction;
                firstI = firstI < 0 ? firstI + firstContour.Count : firstI >= firstContour.Count ? firstI - firstContour.Count : firstI;
            }

            // When nothing was found, the second contour's neighbour on the other side is tried,
            // since the two contours may wind in opposite directions.
            if (result.Count == 0)
            {
                firstI = commonVertices[startIndex].FirstIndex + direction;
                firstI = firstI < 0 ? firstI + firstContour.Count : firstI >= firstContour.Count ? firstI - firstContour.Count : firstI;

                secondI = commonVertices[startIndex].SecondIndex - direction;
                secondI = secondI < 0 ? secondI + secondContour.Count : secondI >= secondContour.Count ? secondI - secondContour.Count : secondI;

                while (firstContour[firstI] != secondContour[secondI] && !result.Contains(new IndexesPair(firstI, secondI)) && IsPointLiesOnLineSegment(firstContour[firstI], secondContour[commonVertices[startIndex].SecondIndex], secondContour[secondI]))
                {
                    result.Add(new IndexesPair(firstI, secondI));

                    firstI += direction;
                    firstI = firstI < 0 ? firstI + firstContour.Count : firstI >= firstContour.Count ? firstI - firstContour.Count : firstI;
                }
            }
           
            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Traces one outline around two holes that share vertices. It follows the second hole away
        /// from the shared stretch, switches to the other hole at each shared index, and stops at
        /// the pair that ends the leading shared run.
        /// </summary>
        private List<Vertex> MergeTwoHoles(List<Vertex> firstHole, List<Vertex> secondHole, List<IndexesPair> commonVertices)
        {
            // If the first hole's start vertex lies strictly inside the second hole, each pair is
            // swapped and the roles are exchanged, so the trace starts from a vertex outside the
            // other hole.
            if (!secondHole.Contains(firstHole[0]) && IsPointInsideContour(firstHole[0], secondHole))
            {
                foreach (IndexesPair item in commonVertices)
                {
                    item.Swap();
                }

                return MergeTwoHoles(secondHole, firstHole, commonVertices);
            }

            List<Vertex> result = new List<Vertex>();

            // The first hole is walked against the order of its shared indices and the second hole
            // along the sign its shared indices give.
            int firstHoleMergeDirection = -(int)GetCommonVerticesFirstHoleDirectionSign(commonVertices, firstHole);
            int secondHoleMergeDirection = (int)GetCommonVerticesSecondHoleDirectionSign(commonVertices, secondHole);

            bool addFromFirstArray = false;
            int setCommonVertexListItemIndex = 0;
            int firstArrayIndex = -1;

            // currentSecondHoleIndex only probes ahead to find how far the leading shared run
            // reaches. The trace itself starts from secondArrayIndex.
            int secondArrayIndex = commonVertices[setCommonVertexListItemIndex].SecondIndex;
            int currentSecondHoleIndex = secondArrayIndex + secondHoleMergeDirection;

            if (currentSecondHoleIndex >= secondHole.Count)
            {
                currentSecondHoleIndex = 0;
            }
            else if (currentSecondHoleIndex < 0)
            {
                currentSecondHoleIndex = secondHole.Count - 1;
            }

            // Moves the stop pair forward for as long as the next pair's SecondIndex is the next
            // step on the second hole. Example: pairs with SecondIndex 4, 3, 2 and direction -1
            // end at the third pair.
            while (setCommonVertexListItemIndex < commonVertices.Count - 1)
            {
                if (currentSecondHoleIndex == commonVertices[setCommonVertexListItemIndex + 1].SecondIndex)
                {
                    setCommonVertexListItemIndex += 1;
                    currentSecondHoleIndex += secondHoleMergeDirection;

                    if (currentSecondHoleIndex >= secondHole.Count)
                    {
                        currentSecondHoleIndex = 0;
                    }
                    else if (currentSecondHoleIndex < 0)
                    {
                        currentSecondHoleIndex = secondHole.Count - 1;
                    }
                }
                else
                {
                    break;
                }
            }

            // firstArrayIndex starts at -1 and the loop runs until both cursors equal the stop
            // pair. The flag forces the first pass whatever the cursors hold.
            bool firstArrayFirstStep = true;

            while (firstArrayFirstStep || (!firstArrayFirstStep && (firstArrayIndex != commonVertices[setCommonVertexListItemIndex].FirstIndex || secondArrayIndex != commonVertices[setCommonVertexListItemIndex].SecondIndex)))
            {
                if (addFromFirstArray)
                {
                    result.Add(firstHole[firstArrayIndex]);

                    firstArrayIndex += firstHoleMergeDirection;

                    if (firstArrayIndex >= firstHole.Count)
                    {
                        firstArrayIndex = 0;
                    }
                    else if (firstArrayIndex < 0)
                    {
                        firstArrayIndex = firstHole.Count - 1;
                    }

                    // Reaching any shared FirstIndex moves the cursor onto the matching index of
                    // the second hole and flips the side. Only the first matching pair is used.
                    foreach (IndexesPair item in commonVertices.Where(item => item.FirstIndex == firstArrayIndex))
                    {
                        secondArrayIndex = item.SecondIndex;
                        addFromFirstArray = !addFromFirstArray;
                        break;
                    }
                }
                else
                {
                    result.Add(secondHole[secondArrayIndex]);

                    secondArrayIndex += secondHoleMergeDirection;

                    if (secondArrayIndex >= secondHole.Count)
                    {
                        secondArrayIndex = 0;
                    }
                    else if (secondArrayIndex < 0)
                    {
                        secondArrayIndex = secondHole.Count - 1;
                    }

                    // Same switch in the other direction: reaching a shared SecondIndex jumps to
                    // its FirstIndex on the first hole.
                    foreach (IndexesPair item in commonVertices.Where(item => item.SecondIndex == secondArrayIndex))
                    {
                        firstArrayIndex = item.FirstIndex;
                        addFromFirstArray = !addFromFirstArray;
                        break;
                    }
                }

                if (firstArrayFirstStep)
                {
                    firstArrayFirstStep = false;
                }
            }

            // A stop pair from the edge search links two different vertices. Whichever of them the
            // trace has not already added is appended so the outline closes.
            if (firstHole[commonVertices[setCommonVertexListItemIndex].FirstIndex] != secondHole[commonVertices[setCommonVertexListItemIndex].SecondIndex])
            {
                if (!result.Contains(firstHole[commonVertices[setCommonVertexListItemIndex].FirstIndex]))
                {
                    result.Add(firstHole[commonVertices[setCommonVertexListItemIndex].FirstIndex]);
                }

                if (!result.Contains(secondHole[commonVertices[setCommonVertexListItemIndex].SecondIndex]))
                {
                    result.Add(secondHole[commonVertices[setCommonVertexListItemIndex].SecondIndex]);
                }
            }

            return result;
        }

        /// <summary>
        /// Even-odd test: counts crossings of a leftward ray that starts 1 unit left of the
        /// contour's bounding box. Example: for the square (0,0), (10,0), (10,10), (0,10) and point
        /// (5,5), only the edge at x 0 counts, giving 1, which is inside.
        /// </summary>
        private bool IsPointInsideContour(Vertex point, List<Vertex> contour)
        {
            Vector2 leftPointCoords = new Vector2(contour.GetBoundingBox().Left - 1F, (float)point.Y);
            int segmentsIntersectionsCounter = 0;

            for (int x = 0; x < contour.Count; x++)
            {
                int nextPointIndex = x + 1 >= contour.Count ? 0 : x + 1;
                Vector2 pointPosition = point.ToVector2();

                Vector2 segmentStartPointPosition = contour[x].ToVector2();
                Vector2 segmentEndPointPosition = contour[nextPointIndex].ToVector2();

                // Edges starting at the point's height are skipped, so a vertex on the ray is
                // counted through one of its edges rather than both.
                if (pointPosition.y == segmentStartPointPosition.y)
                {
                    continue;
                }

                if (IsSegmentItersectsWithPointRaycast(pointPosition, leftPointCoords, segmentStartPointPosition, segmentEndPointPosition))
                {
                    segmentsIntersectionsCounter++;
                }
            }

            return segmentsIntersectionsCounter % 2 != 0;
        }

        /// <summary>
        /// Writes each infinite line as a*x + b*y = c and solves the pair with Cramer's rule. The
        /// result may lie outside both segments.
        /// </summary>
        private Vector2 IntersectionPointOfTwoLines(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointA, Vector2 line2PointB)
        {
            float a1 = line1PointB.y - line1PointA.y;
            float b1 = line1PointA.x - line1PointB.x;
            float c1 = a1 * line1PointA.x + b1 * line1PointA.y;
    
            float a2 = line2PointB.y - line2PointA.y;
            float b2 = line2PointA.x - line2PointB.x;
            float c2 = a2 * line2PointA.x + b2 * line2PointA.y;
    
            // A zero determinant means parallel or identical lines, which have no single crossing.
            float det = a1 * b2 - a2 * b1;

            if (det != 0)
            {
                return new Vector2
                {
                    x = (b2 * c1 - b1 * c2) / det,
                    y = (a1 * c2 - a2 * c1) / det
                };
            }

            return - Vector2.one;
        }

        /// <summary>
        /// Produces the start vertex plus vertices added by two jobs along one segment, then a
        /// sorting job. Each container lives for one segment and is disposed after the callback.
        /// </summary>
        private IEnumerator GetContourSegmentVertices(Action<List<Vertex>> callback, Vector2 segmentStartVector, Vector2 segmentEndVector)
        {
            // Persistent allocation is used because these containers stay alive across the frames
            // the coroutine waits through.
            NativeArray<BoundingBox> boundBox = new NativeArray<BoundingBox>(1, Allocator.Persistent);
            NativeArray<Vector2> line1PointA = new NativeArray<Vector2>(1, Allocator.Persistent);
            NativeArray<Vector2> line1PointB = new NativeArray<Vector2>(1, Allocator.Persistent);
            NativeArray<Vector2> line2PointC = new NativeArray<Vector2>(1, Allocator.Persistent);
            NativeArray<Vector2> line2PointD = new NativeArray<Vector2>(1, Allocator.Persistent);
            NativeArray<bool> isFirstLine = new NativeArray<bool>(1, Allocator.Persistent);
            NativeList<Vector2> contourSegmentVertices = new NativeList<Vector2>(Allocator.Persistent);

            // True when the segment does not rise as x grows, for example (0,10) to (5,2). That
            // case fills Line1, and a rising segment fills Line2, each ordered left to right.
            isFirstLine[0] = segmentStartVector.x <= segmentEndVector.x && segmentStartVector.y >= segmentEndVector.y || segmentEndVector.x <= segmentStartVector.x && segmentEndVector.y >= segmentStartVector.y;

            if (isFirstLine[0])
            {
                line1PointA[0] = segmentStartVector.x < segmentEndVector.x ? segmentStartVector : segmentEndVector;
                line1PointB[0] = segmentStartVector.x < segmentEndVector.x ? segmentEndVector : segmentStartVector;
            }
            else
            {
                line2PointC[0] = segmentStartVector.x < segmentEndVector.x ? segmentStartVector : segmentEndVector;
                line2PointD[0] = segmentStartVector.x < segmentEndVector.x ? segmentEndVector : segmentStartVector;
            }

            // For a falling segment the left point is the top and the right point the bottom.
            // Example: (0,10) to (5,2) gives Left 0, Right 5, Bottom 2, Top 10.
            boundBox[0] = new BoundingBox
            {
                Left = isFirstLine[0] ? line1PointA[0].x : line2PointC[0].x,
                Right = isFirstLine[0] ? line1PointB[0].x : line2PointD[0].x,
                Bottom = isFirstLine[0] ? line1PointB[0].y : line2PointC[0].y,
                Top = isFirstLine[0] ? line1PointA[0].y : line2PointD[0].y
            };

            // The segment's start vertex is added before the jobs run. The end vertex arrives as
            // the next segment's start, since GetContourWithGridVertices closes the loop.
            contourSegmentVertices.Add(ref segmentStartVector);

            var insertHorizontalSegmentVerticesJob = new InsertContourHorizontalSegmentVerticesJob
            {
                TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
                IsFirstLine = isFirstLine,
                Line1PointA = line1PointA,
                Line1PointB = line1PointB,
                Line2PointC = line2PointC,
                Line2PointD = line2PointD,
                ContourLineBoundingBox = boundBox,
                SegmentVectors = contourSegmentVertices
            };

            var insertHorizontalSegmentVerticesJobHandle = insertHorizontalSegmentVerticesJob.Schedule();

            yield return new WaitUntil(() => insertHorizontalSegmentVerticesJobHandle.IsCompleted);

            insertHorizontalSegmentVerticesJobHandle.Complete();

            var insertVerticalSegmentVerticesJob = new InsertContourVerticalSegmentVerticesJob
            {
                TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
                IsFirstLine = isFirstLine,
                Line1PointA = line1PointA,
                Line1PointB = line1PointB,
                Line2PointC = line2PointC,
                Line2PointD = line2PointD,
                ContourLineBoundingBox = boundBox,
                SegmentVectors = contourSegmentVertices
            };

            // Each job is scheduled with the previous handle as its dependency, so all three work
            // on the same list in order.
            var insertVerticalSegmentVerticesJobHandle = insertVerticalSegmentVerticesJob.Schedule(insertHorizontalSegmentVerticesJobHandle);

            yield return new WaitUntil(() => insertVerticalSegmentVerticesJobHandle.IsCompleted);

            insertVerticalSegmentVerticesJobHandle.Complete();

            var sortContourSegmentVertexListJob = new SortContourSegmentVertexListJob
            {
                ContourSegmentVertices = contourSegmentVertices
            };

            var sortContourSegmentVertexListJobHandle = sortContourSegmentVertexListJob.Schedule(insertVerticalSegmentVerticesJobHandle);

            yield return new WaitUntil(() => sortContourSegmentVertexListJobHandle.IsCompleted);

            sortContourSegmentVertexListJobHandle.Complete();

            // The callback runs before the containers are disposed, and they are freed as soon as
            // it returns.
            callback(sortContourSegmentVertexListJob.ContourSegmentVertices.ToVertexList());

            boundBox.Dispose();
            line1PointA.Dispose();
            line1PointB.Dispose();
            line2PointC.Dispose();
            line2PointD.Dispose();
            isFirstLine.Dispose();
            contourSegmentVertices.Dispose();
        }
    }
}
