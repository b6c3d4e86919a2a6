// What the tutorial quest adds to QuestScene's "Game" scene for TutorialManager's later steps: the hero and
// monster screens as the camp's (CampScene) are built, the area-effect markers, the skull's scene values, a
// chest, and the floor colliders (GridSlot) and loot bag collider PlayerInput's clicks ray-cast against.
using TMPro;
using UnityEngine;
using static GameTests.Support.CampWiring;

namespace GameTests
{
    public static class QuestTutorial
    {
        public static readonly AssetId ChestId = new AssetId(900000000000000301);
        private const int FloorLayer = 8, PropsLayer = 9;

        /// <summary>QuestScene.BootQuest on the tutorial map, with the chest in the library and the Game scene completed.</summary>
        public static bool Boot(QuestLevel level)
        {
            QuestTraps.Register();
            QuestScene.ExtraPrefabs.Add(Chest());
            Resources.Register(GameData.TestQuestLevel, new TextAsset(level.Bytes()));
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            HeroCamp.IsVictoriousFromGulak = false;
            QuestScene.RegisterScenes();
            EngineLoop.SceneBuilders[SceneLoader.GameScene] = scene => { QuestScene.BuildGame(); Complete(); };
            BootScene.Build(D_I_V_I_N_E.GameBoot.GameBootOptions.TestQuest);
            var database = PlayerProfile.Instance.QuestDatabase_FullGame;
            database.TutorialMap = database.QuestsInOrder[0];
            return EngineLoop.RunUntil(() => EngineLoop.ExceptionCount > 0 || QuestScene.GameState == "Playing", 600) && EngineLoop.ExceptionCount == 0;
        }

        private static void Complete()
        {
            var input = PlayerInput.Instance;
            input.FloorCollisionLayer = 1 << FloorLayer;
            input.TransparentCollidersLayer = 1 << PropsLayer;
            // The hover tooltip rows (icon, text) the skull's tooltip takes while a hero is trapped.
            for (int i = 0; i < 3; i++)
            {
                var row = Child(input.OnHoverTooltip_RootOverheadIconTips, "Tip" + i).transform;
                Child(row, "Icon").AddComponent<UnityEngine.UI.Image>();
                Child(row, "Text").AddComponent<TextMeshProUGUI>();
            }
            // The pouch starts closed, as CampScene has it.
            Pouch.Instance.UIRoot.SetActive(false);
            var bag = LootBag.Instance.gameObject;
            bag.layer = PropsLayer;
            bag.AddComponent<BoxCollider>().size = new Vector3(6, 6, 6);

            var effects = new GameObject("AreaEffectManager");
            effects.SetActive(false);
            var marker = EngineLoop.CreatePrefab("AreaIndicator");
            for (int i = 0; i < 4; i++)
                Board.Child(marker, "Side" + i).AddComponent<SpriteRenderer>();
            effects.AddComponent<AreaEffectManager>().AreaIndicatorPrefab = marker;
            effects.SetActive(true);

            QuestTraps.Skull();

            var (heroScreen, hs, monster, ms) = GameTests.Support.CampScene.HeroAndMonsterScreens();
            hs.Root.SetActive(false);
            ms.Root.SetActive(false);
            heroScreen.SetActive(true);
            monster.SetActive(true);
        }

        /// <summary>A click at a board cell as PlayerInput reads it: the floor's GridSlot collider under the mouse, then the button pressed and released.</summary>
        public static void Click(Vector2Int cell, int button)
        {
            var slot = new GameObject("GridSlot" + cell);
            slot.layer = FloorLayer;
            slot.transform.position = Queries.GetRenderCoordinatesFromGridCell(cell);
            slot.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            var texture = new Texture2D(4, 4);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    texture.SetPixel(x, y, Color.white);
            slot.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { mainTexture = texture };
            slot.AddComponent<GridSlot>().GridPosition = cell;
            Input.SetMousePosition(Board.CellToScreen(cell));
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Mouse0 + button, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Mouse0 + button, false);
            EngineLoop.Frame();
            Object.Destroy(slot);
        }

        public static void ClickLootBag()
        {
            Input.SetMousePosition(WorldCameraManager.Instance.CameraRef.WorldToScreenPoint(LootBag.Instance.transform.position));
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Mouse0, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Mouse0, false);
            EngineLoop.Frame();
        }

        public static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Frame();
            Input.SetKey(key, false);
            EngineLoop.Frame();
        }

        /// <summary>QuestContainers' chest, under the tutorial's own id: blocks its cell, opened by the search tile beside it.</summary>
        private static GameObject Chest()
        {
            var go = Board.MapPrefab("Chest", ChestId, PrefabLibraryGroup.Loot);
            go.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Static;
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.ChestState_Byte };
            var anims = go.AddComponent<MapObjectAnimations>();
            anims.MoveUpFade_TimeLength = 0.1f;
            anims.MoveUpFade_TransformTarget = Board.Child(go, "Skin").transform;
            var chest = go.AddComponent<global::Chest>();
            chest.OpenSound = new AudioClip[0];
            chest.LootPool = new TreasureCard[0];
            chest.Closed = new[] { Board.Child(go, "Closed") };
            chest.Opened = new[] { Board.Child(go, "Opened") };
            chest.Opened[0].SetActive(false);
            return go;
        }
    }
}
