using System.Collections.Generic;
using System.Linq;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Xunit;

namespace CoAdapt.Tests
{
    public class MapGeneratorTests
    {
        /// <summary>Runs the three segment jobs in the order the elements builder runs them.</summary>
        private static List<Vector2> SegmentVertices(Vector2 start, Vector2 end, int tileSize)
        {
            var tile = new NativeArray<int>(new[] { tileSize }, Allocator.Persistent);
            var a = new NativeArray<Vector2>(1, Allocator.Persistent);
            var b = new NativeArray<Vector2>(1, Allocator.Persistent);
            var c = new NativeArray<Vector2>(1, Allocator.Persistent);
            var d = new NativeArray<Vector2>(1, Allocator.Persistent);
            var isFirstLine = new NativeArray<bool>(1, Allocator.Persistent);
            var box = new NativeArray<BoundingBox>(1, Allocator.Persistent);
            var vertices = new NativeList<Vector2>(Allocator.Persistent);
            isFirstLine[0] = start.x <= end.x && start.y >= end.y || end.x <= start.x && end.y >= start.y;
            Vector2 left = start.x < end.x ? start : end, right = start.x < end.x ? end : start;
            if (isFirstLine[0])
            {
                a[0] = left;
                b[0] = right;
            }
            else
            {
                c[0] = left;
                d[0] = right;
            }
            box[0] = new BoundingBox { Left = left.x, Right = right.x, Bottom = isFirstLine[0] ? right.y : left.y, Top = isFirstLine[0] ? left.y : right.y };
            vertices.Add(start);

            JobHandle horizontal = new InsertContourHorizontalSegmentVerticesJob { TileSize = tile, IsFirstLine = isFirstLine, Line1PointA = a, Line1PointB = b, Line2PointC = c, Line2PointD = d, ContourLineBoundingBox = box, SegmentVectors = vertices }.Schedule();
            JobHandle vertical = new InsertContourVerticalSegmentVerticesJob { TileSize = tile, IsFirstLine = isFirstLine, Line1PointA = a, Line1PointB = b, Line2PointC = c, Line2PointD = d, ContourLineBoundingBox = box, SegmentVectors = vertices }.Schedule(horizontal);
            new SortContourSegmentVertexListJob { ContourSegmentVertices = vertices }.Schedule(vertical).Complete();
            return vertices.AsArray().ToArray().ToList();
        }

        [Theory]
        [InlineData(1f, 1f, 7f, 4f)]
        [InlineData(7f, 1f, 1f, 4f)]
        public void SegmentGetsItsGridCrossingsInOrder(float x1, float y1, float x2, float y2)
        {
            var start = new Vector2(x1, y1);
            List<Vector2> vertices = SegmentVertices(start, new Vector2(x2, y2), 2);

            float[] xs = x1 < x2 ? new[] { 1f, 2f, 3f, 4f, 6f } : new[] { 7f, 6f, 5f, 4f, 2f };
            Assert.Equal(xs, vertices.Select(v => v.x));
            Assert.All(vertices, v => Assert.Equal(y1 + (v.x - x1) * (y2 - y1) / (x2 - x1), v.y, 3));
        }

        [Fact]
        public void TriangleGetsItsInnerGridPointsAwayFromItsCorners()
        {
            var vertices = new NativeArray<Vector2>(new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, 10) }, Allocator.Persistent);
            var inner = new NativeList<Vector2>(Allocator.Persistent);

            new GetTriangleInnerGridVerticesJob
            {
                Vertices = vertices,
                Triangles = new NativeArray<int>(new[] { 0, 1, 2 }, Allocator.Persistent),
                TileSize = new NativeArray<int>(new[] { 2 }, Allocator.Persistent),
                TrianglesInnerVertices = inner
            }.Schedule().Complete();

            Vector2[] points = inner.AsArray().ToArray();
            Assert.Equal(18, points.Length);
            Assert.All(points, p => Assert.True(p.x + p.y <= 10f && p.x % 2 == 0 && p.y % 2 == 0));
            Assert.DoesNotContain(new Vector2(0, 0), points);
        }

        [Fact]
        public void BoundingBoxGivesTerrainSizeAndHeightGridAndHeightsAreReadBetweenGridPoints()
        {
            Engine.Reset();
            var data = new GameObject("MapGeneratorData").AddComponent<MapGeneratorData>();

            data.UpdateMapBoundingBox(19.93f, 50.06f, 19.94f, 50.07f);

            Assert.InRange(data.TerrainWidth, 712, 714);
            Assert.InRange(data.TerrainLength, 1111, 1112);
            Assert.Equal(data.TerrainWidth / 2, data.HeightMapWidth);
            Assert.Equal(data.TerrainLength / 2, data.HeightMapLength);

            int w = data.HeightMapWidth;
            var heights = new float[w * data.HeightMapLength];
            for (int i = 0; i < heights.Length; i++)
            {
                heights[i] = 200f + (i % w) + 2f * (i / w);
            }
            data.UpdateHeightMap(new NativeArray<float>(heights, Allocator.Persistent));
            Engine.Step(3);

            Assert.Equal(0f, data.GetPointHeight(0f, 0f));
            Assert.Equal(3f + 2f * 5f, data.GetPointHeight(6f, 10f));
            Assert.Equal(1.5f + 2f * 2.5f, data.GetPointHeight(3f, 5f), 3);
            Assert.Equal(0.5f + 2f * 1.5f, data.GetPointHeight(1f, 3f), 3);
        }

        [Fact]
        public void DistancesAndTileNumbersFollowTheEarth()
        {
            Assert.Equal(111.195f, DataMathf.CalculateDistanceOnEarth(50f, 19f, 51f, 19f), 2);
            Assert.Equal(0.7137f * 1.11195f, DataMathf.CalculateRectangularAreaOnEarth(50.06f, 19.93f, 50.07f, 19.94f), 2);
            Assert.Equal(2274, DataMathf.Long2TileX(19.94, 12));
            Assert.Equal(1388, DataMathf.Lat2TileY(50.06, 12));
            Assert.InRange(DataMathf.TileX2Long(2274, 12), 19.86f, 19.94f);
            Assert.InRange(DataMathf.TileY2Lat(1388, 12), 50.06f, 50.13f);
            Assert.Equal(new Vector2(5f, 5f), DataMathf.IntersectionPointOfTwoLines(new Vector2(0, 0), new Vector2(10, 10), new Vector2(0, 10), new Vector2(10, 0)));
            Assert.Equal(-Vector2.one, DataMathf.IntersectionPointOfTwoLines(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 2)));
        }
    }
}
