// Stand-in for the outside map services: serves them on 127.0.0.1 until the process is killed.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace MapServices
{
    public static class Program
    {
        /// <summary>Serves on the port given as `--port N`, else on config/services.json's "mapServicesPort".</summary>
        public static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--port");
            int port = index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1], CultureInfo.InvariantCulture) : ConfigPort();
            using var server = new Server();
            server.Start(port);
            Console.Error.WriteLine($"Map services on http://127.0.0.1:{server.Port}/");
            Thread.Sleep(Timeout.Infinite);
        }

        private static int ConfigPort()
        {
            using JsonDocument services = JsonDocument.Parse(File.ReadAllText(Path.Combine(Server.GameRoot, "config", "services.json")));
            return services.RootElement.GetProperty("mapServicesPort").GetInt32();
        }
    }
}
