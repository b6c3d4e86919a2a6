/*
 * Prepares the state a level load expects, then reads the saved bytes twice: once through
 * AbstractStorage to get the stored SceneData as reference, and once through MapData.Load to build
 * the live map. The assertions compare the two, covering the tileset, the area count, each
 * object's cell, prefab and rotation, and the walls, floor, exit, start locations and creatures.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>A level saved by the editor (src/Resources/Levels/TestQuest.bytes) becomes areas, tiles, walls and objects.</summary>
    public class LevelLoadTests : EngineTest
    {
        [Fact]
        public void SavedLevelLoadsBackAsAreasTilesWallsAndObjects()
        {
            // As the game holds them when it loads a level: the boot singletons, an active profile, a seeded RNG.
            BootScene.Build(D_I_V_I_N_E.GameBoot.GameBootOptions.MainMenu);
            // Two hundred frames let the boot scene finish before the profile is replaced.
            EngineLoop.RunFrames(200);
            PlayerProfile.Instance.ActiveProfile = new PlayerProfile.ProfileData();
            // A fixed seed of 7 makes any random choice during the load repeat from run to run.
            RNG.Initialize(7);
            Board.BuildGameBoard();
            new GameObject("Map").AddComponent<Map>();
            EngineLoop.RunFrames(2);
            var bytes = Resources.Load<TextAsset>(GameData.TestQuestLevel).bytes;
            var saved = (MapData.SceneData)AbstractStorage.Load(bytes);
            // SpiderCave is set first, so the later UndeadRuins assert shows the load replaced it,
            // leaving a single tileset child.
            TilesetManager.Instance.SetTileset(TilesetManager.TilesetType.SpiderCave);
            EngineLoop.Frame();

            // The order is load, then Build, then activating area 0; the asserts read the built
            // area.
            new MapData().Load(bytes);
            Map.Instance.Build();
            Map.Instance.ActivateMapArea(0);
            EngineLoop.RunFrames(2);

            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            Assert.Equal(TilesetManager.TilesetType.UndeadRuins, TilesetManager.Instance.CurrentTileset);
            Assert.Equal("DungeonTileset_UndeadRuins(Clone)", TilesetManager.Instance.Root.GetChild(0).name);
            Assert.Equal(1, TilesetManager.Instance.Root.childCount);
            Assert.Equal(saved.MapAreas.Length, Map.Instance.transform.childCount);

            var area = Map.Instance.MapAreaRef;
            var data = saved.MapAreas[0].MapObjects;
            Assert.Equal(data.PrefabId.Length, area.AllMapObjects.Count);
            // For each saved object, the single object at its cell with the same prefab id is
            // found, and its rotation is read from MapObjectRotation, else CreaturePresentation,
            // else taken as 0.
            for (int i = 0; i < data.PrefabId.Length; i++)
            {
                var cell = new Vector2Int(data.X[i], data.Y[i]);
                var placed = area.TilesAt(cell).Single(o => o.GetComponentInChildren<GlobalAssetId>().Id.Id == data.PrefabId[i]);
                var rotation = placed.GetComponent<MapObjectRotation>();
                var creature = placed.GetComponent<CreaturePresentation>();
                int rotationIndex = rotation != null ? rotation.ActiveRotationIndex : creature != null ? creature.ActiveRotationIndex : 0;
                Assert.Equal(data.RotationIndex[i], rotationIndex);
            }

            var wall = area.AllMapObjects.First(o => o.GetComponent<Wall>() != null);
            Assert.Equal("WallSkin_UndeadRuins(Clone)", wall.GetComponent<Wall>().ActiveSkinRef.name);
            // Staticblocks is indexed by x then y; a wall's cell is blocked, while the floor cell
            // at (3,3) is not.
            Assert.True(area.Staticblocks[wall.X, wall.Y]);
            Assert.True(area.HasFloor[3, 3] && !area.Staticblocks[3, 3]);
            Assert.NotNull(area.TileAt<ExitTile>(new Vector2Int(7, 7)));
            Assert.Equal(3, area.AllMapObjects.Count(o => o.GetComponent<StartLocationTrigger>() != null));
            Assert.Equal(new[] { "MummyBasic", "SkeletonChicken" }, area.AllMapObjects.Where(o => o.GetComponent<Creature>() != null).Select(o => o.name).OrderBy(n => n));
            Assert.Equal(CreatureTeamId.Monsters, area.TileAt<Creature>(new Vector2Int(5, 6)).Team);
        }
    }
}
