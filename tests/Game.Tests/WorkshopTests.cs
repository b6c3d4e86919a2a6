/*
 * Runs one end-to-end workshop test inside the engine loop. It boots the hero camp, writes a world
 * file and a preview image to disk, then publishes and updates the world through the edit-worlds
 * screen. It then finds the world in the elder's browser, downloads and plays it, and finally
 * deletes it. After each UI action a few engine frames run so screens and callbacks settle before
 * the asserts. The steps share state through static singletons and the player profile, so their
 * order matters: browsing expects the updated title, and deletion expects the world still listed.
 */
using System.IO;
using D_I_V_I_N_E;
using GameTests.Support;
using Steamworks;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
    /// <summary>In the hero camp, a world from Worlds/&lt;name&gt;/ is published, updated, found in the workshop browser,
    /// subscribed, downloaded and played, then deleted.</summary>
    public class WorkshopTests : EngineTest
    {
        private readonly ITestOutputHelper Output;

        public WorkshopTests(ITestOutputHelper output)
        {
            Output = output;
        }

        /// <summary>
        /// Prints the last engine exception before asserting, so a nonzero count shows its cause in
        /// the test output.
        /// </summary>
        private void NoExceptions()
        {
            if (EngineLoop.ExceptionCount > 0)
                Output.WriteLine(EngineLoop.LastException.ToString());
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        /// <summary>
        /// Reads the tile at index i of the my-worlds grid; the test uses index 0 because it
        /// publishes a single world.
        /// </summary>
        private static SteamPublishedEditorMap Tile(UISteamworksEditWorlds ui, int i) =>
            ui.MyWorldsGridLayout.transform.GetChild(i).GetComponent<SteamPublishedEditorMap>();

        [Fact]
        public void WorldIsPublishedUpdatedDownloadedPlayedAndDeleted()
        {
            // Steam state is reset before the scene boots, so the first edit screen can show its
            // no-worlds subscreen.
            SteamStandIn.Reset();
            CampScene.Register();
            BootScene.Build(GameBoot.GameBootOptions.HeroCamp);
            // Waits up to 600 frames for the camp to finish loading, and the assert fails if it
            // has not.
            Assert.True(EngineLoop.RunUntil(() => HeroCamp.Instance != null && HeroCamp.Instance.HasFinishLoading, 600));
            var instruction = UIElderScreen.Instance.InstructionRoot;
            if (instruction.childCount < 4)   // CampScene holds the three arrows only; the elder reads them as children 1-3
                SteamScenes.Child(instruction, "Text").transform.SetAsFirstSibling();
            var edit = SteamScenes.EditWorlds();
            var browser = SteamScenes.Browser();
            EngineLoop.RunFrames(2);

            // The same array is compared later with the bytes the profile loads after download, so
            // the round trip must return them unchanged.
            var world = new byte[] { 7, 1, 2, 3 };
            PlayerProfile.ActiveLevelCreatorName = "Crypt";
            string file = PlayerProfile.GetDirectoryForWorldFile("Crypt");
            File.WriteAllBytes(file, world);
            // Writes a preview image with the world file's base name and a .jpg extension beside
            // it.
            File.WriteAllBytes(Path.ChangeExtension(file, ".jpg"), new byte[] { 0xFF, 0xD8 });

            // Publish.
            edit.Show();
            EngineLoop.RunFrames(2);
            Assert.True(edit.SubScreen_NoWorlds.activeSelf);
            edit.CreateWorld();
            EngineLoop.RunFrames(2);
            Assert.True(edit.ViewMyWorldScreenUI.activeSelf);
            edit.TitleUI.text = "Crypt";
            edit.DescriptionUI.text = "Dark";
            edit.MapVisibilityUI.value = (int)ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic;
            edit.GoToChangeLog();
            edit.ChangeNotesUI.text = "first";
            edit.UpdateWorld();
            EngineLoop.RunFrames(2);
            Assert.True(edit.SuccessOrFailUpdateScreenUI.activeSelf);
            edit.ViewMyWorldsFromSuccessOrFailScreen();
            EngineLoop.RunFrames(2);
            Assert.True(edit.SubScreen_MyWorlds.activeSelf);
            Assert.Equal("Crypt", Tile(edit, 0).MapNameRef.text);
            // Version is 1 after the first publish, and the update below must raise it to 2.
            Assert.Equal(1, Tile(edit, 0).MetaData.Version);

            // Update.
            Tile(edit, 0).OnClick();
            // Clicking a tile loads its stored metadata back into the edit fields, checked here
            // through the title.
            Assert.Equal("Crypt", edit.TitleUI.text);
            edit.TitleUI.text = "Crypt II";
            edit.UpdateWorld();
            EngineLoop.RunFrames(2);
            edit.ViewMyWorldsFromSuccessOrFailScreen();
            EngineLoop.RunFrames(2);
            Assert.Equal("Crypt II", Tile(edit, 0).MapNameRef.text);
            Assert.Equal(2, Tile(edit, 0).MetaData.Version);
            edit.Hide();

            // Browse from the elder's workshop screen, subscribe and download, then play.
            UIElderScreen.Instance.Show();
            UIElderScreen.Instance.ShowWorkshopQuestsScreen();
            EngineLoop.RunFrames(2);
            // Before a page is requested, the browser shows its no-worlds subscreen.
            Assert.True(browser.Subscreen_NoWorlds.activeSelf);
            SteamworksBrowser.Instance.DownloadWorldsForPage(1);
            EngineLoop.RunFrames(2);
            var tile = browser.Subscreen_AllWorlds.transform.GetChild(0).GetComponent<UIPlayLevel>();
            Assert.True(tile.gameObject.activeSelf);
            Assert.Equal("Crypt II", tile.TitleText.text);
            tile.OnPointerUp();
            EngineLoop.RunFrames(1);
            Assert.True(browser.ViewWorldScreenUI.activeSelf);
            // The first call starts the download, and three frames let it install before the state
            // check.
            browser.OnDownloadPlayActiveMap();
            EngineLoop.RunFrames(3);
            Assert.True(SteamworksBrowser.Instance.GetItemState(tile.MapDetails.m_nPublishedFileId).HasFlag(EItemState.k_EItemStateInstalled));
            // Called again once the item is installed, it loads the world bytes and starts play in
            // the Steam world scene.
            browser.OnDownloadPlayActiveMap();
            Assert.Equal(world, PlayerProfile.ActiveLevelBytes);
            Assert.True(UIElderScreen.Instance.IsSteamWorld);
            Assert.Equal(PlayerProfile.SceneId.Steamworld, PlayerProfile.PreviousScene);
            // Sixty frames let the scene change run, after which the browser root must be hidden.
            EngineLoop.RunFrames(60);
            Assert.False(browser.BrowserRoot.activeSelf);

            // Delete.
            edit.Show();
            EngineLoop.RunFrames(2);
            Tile(edit, 0).OnClick();
            edit.DeleteWorld();
            // The confirmation textbox is filled before OnConfirmDelete is called.
            edit.ConfirmDeleteTextbox.text = "DELETE";
            edit.OnConfirmDelete();
            EngineLoop.RunFrames(2);
            edit.ViewMyWorldsFromSuccessOrFailScreen();
            EngineLoop.RunFrames(2);
            Assert.True(edit.SubScreen_NoWorlds.activeSelf);
            // Checked last, so an exception from any step fails the test.
            NoExceptions();
        }
    }
}
