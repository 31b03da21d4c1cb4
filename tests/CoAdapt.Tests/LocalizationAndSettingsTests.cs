/*
 * Checks localization through the settings. A text element follows language changes, indexed keys
 * resolve in Polish and English, and the settings saved by one start come back at the next. Tests
 * that change the language set it back to Polish before they end; the saved-setting test also
 * resets the engine in its finally block.
 */
using System;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Settings;
using Taldatec.Localization.Json;
using Taldatec.Localization_v2;
using TMPro;
using UnityEngine;
using Xunit;

namespace CoAdapt.Tests
{
    public class LocalizationAndSettingsTests
    {
        [Fact]
        public void SwitchingTheLanguageRerendersATextElement()
        {
            CoAdapt.Launcher.Game.Start();
            GameSettingsManager.Instance.ChangeValue_Language(Language.pl);
            // The element's object carries a TextMeshProUGUI as well. Setting the key renders it
            // at once in the current language.
            var label = new GameObject("Title", typeof(TranslationTextElementScript));
            label.GetComponent<TranslationTextElementScript>().ConfigElementKey = "UI.mainMenu.newGamePanel.NewGame";
            var text = label.GetComponent<TextMeshProUGUI>();
            Assert.Equal("Nowa gra", text.text);

            // A change through the settings rerenders the existing label and switches the
            // localization manager with it.
            GameSettingsManager.Instance.ChangeValue_Language(Language.en);
            Assert.Equal("New game", text.text);
            Assert.Equal(Language.en, LocalizationManagerScript.Instance.CurrentLocalization);

            label.GetComponent<TranslationTextElementScript>().ConfigElementKey = "no.such.key";
            // A key with no entry is shown as the key itself.
            Assert.Equal("no.such.key", text.text);
            // Polish back, as the other tests expect.
            GameSettingsManager.Instance.ChangeValue_Language(Language.pl);
        }

        [Fact]
        public void IndexedKeysResolveInBothLanguages()
        {
            CoAdapt.Launcher.Game.Start();
            // Keys end in a language code, and an index picks a list's entry; index 99 is past the
            // scenarios' end and gives null.
            Assert.Equal("Brak scenariusza", LocalizationManagerScript.GetFieldValue("game.scenarios[0].Name.pl"));
            Assert.Equal("No scenario", LocalizationManagerScript.GetFieldValue<string>("game.scenarios[0].Name.en"));
            Assert.Equal("Podsumowanie", LocalizationManagerScript.GetFieldValue("UI.summary.Summary.pl"));
            // Element names are indexed by the ID's integer value.
            Assert.False(string.IsNullOrEmpty(LocalizationManagerScript.GetFieldValue($"game.elements[{(int)ID.shrub}].Name.pl")));
            Assert.Null(LocalizationManagerScript.GetFieldValue("game.scenarios[99].Name.pl"));
        }

        [Fact]
        public void ASavedSettingIsBackAfterANewStart()
        {
            CoAdapt.Launcher.Game.Start();
            GameSettingsManager first = GameSettingsManager.Instance;
            first.ChangeValue_CameraZoomSensitivity(2.5f);
            first.ChangeValue_Language(Language.en);
            first.ChangeValue_Resolution(GameSettingsManager.ResolutionEnum._1920x1080);
            first.ChangeValue_Fullscreen(false, false);
            try
            {
                // A new start: the device's screen is full-screen again until the game sets it.
                Screen.fullScreen = true;
                CoAdapt.Launcher.Game.Start();

                // A new start makes a new settings manager, which must read back the values the
                // first one saved.
                Assert.NotSame(first, GameSettingsManager.Instance);
                Assert.Equal(2.5f, GameSettingsManager.Instance.CameraZoomSensitivity);
                Assert.Equal(Language.en, GameSettingsManager.Instance.Language);
                Assert.Equal(GameSettingsManager.ResolutionEnum._1920x1080, GameSettingsManager.Instance.Resolution);
                Assert.False(GameSettingsManager.Instance.IsFullscreen);
                // The saved windowed setting is applied to the screen at start.
                Assert.False(Screen.fullScreen);
            }
            finally
            {
                // Set back in finally so a failed assert doesn't leave Polish off or the window
                // setting changed for other tests.
                GameSettingsManager.Instance.ChangeValue_Language(Language.pl);
                GameSettingsManager.Instance.ChangeValue_Fullscreen(false, true);
                Engine.Reset();
            }
        }
    }
}
