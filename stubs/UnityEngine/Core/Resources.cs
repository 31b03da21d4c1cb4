// Stand-in for UnityEngine.Resources (Unity is not available here): Unity loads assets from Resources folders
// by path; here the Launcher registers each asset under its path and Load returns it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        /// <summary>Makes an asset loadable under a path (without extension, as the game asks for it).</summary>
        public static void Register(string path, Object asset) => _assets[path] = asset;

        public static Object Load(string path) => _assets.TryGetValue(path, out Object asset) && asset ? asset : null;
    }
}
