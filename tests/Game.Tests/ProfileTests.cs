/*
 * Checks player profile saving and the profile screen against the files on disk. Each test boots
 * the main menu through BootMenu and works on the PlayerProfile singleton; slot N maps to the file
 * path built by ProfileFile(N). The first test saves two slots and reads them back. The second
 * drives the slot screen's display, its corrupt-file notice and its delete confirmation. The third
 * plays slot 0 with an existing, absent or unreadable file and waits for the scene that loads.
 */
using System.IO;
using D_I_V_I_N_E;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameTests
{
    public class ProfileTests : EngineTest
    {
        private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        /// <summary>
        /// The expected save location under the test Root, e.g. slot 1 gives
        /// home/Documents/&lt;productName&gt;/Profiles/Profile1.bytes.
        /// </summary>
        private string ProfileFile(int slot) => Path.Combine(Root, "home", "Documents", Application.productName, "Profiles", "Profile" + slot + ".bytes");

        private static PlayerProfile BootMenu()
        {
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            // Two hundred frames give the boot sequence time to create PlayerProfile.Instance
            // before it is returned.
            EngineLoop.RunFrames(200);
            return PlayerProfile.Instance;
        }

        [Fact]
        public void ProfileIsSavedOnMarkAndReadsBackEqualPerSlot()
        {
            var profiles = BootMenu();
            // No file exists yet for slot 1, so loading it must report failure.
            Assert.False(profiles.LoadAndActivate(1));

            profiles.NewProfile(1);
            var p = profiles.ActiveProfile;
            // A fresh profile starts with three unlocked heroes; index 2 is read back later.
            Assert.Equal(3, p.UnlockedHeroes.Count);
            p.CollectedCoins = 42;
            p.TotalEnemiesKilled = 7.5f;
            p.AlchemistShopNeverOpened = false;
            p.UnlockedHeroes[0].CustomName = "Ser Test";
            p.UnlockedHeroes[0].WellRestedFactor = -2;
            p.UnlockedHeroes[0].HeroCards.Add(new AssetId(901));
            p.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 2, FailedAttempts = 1, Asset_Id = new AssetId(55) });
            p.SpecialItemsCollected.Add((ChestSpecialItems.SpecialLootId)1);
            p.QuestModifiers.HeroBonusAttackModifier = 3;
            p.LastSelectedWorldMapQuest = new AssetId(55);

            // MarkAsChanged only flags the profile; the write happens on the next frame, which is
            // why the file is absent until EngineLoop.Frame runs.
            profiles.MarkAsChanged();
            Assert.False(File.Exists(ProfileFile(1)));
            EngineLoop.Frame();
            Assert.True(File.Exists(ProfileFile(1)));
            // The file must decode on its own through AbstractStorage.Load into ProfileData, not
            // just exist.
            Assert.IsType<PlayerProfile.ProfileData>(AbstractStorage.Load(File.ReadAllBytes(ProfileFile(1))));

            // A second slot is written with SaveImmediately so that reloading slot 1 afterwards
            // proves the two slots stay separate.
            profiles.NewProfile(2);
            profiles.ActiveProfile.CollectedCoins = 5;
            profiles.SaveImmediately();

            Assert.True(profiles.LoadAndActivate(1));
            var back = profiles.ActiveProfile;
            Assert.Equal(1, profiles.ActiveProfileSlot);
            // Tuples compare every field in one assertion, covering int, float and bool values.
            Assert.Equal((42, 7.5f, false), (back.CollectedCoins, back.TotalEnemiesKilled, back.AlchemistShopNeverOpened));
            Assert.Equal(p.UnlockedHeroes[2].Asset_Id, back.UnlockedHeroes[2].Asset_Id);
            Assert.Equal(("Ser Test", -2), (back.UnlockedHeroes[0].CustomName, back.UnlockedHeroes[0].WellRestedFactor));
            Assert.Equal(new AssetId(901), Assert.Single(back.UnlockedHeroes[0].HeroCards));
            var quest = Assert.Single(back.QuestProgressList);
            Assert.Equal((2, 1, new AssetId(55)), (quest.CompletedAttempts, quest.FailedAttempts, quest.Asset_Id));
            Assert.Equal((ChestSpecialItems.SpecialLootId)1, Assert.Single(back.SpecialItemsCollected));
            Assert.Equal(3, back.QuestModifiers.HeroBonusAttackModifier);
            Assert.Equal(new AssetId(55), back.LastSelectedWorldMapQuest);

            Assert.True(profiles.LoadAndActivate(2));
            Assert.Equal(5, profiles.ActiveProfile.CollectedCoins);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void ScreenShowsSlotsReportsCorruptFileAndDeletesOnlyAfterYes()
        {
            var profiles = BootMenu();
            profiles.NewProfile(1);
            profiles.ActiveProfile.QuestProgressList.Add(new PlayerProfile.QuestProgressData { CompletedAttempts = 1 });
            profiles.SaveImmediately();
            // Slot 2 gets a short byte file that does not load as a profile, so the screen must
            // flag it.
            File.WriteAllBytes(ProfileFile(2), new byte[] { 9, 0, 0, 0, 1, 2 });
            ProfilesUi.Audio();
            var box = ProfilesUi.MessageBox();
            var ui = ProfilesUi.Profiles(3);
            EngineLoop.RunFrames(2);

            ui.Show();
            EngineLoop.RunFrames(60);
            // Each slot's child 1 is the empty view and child 2 the filled view, judging by which
            // one the assertions expect to be active.
            Transform Slot(int i) => ui.ProfilesLayout.transform.GetChild(i);
            Assert.True(Slot(0).GetChild(1).gameObject.activeSelf);
            Assert.True(Slot(1).GetChild(2).gameObject.activeSelf);
            // Labels are one-based: slot index 1 reads "Slot 2".
            Assert.Equal("Slot 2", Slot(1).GetChild(2).GetChild(0).GetComponent<TMP_Text>().text);
            Assert.Contains("3%", Slot(1).GetChild(2).GetChild(1).GetComponent<TMP_Text>().text);
            // The unreadable slot 2 file is shown as an empty slot, and the message box reports
            // it.
            Assert.True(Slot(2).GetChild(1).gameObject.activeSelf);
            Assert.True(box.IsVisible());
            Assert.Equal("A corrupt save was detected.", box.MessageText.text);
            box.OnBack();
            EngineLoop.RunFrames(60);

            ui.OnDeleteProfile(1);
            Assert.Equal("Are you sure you want to delete this profile?", box.MessageText.text);
            // Answering No must leave the file in place; only the second request, answered Yes,
            // deletes it.
            box.OnNo();
            Assert.True(File.Exists(ProfileFile(1)));
            ui.OnDeleteProfile(1);
            box.OnYes();
            Assert.False(File.Exists(ProfileFile(1)));
            // After the delete the slot switches straight to its empty view.
            Assert.True(Slot(1).GetChild(1).gameObject.activeSelf);
            // The refresh after the delete reports slot 3 again, and that notice stays up.
            EngineLoop.RunFrames(60);
            Assert.True(box.IsVisible());
            Assert.Equal("A corrupt save was detected.", box.MessageText.text);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Theory]
        [InlineData(false, "Intro")]
        [InlineData(true, "HeroCamp")]
        [InlineData(false, "Intro", true)]
        public void PlayLoadsCampOrCreatesProfileAndStartsIntro(bool existing, string scene, bool corrupt = false)
        {
            var profiles = BootMenu();
            if (existing)
            {
                profiles.NewProfile(0);
                profiles.ActiveProfile.CollectedCoins = 17;
                profiles.ActiveProfile.UnlockedHeroes[0].Runes.Add(GameData.HealthRuneId);
                profiles.SaveImmediately();
            }
            // Slot 2 is made active so that playing slot 0 has to switch the active slot, which
            // the later assertion on ActiveProfileSlot checks.
            profiles.NewProfile(2);
            // A corrupt save shows as an empty slot; playing it starts a new profile.
            if (corrupt)
                File.WriteAllBytes(PlayerProfile.GetDirectoryForProfiles("Profile0"), new byte[] { 9, 0, 0, 0, 1, 2 });
            ProfilesUi.Audio();
            ProfilesUi.MessageBox();
            var ui = ProfilesUi.Profiles(3);
            EngineLoop.RunFrames(2);

            ui.OnPlayProfile(0);
            // Up to 600 frames are allowed for the Intro or HeroCamp scene to finish loading.
            Assert.True(EngineLoop.RunUntil(() => Loaded(scene), 600));
            Assert.True(File.Exists(ProfileFile(0)));
            Assert.Equal(0, profiles.ActiveProfileSlot);
            // With no usable file, playing creates a new profile, so the coins and runes are back
            // at zero.
            Assert.Equal(existing ? 17 : 0, profiles.ActiveProfile.CollectedCoins);
            Assert.Equal(existing ? 1 : 0, profiles.ActiveProfile.UnlockedHeroes[0].Runes.Count);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
