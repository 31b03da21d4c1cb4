// Stand-in for UnityEngine.PlayerPrefs (Unity is not available here): named int and float values kept in the file
// "PlayerPrefs.txt" under Application.persistentDataPath, read on first use and written at each change, so they
// come back at the next start.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FILE_NAME = "PlayerPrefs.txt";

        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private static string _loadedPath;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in Values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(FilePath, lines);
        }

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Each Set writes the whole file at once, whereas Unity keeps changes in memory until
            // Save or quit.
            Save();
        }

        /// <summary>The values of the current data folder, read from its file when the folder is first used.</summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (_loadedPath != path)
                {
                    _loadedPath = path;
                    _values.Clear();
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int split = line.LastIndexOf('=');
                            if (split > 0)
                            {
                                _values[line.Substring(0, split)] = line.Substring(split + 1);
                            }
                        }
                    }
                }
                return _values;
            }
        }
    }
}
