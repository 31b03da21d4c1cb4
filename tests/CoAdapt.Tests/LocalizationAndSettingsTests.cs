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
            var label = new GameObject("Title", typeof(TranslationTextElementScript));
            label.GetComponent<TranslationTextElementScript>().ConfigElementKey = "UI.mainMenu.newGamePanel.NewGame";
            var text = label.GetComponent<TextMeshProUGUI>();
            Assert.Equal("Nowa gra", text.text);

            GameSettingsManager.Instance.ChangeValue_Language(Language.en);
            Assert.Equal("New game", text.text);
            Assert.Equal(Language.en, LocalizationManagerScript.Instance.CurrentLocalization);

            label.GetComponent<TranslationTextElementScript>().ConfigElementKey = "no.such.key";
            Assert.Equal("no.such.key", text.text);
            GameSettingsManager.Instance.ChangeValue_Language(Language.pl);
        }

        [Fact]
        public void IndexedKeysResolveInBothLanguages()
        {
            CoAdapt.Launcher.Game.Start();
            Assert.Equal("Brak scenariusza", LocalizationManagerScript.GetFieldValue("game.scenarios[0].Name.pl"));
            Assert.Equal("No scenario", LocalizationManagerScript.GetFieldValue<string>("game.scenarios[0].Name.en"));
            Assert.Equal("Podsumowanie", LocalizationManagerScript.GetFieldValue("UI.summary.Summary.pl"));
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
            try
            {
                CoAdapt.Launcher.Game.Start();

                Assert.NotSame(first, GameSettingsManager.Instance);
                Assert.Equal(2.5f, GameSettingsManager.Instance.CameraZoomSensitivity);
                Assert.Equal(Language.en, GameSettingsManager.Instance.Language);
            }
            finally
            {
                GameSettingsManager.Instance.ChangeValue_Language(Language.pl);
                Engine.Reset();
            }
        }
    }
}
