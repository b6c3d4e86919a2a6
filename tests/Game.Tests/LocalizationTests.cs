/*
 * Checks that a TextMeshPro label carrying a LocalizeTextTMP component shows the table text for
 * its key and its language font, and that a language change rewrites the text and swaps the font.
 * It also checks that the language saved in the settings file outlives a rebuilt engine, and that
 * it beats the system language only when the user chose it. Both tests change the static language,
 * so Dispose sets it back to English for later tests.
 */
using Assets.SimpleLocalization.Scripts;
using D_I_V_I_N_E;
using GameTests.Support;
using TMPro;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class LocalizationTests : EngineTest
    {
        /// <summary>
        /// Runs after each test: the base cleanup goes first, then LocalizationManager.Language,
        /// which is static and changed by these tests, goes back to EN.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            LocalizationManager.Language = "EN";
        }

        [Fact]
        public void KeysBecomeTableTextAndALanguageChangeReappliesThem()
        {
            var lc = ProfilesUi.Localization();
            var go = new GameObject("Title", typeof(RectTransform));
            // The object is built inactive so that the text component exists and Data is set
            // before the localize component is enabled and applies the key on the next frame.
            go.SetActive(false);
            var text = go.AddComponent<TextMeshProUGUI>();
            var localize = go.AddComponent<LocalizeTextTMP>();
            localize.Data = new TextData("Menu.Continue");
            go.SetActive(true);
            EngineLoop.Frame();
            Assert.Equal("Continue", text.text);
            Assert.Equal("EN", text.font.name);

            // Format arguments fill the table string: 4 becomes "4 more quests", and Localize with
            // 3 gives "Slot 3".
            localize.UpdateTextAndApply(new TextData("CharacterSpeech.Alchemist.Locked", FontType.Primary, 4));
            Assert.Equal("Come back after 4 more quests.", text.text);
            Assert.Equal("Are you sure you want to delete this profile?", LocalizationManager.Localize("Menu.AreYouSureDeleteProfile"));
            Assert.Equal("Slot 3", LocalizationManager.Localize("Menu.Slot", 3));

            // Blanking the text first proves the language switch writes it again; the expected
            // string is the English one, so the check is that the text is rewritten and the JA
            // font is put on.
            text.text = "";
            lc.SetLocalization(SupportedLanguages.JA);
            Assert.Equal("JA", LocalizationManager.Language);
            Assert.Equal("Come back after 4 more quests.", text.text);
            Assert.Equal("JA", text.font.name);
            Assert.Equal("JA", lc.GetFontForCurrentLanguage(FontType.Header).name);
            Assert.Equal("Continue", lc.GetEnglishVersionOfKey("Menu.Continue"));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Theory]
        [InlineData(true, "FR")]
        [InlineData(false, "DE")]
        public void SavedLanguageSurvivesRestartAndTheCampsLoadOverSystemLanguage(bool userChose, string expected)
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunFrames(2);
            // FR is saved with the user-choice flag varied: with the flag set, the saved FR wins
            // after restart; without it, the German system language gives DE.
            GameSettings.Instance.Options.Language = SupportedLanguages.FR;
            GameSettings.Instance.Options.UserHasChangeLanguage = userChose;
            GameSettings.Instance.Save();

            // Reset throws away the running engine, so the camp boot below sees only what Save
            // wrote.
            EngineLoop.Reset();
            Application.systemLanguage = SystemLanguage.German;
            CampScene.Register();
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            Assert.True(EngineLoop.RunUntil(() => HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading, 600));

            Assert.Equal(expected, LocalizationManager.Language);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
