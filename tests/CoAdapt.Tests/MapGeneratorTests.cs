/*
 * Runs the map generator end to end by stepping the engine frame by frame against a map services
 * server on a local port, then exercises its jobs and math helpers on their own. The end-to-end
 * tests go through Generate, which points Services at the port, starts the game, sets the area on
 * the ConfigurationCollector, loads the editor scene and waits for the generator's completion
 * event. The tests then inspect the scene's ground chunks, map elements and MapData quantities.
 * Services.MapServicesPort, the current culture and the log hook are shared static state, so
 * Generate restores them in its finally block. The job tests build their native containers by hand
 * and chain the jobs through JobHandle dependencies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CoAdapt.Launcher;
using Taldatec.CoAdapt;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.MapGenerator.Data;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap;
using Taldatec.CoAdapt.Saver;
using Taldatec.CoAdapt.UI.MainMenu;
using Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Generator = Taldatec.CoAdapt.MapGenerator.MapGenerator;
using Object = UnityEngine.Object;

namespace CoAdapt.Tests
{
    /// <summary>
    /// Scene positions are checked by mapping a longitude or latitude into the box with
    /// Mathf.InverseLerp and scaling by the terrain's size in metres.
    /// </summary>
    public class MapGeneratorTests : OwnDataFolderTests
    {
        // The box generated: inside the map services' data, with some of each kind of element (about 300 x 345 m).
        private const float LEFT = 19.9305f, BOTTOM = 50.0505f, RIGHT = 19.9348f, TOP = 50.0536f;

        /// <summary>
        /// The editor scene generates the map of the box, as the menu's confirmed choice starts it (through the map
        /// initializer the menu made), with the map services
        /// on the port; returns the generator's result (null: none came) and the errors logged until then and in the frames after.
        /// With a culture the game runs in it; stopped once, the generation is stopped as it starts building the elements, and asked again.
        /// </summary>
        private static Generator.Result? Generate(int port, int framesAfter, List<string> errors, float left = LEFT, float bottom = BOTTOM,
            CultureInfo culture = null, bool stoppedOnce = false)
        {
            // Collects only errors and exceptions; warnings and plain logs never reach the list.
            void OnMessage(string text, LogType type)
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(text);
                }
            }

            // Set before Game.Start so the generation below asks the test's server; the finally
            // block clears it again.
            Services.MapServicesPort = port;
            Debug.MessageLogged += OnMessage;
            try
            {
                Game.Start();
                // Both the current thread's culture and the default for new threads are set, so
                // formatting during generation follows the chosen culture.
                CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = culture ?? Game.Culture;
                // The menu's choice: the editor's map preview shows the area.
                if (ConfigurationCollector.Instance == null)
                {
                    // Created only when no collector exists yet, so an existing one is reused.
                    new GameObject("ConfigurationCollector").AddComponent<ConfigurationCollector>();
                }
                // Arguments run bottom, left, top, right, and the box keeps its size in degrees
                // wherever it starts: by default 50.0505..50.0536 by 19.9305..19.9348, and from
                // 21.01, 52.23 it is 52.23..52.2331 by 21.01..21.0143.
                ConfigurationCollector.Instance.ActiveAreaCords = new MapInitializer.AreaCords(bottom, left, bottom + TOP - BOTTOM, left + RIGHT - LEFT);
                SceneManager.LoadSceneNow(Scenes.EDITOR_SCENE);
                Generator.Result? result = null;
                Generator generator = Object.FindObjectOfType<Generator>();
                // Subscribed before generation starts, so a result raised early is not missed; the
                // lambda keeps the latest result.
                generator.OnGeneratorComplete += r => result = r;
                MapInitializer.Instance.FindGeneratorAndGenerate(ConfigurationCollector.Instance.ActiveAreaCords);
                if (stoppedOnce)
                {
                    // Waits at most 60 s of real time for the elements generator to begin
                    // building.
                    for (var clock = Stopwatch.StartNew(); !Object.FindObjectOfType<OpenStreetMapElementsGenerator>().IsGenerating && clock.Elapsed.TotalSeconds < 60;)
                    {
                        Engine.Step();
                        System.Threading.Thread.Sleep(1);
                    }
                    generator.StopGenerating();
                    // Gives the stopped run up to 10 s to wind down before the second request.
                    for (var clock = Stopwatch.StartNew(); generator.IsGenerating && clock.Elapsed.TotalSeconds < 10;)
                    {
                        Engine.Step();
                        System.Threading.Thread.Sleep(1);
                    }
                    // Whatever the stopped run reported is dropped, so the wait below only ends on
                    // the second run's result.
                    result = null;
                    MapInitializer.Instance.FindGeneratorAndGenerate(ConfigurationCollector.Instance.ActiveAreaCords);
                }
                // Each pass steps one frame and sleeps a millisecond so background work can
                // progress; after 60 s the loop gives up and null is returned.
                for (var clock = Stopwatch.StartNew(); result == null && clock.Elapsed.TotalSeconds < 60;)
                {
                    Engine.Step();
                    System.Threading.Thread.Sleep(1);
                }
                // Extra frames let work that runs after completion log its errors before the list
                // is returned.
                Engine.Step(framesAfter);
                return result;
            }
            finally
            {
                // Runs even when an assertion or exception ends the run, so later tests start from
                // the game's defaults.
                Debug.MessageLogged -= OnMessage;
                Services.MapServicesPort = null;
                CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = Game.Culture;
            }
        }

        [Fact]
        public void TheEditorGeneratesTheGroundAndEveryKindOfElementOfTheChosenPlace()
        {
            // Port 0 lets the server take a free port, read back through server.Port.
            using var server = new MapServices.Server();
            server.Start(0);
            var errors = new List<string>();

            // The area initializer counts the map a second and a half after the generator is done.
            Assert.Equal(Generator.Result.Success, Generate(server.Port, 60, errors));

            // Errors logged during the 60 frames after completion count too.
            Assert.Empty(errors);
            MeshCollider[] chunks = GameObject.Find("Surface Solid").GetComponentsInChildren<MeshCollider>();
            // The ground comes as four collider chunks, each tagged Ground on layer 8.
            Assert.Equal(4, chunks.Length);
            Assert.All(chunks, chunk => Assert.True(chunk.CompareTag("Ground") && chunk.gameObject.layer == 8));
            // The services' heights, the lowest point of the map at 0.
            float[] heights = chunks.SelectMany(chunk => chunk.sharedMesh.vertices).Select(vertex => vertex.y).ToArray();
            // Heights are shifted so the lowest vertex is exactly 0; the highest must lie between
            // 3 and 15 m.
            Assert.Equal(0f, heights.Min());
            Assert.InRange(heights.Max(), 3f, 15f);

            string[] kinds = { "Bridge", "Building", "Grass", "Highway", "Meadow", "Parking", "Sand", "Water" };
            // Intersect keeps distinct names in first-seen order; sorted, they match the already
            // alphabetical kinds only when every one of the eight kinds appears at least once.
            // Other names are ignored.
            Assert.Equal(kinds, Object.FindObjectsOfType<MapElement>().Select(element => element.name.Split(' ')[0]).Intersect(kinds).OrderBy(kind => kind));
            // A building where OpenStreetMap has it.
            MapGeneratorData map = MapGeneratorData.Instance;
            Bounds building = GameObject.Find("Building 110").GetComponent<MeshCollider>().bounds;
            // With the box 0.0043 degrees wide, longitude 19.93425 lies at 0.00375 / 0.0043 ≈
            // 0.872 of the terrain width; latitude 50.0525 lies at 0.002 / 0.0031 ≈ 0.645 of its
            // length, each within 1 m.
            Assert.Equal(Mathf.InverseLerp(LEFT, RIGHT, 19.93425f) * map.TerrainWidth, building.center.x, 1f);
            Assert.Equal(Mathf.InverseLerp(BOTTOM, TOP, 50.0525f) * map.TerrainLength, building.center.z, 1f);

            // ToDictionary throws if SimpleList gives an ID twice.
            Dictionary<ID, float> quantities = Object.FindObjectOfType<MapData>().SimpleList().ToDictionary(entry => entry.Item1, entry => entry.Item2);
            // Single trees are the first tree; the wood's trees are any of the three, its shrubs among them.
            ID[] built = { ID.Building, ID.Roof, ID.lawn, ID.flowerMeadow, ID.Water, ID.roadCommon, ID.basicConcrate, ID.tree1, ID.tree3, ID.shrub };
            // GetValueOrDefault turns a missing ID into 0, so absent and empty elements fail
            // alike, with the ID as the message.
            Assert.All(built, id => Assert.True(quantities.GetValueOrDefault(id) > 0f, id.ToString()));

            // Saved in the editor (with the preview the editor keeps), the map starts a new game as it was generated.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "tmp"));
            // An 8 x 8 blank PNG is written where the editor takes its preview from.
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "tmp", "map_preview.png"), new Texture2D(8, 8).EncodeToPNG());
            bool saved = false;
            GameSaver saver = Object.FindObjectOfType<GameSaver>();
            saver.OnSaveFinished += () => saved = true;
            saver.SaveMapState("Łąkowa");
            // Saving finishes asynchronously; frames run until OnSaveFinished fires or 30 s pass.
            for (var clock = Stopwatch.StartNew(); !saved && clock.Elapsed.TotalSeconds < 30;)
            {
                Engine.Step();
                System.Threading.Thread.Sleep(1);
            }
            // The editor goes back to the main menu.
            Engine.Step();
            SceneManager.LoadSceneNow(Scenes.GAME_SCENE);
            // Assert.Single also checks that exactly one map save exists.
            MapInitializer.Instance.FindLoaderAndLoadOverrideScenario(Assert.Single(Object.FindObjectOfType<GameLoader>().GetMapSaveFiles()).File.FullName);
            Engine.Step(3);
            // Zero quantities are dropped on both sides, so only IDs actually present are
            // compared.
            Dictionary<ID, float> loaded = Object.FindObjectOfType<MapData>().SimpleList().Where(entry => entry.Item2 != 0f).ToDictionary(entry => entry.Item1, entry => entry.Item2);
            Assert.Equal(quantities.Where(entry => entry.Value != 0f).Select(entry => entry.Key).OrderBy(id => id), loaded.Keys.OrderBy(id => id));
            // The areas are measured again on the saved meshes.
            Assert.All(loaded, entry => Assert.Equal(quantities[entry.Key], entry.Value, 0.01f + entry.Value * 1e-5f));
            // The loaded ground comes back as the same four chunks.
            Assert.Equal(4, GameObject.Find("Surface Solid").transform.childCount);
        }

        [Theory]
        [InlineData("pl-PL")]
        [InlineData("en-US")]
        public void StoppedAndAskedAgainTheGeneratorBuildsEachElementOnceAsMappedInEitherCulture(string culture)
        {
            // The services' data with the road of the way 104 4.5 m wide; two like squares of wood on bare ground: a way, and the
            // outer part of a multipolygon whose other part lies under the building 110; and a lawn over the map's top edge, with a
            // notch beyond it.
            string source = Path.Combine(MapServices.Server.GameRoot, "stubs", "MapServices", "Data"), data = Path.Combine(Application.persistentDataPath, "services");
            // Writes nodes id..id+3 and opens way id, closed back on its first node; the caller
            // adds tags and the closing tag. Invariant formatting keeps the decimal point under
            // any current culture, where pl-PL would write a comma.
            string Square(int id, float lon, float lat, float width, float length) => FormattableString.Invariant(
                $"<node id=\"{id}\" lat=\"{lat}\" lon=\"{lon}\"/><node id=\"{id + 1}\" lat=\"{lat}\" lon=\"{lon + width}\"/><node id=\"{id + 2}\" lat=\"{lat + length}\" lon=\"{lon + width}\"/><node id=\"{id + 3}\" lat=\"{lat + length}\" lon=\"{lon}\"/><way id=\"{id}\"><nd ref=\"{id}\"/><nd ref=\"{id + 1}\"/><nd ref=\"{id + 2}\"/><nd ref=\"{id + 3}\"/><nd ref=\"{id}\"/>");
            Directory.CreateDirectory(data);
            // Heights are copied unchanged; only map.osm is rewritten.
            File.Copy(Path.Combine(source, "heights.json"), Path.Combine(data, "heights.json"));
            // string.Replace changes every width tag of 5 to 4.5, then swaps the closing osm tag
            // for the new squares, relation and lawn, and closes the document again.
            File.WriteAllText(Path.Combine(data, "map.osm"), File.ReadAllText(Path.Combine(source, "map.osm"))
                .Replace("<tag k=\"width\" v=\"5\"/>", "<tag k=\"width\" v=\"4.5\"/>")
                .Replace("</osm>", Square(300, 19.9337f, 50.0506f, 0.0005f, 0.0003f) + "<tag k=\"natural\" v=\"wood\"/></way>"
                    + Square(310, 19.9313f, 50.0531f, 0.0005f, 0.0003f) + "</way>" + Square(320, 19.9341f, 50.0524f, 0.0002f, 0.0002f) + "</way>"
                    + "<relation id=\"330\"><member type=\"way\" ref=\"310\" role=\"outer\"/><member type=\"way\" ref=\"320\" role=\"outer\"/>"
                    + "<tag k=\"type\" v=\"multipolygon\"/><tag k=\"natural\" v=\"wood\"/></relation>"
                    + "<node id=\"340\" lat=\"50.0532\" lon=\"19.9321\"/><node id=\"341\" lat=\"50.0540\" lon=\"19.9321\"/><node id=\"342\" lat=\"50.0540\" lon=\"19.9330\"/>"
                    + "<node id=\"343\" lat=\"50.0537\" lon=\"19.9330\"/><node id=\"344\" lat=\"50.0537\" lon=\"19.9325\"/><node id=\"345\" lat=\"50.0532\" lon=\"19.9325\"/>"
                    + "<way id=\"340\"><nd ref=\"340\"/><nd ref=\"341\"/><nd ref=\"342\"/><nd ref=\"343\"/><nd ref=\"344\"/><nd ref=\"345\"/><nd ref=\"340\"/>"
                    + "<tag k=\"landuse\" v=\"grass\"/></way></osm>"));
            // Serves the folder just written.
            using var server = new MapServices.Server(data);
            server.Start(0);

            // The first run is stopped mid-build and the second must still succeed; logged errors
            // are not checked here.
            Assert.Equal(Generator.Result.Success, Generate(server.Port, 1, new List<string>(), culture: CultureInfo.GetCultureInfo(culture), stoppedOnce: true));

            MapGeneratorData map = MapGeneratorData.Instance;
            Bounds building = GameObject.Find("Building 110").GetComponent<MeshCollider>().bounds;
            Assert.Equal(Mathf.InverseLerp(LEFT, RIGHT, 19.93425f) * map.TerrainWidth, building.center.x, 1f);
            // The int argument makes this a comparison rounded to one decimal place, not a 1 m
            // tolerance.
            Assert.Equal(4.5f, GameObject.Find("Highway Path 104").GetComponent<MeshCollider>().bounds.size.x, 1);
            // The lawn ends at the map's edge: the notch beyond it leaves no point along the edge.
            Assert.Equal(Mathf.InverseLerp(LEFT, RIGHT, 19.9325f) * map.TerrainWidth, GameObject.Find("Grass 340").GetComponent<MeshFilter>().sharedMesh.bounds.max.x, 1);
            // The multipolygon's square has about as many trees and shrubs as the way's.
            int Plants(float lon, float lat) => Object.FindObjectsOfType<PointElement>().Select(plant => plant.transform.position).Count(p =>
                Mathf.InverseLerp(LEFT, RIGHT, lon) * map.TerrainWidth < p.x && p.x < Mathf.InverseLerp(LEFT, RIGHT, lon + 0.0005f) * map.TerrainWidth
                && Mathf.InverseLerp(BOTTOM, TOP, lat) * map.TerrainLength < p.z && p.z < Mathf.InverseLerp(BOTTOM, TOP, lat + 0.0003f) * map.TerrainLength);
            int way = Plants(19.9337f, 50.0506f);
            // The multipolygon's square must hold 0.8 to 1.25 times the way's count, so 40 to 62
            // plants when the way has 50.
            Assert.InRange(Plants(19.9313f, 50.0531f), way * 0.8f, way * 1.25f);
        }

        [Fact]
        public void WithoutItsMapServicesTheGeneratorEndsInError()
        {
            // Binding to port 0 picks a free port; stopping the listener leaves nothing answering
            // there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Equal(Generator.Result.Error, Generate(port, 1, new List<string>()));

            // The failed run leaves the generator idle and builds no ground.
            Assert.False(Object.FindObjectOfType<Generator>().IsGenerating);
            Assert.Null(GameObject.Find("Surface Solid"));
        }

        [Fact]
        public void AnAreaOutsideTheServicesTerrainDataEndsInErrorWithoutGround()
        {
            using var server = new MapServices.Server();
            server.Start(0);
            var errors = new List<string>();

            // The box moved to 21.01, 52.23 keeps its size but lies outside the server's height
            // data.
            Assert.Equal(Generator.Result.Error, Generate(server.Port, 1, errors, 21.01f, 52.23f));

            // StartsWith matches the message whatever follows the count.
            Assert.Contains(errors, e => e.StartsWith("Terrain data has 0 heights"));
            Assert.Null(GameObject.Find("Surface Solid"));
        }

        /// <summary>Runs the three segment jobs in the order the elements builder runs them.</summary>
        private static List<Vector2> SegmentVertices(Vector2 start, Vector2 end, int tileSize)
        {
            // The jobs take even single values as native containers, so each input is a
            // one-element array.
            var tile = new NativeArray<int>(new[] { tileSize }, Allocator.Persistent);
            var a = new NativeArray<Vector2>(1, Allocator.Persistent);
            var b = new NativeArray<Vector2>(1, Allocator.Persistent);
            var c = new NativeArray<Vector2>(1, Allocator.Persistent);
            var d = new NativeArray<Vector2>(1, Allocator.Persistent);
            var isFirstLine = new NativeArray<bool>(1, Allocator.Persistent);
            var box = new NativeArray<BoundingBox>(1, Allocator.Persistent);
            var vertices = new NativeList<Vector2>(Allocator.Persistent);
            // True when the segment falls as x grows. For example, (7,1)->(1,4) falls and fills A
            // and B, while (1,1)->(7,4) rises and fills C and D instead.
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
            // Bottom is the lower y and Top the higher; a falling line's lowest point is its right
            // end.
            box[0] = new BoundingBox { Left = left.x, Right = right.x, Bottom = isFirstLine[0] ? right.y : left.y, Top = isFirstLine[0] ? left.y : right.y };
            // Only the start is added up front; the jobs add the crossings, and the end is not
            // expected in the result.
            vertices.Add(start);

            // Vertical runs after horizontal and the sort after both, since all three use the same
            // list; Complete waits for the whole chain.
            JobHandle horizontal = new InsertContourHorizontalSegmentVerticesJob { TileSize = tile, IsFirstLine = isFirstLine, Line1PointA = a, Line1PointB = b, Line2PointC = c, Line2PointD = d, ContourLineBoundingBox = box, SegmentVectors = vertices }.Schedule();
            JobHandle vertical = new InsertContourVerticalSegmentVerticesJob { TileSize = tile, IsFirstLine = isFirstLine, Line1PointA = a, Line1PointB = b, Line2PointC = c, Line2PointD = d, ContourLineBoundingBox = box, SegmentVectors = vertices }.Schedule(horizontal);
            new SortContourSegmentVertexListJob { ContourSegmentVertices = vertices }.Schedule(vertical).Complete();
            // Copies the points out of the native list into a managed list.
            return vertices.AsArray().ToArray().ToList();
        }

        [Theory]
        [InlineData(1f, 1f, 7f, 4f, new[] { 1f, 2f, 3f, 4f, 6f })]
        [InlineData(7f, 1f, 1f, 4f, new[] { 7f, 6f, 5f, 4f, 2f })]
        // Through the grid's corners: each corner once, though both its lines cross there.
        [InlineData(1f, 1f, 7f, 7f, new[] { 1f, 2f, 4f, 6f })]
        public void SegmentGetsItsGridCrossingsInOrder(float x1, float y1, float x2, float y2, float[] xs)
        {
            var start = new Vector2(x1, y1);
            // With tile size 2, (1,1)->(7,4) crosses x = 2, 4, 6 and y = 2 at x = 3; y = 4 is
            // reached only at the end, giving 1, 2, 3, 4, 6.
            List<Vector2> vertices = SegmentVertices(start, new Vector2(x2, y2), 2);

            // Order matters: the second case runs from its start at 7 down to 2.
            Assert.Equal(xs, vertices.Select(v => v.x));
            // Each vertex must lie on the segment's line to three decimals.
            Assert.All(vertices, v => Assert.Equal(y1 + (v.x - x1) * (y2 - y1) / (x2 - x1), v.y, 3));
        }

        /// <summary>A building's walls reach down to the ground between the height map's points, read as the map's data reads it.</summary>
        [Theory]
        [InlineData(0.25f, 0.25f, 10f)]
        [InlineData(1f, 0.25f, 17.5f)]
        [InlineData(0.25f, 1f, 25f)]
        public void WallsReachTheGroundBetweenHeightMapPoints(float x, float z, float ground)
        {
            // Heights 0 and 10 on the first row of the map, 20 and 40 on the second.
            var vertices = new NativeList<Vector3>(Allocator.Persistent);
            // A single vertex of a roof outline at height 50.
            vertices.Add(new Vector3(x, 50f, z));

            new BuildWallsJob
            {
                // The job appends its output to the same list it reads the outline from.
                VerticesList = vertices,
                TrianglesList = new NativeList<int>(Allocator.Persistent),
                TileSize = new NativeArray<int>(new[] { 1 }, Allocator.Persistent),
                HeightMapWidth = new NativeArray<int>(new[] { 2 }, Allocator.Persistent),
                HeightMapLength = new NativeArray<int>(new[] { 2 }, Allocator.Persistent),
                HeightMap = new NativeArray<float>(new[] { 0f, 10f, 20f, 40f }, Allocator.Persistent)
            }.Schedule().Complete();

            // The outline at the roof's height three times, then twice on the ground.
            Assert.Equal(new[] { 50f, 50f, 50f, ground, ground }, vertices.AsArray().ToArray().Select(v => v.y));
        }

        [Fact]
        public void TriangleGetsItsInnerGridPointsAwayFromItsCorners()
        {
            // A right triangle with legs of 10 on a grid of 2.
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
            // The closed triangle holds 6 + 5 + 4 + 3 + 2 + 1 = 21 even grid points with x + y ≤
            // 10; leaving out its three corners gives 18.
            Assert.Equal(18, points.Length);
            Assert.All(points, p => Assert.True(p.x + p.y <= 10f && p.x % 2 == 0 && p.y % 2 == 0));
            Assert.DoesNotContain(new Vector2(0, 0), points);
        }

        [Fact]
        public void BoundingBoxGivesTerrainSizeAndHeightGridAndHeightsAreReadBetweenGridPoints()
        {
            Engine.Reset();
            var data = new GameObject("MapGeneratorData").AddComponent<MapGeneratorData>();

            // Arguments run left, bottom, right, top in degrees.
            data.UpdateMapBoundingBox(19.93f, 50.06f, 19.94f, 50.07f);

            // 0.01 degrees of longitude at latitude 50.06 is about 713 m, and 0.01 degrees of
            // latitude about 1112 m.
            Assert.InRange(data.TerrainWidth, 712, 714);
            Assert.InRange(data.TerrainLength, 1111, 1112);
            // One height point every 2 m; integer division halves each size.
            Assert.Equal(data.TerrainWidth / 2, data.HeightMapWidth);
            Assert.Equal(data.TerrainLength / 2, data.HeightMapLength);

            int w = data.HeightMapWidth;
            var heights = new float[w * data.HeightMapLength];
            for (int i = 0; i < heights.Length; i++)
            {
                // Height is 200 plus the column plus twice the row, so each expected height can be
                // read off its position.
                heights[i] = 200f + (i % w) + 2f * (i / w);
            }
            data.UpdateHeightMap(new NativeArray<float>(heights, Allocator.Persistent));
            // Frames let the new height map take effect before it is read.
            Engine.Step(3);

            // The lowest value, 200, reads as 0.
            Assert.Equal(0f, data.GetPointHeight(0f, 0f));
            // At (6, 10) m the grid point is column 3, row 5, so 3 + 2 * 5 = 13.
            Assert.Equal(3f + 2f * 5f, data.GetPointHeight(6f, 10f));
            // Between grid points the height is interpolated: (3, 5) m falls at column 1.5, row
            // 2.5.
            Assert.Equal(1.5f + 2f * 2.5f, data.GetPointHeight(3f, 5f), 3);
            Assert.Equal(0.5f + 2f * 1.5f, data.GetPointHeight(1f, 3f), 3);
        }

        [Fact]
        public void DistancesAndTileNumbersFollowTheEarth()
        {
            // One degree of latitude is about 111.195 km, so distances come in kilometres.
            Assert.Equal(111.195f, DataMathf.CalculateDistanceOnEarth(50f, 19f, 51f, 19f), 2);
            // The box's area in km² is its width times its height.
            Assert.Equal(0.7137f * 1.11195f, DataMathf.CalculateRectangularAreaOnEarth(50.06f, 19.93f, 50.07f, 19.94f), 2);
            // At zoom 12 there are 4096 tiles across: (19.94 + 180) / 360 * 4096 ≈ 2274.9, rounded
            // down.
            Assert.Equal(2274, DataMathf.Long2TileX(19.94, 12));
            Assert.Equal(1388, DataMathf.Lat2TileY(50.06, 12));
            // Converting back gives a longitude at or below the one the tile came from.
            Assert.InRange(DataMathf.TileX2Long(2274, 12), 19.86f, 19.94f);
            Assert.InRange(DataMathf.TileY2Lat(1388, 12), 50.06f, 50.13f);
            // The two diagonals cross at the centre.
            Assert.Equal(new Vector2(5f, 5f), DataMathf.IntersectionPointOfTwoLines(new Vector2(0, 0), new Vector2(10, 10), new Vector2(0, 10), new Vector2(10, 0)));
            // Parallel lines, both of slope 1, have no crossing and give (-1, -1).
            Assert.Equal(-Vector2.one, DataMathf.IntersectionPointOfTwoLines(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(1, 2)));
        }
    }
}
