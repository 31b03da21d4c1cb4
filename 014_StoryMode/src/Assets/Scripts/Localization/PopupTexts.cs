using Taldatec.Localization.Json;
using Taldatec.Localization_v2;

namespace Taldatec.CoAdapt.Localization
{
    /// <summary>
    /// The game's popup texts (UI.popups in the localization file) in the current language.
    /// </summary>
    public static class PopupTexts
    {
        private const string POPUPS_KEY = "UI.popups.";

        public static string Get(string key)
        {
            Language language = LocalizationManagerScript.Instance != null ? LocalizationManagerScript.Instance.CurrentLocalization : Language.pl;
            return LocalizationManagerScript.GetFieldValue(POPUPS_KEY + key + "." + language);
        }
    }
}
