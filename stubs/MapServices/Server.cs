// Stand-in for the outside map services (the OpenStreetMap API, its place search and tiles, and a terrain elevation
// service): HTTP on 127.0.0.1.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MapServices
{
    /// <summary>Answers GET /api/0.6/map?bbox=left,bottom,right,top (OSM XML) and
    /// GET /terrain?bbox=left,bottom,right,top&amp;width=W&amp;length=L (JSON heights; {"error":"no data"} outside its data) from the data files,
    /// GET /search?q=... (places by name, as Nominatim's JSON) and GET /tiles/{zoom}/{x}/{y}.png (a blank tile).</summary>
    public class Server : IDisposable
    {
        private const int MaxGridSide = 4097;
        private const double MaxMapArea = 0.25;

        private readonly OsmData _osm;
        private readonly HeightGrid _terrain;
        private HttpListener _listener;

        /// <summary>The port served, once started.</summary>
        public int Port { get; private set; }

        /// <summary>The logs the game sends (POST /logs), kept in stubs/MapServices/ReceivedLogs unless set otherwise.</summary>
        public LogStore Logs { get; } = new LogStore(Path.Combine(GameRoot, "stubs", "MapServices", "ReceivedLogs"));

        public Server() : this(Path.Combine(GameRoot, "stubs", "MapServices", "Data"))
        {
        }

        public Server(string dataFolder)
        {
            _osm = new OsmData(Path.Combine(dataFolder, "map.osm"));
            _terrain = new HeightGrid(Path.Combine(dataFolder, "heights.json"));
        }

        /// <summary>The folder holding the game's Assets/ and config/ folders, above the program's base directory.</summary>
        public static string GameRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets")) && Directory.Exists(Path.Combine(dir.FullName, "config")))
                    {
                        return dir.FullName;
                    }
                }
                return Directory.GetCurrentDirectory();
            }
        }

        /// <summary>Starts serving on 127.0.0.1:port; port 0 takes a free port (read it from Port).</summary>
        public void Start(int port)
        {
            for (int attempt = 1; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                _listener = new HttpListener();
                _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                try
                {
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 10)
                {
                }
            }
            HttpListener listener = _listener;
            Task.Run(() => Serve(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            (int status, string type, byte[] body) answer;
            try
            {
                answer = Route(context.Request);
            }
            catch (Exception e)
            {
                answer = Text(500, e.Message);
            }
            HttpListenerResponse response = context.Response;
            try
            {
                (int status, string type, byte[] body) = answer;
                response.StatusCode = status;
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body);
            }
            catch (Exception)
            {
            }
            finally
            {
                response.Close();
            }
        }

        private (int, string, byte[]) Route(HttpListenerRequest request)
        {
            NameValueCollection query = request.QueryString;
            string path = request.Url.AbsolutePath;
            if (path == "/logs")
            {
                return Logs.Store(request);
            }
            if (request.HttpMethod != "GET")
            {
                return Text(405, "Only GET is served.");
            }
            if (path == "/api/0.6/map")
            {
                // The API also refuses a box holding more than 50,000 nodes, but only the area is
                // checked here.
                if (!TryBox(query["bbox"], out double[] box) || (box[2] - box[0]) * (box[3] - box[1]) > MaxMapArea)
                {
                    return Text(400, "bbox must be left,bottom,right,top (lon/lat, left < right, bottom < top, at most 0.25 square degrees).");
                }
                return (200, "text/xml; charset=utf-8", _osm.Map(box[0], box[1], box[2], box[3]));
            }
            if (path == "/search")
            {
                // Every other Nominatim parameter, such as format or limit, is ignored, and the
                // answer is always the JSON array that OsmData.Search builds.
                return (200, "application/json; charset=utf-8", _osm.Search(query["q"]));
            }
            if (path.StartsWith("/tiles/"))
            {
                return Tile.IsTilePath(path) ? (200, "image/png", Tile.Blank) : Text(404, "A tile is /tiles/{zoom}/{x}/{y}.png");
            }
            if (path == "/terrain")
            {
                if (!TryBox(query["bbox"], out double[] box) || !TrySide(query["width"], out int width) || !TrySide(query["length"], out int length))
                {
                    return Text(400, $"bbox must be left,bottom,right,top (lon/lat), width and length whole numbers 1..{MaxGridSide}.");
                }
                if (!_terrain.Covers(box[0], box[1], box[2], box[3]))
                {
                    return (200, "application/json", Encoding.UTF8.GetBytes("{\"error\":\"no data\"}"));
                }
                float[] heights = _terrain.Grid(box[0], box[1], box[2], box[3], width, length);
                string json = "{\"heights\":[" + string.Join(",", heights.Select(h => h.ToString(CultureInfo.InvariantCulture))) + "]}";
                return (200, "application/json", Encoding.UTF8.GetBytes(json));
            }
            // The API's other calls, such as fetching a single node, way or relation by id, are
            // not served and fall through to this 404.
            return Text(404, "No service at " + path);
        }

        private static bool TryBox(string text, out double[] box)
        {
            string[] parts = text?.Split(',') ?? new string[0];
            box = new double[4];
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts.Length != 4 || !double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out box[i]))
                {
                    return false;
                }
            }
            return parts.Length == 4 && box[0] >= -180 && box[2] <= 180 && box[1] >= -90 && box[3] <= 90 && box[0] < box[2] && box[1] < box[3];
        }

        private static bool TrySide(string text, out int side) =>
            int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out side) && side >= 1 && side <= MaxGridSide;

        private static (int, string, byte[]) Text(int status, string message) => (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(message + "\n"));
    }
}
