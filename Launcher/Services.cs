using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CoAdapt.Launcher
{
    /// <summary>The addresses in config/services.json: every service the game calls is on this machine.</summary>
    public static class Services
    {
        public static string Get(string name)
        {
            string path = Path.Combine(Application.GameRoot, "config", "services.json");
            return (string)JObject.Parse(File.ReadAllText(path))[name];
        }
    }
}
