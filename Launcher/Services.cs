using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CoAdapt.Launcher
{
    /// <summary>The addresses in config/services.json: every service the game calls is on this machine.</summary>
    public static class Services
    {
        /// <summary>The port of map services a test started itself; null: the file's "mapServicesPort".</summary>
        public static int? MapServicesPort;

        /// <summary>The named address, with "{port}" replaced by the map services' port.</summary>
        public static string Get(string name)
        {
            string path = Path.Combine(Application.GameRoot, "config", "services.json");
            JObject services = JObject.Parse(File.ReadAllText(path));
            int port = MapServicesPort ?? (int)services["mapServicesPort"];
            return ((string)services[name])?.Replace("{port}", port.ToString(CultureInfo.InvariantCulture));
        }
    }
}
