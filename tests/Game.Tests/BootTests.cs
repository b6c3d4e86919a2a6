/*
 * These tests build the boot scene with each GameBoot option and run 200 frames. Each boot must
 * raise no exceptions, load the SteamPlatform scene, create SteamManager and leave the blur off,
 * and then have loaded the scenes for that option. Other tests check that a HeroCamp or TestQuest
 * boot writes Profile0 to disk and that items added to a hero survive an engine reset and a second
 * boot. They read the saved bytes back through AbstractStorage.Load.
 */
using System.IO;
using D_I_V_I_N_E;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameTests
{
    public class BootTests : EngineTest
    {
        private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>
        /// 200 frames is the budget for every scene load; the checks that follow hold for every
        /// boot option.
        /// </summary>
        private void Boot(GameBoot.GameBootOptions option)
        {
            BootScene.Build(option);
            EngineLoop.RunFrames(200);
            Assert.Equal(0, EngineLoop.ExceptionCount);
            Assert.True(Loaded("SteamPlatform"));
            Assert.NotNull(SteamManager.Instance);
            Assert.False(KawaseBlur.KawaseBlurEffect.Instance.isActive);
        }

        [Theory]
        [InlineData(GameBoot.GameBootOptions.MainMenu)]
        [InlineData(GameBoot.GameBootOptions.Demo)]
        [InlineData(GameBoot.GameBootOptions.SplashAnimation)]
        public void MenuOptionsLoadTheMenuScene(GameBoot.GameBootOptions option)
        {
            Boot(option);
            Assert.True(Loaded(SceneLoader.MenuScene));
        }

        [Fact]
        public void CreatorLoadsBoardAndCreator()
        {
            Boot(GameBoot.GameBootOptions.Creator);
            Assert.True(Loaded("GameBoard") && Loaded("Creator"));
            // The Creator boot loads the level named DEFAULTLOADBOOT into the creator.
            Assert.Equal("DEFAULTLOADBOOT", PlayerProfile.ActiveLevelCreatorName);
        }

        [Fact]
        public void HeroCampCreatesAndSavesProfileZero()
        {
            Boot(GameBoot.GameBootOptions.HeroCamp);
            Assert.True(Loaded("GameBoard") && Loaded("HeroCamp"));
            // A HeroCamp boot writes the Profile0 file itself, with three heroes unlocked in the
            // new profile.
            Assert.True(File.Exists(PlayerProfile.GetDirectoryForProfiles("Profile0")));
            Assert.Equal(3, PlayerProfile.Instance.ActiveProfile.UnlockedHeroes.Count);
        }

        [Fact]
        public void TestQuestSetsUpTheQuestAndLoadsTheGame()
        {
            Boot(GameBoot.GameBootOptions.TestQuest);
            Assert.True(Loaded("GameBoard") && Loaded("Game"));
            var quest = PlayerProfile.Instance.QuestDatabase_FullGame.QuestsInOrder[0];
            // TestQuest picks the first quest of the full game's database, loads its asset bytes
            // as the active level and records its id as the session's last quest.
            Assert.Equal(quest.AssetRef.bytes, PlayerProfile.ActiveLevelBytes);
            Assert.Equal(quest.UniqueId, PlayerProfile.Instance.ActiveProfile.Session.LastQuestId);
            // The third starting hero is given to the local Steam user.
            Assert.Equal(Steamworks.SteamUser.GetSteamID(), HeroCamp.SelectedStartingHeroes[2].PlayerId);
        }

        [Theory]
        [InlineData(GameBoot.GameBootOptions.HeroCamp, "HeroCamp")]
        [InlineData(GameBoot.GameBootOptions.TestQuest, "Game")]
        public void ASavedProfileHoldingBoughtItemsBootsAndKeepsThem(GameBoot.GameBootOptions option, string scene)
        {
            // The first boot always goes through HeroCamp, so Profile0 exists before the items are
            // added and saved.
            Boot(GameBoot.GameBootOptions.HeroCamp);
            var hero = PlayerProfile.Instance.ActiveProfile.UnlockedHeroes[0];
            hero.Potions.Add(PrefabLibrary.HealingPotionId);
            hero.Equipment.Add(PrefabLibrary.BodyDamageEquipmentId);
            hero.Runes.Add(GameData.HealthRuneId);
            PlayerProfile.Instance.SaveImmediately();

            // The engine state is reset between the two boots, but the saved profile file is still
            // there. The second boot must therefore load it from disk.
            EngineLoop.Reset();
            Boot(option);
            Assert.True(Loaded("GameBoard") && Loaded(scene));
            PlayerProfile.Instance.SaveImmediately();
            // The profile is saved once more after the second boot and read back from the file
            // rather than from memory. This shows the loaded items were written out again.
            var saved = (PlayerProfile.ProfileData)AbstractStorage.Load(File.ReadAllBytes(PlayerProfile.GetDirectoryForProfiles("Profile0")));
            hero = saved.UnlockedHeroes[0];
            Assert.Equal((PrefabLibrary.HealingPotionId, PrefabLibrary.BodyDamageEquipmentId, GameData.HealthRuneId), (hero.Potions[0], hero.Equipment[0], hero.Runes[0]));
        }

        [Fact]
        public void IntroSceneLoadsIntro()
        {
            // The extra arguments pass 0 and the Outro display type to the intro scene, which must
            // appear in IntroManager.DisplayMode.
            BootScene.Build(GameBoot.GameBootOptions.IntroScene, 0, IntroManager.DisplayType.Outro);
            EngineLoop.RunFrames(200);
            Assert.True(Loaded("Intro"));
            Assert.Equal(IntroManager.DisplayType.Outro, IntroManager.DisplayMode);
        }
    }
}
