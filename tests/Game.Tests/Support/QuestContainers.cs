// Map-object prefabs the CONTAINERS helper's tests place in levels, as PrefabLibrary holds them: search
// tiles and the searchables next to them (chest, key chest, tomb, corpse, bookcase, cage), the secret door,
// the remote trigger and the arrow trap it fires. BootQuest is QuestScene.BootQuest with the library's
// extra entries these objects look up (prisoner hero, mummy, chest monster, special keys).
using System.Collections.Generic;
using UnityEngine;

namespace GameTests
{
    public static class QuestContainers
    {
        public static readonly AssetId SearchTileId = new AssetId(900000000000000201);
        public static readonly AssetId ChestId = new AssetId(900000000000000202);
        public static readonly AssetId ChestSpecialItemsId = new AssetId(900000000000000203);
        public static readonly AssetId TombId = new AssetId(900000000000000204);
        public static readonly AssetId CorpseLootId = new AssetId(900000000000000205);
        public static readonly AssetId BookcaseId = new AssetId(900000000000000206);
        public static readonly AssetId SecretDoorId = new AssetId(900000000000000207);
        public static readonly AssetId CageId = new AssetId(900000000000000208);

        /// <summary>QuestScene.BootQuest, with these prefabs in the library and its prisoner, monsters and keys set.</summary>
        public static bool BootQuest(QuestLevel level)
        {
            QuestObjects.Register();
            QuestScene.ExtraPrefabs.AddRange(new[] { SearchTile(), Chest(), ChestSpecialItems(), Tomb(), CorpseLoot(), Bookcase(), SecretDoor(), Cage() });
            Resources.Register(GameData.TestQuestLevel, new TextAsset(level.Bytes()));
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            HeroCamp.IsVictoriousFromGulak = false;
            QuestScene.RegisterScenes();
            EngineLoop.SceneBuilders[SceneLoader.BoardScene] = scene => { QuestScene.BuildBoard(); FillLibrary(PrefabLibrary.Instance); };
            BootScene.Build(D_I_V_I_N_E.GameBoot.GameBootOptions.TestQuest);
            var database = PlayerProfile.Instance.QuestDatabase_FullGame;
            database.TutorialMap = new QuestDatabase.LevelData { UniqueId = new AssetId(999) };
            return EngineLoop.RunUntil(() => EngineLoop.ExceptionCount > 0 || QuestScene.GameState == "Playing", 600) && EngineLoop.ExceptionCount == 0;
        }

        /// <summary>The archer a cage holds by default, the tomb's mummy, the chest monster and the three special keys.</summary>
        private static void FillLibrary(PrefabLibrary library)
        {
            var heroes = new List<GameObject>(library.AllAvailablePlayerCharacters) { Creatures.HeroSkin("Archer", PrefabLibrary.ArcherId) };
            library.AllAvailablePlayerCharacters = heroes.ToArray();
            foreach (var monster in new[] { Creatures.MonsterSkin("MummyBasic", PrefabLibrary.MummyBasicId, 5), Creatures.MonsterSkin("ChestMonster", PrefabLibrary.ChestMonsterId) })
            {
                monster.AddComponent<MapPrefab>().LibraryGroup = PrefabLibraryGroup.Enemies;
                foreach (var power in monster.GetComponent<CreatureClothes>().StartingPowers)
                    power.GetComponent<BasePower>().AIHowToUse = AIUsagePowerId.EnemyMelee;
            }
            foreach (var skin in library.AllPrefabs)
                foreach (var spine in skin.GetComponentsInChildren<Spine.Unity.SkeletonAnimation>(true))
                    if (spine.skeletonDataAsset == null)
                        spine.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            library.SpecialItem_SilverKey = EngineLoop.CreatePrefab("SilverKey", typeof(SpriteRenderer));
            library.SpecialItem_GoldKey = EngineLoop.CreatePrefab("GoldKey", typeof(SpriteRenderer));
            library.SpecialItem_MirrorKey = EngineLoop.CreatePrefab("MirrorKey", typeof(SpriteRenderer));
        }

        /// <summary>A floor spot that searches the one searchable beside it when a hero ends a move on it.</summary>
        private static GameObject SearchTile()
        {
            var go = Board.MapPrefab("SearchTile", SearchTileId, PrefabLibraryGroup.Triggers);
            var tile = go.AddComponent<global::SearchTile>();
            tile.Team = CreatureTeamId.Heroes;
            tile.Id = global::SearchTile.SearchTileType.Default;
            return go;
        }

        private static GameObject Chest()
        {
            var go = Furniture("Chest", ChestId, MapData.StoredPropertyId.ChestState_Byte);
            var chest = go.AddComponent<global::Chest>();
            chest.OpenSound = new AudioClip[0];
            chest.LootPool = new TreasureCard[0];
            chest.Closed = new[] { Board.Child(go, "Closed") };
            chest.Opened = new[] { Board.Child(go, "Opened") };
            chest.Opened[0].SetActive(false);
            return go;
        }

