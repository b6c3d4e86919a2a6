// Shared board builders: what the "GameBoard" and "Creator" scenes and the PrefabLibrary hold, built in code
// with the game's own components and inspector values. Other test files reuse these read-only.
//
//   Board.RegisterScenes()      SceneBuilders for "GameBoard" and "Creator" (SceneLoader loads them by name).
//   Board.BuildGameBoard()      the board scene's objects now, in the active scene (TilesetManager, cameras,
//                               audio), and fills the boot scene's PrefabLibrary.
//   Board.BuildCreator()        the Creator scene's objects now (Map, Creator, cursor, input, grid helper, UI).
//   Board.Floor, Wall, Exit, Stairs, StartLocation, SkeletonChicken, MummyBasic, Barbarian, Dwarf, Wizard,
//   HealingPotion …             the library prefabs of the last build.
//   Board.CellToScreen(cell)    the mouse position over a board cell, for the creator cursor.
using System.Collections.Generic;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests
{
    /// <summary>
    /// Builds the scenes and prefabs from code. The static prefab fields are reassigned on each
    /// BuildLibrary call, so references taken earlier still point at the previous set.
    /// </summary>
    public static class Board
    {
        // Library ids of the plain tiles, which PrefabLibrary has no static for.
        public static readonly AssetId FloorId = new AssetId(900000000000000001);
        public static readonly AssetId WallId = new AssetId(900000000000000002);
        public static readonly AssetId StartLocationId = new AssetId(900000000000000003);

        /// <summary>
        /// Layer of the board slot prefab. BuildCreator turns it into the cursor's floor mask 1
        /// &lt;&lt; 8 = 256, so that mask selects only this layer.
        /// </summary>
        public const int SlotLayer = 8;

        /// <summary>
        /// Null until BuildLibrary first runs.
        /// </summary>
        public static GameObject Floor, Wall, Exit, Stairs, StartLocation;
        public static GameObject SkeletonChicken, MummyBasic;
        public static GameObject Barbarian, Dwarf, Wizard;
        public static GameObject HealingPotion, CreatureTemplate, Slot;

        public static void RegisterScenes()
        {
            // Each builder ignores its scene argument and builds into the active scene.
            EngineLoop.SceneBuilders[SceneLoader.BoardScene] = scene => BuildGameBoard();
            EngineLoop.SceneBuilders[SceneLoader.CreatorScene] = scene => BuildCreator();
        }

        // ------------------------------------------------------------------ GameBoard scene

        public static void BuildGameBoard()
        {
            // Registered first so that the tileset and wall-skin paths resolve once the objects
            // below are activated.
            RegisterResources();
            // Objects are created inactive and collected here, then Activate turns them all on
            // together. Unity does not start components on inactive objects, so every reference
            // below is wired before any component's start-up runs.
            var objects = new List<GameObject>();

            var tilesets = Inactive("TilesetManager", objects);
            var root = new GameObject("TilesetRoot");
            root.transform.SetParent(tilesets.transform);
            tilesets.AddComponent<TilesetManager>().Root = root.transform;

            // BuildLibrary writes into the existing PrefabLibrary.Instance rather than creating
            // one, so the boot scene must already provide it.
            BuildLibrary(PrefabLibrary.Instance);

            WorldCamera(objects);

            var audio = Inactive("AudioManager", objects);
            var manager = audio.AddComponent<AudioManager>();
            manager.OneOffSource = audio.AddComponent<AudioSource>();
            manager.UISelectAcceptClip = new[] { Clip("accept") };
            manager.UIErrorClip = new[] { Clip("error") };
            var files = audio.AddComponent<AudioFiles>();
            // AudioFiles gets the same arrays as AudioManager, so both hold identical one-clip
            // sets.
            files.UISelectAcceptClip = manager.UISelectAcceptClip;
            files.UIErrorClip = manager.UIErrorClip;

            Inactive("RichPresenceManager", objects).AddComponent<RichPresenceManager>();

            Activate(objects);
        }

        /// <summary>Registers the Resources prefabs the board loads by path: tilesets and wall skins.</summary>
        public static void RegisterResources()
        {
            // One tileset and one wall skin per TilesetType name; a type named X gives
            // Tilesets/DungeonTileset_X and Walls/WallSkin_X.
            foreach (var name in System.Enum.GetNames(typeof(TilesetManager.TilesetType)))
            {
                Resources.Register("Tilesets/DungeonTileset_" + name, EngineLoop.CreatePrefab("DungeonTileset_" + name));
                Resources.Register("Walls/WallSkin_" + name, WallSkinPrefab("WallSkin_" + name));
            }
            // The Dummy skin has no TilesetType entry, so it is registered separately.
            Resources.Register("Walls/WallSkin_Dummy", WallSkinPrefab("WallSkin_Dummy"));
        }

        /// <summary>
        /// Uses reflection to fill every public GameObject field of WallSkin with a child named
        /// after the field, and every GameObject[] field with a one-element array of such a child,
        /// so WallSkin fields need no listing here. Fields of other types keep their defaults.
        /// </summary>
        private static GameObject WallSkinPrefab(string name)
        {
            var go = EngineLoop.CreatePrefab(name, typeof(WallSkin));
            var skin = go.GetComponent<WallSkin>();
            foreach (var field in typeof(WallSkin).GetFields())
            {
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(skin, Child(go, field.Name));
                else if (field.FieldType == typeof(GameObject[]))
                    field.SetValue(skin, new[] { Child(go, field.Name) });
            }
            return go;
        }

        // ------------------------------------------------------------------ PrefabLibrary

        public static void BuildLibrary(PrefabLibrary library)
        {
            // Board slot prefab with a collider on SlotLayer, which the creator cursor's mask
            // selects.
            Slot = EngineLoop.CreatePrefab("MapObjectSlotOnBoard", typeof(MapObjectSlotOnBoard), typeof(BoxCollider), typeof(SpriteRenderer));
            Slot.layer = SlotLayer;
            // A 4x4 texture needs 16 pixels, all set to white, and becomes the main texture of the
            // slot renderer's shared material.
            var texture = new Texture2D(4, 4);
            var opaque = new Color[16];
            for (int i = 0; i < opaque.Length; i++) opaque[i] = Color.white;
            texture.SetPixels(opaque);
            var material = new Material((Shader)null);
            material.mainTexture = texture;
            Slot.GetComponent<SpriteRenderer>().sharedMaterial = material;

            Floor = MapPrefab("Floor", FloorId, PrefabLibraryGroup.General);
            var floor = Floor.AddComponent<global::Floor>();
            floor.ColliderObject = Child(Floor, "Collider");
            floor.FloorMask_Center = Child(Floor, "FloorMask_Center");

            Wall = MapPrefab("Wall", WallId, PrefabLibraryGroup.General);
            // Walls block paths statically and also block vision; floors keep the MapObject
            // defaults.
            Wall.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Static;
            Wall.GetComponent<MapObject>().IsVisionBlocker = true;
            Wall.AddComponent<global::Wall>().SkinRoot = Child(Wall, "SkinRoot").transform;

            StartLocation = MapPrefab("StartLocation", StartLocationId, PrefabLibraryGroup.Triggers);
            StartLocation.AddComponent<StartLocationTrigger>();

            Exit = ExitPrefab("Exit", PrefabLibrary.ExitId, MapData.StoredPropertyId.ExitTileState_Byte);
            // Both connectors store the exit tile state; Stairs also stores TileLink0_Position.
            Stairs = ExitPrefab("Stairs", PrefabLibrary.StairsId, MapData.StoredPropertyId.ExitTileState_Byte, MapData.StoredPropertyId.TileLink0_Position);

            CreatureTemplate = BuildCreatureTemplate();
            // The last two arguments are size and health; health goes to both MinStartingHealth
            // and MaxStartingHealth, so MummyBasic, for example, starts at exactly 5.
            SkeletonChicken = CreaturePrefab("SkeletonChicken", PrefabLibrary.SkeletonChickenId, CreatureTeamId.Monsters, 1, 3);
            MummyBasic = CreaturePrefab("MummyBasic", PrefabLibrary.MummyBasicId, CreatureTeamId.Monsters, 1, 5);
            Barbarian = CreaturePrefab("Barbarian", PrefabLibrary.BarbarianId, CreatureTeamId.Heroes, 1, 10);
            Dwarf = CreaturePrefab("Dwarf", PrefabLibrary.DwarfId, CreatureTeamId.Heroes, 1, 10);
            Wizard = CreaturePrefab("Wizard", PrefabLibrary.WizardId, CreatureTeamId.Heroes, 1, 8);
            // Only the first three heroes get static fields; all ten heroes go into
            // AllAvailablePlayerCharacters.
            var heroes = new List<GameObject> { Barbarian, Dwarf, Wizard };
            heroes.Add(CreaturePrefab("Archer", PrefabLibrary.ArcherId, CreatureTeamId.Heroes, 1, 8));
            heroes.Add(CreaturePrefab("Lancer", PrefabLibrary.LancerId, CreatureTeamId.Heroes, 1, 9));
            heroes.Add(CreaturePrefab("Knight", PrefabLibrary.KnightId, CreatureTeamId.Heroes, 1, 10));
            heroes.Add(CreaturePrefab("FireMage", PrefabLibrary.FireMageId, CreatureTeamId.Heroes, 1, 8));
            heroes.Add(CreaturePrefab("Savager", PrefabLibrary.SavagerId, CreatureTeamId.Heroes, 1, 9));
            heroes.Add(CreaturePrefab("Lady", PrefabLibrary.LadyId, CreatureTeamId.Heroes, 1, 8));
            heroes.Add(CreaturePrefab("Prince", PrefabLibrary.PrinceId, CreatureTeamId.Heroes, 1, 8));
            // HeroClass takes the GameObject's name, so each hero's class text matches its prefab
            // name.
            foreach (var hero in heroes)
                hero.GetComponent<CreatureClothes>().HeroClass = hero.name;

            HealingPotion = EngineLoop.CreatePrefab("HealingPotion", typeof(GlobalAssetId), typeof(HealingPotionPower), typeof(Healing));
            HealingPotion.GetComponent<GlobalAssetId>().Id = PrefabLibrary.HealingPotionId;
            HealingPotion.GetComponent<HealingPotionPower>().Title = "Power.HealingPotion.Title";

            library.MapObjectSlotOnBoard = Slot;
            library.CreatureTemplate = CreatureTemplate;
            library.Potions = new[] { HealingPotion };
            // Unused groups get empty arrays rather than null, so code that iterates them finds no
            // items.
            library.Equipment = new GameObject[0];
            library.Artifacts = new GameObject[0];
            library.Runes = new GameObject[0];
            library.TreasureCards = new GameObject[0];
            library.AllAvailablePlayerCharacters = heroes.ToArray();
            library.AllSummonCreatures = new GameObject[0];
            // AllPrefabs lists the map tiles and the two monsters; the heroes, the potion, the
            // slot and the template are reached only through their own library fields.
            library.AllPrefabs = new[] { Floor, Wall, StartLocation, Exit, Stairs, SkeletonChicken, MummyBasic };
        }

        /// <summary>
        /// Base for every placeable map object: a MapObject with no tags, its library id, its
        /// group, and Info set to the name.
        /// </summary>
        public static GameObject MapPrefab(string name, AssetId id, PrefabLibraryGroup group)
        {
            var go = EngineLoop.CreatePrefab(name, typeof(MapObject), typeof(GlobalAssetId), typeof(MapPrefab));
            go.GetComponent<MapObject>().Tags = new MapObjectTagId[0];
            go.GetComponent<GlobalAssetId>().Id = id;
            go.GetComponent<MapPrefab>().LibraryGroup = group;
            go.GetComponent<MapPrefab>().Info = name;
            return go;
        }

        /// <summary>An exit or stairs: two rotations (1x1 and 1x1), stored properties, interaction.</summary>
        private static GameObject ExitPrefab(string name, AssetId id, params MapData.StoredPropertyId[] properties)
        {
            var go = MapPrefab(name, id, PrefabLibraryGroup.Connectors);
            var rotation = go.AddComponent<MapObjectRotation>();
            // Two rotation groups, both 1x1, each rooted at its own child.
            rotation.Rotations = new[]
            {
                new MapObjectRotation.RotationGroupData { Root = Child(go, "Rotation0"), Size = new Vector2Int(1, 1) },
                new MapObjectRotation.RotationGroupData { Root = Child(go, "Rotation1"), Size = new Vector2Int(1, 1) },
            };
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = properties;
            go.AddComponent<InteractableMapObject>();
            go.AddComponent<ExitTile>();
            return go;
        }

        /// <summary>
        /// The shared creature body. Its components are wired to each other here because the
        /// library holds it as CreatureTemplate, separate from the per-creature skins.
        /// </summary>
        private static GameObject BuildCreatureTemplate()
        {
            var go = EngineLoop.CreatePrefab("CreatureTemplate", typeof(MapObject), typeof(Health), typeof(Creature), typeof(CreaturePresentation), typeof(CreatureAnimations), typeof(MapObjectProperties));
            var mapObject = go.GetComponent<MapObject>();
            mapObject.Tags = new MapObjectTagId[0];
            // Creatures block paths dynamically, unlike the wall's Static setting.
            mapObject.IsPathBlocker = PathBlockingType.Dynamic;
            go.GetComponent<Creature>().HealthRef = go.GetComponent<Health>();
            go.GetComponent<CreatureAnimations>().CreatureRef = go.GetComponent<Creature>();
            go.GetComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.ExtraHealth_Byte };
            var pres = go.GetComponent<CreaturePresentation>();
            pres.CreatureRef = go.GetComponent<Creature>();
            // Identity curve: 0 maps to 0, 0.5 to 0.5 and 1 to 1.
            pres.HealthEffect_ReductionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            // Every GameObject field of CreaturePresentation gets a child of the same name; the
            // lines after rely on HealthText, TurnOrderIndicatorRef, DamageReportRoot and
            // HealReportRoot being among those fields.
            foreach (var field in typeof(CreaturePresentation).GetFields())
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(pres, Child(go, field.Name));
            pres.HealthText.AddComponent<TextMeshPro>();
            Child(pres.TurnOrderIndicatorRef, "Text").AddComponent<TextMeshPro>();
            pres.DamageReportRoot.AddComponent<DamageEffectAnimation>();
            pres.HealReportRoot.AddComponent<DamageEffectAnimation>();
            return go;
        }

        /// <summary>A creature skin prefab, as the library holds heroes and monsters: nested under the template when spawned.</summary>
        public static GameObject CreaturePrefab(string name, AssetId id, CreatureTeamId team, int size, int health)
        {
            var go = EngineLoop.CreatePrefab(name, typeof(GlobalAssetId), typeof(MapPrefab), typeof(CreatureClothes));
            go.GetComponent<GlobalAssetId>().Id = id;
            // Every creature skin, hero or monster, is placed in the Enemies library group.
            go.GetComponent<MapPrefab>().LibraryGroup = PrefabLibraryGroup.Enemies;
            go.GetComponent<MapPrefab>().Info = name;
            var clothes = go.GetComponent<CreatureClothes>();
            clothes.Size = size;
            clothes.StartingTeam = team;
            clothes.MinStartingHealth = health;
            clothes.MaxStartingHealth = health;
            clothes.StartingPowers = new GameObject[0];
            clothes.HeroCards = new GameObject[0];
            clothes.DrawSprites = new SpriteRenderer[0];
            clothes.GlowSprites = new SpriteRenderer[0];
            clothes.GlowEffects = new GameObject[0];
            clothes.Category = CreatureCategoryId.Dummy;
            // Each creature gets its own base prefab named after it with "Base" appended, holding
            // Shadow and HealthBarPosition children.
            clothes.DefaultBase = EngineLoop.CreatePrefab(name + "Base");
            Child(clothes.DefaultBase, "Shadow");
            Child(clothes.DefaultBase, "HealthBarPosition");
            return go;
        }

        // ------------------------------------------------------------------ Creator scene

        public static void BuildCreator()
        {
            var objects = new List<GameObject>();

            Inactive("Map", objects).AddComponent<Map>();
            var creator = Inactive("Creator", objects).AddComponent<Creator>();
            creator.CreatorCameraTransform = Child(creator.gameObject, "CreatorCamera").transform;
            // Same position as the world camera set in WorldCamera.
            creator.CreatorCameraTransform.localPosition = new Vector3(28f, -6f, -100f);

            var cursor = Inactive("CreatorCursor", objects).AddComponent<CreatorCursor>();
            cursor.Visuals = Child(cursor.gameObject, "Visuals");
            cursor.PrefabInstanceRootRef = Child(cursor.gameObject, "PrefabInstanceRoot");
            cursor.CursorRoot = Child(cursor.gameObject, "CursorRoot");
            // Shifts SlotLayer into a mask bit: 1 << 8 = 256.
            cursor.FloorCollisionLayer = 1 << SlotLayer;

            var grid = Inactive("CreatorGridHelper", objects).AddComponent<CreatorGridHelper>();
            grid.GridHelperPrefab = EngineLoop.CreatePrefab("GridHelper");
            // Each grid helper instance carries a TextMeshPro label.
            Child(grid.GridHelperPrefab, "Label").AddComponent<TextMeshPro>();

            var input = Inactive("CreatorInput", objects).AddComponent<CreatorInput>();
            input.RightClickIndicatorRoot = Child(input.gameObject, "RightClickIndicator").transform;
            Child(input.RightClickIndicatorRoot.gameObject, "Sprite").AddComponent<SpriteRenderer>();
            // The assistant bubble's scaler sizes its background from its text, so both parts are
            // created here as children of the bubble.
            var bubble = Child(input.gameObject, "AssistantBubble");
            var scaler = bubble.AddComponent<TextBackgroundScaler>();
            scaler.textMesh = Child(bubble, "Text").AddComponent<TextMeshPro>();
            scaler.background = Child(bubble, "Background").AddComponent<SpriteRenderer>();
            input.AssistantTooltipDisplayers = new[] { bubble };

            var shot = Inactive("ScreenshotCamera", objects).AddComponent<ScreenshotCamera>();
            var shotCamera = Child(shot.gameObject, "Camera");
            shot.CameraRef = shotCamera.AddComponent<Camera>();
            // The screenshot camera's object starts inactive.
            shotCamera.SetActive(false);

            Inactive("EventSystem", objects).AddComponent<UnityEngine.EventSystems.EventSystem>();
            // The UI builders run on inactive parents, so their components also wait for Activate.
            BuildPrefabLibraryUI(Inactive("UIPrefabLibrary", objects));
            BuildPropertiesUI(Inactive("UIPropertiesManager", objects));
            BuildCreatorUI(Inactive("UICreator", objects));

            Activate(objects);
        }

        private static void BuildPrefabLibraryUI(GameObject go)
        {
            var ui = go.AddComponent<UIPrefabLibrary>();
            ui.UIRoot = Child(go, "UIRoot");
            ui.UIRoot.AddComponent<UIScreenFader>();
            // The library panel starts hidden.
            ui.UIRoot.SetActive(false);
            ui.MenuLayout = Child(ui.UIRoot, "MenuLayout");
            var groups = new List<Transform>();
            // One group per PrefabLibraryGroup value, each with eight item rows; n enum values
            // give n groups and 8n items.
            foreach (var name in System.Enum.GetNames(typeof(PrefabLibraryGroup)))
            {
                var groupGo = Child(ui.MenuLayout, name);
                var group = groupGo.AddComponent<UICreatorPrefabGroup>();
                group.GroupNameText = Child(groupGo, "Name").AddComponent<TextMeshProUGUI>();
                group.PrefabGroupRoot = Child(groupGo, "Items").transform;
                group.ExpandButton = Child(groupGo, "Expand").GetComponent<RectTransform>();
                for (int i = 0; i < 8; i++)
                {
                    var itemGo = Child(group.PrefabGroupRoot.gameObject, "Item" + i);
                    var item = itemGo.AddComponent<UIPrefabLibraryItem>();
                    item.ImageRef = Child(itemGo, "Image").AddComponent<RawImage>();
                    item.Info = Child(itemGo, "Info").AddComponent<TextMeshProUGUI>();
                }
                groups.Add(groupGo.transform);
            }
            ui.GridLayoutGroups = groups.ToArray();
        }

        private static void BuildPropertiesUI(GameObject go)
        {
            var ui = go.AddComponent<UIPropertiesManager>();
            ui.Root = Child(go, "Root");
            ui.Root.AddComponent<UIScreenFader>();
            ui.Root.SetActive(false);
            ui.PropertiesRoot = Child(ui.Root, "Properties").transform;
            ui.MapObjectTitle = Child(ui.Root, "Title").AddComponent<TextMeshProUGUI>();
            ui.SelectTargetModeTitle = Child(go, "SelectTargetTitle").GetComponent<RectTransform>();
            ui.PreviousNextButtonsRoot = Child(ui.Root, "PreviousNext");
            // Four property rows, each holding every editor kind (target location, toggle, enum
            // dropdown, integer field) with its change listener.
            for (int i = 0; i < 4; i++)
            {
                var rowGo = Child(ui.PropertiesRoot.gameObject, "Field" + i);
                var row = rowGo.AddComponent<UIPropertiesField>();
                row.SelectTargetLocation = Child(rowGo, "SelectTargetLocation");
                row.SelectedLocation = Child(rowGo, "SelectedLocation");
                Child(row.SelectedLocation, "Text").AddComponent<TextMeshProUGUI>();
                row.Toggle = Child(rowGo, "Toggle");
                row.Toggle.AddComponent<Toggle>();
                Child(row.Toggle, "Label").AddComponent<TextMeshProUGUI>();
                var dropdown = Child(rowGo, "EnumDropdown");
                row.EnumDropdown = dropdown.AddComponent<TMP_Dropdown>();
                row.EnumDropdown.onValueChanged.AddListener(row.OnValueChangedEnumDropdown);
                var field = Child(rowGo, "InputField");
                Child(field, "Title").AddComponent<TextMeshProUGUI>();
                row.InputField_Integers = field.AddComponent<TMP_InputField>();
                row.InputField_Integers.onValueChanged.AddListener(row.OnInputField_IntegersChanged);
                row.Toggle.GetComponent<Toggle>().onValueChanged.AddListener(row.OnValueChangedToggle);
            }
        }

        private static void BuildCreatorUI(GameObject go)
        {
            var ui = go.AddComponent<UICreator>();
            ui.FloorsDropdown = Child(go, "FloorsDropdown").AddComponent<TMP_Dropdown>();
            ui.FloorsDropdown.onValueChanged.AddListener(ui.OnChangeFloor);
            ui.ShowHeroSetupButton = Child(go, "ShowHeroSetup");
            ui.HeroesRoot = Child(go, "Heroes");
            // Three hero panels, each with four dropdowns; only "Class" is single-select.
            for (int hero = 0; hero < 3; hero++)
            {
                var panel = Child(ui.HeroesRoot, "Hero" + hero);
                Child(panel, "Title").AddComponent<TextMeshProUGUI>();
                var inputs = Child(panel, "Inputs");
                Child(inputs, "Label").AddComponent<TextMeshProUGUI>();
                foreach (var name in new[] { "Class", "Potions", "Equipment", "Runes" })
                {
                    var dropdown = Child(inputs, name).AddComponent<TMP_Dropdown>();
                    dropdown.MultiSelect = name != "Class";
                    // Each iteration declares its own dropdown variable, so each listener passes
                    // its own dropdown to OnValueChanged.
                    dropdown.onValueChanged.AddListener(v => ui.OnValueChanged(dropdown));
                }
            }
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>The screen point over a board cell's slot, as the world camera projects it.</summary>
        public static Vector3 CellToScreen(Vector2Int cell)
        {
            // Converts the cell's render coordinates to a screen point through the world camera,
            // which must already exist from BuildGameBoard or WorldCamera.
            return WorldCameraManager.Instance.CameraRef.WorldToScreenPoint(Queries.GetRenderCoordinatesFromGridCell(cell));
        }

        public static GameObject Child(GameObject parent, string name)
        {
            // Passing false to SetParent keeps the local values, so the child sits at its parent's
            // origin; the RectTransform lets the child work under UI and world objects alike.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static AudioClip Clip(string name)
        {
            // 441 samples at 44100 Hz in mono make a clip 441 / 44100 = 0.01 s long.
            return AudioClip.Create(name, 441, 1, 44100, false);
        }

        /// <summary>The board's world camera, its virtual camera and the camera bounds, as the GameBoard scene holds them.</summary>
        public static void WorldCamera(List<GameObject> objects)
        {
            var cameraGo = Inactive("WorldCamera", objects);
            cameraGo.transform.position = new Vector3(28f, -6f, -100f);
            var camera = cameraGo.AddComponent<Camera>();
            camera.orthographic = true;
            // An orthographic size of 40 is half the view height, so the camera shows 80 world
            // units vertically.
            camera.orthographicSize = 40f;
            var worldCamera = cameraGo.AddComponent<WorldCameraManager>();
            worldCamera.CameraRef = camera;
            // ~0 sets every bit, so both modes render all layers.
            worldCamera.CullingMaskCreator = ~0;
            worldCamera.CullingMaskGame = ~0;
            var vcam = Inactive("VirtualCamera", objects);
            vcam.transform.position = new Vector3(28f, -6f, -100f);
            worldCamera.VirtualCameraRef = vcam.AddComponent<CinemachineVirtualCamera>();
            vcam.AddComponent<CameraManagement>();

            var sceneSetup = Inactive("WorldCameraSceneSetup", objects).AddComponent<WorldCameraSceneSetup>();
            // The bounds span from (-60, 60) to (120, -60), a 180 × 120 area that contains the
            // camera position (28, -6).
            sceneSetup.TopLeftBounds = Child(sceneSetup.gameObject, "TopLeft");
            sceneSetup.TopLeftBounds.transform.position = new Vector3(-60f, 60f, 0f);
            sceneSetup.BottomRightBounds = Child(sceneSetup.gameObject, "BottomRight");
            sceneSetup.BottomRightBounds.transform.position = new Vector3(120f, -60f, 0f);
        }

        private static GameObject Inactive(string name, List<GameObject> objects)
        {
            var go = new GameObject(name);
            // Deactivated at creation, so components added later do not start until Activate runs.
            go.SetActive(false);
            objects.Add(go);
            return go;
        }

        private static void Activate(List<GameObject> objects)
        {
            // Activated in creation order.
            foreach (var go in objects)
                go.SetActive(true);
        }
    }
}
