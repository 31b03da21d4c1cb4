/*
 * Turns highway ways and multipolygon relations from an OpenStreetMap XML document into Unity mesh
 * objects. LoadData runs an XPath query on a background task. Each matched way becomes either a
 * path (a centreline plus a half-width) or an area. Each relation becomes outer contours, joined
 * end to end, plus holes. The results go into _elementsData. BuildElementsCoroutine later waits
 * for IsGenerating to be false and starts one coroutine per element. A path is first widened into
 * polygon rings by GenerateContour, while an area uses its contours directly. Both are
 * triangulated, given extra interior points by a job, triangulated again, lifted to terrain height
 * and wrapped in a GameObject with a mesh, collider and a material chosen from the surface tag;
 * _workingCoroutinesNumber is raised while each build coroutine works and lowered when it finishes
 * or stops early.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using Taldatec.CoAdapt.MapGenerator.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using TriangleNet.Geometry;
using UnityEngine;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using Unity.Collections;
using Unity.Jobs;
using System.Threading.Tasks;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
	public class HighwayElementsBuilder : OpenStreetMapElementsBuilder
	{
		/// <summary>
		/// Orientation of the first closed loop in a path's vertex list. GenerateContour negates
		/// its offsets for Counterclockwise so that, with the direction GetLoopDirection estimates,
		/// the positive offset lies outside the loop. None means no vertex repeats.
		/// </summary>
		private enum LoopState
		{
			None,
			Counterclockwise,
			Clockwise
		}

		/// <summary>
		/// Per-lane widths that GetWidth multiplies by Lanes; the result is the offset
		/// GenerateContour applies to each side of the centreline. Worked values: tertiary 4 *
		/// 0.425 = 1.7, service 2.5, track 2 (integer division 4 / 2), unclassified 3.5.
		/// </summary>
		private const int WIDTH_RESIDENTIAL_ROAD = 4;
		private const float WIDTH_TERRIARY_ROAD = WIDTH_RESIDENTIAL_ROAD * 0.425f; //We assume that terriary road is 34/80 the width of residential road
		private const float WIDTH_SERVICE_ROAD = WIDTH_RESIDENTIAL_ROAD * 0.625f; //We assume that service road is 50/80 the width of residential road
		private const int WIDTH_TRACK_ROAD = WIDTH_RESIDENTIAL_ROAD / 2; //We assume that track road is half the width of residential road
		private const float WIDTH_UNCLASSIFIED_ROAD = WIDTH_RESIDENTIAL_ROAD * 0.875f; //We assume that unclassified road is 70/80 the width of residential road

		/// <summary>
		/// Per-surface data sets; GetElementData picks one of them for each built mesh, and its
		/// Material and ElementDataReference go onto the created object.
		/// </summary>
		[SerializeField]
		protected HighwayElementsData _highwayElementsData;

		/// <summary>
		/// Rebuilt from scratch by each LoadData pass on the background task and read by
		/// BuildElementsCoroutine once IsGenerating is false. A cancelled pass leaves only the
		/// elements parsed so far.
		/// </summary>
		protected List<OpenStreetMapHighwayData> _elementsData;

		/// <summary>
		/// Runs the query on a thread-pool task stored in _loadDataTask and returns at once, so
		/// _elementsData is complete only when that task ends. Ways are kept when they carry one of
		/// the listed highway values, an area:highway tag other than bridge,
		/// bridge:support=abutment or any traffic_calming tag, and are dropped when tagged
		/// bridge=yes. Multipolygon relations with the same tags are kept too; their list also
		/// accepts pedestrian, footway and cycleway, and the bridge=yes exclusion applies only to
		/// ways.
		/// </summary>
		public virtual void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
		{
			_loadDataTask = Task.Run(() =>
			{
				LoadData(data.SelectNodes(@"//way[(tag[(@k=""highway"" and (@v=""residential""" +
																		  @"or @v=""service""" +
																		  @"or @v=""track""" +
																		  @"or @v=""unclassified""" +
																		  @"or @v=""tertiary""" +
																		  @"or @v=""secondary""" +
																		  @"or @v=""primary""" +
																		  @"or @v=""living_street""" +
																		  @"or @v=""trunk""" +
																		  @"or @v=""steps""" +
																		  @"or @v=""motorway""" +
																		  @"or @v=""motorway_link""" + 
																		  @"or @v=""trunk_link""" + 
																		  @"or @v=""primary_link""" + 
																		  @"or @v=""secondary_link""" + 
																		  @"or @v=""tertiary_link""" + 
																		  @"or @v=""motorway_junction""" + 
																		  @"or @v=""platform""" + 
																		  @"or @v=""turning_loop""" + 
																		  @"or @v=""mini_roundabout""" + 
																		  @"or @v=""road""" + 
																		  @"or @v=""raceway""" + 
																		  @"or @v=""rest_area""" + 
																		  @"or @v=""services""" + 
																		  @"))" +
																		  @"or (@k=""area:highway"" and not(@v=""bridge""))" +
																		  @" or (@k=""bridge:support"" and @v=""abutment"") or @k=""traffic_calming""" +
																		  @"]) and not(tag[@k=""bridge""][@v=""yes""])]" +
																		  @" | //relation[tag[@k=""type""][@v=""multipolygon""] and tag[(@k=""highway"" and (@v=""residential""" +
																		  @"or @v=""service""" +
																		  @"or @v=""track""" +
																		  @"or @v=""unclassified""" +
																		  @"or @v=""tertiary""" +
																		  @"or @v=""secondary""" +
																		  @"or @v=""primary""" +
																		  @"or @v=""living_street""" +
																		  @"or @v=""trunk""" +
																		  @"or @v=""steps""" +
																		  @"or @v=""motorway""" +
																		  @"or @v=""motorway_link""" + 
																		  @"or @v=""pedestrian""" +
																		  @"or @v=""footway""" +
																		  @"or @v=""cycleway""" +
																		  @"or @v=""trunk_link""" + 
																		  @"or @v=""primary_link""" + 
																		  @"or @v=""secondary_link""" + 
																		  @"or @v=""tertiary_link""" + 
																		  @"or @v=""motorway_junction""" + 
																		  @"or @v=""platform""" + 
																		  @"or @v=""turning_loop""" + 
																		  @"or @v=""mini_roundabout""" + 
																		  @"or @v=""road""" + 
																		  @"or @v=""raceway""" + 
																		  @"or @v=""rest_area""" + 
																		  @"or @v=""services""" + 
																		  @"))" +
																		  @"or (@k=""area:highway"" and not(@v=""bridge""))" +
																		  @" or (@k=""bridge:support"" and @v=""abutment"") or @k=""traffic_calming""" +
																		  @"]]"),
					cancelationTokenSource);
			});
		}

		/// <summary>
		/// Parses the matched nodes in document order, dispatching on element name; nodes other
		/// than way and relation yield nothing. A parse that throws is logged and skipped, so one
		/// malformed element does not stop the rest, and null results are dropped. Cancellation is
		/// checked before each node and ends the pass early.
		/// </summary>
		protected override void LoadData(XmlNodeList elementsData, CancellationTokenSource cancelationTokenSource)
		{
			_elementsData = new List<OpenStreetMapHighwayData>();

			for (int i = 0; i < elementsData.Count; i++)
			{
				if (cancelationTokenSource.IsCancellationRequested)
				{
					return;
				}

				XmlNode elementNode = elementsData.Item(i);
				OpenStreetMapHighwayData elementData = null;

				try
				{
					switch (elementNode.Name)
					{
						case ("way"):
							elementData = ParseWayElement(elementNode);
							break;
						case ("relation"):
							elementData = ParseRelationElement(elementNode);
							break;
					}
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}

				if (elementData != null)
				{
					_elementsData.Add(elementData);
				}
			}
		}

		/// <summary>
		/// Builds one record from a way: id, highway type, surface, whether it is a path or an
		/// area, a half-width for paths, and the way's vertex list as its single contour. Returns
		/// null for elevator ways and for ways whose vertex lookup gives null.
		/// </summary>
		protected OpenStreetMapHighwayData ParseWayElement(XmlNode elementNode)
		{
			var elementData = new OpenStreetMapHighwayData();

			if (long.TryParse(elementNode.Attributes["id"]?.Value, out long result))
			{
				elementData.Id = result;
			}

			XmlNode highwayTagNode = elementNode.SelectSingleNode(@"tag[@k=""highway""]");
			if (highwayTagNode != null)
			{
				elementData.Type = (highwayTagNode.Attributes["v"]?.Value);
			}

			// Surface comes from the surface tag when present. Otherwise a default is picked from
			// the highway type, and only when there is no highway type do abutments and traffic
			// calming default to concrete. Types without a default leave Surface unchanged, and an
			// elevator way is discarded.
			XmlNode surfaceTagNode = elementNode.SelectSingleNode(@"tag[@k=""surface""]");
			if (surfaceTagNode != null)
			{
				elementData.Surface = (surfaceTagNode.Attributes["v"]?.Value);
			}
			else if (!string.IsNullOrEmpty(elementData.Type))
			{
				if (string.Equals(elementData.Type, "footway", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "platform", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "steps", StringComparison.OrdinalIgnoreCase))
				{
					elementData.Surface = "concrete";
				}
				else if (string.Equals(elementData.Type, "path", StringComparison.OrdinalIgnoreCase)) 
				{
					elementData.Surface = "ground";
				}
				else if (string.Equals(elementData.Type, "elevator", StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}
			}
			else if (elementNode.SelectSingleNode(@"tag[@k=""bridge:support"" and @v=""abutment""] | tag[@k=""traffic_calming""]") != null)
			{
				elementData.Surface = "concrete";
			}

			// Area tagging, area:highway, abutments and traffic calming make the way a filled area
			// built from its own outline. Anything else is a path widened around its centreline.
			elementData.ContourDataType = (elementNode.SelectSingleNode(@"(tag[@k=""area""][@v=""yes""] | tag[@k=""area:highway""] | tag[@k=""bridge:support"" and @v=""abutment""] | tag[@k=""traffic_calming""])") != null) ? OpenStreetMapHighwayData.ContourDataTypeEnum.Area : OpenStreetMapHighwayData.ContourDataTypeEnum.Path;

			if (elementData.ContourDataType == OpenStreetMapHighwayData.ContourDataTypeEnum.Path)
			{
				XmlNode widthTagNode = elementNode.SelectSingleNode(@"tag[@k=""width""]");
				if (widthTagNode != null)
				{
					// The width tag is the full road width, parsed with the invariant culture so a
					// dot is the decimal separator. Halving it gives the offset used on each side,
					// e.g. width=6 gives 3. An unparsable value leaves Width as it was and skips
					// the lanes fallback.
					if (float.TryParse(widthTagNode.Attributes["v"]?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float width))
					{
						elementData.Width = width / 2;
					}
				}
				else
				{
					// Without a width tag, the lane count (when it parses as an integer) feeds
					// GetWidth; a missing or unparsable lanes tag leaves Lanes at its existing
					// value.
					XmlNode lanesTagNode = elementNode.SelectSingleNode(@"tag[@k=""lanes""]");
					if (lanesTagNode != null)
					{
						if (Int32.TryParse(lanesTagNode.Attributes["v"]?.Value, out int lanes))
						{
							elementData.Lanes = lanes;
						}
					}

					elementData.Width = GetWidth(elementData);
				}
			}

			// The second argument is false for a way and true for relation members; a null vertex
			// list discards the whole way.
			elementData.Contours.Add(GetNodesFromElementXmlNode(elementNode, false));

			if (elementData.Contours[0] == null)
			{
				return null;
			}

			return elementData;
		}

		/// <summary>
		/// Builds an area record from a multipolygon relation. Outer member ways are looked up
		/// among the relation's siblings by id, kept only with at least three vertices, then
		/// chained by shared endpoints. Inner members become holes through ParseHoleContour and
		/// MergeOverlappingHoles. Type is read only from the area:highway tag, so a relation
		/// matched through its highway tag alone gets no Type here.
		/// </summary>
		private OpenStreetMapHighwayData ParseRelationElement(XmlNode elementNode)
		{
			var elementData = new OpenStreetMapHighwayData();

			if (long.TryParse(elementNode.Attributes["id"]?.Value, out long result))
			{
				elementData.Id = result;
			}

			XmlNodeList outerWayMemberNodes = elementNode.SelectNodes(@"member[@type=""way""][@role=""outer""]");
			if (outerWayMemberNodes == null)
			{
				return null;
			}

			for (int i = 0; i < outerWayMemberNodes.Count; i++)
			{
				// A member without a ref attribute throws here; LoadData logs the exception and
				// skips the whole relation. Members whose way is not in the document are ignored.
				XmlNode wayNode = elementNode.ParentNode.SelectSingleNode(@"way[@id=""" + outerWayMemberNodes[i].Attributes["ref"].Value + @"""]");

				if (wayNode != null)
				{
					List<Vertex> vertices = GetNodesFromElementXmlNode(wayNode, true);
					if (vertices != null && vertices.Count >= 3)
					{
						elementData.Contours.Add(vertices);
					}
				}
			}

			// Outer rings can be split over several member ways; ConnectContoursPieces chains the
			// pieces before the empty check decides whether the relation is kept.
			ConnectContoursPieces(elementData);

			if (elementData.Contours.Count == 0)
			{
				return null;
			}

			XmlNodeList innerWayMemberNodes = elementNode.SelectNodes(@"member[@type=""way""][@role=""inner""]");
			if (innerWayMemberNodes == null)
			{
				return elementData;
			}

			elementData.Holes = new List<List<Vertex>>();

			for (int i = 0; i < innerWayMemberNodes.Count; i++)
			{
				XmlNode wayNode = elementNode.ParentNode.SelectSingleNode(@"way[@id=""" + innerWayMemberNodes[i].Attributes["ref"].Value + @"""]");

				if (wayNode != null)
				{
					// ParseHoleContour returns a collection of rings, all of which are appended.
					elementData.Holes.AddRange(ParseHoleContour(GetNodesFromElementXmlNode(wayNode, true)));
				}
			}

			MergeOverlappingHoles(elementData.Holes);

			var highwayType = elementNode.SelectSingleNode(@"tag[@k=""area:highway""]");
			if (highwayType != null)
			{
				elementData.Type = (highwayType.Attributes["v"]?.Value);
			}

			XmlNode surfaceTagNode = elementNode.SelectSingleNode(@"tag[@k=""surface""]");
			if (surfaceTagNode != null)
			{
				elementData.Surface = (surfaceTagNode.Attributes["v"]?.Value);
			}
			else if (!string.IsNullOrEmpty(elementData.Type))
			{
				// Same surface defaults as for ways, applied to the type taken from area:highway.
				if (string.Equals(elementData.Type, "footway", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "platform", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "steps", StringComparison.OrdinalIgnoreCase))
				{
					elementData.Surface = "concrete";
				}
				else if (string.Equals(elementData.Type, "path", StringComparison.OrdinalIgnoreCase))
				{
					elementData.Surface = "ground";
				}
				else if (string.Equals(elementData.Type, "elevator", StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}
			}
			else if (elementNode.SelectSingleNode(@"tag[@k=""bridge:support"" and @v=""abutment""] | tag[@k=""traffic_calming""]") != null)
			{
				elementData.Surface = "concrete";
			}

			// Relations are always built as areas, whatever their tags say about paths.
			elementData.ContourDataType = OpenStreetMapHighwayData.ContourDataTypeEnum.Area;

			return elementData;
		}

		/// <summary>
		/// Maps the surface string to a configured data set, ignoring case. Several values share a
		/// set: dirt uses Gravel, compacted uses Ground, footway uses Concrete, and any value
		/// starting with concrete, such as concrete:plates, uses Concrete. Any surface not listed
		/// falls back to Asphalt.
		/// </summary>
		protected HighwayElementData GetElementData(OpenStreetMapHighwayData elementData)
		{
			if (string.Equals(elementData.Surface, "asphalt", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Asphalt;
			}
			else if (string.Equals(elementData.Surface, "unpaved", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Unpaved;
			}
			else if (string.Equals(elementData.Surface, "paved", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Paved;
			}
			else if (string.Equals(elementData.Surface, "ground", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Ground;
			}
			else if (elementData.Surface.StartsWith("concrete", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Concrete;
			}
			else if (string.Equals(elementData.Surface, "paving_stones", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.PavingStones;
			}
			else if (string.Equals(elementData.Surface, "gravel", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Gravel;
			}
			else if (string.Equals(elementData.Surface, "dirt", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Gravel;
			}
			else if (string.Equals(elementData.Surface, "grass", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Grass;
			}
			else if (string.Equals(elementData.Surface, "compacted", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Ground;
			}
			else if (string.Equals(elementData.Surface, "sand", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Sand;
			}
			else if (string.Equals(elementData.Surface, "footway", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Concrete;
			}
			else if (string.Equals(elementData.Surface, "sett", StringComparison.OrdinalIgnoreCase))
			{
				return _highwayElementsData.Sett;
			}

			return _highwayElementsData.Asphalt;
		}

		/// <summary>
		/// Widens a path's centreline into polygon outlines. Each vertex is offset by plus or minus
		/// Width along the perpendicular of its outgoing segment (the incoming one for the last
		/// vertex), so Width is half the road width. contour[0] is the outer ring. contour[1] stays
		/// empty unless the path contains a closed loop, in which case it collects the loop's inner
		/// side and is later added as a hole. Contours[0] needs at least two vertices, because the
		/// last vertex reads its predecessor.
		/// </summary>
		protected List<Vertex>[] GenerateContour(OpenStreetMapHighwayData elementData)
		{
			var contour = new List<Vertex>[] { new List<Vertex>(), new List<Vertex>() };

			Vector2 previousDirection = Vector2.zero;

			// Only the first loop is handled: it starts at the earliest vertex that reappears
			// later and ends at that repeat.
			int loopFirstNodeIndex = GetLoopFirstNodeIndex(elementData.Contours[0]);
			LoopState loopState = (loopFirstNodeIndex != -1) ? GetLoopDirection(elementData.Contours[0], loopFirstNodeIndex) : LoopState.None;
			bool isOnLoop = false;

			for (int i = 0; i < elementData.Contours[0].Count; i++)
			{
				bool isLast = (i >= elementData.Contours[0].Count - 1);

				if (loopState != LoopState.None && i == loopFirstNodeIndex)
				{
					isOnLoop = true;
				}

				Vector2 point1;
				Vector2 point2;

				if (isLast)
				{
					point1 = new Vector2((float)elementData.Contours[0][i - 1].X, (float)elementData.Contours[0][i - 1].Y);
					point2 = new Vector2((float)elementData.Contours[0][i].X, (float)elementData.Contours[0][i].Y);
				}
				else
				{
					point1 = new Vector2((float)elementData.Contours[0][i].X, (float)elementData.Contours[0][i].Y);
					point2 = new Vector2((float)elementData.Contours[0][i + 1].X, (float)elementData.Contours[0][i + 1].Y);
				}

				// Vector2.Perpendicular rotates 90 degrees counterclockwise, so direction points
				// to the left of travel. Flipping it for counterclockwise loops keeps the positive
				// side outside the loop. Example: segment (0,0) to (10,0) with Width 2 gives
				// direction (0,2).
				Vector2 direction = Vector2.Perpendicular((point2 - point1).normalized) * elementData.Width;
				if (loopState == LoopState.Counterclockwise)
				{
					direction = -direction;
				}

				// At inner vertices the offset follows the bisector of the two neighbouring
				// perpendiculars, rescaled to Width. Example: a bend from (0,2) to (2,0) averages
				// to (1,1), which normalises and scales to about (1.41,1.41).
				Vector2 vectorToNextPoint;
				if (i == 0)
				{
					vectorToNextPoint = direction;
				}
				else
				{
					vectorToNextPoint = (previousDirection + direction) / 2;
					vectorToNextPoint.Normalize();
					vectorToNextPoint *= elementData.Width;
				}

				// On the first vertex previousDirection is zero, and SignedAngle returns 0 for a
				// zero vector, so the first vertex always takes the small-bend branch. A positive
				// angle is a counterclockwise (left) turn.
				float angle = Vector2.SignedAngle(previousDirection, direction);
				// For the last vertex the offsets are placed around the vertex itself, not around
				// its predecessor.
				if (isLast)
				{
					point1 = point2;
				}

				// Bends under 45 degrees get one pair of offset points. Outside a loop, contour[0]
				// grows from both ends: the negative-side point is moved to the front and the
				// positive-side point appended. The finished list therefore runs back along one
				// side and forward along the other; a straight path A,B,C yields
				// C-,B-,A-,A+,B+,C+.
				if (Mathf.Abs(angle) < 45)
				{
					// On the loop, positive offsets go to the outer ring and negative ones to
					// contour[1], the inner ring. When the loop returns to its first vertex, no
					// inner point is added. Instead the inner ring's first point moves to where
					// its first edge meets the line from its last point to the new offset, so the
					// ring's start and end meet; this needs at least two inner points already
					// collected.
					if (isOnLoop)
					{
						contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
						if (i == loopFirstNodeIndex || !elementData.Contours[0][loopFirstNodeIndex].Equals(elementData.Contours[0][i]))
						{
							contour[1].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						}
						else
						{
							var oppositePoint = new Vector2(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y);
							var oppositePoint1 = new Vector2((float)contour[1][0].X, (float)contour[1][0].Y);
							var oppositePoint2 = new Vector2((float)contour[1][1].X, (float)contour[1][1].Y);
							var intersectionPoint = DataMathf.IntersectionPointOfTwoLines(oppositePoint1, oppositePoint2, new Vector2((float)contour[1][contour[1].Count - 1].X, (float)contour[1][contour[1].Count - 1].Y), oppositePoint);

							// -Vector2.one is the value treated as no intersection, in which case
							// the inner ring's first point stays where it is.
							if (intersectionPoint != -Vector2.one)
							{
								contour[1][0].X = intersectionPoint.x;
								contour[1][0].Y = intersectionPoint.y;
							}
						}
					}
					else
					{
						contour[0].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
						contour[0].Move(contour[0].Count - 2, 0);
					}
				}
				else if (angle < 0)
				{
					// Right bends of 45 degrees or more: the inner side of the bend gets only the
					// bisector point. The outer side gets three points (previous segment's offset,
					// bisector, next segment's offset), which rounds the corner.
					if (isOnLoop)
					{
						// On the loop, for bends of 45 degrees or more in either direction,
						// contour[1] takes the bisector point. contour[0] takes the three corner
						// points, except at the loop's first vertex, where it takes one point.
						contour[1].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						if (i == loopFirstNodeIndex)
						{
							contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
						}
						else
						{
							contour[0].Add(new Vertex(point1.x + previousDirection.x, point1.y + previousDirection.y));
							contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
							contour[0].Add(new Vertex(point1.x + direction.x, point1.y + direction.y));
						}
					}
					else
					{
						contour[0].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						contour[0].Move(contour[0].Count - 1, 0);
						contour[0].Add(new Vertex(point1.x + previousDirection.x, point1.y + previousDirection.y));
						contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
						contour[0].Add(new Vertex(point1.x + direction.x, point1.y + direction.y));
					}
				}
				else
				{
					if (isOnLoop)
					{
						contour[1].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						if (i == loopFirstNodeIndex)
						{
							contour[0].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						}
						else
						{
							contour[0].Add(new Vertex(point1.x + previousDirection.x, point1.y + previousDirection.y));
							contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
							contour[0].Add(new Vertex(point1.x + direction.x, point1.y + direction.y));
						}
					}
					else
					{
						// Left bends of 45 degrees or more mirror the right-bend case. The three
						// corner points go on the negative side, each moved to the front so that
						// side still reads in reverse path order, and the positive side gets only
						// the bisector.
						contour[0].Add(new Vertex(point1.x - previousDirection.x, point1.y - previousDirection.y));
						contour[0].Move(contour[0].Count - 1, 0);
						contour[0].Add(new Vertex(point1.x - vectorToNextPoint.x, point1.y - vectorToNextPoint.y));
						contour[0].Move(contour[0].Count - 1, 0);
						contour[0].Add(new Vertex(point1.x - direction.x, point1.y - direction.y));
						contour[0].Move(contour[0].Count - 1, 0);
						contour[0].Add(new Vertex(point1.x + vectorToNextPoint.x, point1.y + vectorToNextPoint.y));
					}
				}

				// Reaching the repeat of the loop's first vertex ends loop mode; any later
				// vertices are again added to both ends of contour[0].
				if (isOnLoop && loopFirstNodeIndex != i && elementData.Contours[0][loopFirstNodeIndex].Equals(elementData.Contours[0][i]))
				{
					isOnLoop = false;
				}

				previousDirection = direction;
			}

			return contour;
		}

		/// <summary>
		/// Waits for IsGenerating to become false, then starts one coroutine per element, which run
		/// side by side, and keeps their handles in _buildElementCoroutineList.
		/// _buildElementsCoroutine is cleared once all have started, not when they finish.
		/// </summary>
		protected override IEnumerator BuildElementsCoroutine(string objectNamePrefix, Transform parent, int layer, string tag)
		{
			yield return new WaitUntil(() => { return !IsGenerating; });

			if (_elementsData == null || _elementsData.Count == 0)
			{
				yield break;
			}

			foreach (OpenStreetMapHighwayData elementData in _elementsData)
			{
				if (elementData.ContourDataType == OpenStreetMapHighwayData.ContourDataTypeEnum.Path)
				{
					_buildElementCoroutineList.Add(StartCoroutine(BuildPathElementCoroutine(elementData, objectNamePrefix, parent, layer, tag)));
				}
				else if (elementData.ContourDataType == OpenStreetMapHighwayData.ContourDataTypeEnum.Area)
				{
					_buildElementCoroutineList.Add(StartCoroutine(BuildAreaElementCoroutine(elementData, objectNamePrefix, parent, layer, tag)));
				}
			}

			_buildElementsCoroutine = null;
		}

		/// <summary>
		/// Merges contour pieces pairwise when they share an endpoint, compared with ==. Piece ii
		/// is spliced onto piece i with the shared vertex dropped, reversed where the ends require
		/// it. If the result starts and ends on the same vertex, the duplicate start is removed.
		/// Then ii is deleted and the indices step back so shifted entries are checked again.
		/// </summary>
		private void ConnectContoursPieces(OpenStreetMapHighwayData elementData)
		{
			if (elementData.Contours.Count < 2)
			{
				return;
			}

			for (int i = 0; i < elementData.Contours.Count; i++)
			{
				for (int ii = 0; ii < elementData.Contours.Count; ii++)
				{
					if (i == ii)
					{
						continue;
					}

					// Start meets start: ii's vertices after its first are inserted one by one at
					// the front, which reverses them; i = [A,B] and ii = [A,X,Y] give [Y,X,A,B].
					if (elementData.Contours[i][0] == elementData.Contours[ii][0])
					{
						for (int iii = 1; iii < elementData.Contours[ii].Count; iii++)
						{
							elementData.Contours[i].Insert(0, elementData.Contours[ii][iii]);
						}

						// A piece that now closes on itself drops its repeated start, so a ring is
						// stored once around; [A,B,C,D,A] becomes [B,C,D,A].
						if (elementData.Contours[i][0] == elementData.Contours[i][elementData.Contours[i].Count - 1])
						{
							elementData.Contours[i].RemoveAt(0);
						}

						// Removing ii shifts later entries down. i steps back when it came after
						// ii so it still names the merged piece, and ii-- makes the next pass look
						// at the entry that slid into ii's slot.
						elementData.Contours.RemoveAt(ii);
						if (i > ii)
						{
							i--;
						}
						ii--;
					}
					else if (elementData.Contours[i][elementData.Contours[i].Count - 1] == elementData.Contours[ii][elementData.Contours[ii].Count - 1])
					{
						// End meets end: ii is appended backwards without its last vertex; i =
						// [A,B,C] and ii = [E,D,C] give [A,B,C,D,E].
						for (int iii = elementData.Contours[ii].Count - 2; iii >= 0; iii--)
						{
							elementData.Contours[i].Add(elementData.Contours[ii][iii]);
						}

						if (elementData.Contours[i][0] == elementData.Contours[i][elementData.Contours[i].Count - 1])
						{
							elementData.Contours[i].RemoveAt(0);
						}

						elementData.Contours.RemoveAt(ii);
						if (i > ii)
						{
							i--;
						}
						ii--;
					}
					else if (elementData.Contours[i][0] == elementData.Contours[ii][elementData.Contours[ii].Count - 1])
					{
						// i's start meets ii's end: ii without its last vertex is placed in front
						// in its own order; i = [C,D] and ii = [A,B,C] give [A,B,C,D].
						for (int iii = elementData.Contours[ii].Count - 2; iii >= 0; iii--)
						{
							elementData.Contours[i].Insert(0, elementData.Contours[ii][iii]);
						}

						if (elementData.Contours[i][0] == elementData.Contours[i][elementData.Contours[i].Count - 1])
						{
							elementData.Contours[i].RemoveAt(0);
						}

						elementData.Contours.RemoveAt(ii);
						if (i > ii)
						{
							i--;
						}
						ii--;
					}
					else if (elementData.Contours[i][elementData.Contours[i].Count - 1] == elementData.Contours[ii][0])
					{
						// i's end meets ii's start: ii without its first vertex is appended; i =
						// [A,B,C] and ii = [C,D,E] give [A,B,C,D,E].
						for (int iii = 1; iii < elementData.Contours[ii].Count; iii++)
						{
							elementData.Contours[i].Add(elementData.Contours[ii][iii]);
						}

						if (elementData.Contours[i][0] == elementData.Contours[i][elementData.Contours[i].Count - 1])
						{
							elementData.Contours[i].RemoveAt(0);
						}

						elementData.Contours.RemoveAt(ii);
						if (i > ii)
						{
							i--;
						}
						ii--;
					}
				}
			}
		}

		/// <summary>
		/// Fills in a width only while Width equals 1; any other value is returned unchanged. The
		/// result is Lanes times a per-type factor: a two-lane residential road gives 2 * 4 = 8,
		/// and a one-lane service road gives 2.5. Unknown types use 1 per lane.
		/// </summary>
		private float GetWidth(OpenStreetMapHighwayData elementData)
		{
			if (elementData.Width != 1)
			{
				return elementData.Width;
			}

			if (string.Equals(elementData.Type, "residential", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "living_street", StringComparison.OrdinalIgnoreCase))
			{
				return elementData.Lanes * WIDTH_RESIDENTIAL_ROAD;
			}

			if (string.Equals(elementData.Type, "tertiary", StringComparison.OrdinalIgnoreCase) || string.Equals(elementData.Type, "secondary", StringComparison.OrdinalIgnoreCase))
			{
				return elementData.Lanes * WIDTH_TERRIARY_ROAD;
			}

			if (string.Equals(elementData.Type, "service", StringComparison.OrdinalIgnoreCase))
			{
				return elementData.Lanes * WIDTH_SERVICE_ROAD;
			}

			if (string.Equals(elementData.Type, "track", StringComparison.OrdinalIgnoreCase))
			{
				return elementData.Lanes * WIDTH_TRACK_ROAD;
			}

			if (string.Equals(elementData.Type, "unclassified", StringComparison.OrdinalIgnoreCase))
			{
				return elementData.Lanes * WIDTH_UNCLASSIFIED_ROAD;
			}

			return elementData.Lanes * 1;
		}

		/// <summary>
		/// Estimates loop orientation from the loop's first two vertices. It takes the centre of
		/// the loop's bounding box and measures the signed angle from the first vertex to the
		/// second as seen from that centre. Example: centre (0,0), first (1,0), second (0,1) gives
		/// +90 degrees, so Counterclockwise; an angle of exactly 0 also counts as counterclockwise.
		/// </summary>
		private LoopState GetLoopDirection(List<Vertex> contourNodes, int loopFirstNodeIndex)
		{
			if (loopFirstNodeIndex >= contourNodes.Count - 1)
			{
				return LoopState.None;
			}

			Vertex firstLoopVertex = contourNodes[loopFirstNodeIndex];
			var loopVertices = new List<Vertex>();
			// The loop runs from its first vertex up to, but not including, the repeat. These
			// vertices are needed only for the bounding box and are cleared right after.
			for (int i = loopFirstNodeIndex; i < contourNodes.Count; i++)
			{
				if (loopFirstNodeIndex != i && firstLoopVertex.Equals(contourNodes[i]))
				{
					break;
				}

				loopVertices.Add(contourNodes[i]);
			}

			BoundingBox loopBounds = loopVertices.GetBoundingBox();
			loopVertices.Clear();

			var firstNode = new Vector2((float)firstLoopVertex.X, (float)firstLoopVertex.Y);
			var secondNode = new Vector2((float)contourNodes[loopFirstNodeIndex + 1].X, (float)contourNodes[loopFirstNodeIndex + 1].Y);
			var boundsCenter = new Vector2((loopBounds.Left + loopBounds.Right) / 2, (loopBounds.Bottom + loopBounds.Top) / 2);
			float angle = Vector2.SignedAngle(firstNode - boundsCenter, secondNode - boundsCenter);

			return (angle >= 0) ? LoopState.Counterclockwise : LoopState.Clockwise;
		}

		/// <summary>
		/// Returns the lowest index whose vertex, by Equals, appears again later in the list, or -1
		/// when none repeats; [A,B,C,B] gives 1. Comparing every pair costs quadratic time in the
		/// vertex count.
		/// </summary>
		private int GetLoopFirstNodeIndex(List<Vertex> contour)
		{
			for (int i = 0; i < contour.Count; i++)
			{
				Vertex vertex = contour[i];
				for (int ii = i + 1; ii < contour.Count; ii++)
				{
					if (vertex.Equals(contour[ii]))
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Builds one path element's mesh over several frames. The widened outline and, when
		/// present, the inner loop ring (as a hole) pass through GetContourWithGridVertices before
		/// being added to the polygon. After a first triangulation, a job computes extra points
		/// inside the triangles from the tile size; they are added and the polygon is triangulated
		/// again. Vertices are then lifted to terrain height plus the highway offset and become a
		/// Unity mesh with renderer, collider and area components.
		/// </summary>
		private IEnumerator BuildPathElementCoroutine(OpenStreetMapHighwayData highwayElementData, string objectNamePrefix, Transform parent, int layer, string tag)
		{
			_workingCoroutinesNumber++;

			var polygon = new Polygon();
			List<Vertex>[] elementContour = GenerateContour(highwayElementData);
			yield return GetContourWithGridVertices((contour) =>
			{
				polygon.Add(contour);
			}, elementContour[0]);

			if (elementContour[1].Count > 0)
			{
				yield return GetContourWithGridVertices((contour) =>
				{
					polygon.Add(contour, true);
				}, elementContour[1]);
			}

			// Fewer than three points cannot form a triangle, so the element is skipped. Each
			// early exit lowers _workingCoroutinesNumber to balance the increment at the start.
			if (polygon.Points.Count < 3)
			{
				_workingCoroutinesNumber--;
				yield break;
			}

			TriangleNet.Meshing.IMesh mesh = polygon.Triangulate();

			if (mesh.Triangles.Count == 0)
			{
				_workingCoroutinesNumber--;
				yield break;
			}

			var trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.TempJob);
			int i = 0;
			foreach (var triangle in mesh.Triangles)
			{
				// Indices are written in reverse order (2,1,0), flipping the winding produced by
				// the triangulator. They are vertex IDs, so they line up with the vertex arrays
				// only while the IDs follow the enumeration order of mesh.Vertices.
				trianglesArray[i * 3 + 2] = triangle.GetVertexID(0);
				trianglesArray[i * 3 + 1] = triangle.GetVertexID(1);
				trianglesArray[i * 3] = triangle.GetVertexID(2);
				i++;
			}

			var verticesOryginalArray = new NativeArray<Vector2>(mesh.Vertices.Count, Allocator.TempJob);
			i = 0;
			foreach (var vertex in mesh.Vertices)
			{
				verticesOryginalArray[i] = new Vector2((float)vertex.X, (float)vertex.Y);
				i++;
			}

			var job = new GetTriangleInnerGridVerticesJob()
			{
				Vertices = verticesOryginalArray,
				Triangles = trianglesArray,
				TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
				TrianglesInnerVertices = new NativeList<Vector2>(Allocator.TempJob),
			};
			// The coroutine checks IsCompleted each frame instead of blocking the main thread.
			// Complete() is still required before the job's native containers may be read or
			// disposed.
			JobHandle getTriangleInnerGridVerticesJobHandle = job.Schedule();
			yield return new WaitUntil(() => { return getTriangleInnerGridVerticesJobHandle.IsCompleted; });
			getTriangleInnerGridVerticesJobHandle.Complete();
			verticesOryginalArray.Dispose();
			trianglesArray.Dispose();

			foreach (var innerPoint in job.TrianglesInnerVertices)
			{
				// Each new point takes the next free ID, continuing the sequential numbering of
				// the polygon's points.
				var point = new Vertex(innerPoint.x, innerPoint.y) { ID = polygon.Points.Count };
				polygon.Add(point);
			}

			job.TrianglesInnerVertices.Dispose();

			mesh = polygon.Triangulate();

			if (mesh.Triangles.Count == 0)
			{
				_workingCoroutinesNumber--;
				yield break;
			}

			foreach (var triangle in mesh.Triangles)
			{
				triangle.CorrectRotationInGrid();
			}

			var verticesArray = new NativeArray<Vector3>(mesh.Vertices.Count, Allocator.TempJob);
			var uvVector = new Vector2[verticesArray.Length];
			i = 0;
			foreach (var vertex in mesh.Vertices)
			{
				// Mesh vertices lie in the XZ plane: the 2D y becomes z, and the height is sampled
				// from the terrain at that point. UVs reuse world x and z, so the material tiles
				// in world units whatever the element's size.
				verticesArray[i] = new Vector3((float)vertex.X, MapGeneratorData.Instance.GetPointHeight((float)vertex.X, (float)vertex.Y) + GetHighwayHeightOffset(highwayElementData), (float)vertex.Y);
				uvVector[i].x = verticesArray[i].x;
				uvVector[i].y = verticesArray[i].z;
				i++;
			}

			trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.TempJob);
			i = 0;
			foreach (var triangle in mesh.Triangles)
			{
				trianglesArray[i * 3 + 2] = triangle.GetVertexID(0);
				trianglesArray[i * 3 + 1] = triangle.GetVertexID(1);
				trianglesArray[i * 3] = triangle.GetVertexID(2);
				i++;
			}

			var elementMesh = new Mesh();
			elementMesh.vertices = verticesArray.ToArray();
			elementMesh.uv = uvVector;
			elementMesh.SetTriangles(trianglesArray.ToArray(), 0);
			elementMesh.RecalculateNormals();
			elementMesh.name = $"{objectNamePrefix} Path {highwayElementData.Id} mesh";

			elementMesh.RecalculateBounds();
			elementMesh.RecalculateTangents();

			HighwayElementData elementData = GetElementData(highwayElementData);
			var element = new GameObject($"{objectNamePrefix} Path {highwayElementData.Id}")
			{
				transform = { parent = parent },
				layer = layer,
				tag = tag
			};

			// Renderer and collider share the same mesh instance.
			element.AddComponent<MeshRenderer>().sharedMaterial = elementData.Material;
			element.AddComponent<MeshFilter>().sharedMesh = elementMesh;
			element.AddComponent<MeshCollider>().sharedMesh = elementMesh;
			AreaElement areaElement = element.AddComponent<AreaElement>();
			areaElement.SetData(elementData.ElementDataReference);
			areaElement.FinishConstruction();
			element.AddComponent<AreaColisionHelper>();

			// Drops the parsed outline once the mesh exists, leaving the record without geometry.
			highwayElementData.Contours.Clear();

			// Only the second triangle array and the 3D vertices remain to be freed here; the
			// first-pass arrays and the job output were disposed earlier.
			verticesArray.Dispose();
			trianglesArray.Dispose();

			_workingCoroutinesNumber--;
		}

		/// <summary>
		/// Area counterpart of BuildPathElementCoroutine: every contour is added as an outer
		/// boundary and every hole is subtracted, followed by the same job, retriangulation and
		/// mesh steps. A null or empty contour list builds nothing and never changes
		/// _workingCoroutinesNumber.
		/// </summary>
		private IEnumerator BuildAreaElementCoroutine(OpenStreetMapHighwayData highwayElementData, string objectNamePrefix, Transform parent, int layer, string tag)
		{
			if (highwayElementData.Contours != null)
			{
				if (highwayElementData.Contours.Count == 0)
				{
					yield break;
				}

				_workingCoroutinesNumber++;
				var polygon = new Polygon();
				foreach (List<Vertex> contour in highwayElementData.Contours)
				{
					yield return GetContourWithGridVertices((contour) =>
					{
						polygon.Add(contour);
					}, contour);
				}

				if (polygon.Points.Count < 3)
				{
					_workingCoroutinesNumber--;
					yield break;
				}

				if (highwayElementData.Holes != null && highwayElementData.Holes.Count > 0)
				{
					// Holes are fed in reverse index order, each is emptied after use, and then
					// the hole list itself is cleared.
					for (int holeIndex = highwayElementData.Holes.Count - 1; holeIndex >= 0; holeIndex--)
					{
						if (highwayElementData.Holes[holeIndex] != null)
						{
							yield return GetContourWithGridVertices((contour) =>
							{
								polygon.Add(contour, true);
							}, highwayElementData.Holes[holeIndex]);
							highwayElementData.Holes[holeIndex].Clear();
						}
					}

					highwayElementData.Holes.Clear();
				}

				TriangleNet.Meshing.IMesh mesh = polygon.Triangulate();

				if (mesh.Triangles.Count == 0)
				{
					_workingCoroutinesNumber--;
					yield break;
				}

				// Unlike the path version, the job's output list is created here and disposed once
				// its points have been copied into the polygon.
				var trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.TempJob);
				var verticesOryginalArray = new NativeArray<Vector2>(mesh.Vertices.Count, Allocator.TempJob);
				var trianglesVertices = new NativeList<Vector2>(Allocator.TempJob);

				int i = 0;
				foreach (var triangle in mesh.Triangles)
				{
					trianglesArray[i * 3 + 2] = triangle.GetVertexID(0);
					trianglesArray[i * 3 + 1] = triangle.GetVertexID(1);
					trianglesArray[i * 3] = triangle.GetVertexID(2);
					i++;
				}

				i = 0;
				foreach (var vertex in mesh.Vertices)
				{
					verticesOryginalArray[i] = new Vector2((float)vertex.X, (float)vertex.Y);
					i++;
				}

				var job = new GetTriangleInnerGridVerticesJob()
				{
					Vertices = verticesOryginalArray,
					Triangles = trianglesArray,
					TileSize = MapGeneratorData.Instance.TileSizeNativeArray,
					TrianglesInnerVertices = trianglesVertices,
				};
				JobHandle getTriangleInnerGridVerticesJobHandle = job.Schedule();
				yield return new WaitUntil(() => { return getTriangleInnerGridVerticesJobHandle.IsCompleted; });
				getTriangleInnerGridVerticesJobHandle.Complete();
				verticesOryginalArray.Dispose();
				trianglesArray.Dispose();

				foreach (var innerPoint in trianglesVertices)
				{
					var point = new Vertex(innerPoint.x, innerPoint.y) { ID = polygon.Points.Count };
					polygon.Add(point);
				}

				trianglesVertices.Dispose();

				mesh = polygon.Triangulate();

				if (mesh.Triangles.Count == 0)
				{
					_workingCoroutinesNumber--;
					yield break;
				}

				foreach (var triangle in mesh.Triangles)
				{
					triangle.CorrectRotationInGrid();
				}

				var verticesArray = new NativeArray<Vector3>(mesh.Vertices.Count, Allocator.TempJob);
				var uvVector = new Vector2[verticesArray.Length];
				i = 0;
				foreach (var vertex in mesh.Vertices)
				{
					verticesArray[i] = new Vector3((float)vertex.X, MapGeneratorData.Instance.GetPointHeight((float)vertex.X, (float)vertex.Y) + GetHighwayHeightOffset(highwayElementData), (float)vertex.Y);
					uvVector[i].x = verticesArray[i].x;
					uvVector[i].y = verticesArray[i].z;

					i++;
				}

				trianglesArray = new NativeArray<int>(mesh.Triangles.Count * 3, Allocator.TempJob);
				i = 0;
				foreach (var triangle in mesh.Triangles)
				{
					trianglesArray[i * 3 + 2] = triangle.GetVertexID(0);
					trianglesArray[i * 3 + 1] = triangle.GetVertexID(1);
					trianglesArray[i * 3] = triangle.GetVertexID(2);

					i++;
				}

				var elementMesh = new Mesh();
				elementMesh.vertices = verticesArray.ToArray();
				elementMesh.uv = uvVector;
				elementMesh.SetTriangles(trianglesArray.ToArray(), 0);
				elementMesh.RecalculateNormals();
				elementMesh.name = $"{objectNamePrefix} area {highwayElementData.Id} mesh";

				elementMesh.RecalculateBounds();
				elementMesh.RecalculateTangents();

				HighwayElementData elementData = GetElementData(highwayElementData);
				GameObject element = new GameObject($"{objectNamePrefix} area {highwayElementData.Id}")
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
				areaElement.FinishConstruction();
				element.AddComponent<AreaColisionHelper>();

				highwayElementData.Contours.Clear();

				verticesArray.Dispose();
				trianglesArray.Dispose();

				_workingCoroutinesNumber--;
			}
		}
	}
}