        private static GameObject ChestSpecialItems()
        {
            var go = Furniture("ChestSpecialItems", ChestSpecialItemsId, MapData.StoredPropertyId.SpecialItem_Byte);
            var rotation = go.AddComponent<MapObjectRotation>();
            rotation.Rotations = new[] { new MapObjectRotation.RotationGroupData { Root = Board.Child(go, "Rotation0"), Size = new Vector2Int(1, 1) } };
            var chest = go.AddComponent<global::ChestSpecialItems>();
            chest.OpenSound = new AudioClip[0];
            chest.SpecialSound = new AudioClip[0];
            chest.Closed = new[] { Board.Child(go, "Closed") };
            chest.Opened = new[] { Board.Child(go, "Opened") };
            chest.Opened[0].SetActive(false);
            chest.SpecialItemRoots = new[] { Board.Child(rotation.Rotations[0].Root, "SpecialItemRoot").transform };
            chest.EndLocalPositions = new[] { new Vector2(0f, 3f) };
            chest.ParticleSystems = new[] { Board.Child(rotation.Rotations[0].Root, "Particles").AddComponent<ParticleSystem>() };
            return go;
        }

        private static GameObject Tomb()
        {
            var go = Furniture("Tomb", TombId, MapData.StoredPropertyId.TombState_Byte);
            var tomb = go.AddComponent<global::Tomb>();
            tomb.OpenSound = new AudioClip[0];
            var lid = Board.Child(go, "Lid");
            lid.AddComponent<SpriteRenderer>();
            tomb.Lead = new[] { lid };
            tomb.Gold = new[] { Board.Child(go, "Gold") };
            return go;
        }

        private static GameObject CorpseLoot()
        {
            var go = Furniture("CorpseLoot", CorpseLootId);
            var corpse = go.AddComponent<global::CorpseLoot>();
            corpse.Sfx = new AudioClip[0];
            corpse.CorpseGraphics = new[] { Board.Child(go, "Corpse") };
            corpse.CorpseGraphicsLooted = new[] { Board.Child(go, "Looted") };
            corpse.CorpseGraphicsLooted[0].SetActive(false);
            return go;
        }

        /// <summary>A 1x1 bookcase that slides one cell to +x when searched.</summary>
        private static GameObject Bookcase()
        {
            var go = Furniture("Bookcase", BookcaseId);
            // It slides, so it blocks as a movable object (Door and Bookcase are both left out of spawn checks by type, not as static blockers).
            go.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Dynamic;
            go.GetComponent<MapObject>().IsVisionBlocker = true;
            var bookcase = go.AddComponent<global::Bookcase>();
            bookcase.DiscoverSFX = new AudioClip[0];
            bookcase.MovementLength = 0.1f;
            return go;
        }

        /// <summary>A hidden passage on the floor, linked to its partner by TileLink0.</summary>
        private static GameObject SecretDoor()
        {
            var go = Board.MapPrefab("SecretDoor", SecretDoorId, PrefabLibraryGroup.Connectors);
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.TileLink0_Position };
            var door = go.AddComponent<global::SecretDoor>();
            door.EnterSFX = new AudioClip[0];
            door.RootVisuals = Board.Child(go, "Visuals");
            door.RootVisuals.AddComponent<SpriteRenderer>();
            var anims = go.AddComponent<MapObjectAnimations>();
            anims.SpawnFallSkinTimeLength = 0.05f;
            anims.SpawnFallSkinTransformTarget = door.RootVisuals.transform;
            return go;
        }

        /// <summary>A cage holding its prisoner on its own cell; the door is the sprite that rises.</summary>
        private static GameObject Cage()
        {
            var go = Furniture("Cage", CageId, MapData.StoredPropertyId.PrisonerType_Byte);
            var cage = go.AddComponent<CageWithPrisoner>();
            var door = Board.Child(Board.Child(go, "Front"), "Door");
            door.AddComponent<SpriteRenderer>();
            cage.AllCageDoors = new[] { door.transform };
            cage.OpenSfx = new AudioClip[0];
            return go;
        }

        /// <summary>A piece of furniture that blocks its cell, with the stored properties it reads.</summary>
        private static GameObject Furniture(string name, AssetId id, params MapData.StoredPropertyId[] properties)
        {
            var go = Board.MapPrefab(name, id, PrefabLibraryGroup.Loot);
            go.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Static;
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = properties;
            var anims = go.AddComponent<MapObjectAnimations>();
            anims.MoveUpFade_TimeLength = 0.1f;
            anims.MoveUpFade_TransformTarget = Board.Child(go, "Skin").transform;
            return go;
        }
    }
}
