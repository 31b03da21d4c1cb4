using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Taldatec.Localization.Json;
using UnityEngine;

namespace Taldatec.Localization_v2
{
    /// <summary>
    /// Holds the game's texts (the localization file, in the shape of <see cref="LocalizationConfig"/>) and the chosen language.
    /// A key is a dotted path into the file with [i] indexes, e.g. "game.scenarios[2].Name"; with a trailing language
    /// ("game.scenarios[2].Name.en") it names one text.
    /// </summary>
    public class LocalizationManagerScript : MonoBehaviour
    {
        /// <summary>
        /// Combined with Application.dataPath, which points to Assets in the editor and to the
        /// player's data folder in a build. The file must exist under both.
        /// </summary>
        private const string LOCALIZATION_FILE = "Localization/Localization.json";

        private static LocalizationManagerScript _instance;
        /// <summary>
        /// Loaded once and never reloaded. Switching language needs no reload, since every text
        /// carries all languages. A missing file throws on first access.
        /// </summary>
        private static LocalizationConfig _config;

        public event EventHandler LocalizationUpdated;

        [SerializeField] private Language _currentLocalization = Language.pl;

        #region Properties

        public static LocalizationManagerScript Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Before its Awake, or after it was destroyed (kept then, as Unity keeps a destroyed object readable).
                    LocalizationManagerScript found = FindObjectOfType<LocalizationManagerScript>();
                    if (found != null)
                    {
                        _instance = found;
                    }
                }
                return _instance;
            }
        }

        public Language CurrentLocalization => _currentLocalization;

        /// <summary>The localization file, read from the game's Assets folder on first use.</summary>
        private static LocalizationConfig Config
        {
            get
            {
                if (_config == null)
                {
                    string path = Path.Combine(Application.dataPath, LOCALIZATION_FILE);
                    _config = JsonConvert.DeserializeObject<LocalizationConfig>(File.ReadAllText(path));
                }
                return _config;
            }
        }

        #endregion

        #region Functions

        void Awake()
        {
            // A second copy, e.g. from reloading the scene holding it, destroys itself. The first
            // copy, kept across loads, stays the instance.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;

            DontDestroyOnLoad(gameObject);
        }

        public void SwitchLanguage(Language language)
        {
            _currentLocalization = language;
            // Fires even when the language is unchanged.
            LocalizationUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The text at a key that ends with a language, or null when the file has none there.</summary>
        public static string GetFieldValue(string key)
        {
            return GetFieldValue<object>(key) as string;
        }

        /// <summary>The value at a key, or default when the key leads nowhere in the file.</summary>
        public static T GetFieldValue<T>(string key)
        {
            object node = Config;
            foreach (string part in key.Split('.'))
            {
                // A part may carry several indexes, e.g. "x[0][1]", each applied in turn to nested
                // lists. Names cannot contain a dot, since the key is split on dots.
                int bracket = part.IndexOf('[');
                string name = bracket < 0 ? part : part.Substring(0, bracket);
                FieldInfo field = node.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
                node = field?.GetValue(node);
                for (int i = bracket; node != null && i >= 0; i = part.IndexOf('[', i + 1))
                {
                    IList list = node as IList;
                    int end = part.IndexOf(']', i);
                    // An unknown field, a non-list, a malformed index or an out-of-range index
                    // such as "[3]" on a two-item array ends the lookup with default rather than
                    // throwing.
                    if (list == null || end < 0 || !int.TryParse(part.Substring(i + 1, end - i - 1), out int index) || index < 0 || index >= list.Count)
                    {
                        node = null;
                        break;
                    }
                    node = list[index];
                }
                if (node == null)
                {
                    return default;
                }
            }
            // A value of another type also gives default. For example, GetFieldValue<int> on a
            // text returns 0.
            return node is T value ? value : default;
        }

        #endregion
    }
}
