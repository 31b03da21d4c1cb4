/*
 * Extrudes a closed outline held in VerticesList into side walls that run between each outline
 * vertex's own height and the terrain height beneath it. Execute appends four copies of the N
 * outline vertices: two keep their heights and two take y from the heightmap. Then, for each
 * outline edge i→i+1 that is a side of a triangle already in TrianglesList, it appends two
 * triangles forming a quad between the high and low copies. The winding of each quad depends on
 * the side on which that triangle's third vertex lies.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
	/// <summary>
	/// Synchronous compilation makes the editor wait for the Burst version rather than running the
	/// managed code first.
	/// </summary>
	[BurstCompile(CompileSynchronously = true)]
	public struct BuildWallsJob : IJob
	{
		/// <summary>
		/// On entry, holds the N outline vertices in boundary order. On exit, holds 5N: the
		/// outline, high copies at N and 2N, and terrain-height copies at 3N and 4N.
		/// </summary>
		public NativeList<Vector3> VerticesList;
		/// <summary>
		/// On entry, a triangulation over outline indices 0..N-1. Appended wall triangles use only
		/// indices N and above, so later edge searches never match them.
		/// </summary>
		public NativeList<int> TrianglesList;

		/// <summary>
		/// TileSize, HeightMapWidth and HeightMapLength are read only at index 0; HeightMap is the
		/// flat row-major grid.
		/// </summary>
		[ReadOnly]
		public NativeArray<int> TileSize;
		[ReadOnly]
		public NativeArray<int> HeightMapWidth;
		[ReadOnly]
		public NativeArray<int> HeightMapLength;
		[ReadOnly]
		public NativeArray<float> HeightMap;

		public void Execute()
		{
			// A separate copy is read from while the list grows, because AddRange may reallocate
			// the list's storage.
			var verticesOutline = new NativeArray<Vector3>(VerticesList.AsArray(), Allocator.Temp);
			int verticesOutlineCount = verticesOutline.Length;
			// N itself starts the first copy block; with N = 4 the named offsets are 8, 12, 16 and
			// 20, and 20 is the final list length.
			int wallVerticesFirstOffset = verticesOutlineCount * 2;
			int wallVerticesSecondOffset = verticesOutlineCount * 3;
			int wallVerticesThirdOffset = verticesOutlineCount * 4;
			int wallVerticesFourthOffset = verticesOutlineCount * 5;

			VerticesList.AddRange(verticesOutline);
			VerticesList.AddRange(verticesOutline);

			for (int i = 0; i < verticesOutlineCount; i++)
			{
				// Only y changes; x and z are the horizontal coordinates passed to the heightmap
				// lookup.
				verticesOutline[i] = new Vector3(verticesOutline[i].x, GetPointHeight(verticesOutline[i].x, verticesOutline[i].z), verticesOutline[i].z);
			}

			VerticesList.AddRange(verticesOutline);
			VerticesList.AddRange(verticesOutline);
			verticesOutline.Dispose();

			for (int i = 0; i < verticesOutlineCount; i++)
			{
				// The last vertex pairs with vertex 0, closing the outline.
				int nextPointId = (i >= verticesOutlineCount - 1) ? 0 : i + 1;
				// An edge that is no side of an existing triangle returns -1 and gets no wall.
				int triangleLastVertexId = GetTriangleLastVertexId(i, nextPointId, TrianglesList);

				if (triangleLastVertexId != -1)
				{
					var triangleLastVertexPoint = VerticesList[triangleLastVertexId];
					// The sign of the angle at the triangle's third vertex tells on which side of
					// the edge that triangle lies, and this selects one of two opposite windings
					// for both wall triangles.
					bool positiveTriangleOrder = Vector3.SignedAngle(triangleLastVertexPoint - VerticesList[i], triangleLastVertexPoint - VerticesList[nextPointId], Vector3.up) < 0;

					// Even edges use blocks 2N (high) and 4N (low), odd edges use N and 3N, so
					// neighbouring walls reference different copies of their shared corner.
					bool useTopOffset = i % 2 == 0;
					// The first triangle joins the high copy of i with the low copies of i+1 and
					// i.
					int topFirstVertexId = i + (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					int topSecondVertexId = i + (useTopOffset ? wallVerticesThirdOffset : wallVerticesSecondOffset) + 1;
					// Only the last edge wraps: with N = 4 and i = 3 (odd), 3 + 12 + 1 = 16
					// reaches 4N and becomes 12, the terrain-height copy of vertex 0.
					if (topSecondVertexId >= (useTopOffset ? wallVerticesFourthOffset : wallVerticesThirdOffset))
					{
						topSecondVertexId -= (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					}

					int topThirdVertexId = i + (useTopOffset ? wallVerticesThirdOffset : wallVerticesSecondOffset);
					if (topThirdVertexId >= (useTopOffset ? wallVerticesFourthOffset : wallVerticesThirdOffset))
					{
						topThirdVertexId -= (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					}

					if (positiveTriangleOrder)
					{
						TrianglesList.Add(topFirstVertexId);
						TrianglesList.Add(topSecondVertexId);
						TrianglesList.Add(topThirdVertexId);
					}
					else
					{
						TrianglesList.Add(topThirdVertexId);
						TrianglesList.Add(topSecondVertexId);
						TrianglesList.Add(topFirstVertexId);
					}

					// The second triangle joins the high copies of i and i+1 with the low copy of
					// i+1, completing the quad.
					topFirstVertexId = i + (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					if (topFirstVertexId >= (useTopOffset ? wallVerticesSecondOffset : wallVerticesFirstOffset))
					{
						topFirstVertexId -= (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					}

					// For i = N-1 this wraps to index N, a copy of vertex 0 at its own height.
					topSecondVertexId = i + (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount) + 1;
					if (topSecondVertexId >= (useTopOffset ? wallVerticesSecondOffset : wallVerticesFirstOffset))
					{
						topSecondVertexId -= (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					}

					topThirdVertexId = i + (useTopOffset ? wallVerticesThirdOffset : wallVerticesSecondOffset) + 1;
					if (topThirdVertexId >= (useTopOffset ? wallVerticesFourthOffset : wallVerticesThirdOffset))
					{
						topThirdVertexId -= (useTopOffset ? wallVerticesFirstOffset : verticesOutlineCount);
					}

					if (positiveTriangleOrder)
					{
						TrianglesList.Add(topFirstVertexId);
						TrianglesList.Add(topSecondVertexId);
						TrianglesList.Add(topThirdVertexId);
					}
					else
					{
						TrianglesList.Add(topThirdVertexId);
						TrianglesList.Add(topSecondVertexId);
						TrianglesList.Add(topFirstVertexId);
					}
				}
			}
		}

		/// <summary>
		/// Scans the list three entries at a time and returns the remaining vertex of the first
		/// triangle that holds both ids, or -1. Each call is linear in the triangle count.
		/// </summary>
		private int GetTriangleLastVertexId(int firstVertexId, int secondVertexId, NativeList<int> triangles)
		{
			for (int i = 0; i < triangles.Length; i += 3)
			{
				bool firstIsFound = false;
				bool secondIsFound = false;

				for (int j = i; j < i + 3; j++)
				{
					if (firstVertexId == triangles[j])
					{
						firstIsFound = true;
					}

					if (secondVertexId == triangles[j])
					{
						secondIsFound = true;
					}
				}

				if (firstIsFound && secondIsFound)
				{
					// If a triangle repeats one of the two ids, no entry differs from both, and
					// the scan continues with later triangles.
					for (int j = i; j < i + 3; j++)
					{
						if (firstVertexId != triangles[j] && secondVertexId != triangles[j])
						{
							return triangles[j];
						}
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Divides world coordinates by the tile size and clamps them to the grid. Exact grid
		/// points are read directly (index x + width·y), points on a grid line are interpolated
		/// linearly, and cell interiors are interpolated over a triangle. An empty map gives 0.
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

			// The diagonal A→B splits the cell; a positive signed angle puts the fractional offset
			// above the diagonal, so the third corner C is upper-left, otherwise lower-right.
			var pointA = new Vector2(xmin, ymin);
			var pointB = new Vector2(xmax, ymax);
			var angle = Vector2.SignedAngle(pointB - pointA, new Vector2(xDecimal, yDecimal));
			if (angle > 0)
			{
				var pointC = new Vector2(xmin, ymax);
				// Interpolates first along the diagonal at O, where the line from C through the
				// point meets it, then from O toward C. For fractions (0.25, 0.75): O = (0.5,
				// 0.5), its value is the mean of A and B, and the point lies halfway to C, giving
				// 0.25·A + 0.25·B + 0.5·C.
				var pointO = IntersectionPointOfTwoLines(pointA, pointB, pointC, new Vector2(x, y));
				var dist = Vector2.Distance(pointA, pointB);
				var distO = Vector2.Distance(pointA, pointO);
				var newValue = Mathf.Lerp(HeightMap[xmax + HeightMapWidth[0] * ymax], HeightMap[xmin + HeightMapWidth[0] * ymin], (dist-distO) / dist);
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

			// A point exactly on the diagonal is interpolated by its distance from A; the weight
			// reaches A's height at A.
			var middlePointDist = Vector2.Distance(pointA, pointB);
			var ectraPointDist = Vector2.Distance(pointA, new Vector2(x, y));
			return Mathf.Lerp(HeightMap[xmax + HeightMapWidth[0] * ymax], HeightMap[xmin + HeightMapWidth[0] * ymin], (middlePointDist - ectraPointDist) / middlePointDist);
		}

		/// <summary>
		/// Solves both lines in a·x + b·y = c form by Cramer's rule. A zero determinant means the
		/// lines are parallel, which cannot happen for C and a point strictly inside its triangle.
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
				throw new System.ArgumentException("Lines are parallel");
			}

			return new Vector2()
			{
				x = (b2 * c1 - b1 * c2) / delta,
				y = (a1 * c2 - a2 * c1) / delta,
			};
		}
	}
}
