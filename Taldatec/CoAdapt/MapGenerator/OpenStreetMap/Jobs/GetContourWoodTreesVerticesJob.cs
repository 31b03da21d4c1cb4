/*
 * Scatters tree and shrub positions inside a closed 2D contour and gives each a heightmap height.
 * Execute computes the contour's bounding box. Two passes then lay a jittered grid over it, 7
 * units apart for trees and 5 for shrubs, and drop points outside the map. They keep points that
 * an even-odd crossing test finds inside, storing contour x and y as the 3D x and z.
 */
using Taldatec.CoAdapt.MapGenerator.Data;
using System;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
	public struct GetContourWoodTreesVerticesJob : IJob
	{
		/// <summary>
		/// In the half-spacing start offset, integer division gives 3 for trees and 2 for shrubs.
		/// </summary>
		private const int TREES_DISTANCE = 7;
		private const int SHRUBS_DISTANCE = 5;

		[ReadOnly]
		public NativeArray<Vector2> ContourVertices;
		[ReadOnly]
		public NativeArray<int> TileSize;
		[ReadOnly]
		public NativeArray<int> HeightMapWidth;
		[ReadOnly]
		public NativeArray<int> HeightMapLength;
		[ReadOnly]
		public NativeArray<float> HeightMap;

		/// <summary>
		/// Both outputs are only appended to and are never cleared here.
		/// </summary>
		[WriteOnly]
		public NativeList<Vector3> WoodTreesPositionVertices;
		[WriteOnly]
		public NativeList<Vector3> WoodShrubsPositionVertices;

		public void Execute()
		{
			// Needs at least one contour vertex. Starting the box at vertex 0 makes else-if
			// sufficient, since no value can be both below the minimum and above the maximum.
			var contourBoundingBox = new BoundingBox();

			contourBoundingBox.Left = contourBoundingBox.Right = ContourVertices[0].x;
			contourBoundingBox.Bottom = contourBoundingBox.Top = ContourVertices[0].y;

			for (int i = 1; i < ContourVertices.Length; i++)
			{
				if (ContourVertices[i].x < contourBoundingBox.Left)
				{
					contourBoundingBox.Left = ContourVertices[i].x;
				}
				else if (ContourVertices[i].x > contourBoundingBox.Right)
				{
					contourBoundingBox.Right = ContourVertices[i].x;
				}

				if (ContourVertices[i].y < contourBoundingBox.Bottom)
				{
					contourBoundingBox.Bottom = ContourVertices[i].y;
				}
				else if (ContourVertices[i].y > contourBoundingBox.Top)
				{
					contourBoundingBox.Top = ContourVertices[i].y;
				}
			}

			AddTreesPositions(contourBoundingBox);
			AddShrubssPositions(contourBoundingBox);
		}

		private void AddTreesPositions(BoundingBox contourBoundingBox)
		{
			// Unseeded, so the jitter is not reproducible from a fixed seed.
			var random = new System.Random();

			// With Left = 0 and Right = 20, x takes 3, 10 and 17; the loop stops before reaching
			// the right edge.
			for (float x = contourBoundingBox.Left + TREES_DISTANCE / 2; x < contourBoundingBox.Right; x += TREES_DISTANCE)
			{
				for (float y = contourBoundingBox.Bottom + TREES_DISTANCE / 2; y < contourBoundingBox.Top; y += TREES_DISTANCE)
				{
					// Next(-250, 250) yields -250..249, so each coordinate shifts by -2.5 to 2.49
					// units.
					var randomPoint = new Vector2(x + random.Next(-250, 250) / 100f, y + random.Next(-250, 250) / 100f);

					if (IsPointOutOfMap(randomPoint))
					{
						continue;
					}

					// A second point at the same height fixes the horizontal line used for
					// crossings.
					var raycastPoint = new Vector2(contourBoundingBox.Left, randomPoint.y);

					int intersectionsCount = 0;
					for (int j = 0; j < ContourVertices.Length; j++)
					{
						var polygonPointFirst = ContourVertices[j];
						var polygonPointSecond = ContourVertices[(j + 1) >= ContourVertices.Length ? 0 : (j + 1)];

						if (IsSegmentItersectsWithPointRaycast(randomPoint, raycastPoint, polygonPointFirst, polygonPointSecond))
						{
							intersectionsCount++;
						}
					}

					// An odd count means inside. For a square with corners (0,0) and (10,10),
					// point (5,5) crosses only the left edge, so the count is 1.
					if (intersectionsCount > 0 && intersectionsCount % 2 != 0)
					{
						WoodTreesPositionVertices.Add(new Vector3(randomPoint.x, GetPointHeight(randomPoint.x, randomPoint.y), randomPoint.y));
					}
				}
			}
		}

		private void AddShrubssPositions(BoundingBox contourBoundingBox)
		{
			var random = new System.Random();

			// Same procedure as for trees, on a 5-unit grid starting 2 units in.
			for (float x = contourBoundingBox.Left + SHRUBS_DISTANCE / 2; x < contourBoundingBox.Right; x += SHRUBS_DISTANCE)
			{
				for (float y = contourBoundingBox.Bottom + SHRUBS_DISTANCE / 2; y < contourBoundingBox.Top; y += SHRUBS_DISTANCE)
				{
					var randomPoint = new Vector2(x + random.Next(-250, 250) / 100f, y + random.Next(-250, 250) / 100f);

					if (IsPointOutOfMap(randomPoint))
					{
						continue;
					}

					var raycastPoint = new Vector2(contourBoundingBox.Left, randomPoint.y);

					int intersectionsCount = 0;
					for (int j = 0; j < ContourVertices.Length; j++)
					{
						var polygonPointFirst = ContourVertices[j];
						var polygonPointSecond = ContourVertices[(j + 1) >= ContourVertices.Length ? 0 : (j + 1)];

						if (IsSegmentItersectsWithPointRaycast(randomPoint, raycastPoint, polygonPointFirst, polygonPointSecond))
						{
							intersectionsCount++;
						}
					}

					if (intersectionsCount > 0 && intersectionsCount % 2 != 0)
					{
						WoodShrubsPositionVertices.Add(new Vector3(randomPoint.x, GetPointHeight(randomPoint.x, randomPoint.y), randomPoint.y));
					}
				}
			}
		}

		/// <summary>
		/// The map spans grid size times tile size in world units; points at 0 or on the far border
		/// count as outside.
		/// </summary>
		private bool IsPointOutOfMap(Vector2 point) =>
			point.x <= 0 || point.y <= 0 || point.x >= HeightMapWidth[0] * TileSize[0] || point.y >= HeightMapLength[0] * TileSize[0];

		/// <summary>
		/// Uses the same interpolation as the wall builder: divide by tile size, clamp, then use an
		/// exact sample, a grid-line lerp, or the triangle split of the cell.
		/// </summary>
		private float GetPointHeight(float x, float y)
		{
			if (HeightMap.Length == 0)
			{
				return 0;
			}

			if (TileSize[0] != 1)
			{
				x /= TileSize[0];
				y /= TileSize[0];
			}

			if (x < 0)
			{
				x = 0;
			}
			else if (x > HeightMapWidth[0] - 1)
			{
				x = HeightMapWidth[0] - 1;
			}
			if (y < 0)
			{
				y = 0;
			}
			else if (y > HeightMapLength[0] - 1)
			{
				y = HeightMapLength[0] - 1;
			}

			if (x % 1 == 0 && y % 1 == 0)
			{
				return HeightMap[(int)x + HeightMapWidth[0] * (int)y];
			}

			int xmin = Mathf.FloorToInt(x);
			int xmax = Mathf.CeilToInt(x);
			int ymin = Mathf.FloorToInt(y);
			int ymax = Mathf.CeilToInt(y);

			if (x % 1 == 0)
			{
				var lower = HeightMap[(int)x + HeightMapWidth[0] * ymin];
				var upper = HeightMap[(int)x + HeightMapWidth[0] * ymax];
				return Mathf.Lerp(lower, upper, y % 1);
			}

			if (y % 1 == 0)
			{
				var left = HeightMap[xmin + HeightMapWidth[0] * (int)y];
				var right = HeightMap[xmax + HeightMapWidth[0] * (int)y];
				return Mathf.Lerp(left, right, x % 1);
			}

			float xDecimal = x % 1;
			float yDecimal = y % 1;

			var pointA = new Vector2(xmin, ymin);
			var pointB = new Vector2(xmax, ymax);
			// A positive angle means the offset lies above the cell diagonal, selecting the
			// upper-left corner as C.
			var angle = Vector2.SignedAngle(pointB - pointA, new Vector2(xDecimal, yDecimal));
			if (angle > 0)
			{
				var pointC = new Vector2(xmin, ymax);
				var pointO = IntersectionPointOfTwoLines(pointA, pointB, pointC, new Vector2(x, y));
				var dist = Vector2.Distance(pointA, pointB);
				var distO = Vector2.Distance(pointA, pointO);
				var newValue = Mathf.Lerp(HeightMap[xmax + HeightMapWidth[0] * ymax], HeightMap[xmin + HeightMapWidth[0] * ymin], (dist - distO) / dist);
				distO = Vector2.Distance(pointC, pointO);
				var pointDist = Vector2.Distance(pointC, new Vector2(x, y));
				return Mathf.Lerp(newValue, HeightMap[xmin + HeightMapWidth[0] * ymax], (distO - pointDist) / distO);
			}
			if (angle < 0)
			{
				var pointC = new Vector2(xmax, ymin);
				var pointO = IntersectionPointOfTwoLines(pointA, pointB, pointC, new Vector2(x, y));
				var dist = Vector2.Distance(pointA, pointB);
				var distO = Vector2.Distance(pointA, pointO);
				var newValue = Mathf.Lerp(HeightMap[xmax + HeightMapWidth[0] * ymax], HeightMap[xmin + HeightMapWidth[0] * ymin], (dist - distO) / dist);

				distO = Vector2.Distance(pointC, pointO);
				var pointDist = Vector2.Distance(pointC, new Vector2(x, y));
				return Mathf.Lerp(newValue, HeightMap[xmax + HeightMapWidth[0] * ymin], (distO - pointDist) / distO);
			}

			var middlePointDist = Vector2.Distance(pointA, pointB);
			var ectraPointDist = Vector2.Distance(pointA, new Vector2(x, y));
			return Mathf.Lerp(HeightMap[xmax + HeightMapWidth[0] * ymax], HeightMap[xmin + HeightMapWidth[0] * ymin], (middlePointDist - ectraPointDist) / middlePointDist);
		}

		/// <summary>
		/// The edge counts as crossed when it spans point.y, inclusive at both ends, and meets the
		/// horizontal line at or left of point.x. If both ends are left of the point, it counts
		/// without calculation; if both are right, it does not count.
		/// </summary>
		private bool IsSegmentItersectsWithPointRaycast(Vector2 point, Vector2 raycastPoint, Vector2 segmentStart, Vector2 segmentEnd)
		{
			if ((segmentStart.y <= point.y && segmentEnd.y >= point.y) || (segmentEnd.y <= point.y && segmentStart.y >= point.y))
			{
				if (segmentStart.x <= point.x && segmentEnd.x <= point.x)
				{
					return true;
				}

				if (segmentStart.x <= point.x || segmentEnd.x <= point.x)
				{
					// With one end on each side, the crossing x comes from the line intersection.
					// A horizontal edge is parallel, gets the sentinel and adds no crossing.
					var intersection = IntersectionPointOfTwoLines(raycastPoint, point, segmentStart, segmentEnd);
					if (intersection != -Vector2.one && intersection.x <= point.x)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// This is Cramer's rule as in the wall builder, except that parallel lines return
		/// -Vector2.one instead of throwing, and the crossing test checks for that value.
		/// </summary>
		private Vector2 IntersectionPointOfTwoLines(Vector2 line1PointA, Vector2 line1PointB, Vector2 line2PointA, Vector2 line2PointB)
		{
			float a1 = line1PointB.y - line1PointA.y;
			float b1 = line1PointA.x - line1PointB.x;
			float c1 = a1 * line1PointA.x + b1 * line1PointA.y;

			float a2 = line2PointB.y - line2PointA.y;
			float b2 = line2PointA.x - line2PointB.x;
			float c2 = a2 * line2PointA.x + b2 * line2PointA.y;

			float delta = a1 * b2 - a2 * b1;
			if (delta == 0)
			{
				return -Vector2.one;
			}

			return new Vector2()
			{
				x = (b2 * c1 - b1 * c2) / delta,
				y = (a1 * c2 - a2 * c1) / delta,
			};
		}
	}
}
