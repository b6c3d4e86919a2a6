/*
 * Drives the level editor through EditorDriver's Place, Drag, Click, MouseAt and Key helpers and
 * checks what it writes: the autosaved world and thumbnail, per-object properties, links between
 * floors, the hero setup, test play and the way back, and the creator menu's create, list, edit
 * and delete flow. BootCreator registers the board scenes, plus the quest scenes when test play is
 * needed, boots in Creator mode and waits for the editor's load routine. Saved worlds are read
 * back with AbstractStorage. Their objects are stored as parallel arrays (PrefabId, X, Y,
 * RotationIndex, PropertyGroups) sharing one index, and properties point into shared databases by
 * Database_Index.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using D_I_V_I_N_E;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameTests.EditorDriver;

namespace GameTests
{
    /// <summary>The level editor from its entries (boot option, menu screens, mouse and keys, inspector, hero setup).</summary>
    public class EditorTests : EngineTest
    {
        /// <summary>
        /// Three cells on a diagonal. Place(Board.Floor, A, C) covers the 3x3 block from (2,2) to
        /// (4,4), which gives 9 floor tiles.
        /// </summary>
        private static readonly Vector2Int A = new Vector2Int(2, 2), B = new Vector2Int(3, 3), C = new Vector2Int(4, 4);

        private static void BootCreator(bool questScenes = false)
        {
            Board.RegisterScenes();
            if (questScenes)
                QuestScene.RegisterScenes();
            BootScene.Build(GameBoot.GameBootOptions.Creator);
            // Waits up to 600 frames for the load routine, then 60 more frames let the editor UI
            // settle.
            Assert.True(EngineLoop.RunUntil(() => Creator.Instance != null && Creator.Instance.LoadRoutineIsFinished, 600));
            EngineLoop.RunFrames(60);
        }

        private static void NoExceptions()
        {
            // Checks only the engine's exception count and shows the last exception as the
            // message.
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        private static MapData.SceneData SavedWorld(string name)
        {
            return (MapData.SceneData)AbstractStorage.Load(File.ReadAllBytes(PlayerProfile.GetWorldFile(name)));
        }

        /// <summary>
        /// Walks the parallel arrays and returns the first index whose prefab id and cell both
        /// match, or -1 when none does.
        /// </summary>
        private static int IndexOf(MapData.MapObjectData objects, AssetId id, Vector2Int at)
        {
            for (int i = 0; i < objects.PrefabId.Length; i++)
                if (objects.PrefabId[i] == id.Id && objects.X[i] == at.x && objects.Y[i] == at.y)
                    return i;
            return -1;
        }

        private static UIPropertiesField Row(System.Func<UIPropertiesField, bool> match)
        {
            // First throws if no inspector row matches, which fails the test.
            return UIPropertiesManager.Instance.PropertiesRoot.GetComponentsInChildren<UIPropertiesField>().First(match);
        }

        [Fact]
        public void PlaceRotateCopyLinkSetPropertyDeleteThenAutosave()
        {
            BootCreator();

            Place(Board.Floor, A, C);
            // The stairs go onto A with one rotation step.
            Place(Board.Stairs, A, A, rotations: 1);
            MouseAt(A);
            // With the cursor over A, the C key copies the prefab under it, the stairs, into the
            // active prefab.
            Key(UnityEngine.InputSystem.Key.C);
            Assert.Same(Board.Stairs, CreatorCursor.Instance.ActivePrefab);
            UICreator.Instance.FloorsDropdown.value = 1;
            // Places the copied stairs on floor 1 at C. The saved rotation index of this copy is
            // expected to be 0.
            Drag(C, C);

            // Link the floor-1 stairs to the floor-0 stairs: inspector, "select location", floor 0, click.
            Click(1, C);
            Assert.True(UIPropertiesManager.Instance.IsVisible());
            // Puts the row that has a target-location selector into select-target mode, so the
            // next click on the map picks the link target.
            Row(r => r.SelectTargetLocation.activeSelf).EnableSelectTargetMode();
            UICreator.Instance.FloorsDropdown.value = 0;
            EngineLoop.RunFrames(30);
            Click(0, A);
            Assert.True(UIPropertiesManager.Instance.IsVisible());
            // The first right click closes the inspector and the second opens it again on A's
            // stairs, whose enum row is set next.
            Click(1, A);
            Click(1, A);
            EngineLoop.RunFrames(30);
            Row(r => r.EnumDropdown.gameObject.activeSelf).EnumDropdown.value = (int)ExitTile.State.DecorationOnly;
            Click(1, A);
            // A Ctrl drag on B removes the floor tile there.
            Drag(B, B, ctrl: true);

            var file = PlayerProfile.GetWorldFile("DEFAULTLOADBOOT");
            // Autosave writes the world file and a .jpg thumbnail. The 400 extra frames let any
            // later save finish before the file is read.
            Assert.True(EngineLoop.RunUntil(() => File.Exists(file) && File.Exists(Path.ChangeExtension(file, ".jpg")), 400));
            EngineLoop.RunFrames(400);
            NoExceptions();

            var world = SavedWorld("DEFAULTLOADBOOT");
            Assert.Equal(Creator.MaxAreas, world.MapAreas.Length);
            var floor0 = world.MapAreas[0].MapObjects;
            var floor1 = world.MapAreas[1].MapObjects;
            // 9 floor tiles, minus the one removed at B, plus the stairs on A.
            Assert.Equal(9 - 1 + 1, floor0.PrefabId.Length);
            Assert.Equal(-1, IndexOf(floor0, Board.FloorId, B));
            int down = IndexOf(floor0, PrefabLibrary.StairsId, A), up = IndexOf(floor1, PrefabLibrary.StairsId, C);
            Assert.Equal(1, floor0.RotationIndex[down]);
            Assert.Equal(0, floor1.RotationIndex[up]);

            // Follows an object's TileLink0 property through its Database_Index into the world's
            // position database.
            MapData.LinkedPositionData Link(MapData.PropertiesGroup group) =>
                world.Database_Positions[group.Properties.Single(p => p.Id == MapData.StoredPropertyId.TileLink0_Position).Database_Index];
            var upLink = Link(floor1.PropertyGroups[up]);
            var downLink = Link(floor0.PropertyGroups[down]);
            // Both stairs carry a link to the other, even though the target was picked only in the
            // floor-1 stairs' inspector.
            Assert.Equal((0, 2, 2), (upLink.Floor, upLink.X, upLink.Y));
            Assert.Equal((1, 4, 4), (downLink.Floor, downLink.X, downLink.Y));
            var state = floor0.PropertyGroups[down].Properties.Single(p => p.Id == MapData.StoredPropertyId.ExitTileState_Byte);
            // Byte properties keep their value in Database_Bytes at the property's index.
            Assert.Equal((byte)ExitTile.State.DecorationOnly, world.Database_Bytes[state.Database_Index]);
        }

        [Fact]
        public void TestPlayAndTheWayBackGiveTheMapOnce()
        {
            BootCreator(true);
            Place(Board.Floor, A, C);
            // Three start locations on row 2, from (2,2) to (4,2).
            Place(Board.StartLocation, A, new Vector2Int(4, 2));
            UICreator.Instance.FloorsDropdown.value = 1;
            // The active prefab is still the start location, so dragging from A to B on floor 1
            // places a 2x2 block of four.
            Drag(A, B);
            var heroes = new[] { PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId, PrefabLibrary.WizardId };
            for (int i = 0; i < 3; i++)
                Creator.Instance.HeroesSpawnData[i].HeroId = heroes[i];
            NoExceptions();

            Key(UnityEngine.InputSystem.Key.F1);
            Assert.True(EngineLoop.RunUntil(() => QuestScene.GameState == "Playing" || EngineLoop.ExceptionCount > 0, 600), QuestScene.GameState);
            NoExceptions();
            // During play, floor 0 holds 9 floors, 3 start locations and the 3 spawned heroes.
            Assert.Equal((Creator.MaxAreas, 9 + 3 + 3), (Map.Instance.transform.childCount, Map.Instance.GetMapAreaByIndex(0).AllMapObjects.Count));
            Key(UnityEngine.InputSystem.Key.F3);
            Assert.True(EngineLoop.RunUntil(() => Creator.Instance != null && Creator.Instance.LoadRoutineIsFinished, 600));
            // After F3 the heroes are gone (9 + 3) and floor 1 still holds its 4 objects, so the
            // map was not loaded a second time.
            Assert.Equal((Creator.MaxAreas, 9 + 3, 4), (Map.Instance.transform.childCount, Map.Instance.MapAreaRef.AllMapObjects.Count, Map.Instance.GetMapAreaByIndex(1).AllMapObjects.Count));
            NoExceptions();
        }

        [Fact]
        public void AnIntegerPropertyIsSavedUnderItsOwnIdAfterAnotherRow()
        {
            BootCreator();
            Place(Board.SkeletonChicken, A, A);
            // The active prefab is still the chicken, so this drag puts a second one on C.
            Drag(C, C);
            Place(Board.Exit, B, B);
            Click(1, A);
            Row(r => r.InputField_Integers.gameObject.activeSelf).InputField_Integers.text = "7";
            // A right click closes the inspector; the next one opens it on the cell: the other creature, the exit, the first again.
            foreach (var cell in new[] { C, B, A })
            {
                Click(1, cell);
                Click(1, cell);
            }
            NoExceptions();

            var chicken = Map.Instance.MapAreaRef.TilesAt(A).Single(o => o.GetComponent<Creature>() != null).GetComponent<MapObjectProperties>();
            // The 7 typed for the chicken is stored under ExtraHealth_Byte, and no
            // ExitTileState_Byte reaches it after the exit's inspector was opened in between.
            Assert.Equal(((byte?)7, (byte?)null), (chicken.GetData_Byte(MapData.StoredPropertyId.ExtraHealth_Byte), chicken.GetData_Byte(MapData.StoredPropertyId.ExitTileState_Byte)));
        }

        [Fact]
        public void HeroSetupEditIsAutosaved()
        {
            BootCreator();
            UICreator.Instance.Show_HeroSetup();
            // The third hero row. Its child at index 1 holds the input dropdowns.
            var inputs = UICreator.Instance.HeroesRoot.transform.GetChild(2).GetChild(1);
            inputs.GetChild(1).GetComponent<TMP_Dropdown>().value = 3;
            inputs.GetChild(2).GetComponent<TMP_Dropdown>().value = 0;
            UICreator.Instance.Hide_HeroSetup();
            EngineLoop.RunFrames(400);

            NoExceptions();
            var hero = SavedWorld("DEFAULTLOADBOOT").HeroesSpawnSetup[2];
            // Dropdown option 3 is expected to resolve to the wizard, and option 0 of the second
            // dropdown to no potions.
            Assert.Equal(PrefabLibrary.WizardId, hero.HeroId);
            Assert.Empty(hero.PotionIds);
        }

        [Fact]
        public void CreatorOpensWithGridDebug()
        {
            Board.RegisterScenes();
            var build = EngineLoop.SceneBuilders[SceneLoader.CreatorScene];
            // Wraps the existing builder so every grid cell is enabled right after the editor
            // scene is built.
            EngineLoop.SceneBuilders[SceneLoader.CreatorScene] = scene =>
            {
                build(scene);
                CreatorGridHelper.Instance.AllCellsEnabled = true;
            };
            BootScene.Build(GameBoot.GameBootOptions.Creator);
            EngineLoop.RunFrames(300);

            NoExceptions();
            Assert.True(Creator.Instance.LoadRoutineIsFinished);
            // One debug cell per board cell, and every one of them active.
            Assert.Equal(Map.BoardSize.x * Map.BoardSize.y, CreatorGridHelper.Instance.Cells.Count);
            Assert.All(CreatorGridHelper.Instance.Cells.Values, cell => Assert.True(cell.activeSelf));
        }

        [Fact]
        public void MenuNamesListsEditsTestPlaysAndDeletesMaps()
        {
            Board.RegisterScenes();
            // The menu scene is built from the creator menu only.
            EngineLoop.SceneBuilders[SceneLoader.MenuScene] = scene => CreatorMenu.Build();
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            EngineLoop.RunUntil(() => UICreatorNewMap.Instance != null, 300);
            EngineLoop.RunFrames(60);

            // New map: an empty name is refused; named, the editor creates it; one placement is autosaved.
            UICreatorNewMap.Instance.Show();
            EngineLoop.RunFrames(60);
            // With an empty name, the refusal shows up as a warning time set past the current
            // time.
            UICreatorNewMap.Instance.LoadNewQuest();
            Assert.True(UICreatorNewMap.Instance.TimeToStopShowingQuestExistAlready > Time.time);
            UICreatorNewMap.Instance.NameField.text = "Crypt";
            UICreatorNewMap.Instance.LoadNewQuest();
            Assert.True(EngineLoop.RunUntil(() => Creator.Instance != null && Creator.Instance.LoadRoutineIsFinished, 600));
            EngineLoop.RunFrames(60);
            Place(Board.Floor, A, B);
            // A single placement triggers the autosave that creates the map's file.
            Assert.True(EngineLoop.RunUntil(() => File.Exists(PlayerProfile.GetWorldFile("Crypt")), 400));
            EngineLoop.RunFrames(10);

            // Back to the menu: the same name is refused; the list shows the map with its thumbnail.
            SceneLoader.Instance.LoadMenuFromCreator();
            // Waits until the menu's map list exists and the editor instance is gone.
            Assert.True(EngineLoop.RunUntil(() => UICreatorMaps.Instance != null && Creator.Instance == null, 600));
            EngineLoop.RunFrames(60);
            UICreatorNewMap.Instance.NameField.text = "Crypt";
            UICreatorNewMap.Instance.LoadNewQuest();
            Assert.True(UICreatorNewMap.Instance.TimeToStopShowingQuestExistAlready > Time.time);
            UICreatorMaps.Instance.Show();
            EngineLoop.RunFrames(60);
            var slot = UICreatorMaps.Instance.UIMapsRoot.GetChild(0).GetComponent<UIMap>();
            Assert.True(slot.gameObject.activeSelf);
            // Only one slot is active, because only one map exists.
            Assert.False(UICreatorMaps.Instance.UIMapsRoot.GetChild(1).gameObject.activeSelf);
            Assert.Equal("Crypt", slot.Title.text);
            Assert.NotNull(slot.ScreenshotRawImageRef.texture);

            // Edit: the editor loads the saved map back.
            NoExceptions();
            slot.Edit();
            Assert.True(EngineLoop.RunUntil(() => Creator.Instance != null && Creator.Instance.LoadRoutineIsFinished, 600));
            // Four objects: the 2x2 floor block placed before the save.
            Assert.Equal(4, Map.Instance.MapAreaRef.AllMapObjects.Count);
            Assert.Equal(Creator.MaxAreas, Map.Instance.transform.childCount);

            // Test play (F1): saved, slot-99 profile, the game scene replaces the editor.
            EngineLoop.RunFrames(30);
            NoExceptions();
            Key(UnityEngine.InputSystem.Key.F1);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(SceneLoader.GameScene).isLoaded, 600));
            Assert.Equal(PlayerProfile.SceneId.Creator, PlayerProfile.PreviousScene);
            // Compares byte contents, so the active level must match the saved file exactly.
            Assert.Equal(File.ReadAllBytes(PlayerProfile.GetWorldFile("Crypt")), PlayerProfile.ActiveLevelBytes);
            // Each of the three starting heroes must carry a healing potion.
            Assert.Equal(3, HeroCamp.SelectedStartingHeroes.Count(h => h != null && h.HeroData.Potions.Contains(PrefabLibrary.HealingPotionId)));
            Assert.False(SceneManager.GetSceneByName(SceneLoader.CreatorScene).isLoaded);
            NoExceptions();

            // Delete after confirmation.
            SceneLoader.Instance.Load(SceneLoader.GameScene, new[] { SceneLoader.MenuScene });
            Assert.True(EngineLoop.RunUntil(() => UICreatorMaps.Instance != null, 600));
            EngineLoop.RunFrames(60);
            UICreatorMaps.Instance.Show();
            EngineLoop.RunFrames(60);
            UICreatorMaps.Instance.UIMapsRoot.GetChild(0).GetComponent<UIMap>().Delete();
            EngineLoop.RunFrames(60);
            // Delete only asks for confirmation. The world file remains until ConfirmMapDeletion
            // runs.
            Assert.True(PlayerProfile.DoesWorldExist("Crypt"));
            Assert.Contains("Crypt", UICreatorMaps.Instance.ConfirmDelete_text.text);
            UICreatorMaps.Instance.ConfirmMapDeletion();
            EngineLoop.RunFrames(60);
            Assert.False(PlayerProfile.DoesWorldExist("Crypt"));
            // With the last map deleted, the empty-list screen is shown.
            Assert.True(UICreatorMaps.Instance.NoWorldsScreen.activeSelf);
            NoExceptions();
        }
    }
}
