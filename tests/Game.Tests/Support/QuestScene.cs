// The quest's scenes as the QUEST helper's tests need them: the "GameBoard" scene with a wired pathfinding
// object, filling the library with quest prefabs, and the "Game" scene (Map, Game, turn system, players,
// input, HUD, loot screen, end screen). Inspector references that the code only shows or animates are filled with plain children.
using System;
using System.Collections.Generic;
using System.Reflection;
using Pathfinding;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace GameTests
{
    /// <summary>
    /// Builds the quest's two scenes for tests and runs a quest up to its playing state.
    /// RegisterScenes maps the board and game scene names to BuildBoard and BuildGame, so each
    /// scene load builds fresh objects. BootQuest registers the level bytes, resets profile
    /// statics, builds the boot scene and advances the engine until Game reaches "Playing" or an
    /// exception is counted. LoadLevel builds a settings object and the board without Game, then
    /// loads and shows a level directly. ExtraPrefabs is shared state that the QuestObjects and
    /// QuestTraps helpers fill and BuildBoard empties. Most scene objects are made inactive through
    /// Inactive, wired (often by AutoWire, which fills null public references with children), and
    /// then activated together.
    /// </summary>
    public static class QuestScene
    {
        /// <summary>Before the boot: the effect prefabs the boot's VisualEffectsManagement loads, and the quest's two scenes.</summary>
        public static void RegisterScenes()
        {
            // The effect prefabs are registered before the scene builders, because the summary
            // says the boot's VisualEffectsManagement loads them.
            RegisterEffects();
            // These entries are builders keyed by scene name, not built objects, so every load of
            // a scene runs its builder again.
            EngineLoop.SceneBuilders[SceneLoader.BoardScene] = scene => BuildBoard();
            EngineLoop.SceneBuilders[SceneLoader.GameScene] = scene => BuildGame();
        }

        /// <summary>The "Pathfinding" object as the GameBoard scene holds it: a grid graph over the board, a block manager and the engine.</summary>
        public static PathfindingEngine Pathfinding()
        {
            var go = new GameObject("Pathfinding");
            go.SetActive(false);
            var astar = go.AddComponent<AstarPath>();
            var grid = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
            // SetDimensions(width, depth, nodeSize) gives one node of size 1 per board cell.
            grid.SetDimensions(Map.BoardSize.x, Map.BoardSize.y, 1f);
            // Centering on half the board size makes the grid cover 0..size on each axis; for
            // example, a 20x15 board is centered at (10, 7.5) and spans x 0..20 and y 0..15.
            grid.center = new Vector3(Map.BoardSize.x * 0.5f, Map.BoardSize.y * 0.5f, 0f);
            var engine = go.AddComponent<PathfindingEngine>();
            engine.AStarRef = astar;
            engine.BlockManagerRef = go.AddComponent<BlockManager>();
            engine.Obstacles = Board.Child(go, "Obstacles");
            engine.DynamicObstaclesRoot = Board.Child(go, "DynamicObstacles");
            go.SetActive(true);
            return engine;
        }

        // ------------------------------------------------------------------ GameBoard scene

        /// <summary>Board.BuildGameBoard's objects (MapEvents is the Game scene's, so a later quest hears none of the last quest's creatures), with the pathfinding object wired and the library's creatures as Creatures builds them (template with movement and AI, heroes and monsters with a sword).</summary>
        public static void BuildBoard()
        {
            Board.RegisterResources();
            // One wall skin is registered per TilesetType name, under the resource path
            // "Walls/WallSkin_<name>".
            foreach (var name in Enum.GetNames(typeof(TilesetManager.TilesetType)))
                Resources.Register("Walls/WallSkin_" + name, WallSkinPrefab("WallSkin_" + name));
            var objects = new List<GameObject>();
            var tilesets = Inactive("TilesetManager", objects);
            tilesets.AddComponent<TilesetManager>().Root = Board.Child(tilesets, "TilesetRoot").transform;

            var library = PrefabLibrary.Instance;
            Board.BuildLibrary(library);
            var all = new List<GameObject>(library.AllPrefabs);
            // Creatures keeps the last world's base prefab; a new board makes its own.
            Creatures.BasePrefab = null;
            library.CreatureTemplate = Creatures.CreatureTemplate();
            // The creature template gets an Interact component, its AI is pointed at its own
            // CreatureAIData, and a TextMeshPro is added under the turn-order indicator's "Text"
            // child.
            library.CreatureTemplate.AddComponent<Interact>();
            library.CreatureTemplate.GetComponent<CreatureAI>().AIDataRef = library.CreatureTemplate.GetComponent<CreatureAIData>();
            Board.Child(library.CreatureTemplate.GetComponent<CreaturePresentation>().TurnOrderIndicatorRef, "Text").AddComponent<TextMeshPro>();
            var heroes = new[]
            {
                Creatures.HeroSkin("Barbarian", PrefabLibrary.BarbarianId),
                Creatures.HeroSkin("Dwarf", PrefabLibrary.DwarfId),
                Creatures.HeroSkin("Wizard", PrefabLibrary.WizardId),
            };
            // Players can choose from these three heroes, in the order Barbarian, Dwarf, Wizard.
            library.AllAvailablePlayerCharacters = heroes;
            var chicken = Creatures.MonsterSkin("SkeletonChicken", PrefabLibrary.SkeletonChickenId);
            // A blank SkeletonDataAsset is given to every Spine animation, including ones on
            // inactive children, that has none; the check skips any asset already set.
            foreach (var skin in new[] { heroes[0], heroes[1], heroes[2], chicken })
                foreach (var spine in skin.GetComponentsInChildren<Spine.Unity.SkeletonAnimation>(true))
                    if (spine.skeletonDataAsset == null)
                        spine.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            chicken.AddComponent<MapPrefab>().LibraryGroup = PrefabLibraryGroup.Enemies;
            // Every starting power of the chicken is set to the EnemyMelee AI usage.
            foreach (var power in chicken.GetComponent<CreatureClothes>().StartingPowers)
                power.GetComponent<BasePower>().AIHowToUse = AIUsagePowerId.EnemyMelee;
            // Library entries are matched by their GlobalAssetId number. The library's skeleton
            // chicken and basic mummy are dropped, so the chicken built here is the only prefab
            // with that id and no mummy remains.
            all.RemoveAll(p => p.GetComponent<GlobalAssetId>().Id.Id == PrefabLibrary.SkeletonChickenId.Id || p.GetComponent<GlobalAssetId>().Id.Id == PrefabLibrary.MummyBasicId.Id);
            all.Add(chicken);
            all.AddRange(ExtraPrefabs);
            // The list is emptied once appended, so prefabs queued for this board do not carry
            // over to the next one.
            ExtraPrefabs.Clear();
            library.AllPrefabs = all.ToArray();
            library.OverwhelmPowerPrefab = Creatures.Power<OverwhelmPower>("Overwhelm", CardGroupId.AttackCard, PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition, PowerCastingTypeId.NoTarget, PowerCastingRequiredStateId.MustHaveCharacter);
            library.OverwhelmPowerPrefab.GetComponent<BasePower>().AIHowToUse = AIUsagePowerId.EnemyMelee;
            library.SkipTurnPowerPrefab = Creatures.Power<SkipTurnPower>("SkipTurn", CardGroupId.Unknown, PowerTargetAcquireId.None, PowerCastingTypeId.NoTarget);
            // The extra-action power reuses the skip-turn prefab.
            library.ExtraActionPowerPrefab = library.SkipTurnPowerPrefab;
            library.Coin = EngineLoop.CreatePrefab("Coin", typeof(SpriteRenderer));
            library.UICoin = EngineLoop.CreatePrefab("UICoin", typeof(Rigidbody2D), typeof(UICoin));

            Board.WorldCamera(objects);

            var audio = Inactive("AudioManager", objects);
            var manager = audio.AddComponent<AudioManager>();
            manager.OneOffSource = audio.AddComponent<AudioSource>();
            AutoWire(audio.AddComponent<AudioFiles>());
            Inactive("RichPresenceManager", objects).AddComponent<RichPresenceManager>();
            Inactive("WorldCameraDirectionEffect", objects).AddComponent<WorldCameraDirectionEffect>();
            // Every collected object is woken in the same pass, after all wiring is done.
            foreach (var go in objects)
                go.SetActive(true);
            // Pathfinding is built last, after the board's other objects are active.
            Pathfinding();
        }

        /// <summary>
        /// These effects are registered with ManualPlay set; RollEffectNames below is registered as
        /// attribute-roll effects.
        /// </summary>
        private static readonly string[] EffectNames =
        {
            "CardTriggerEffect", "AleEffect", "BarrelExplosion", "Bless", "BurningHands", "DefaultShakeEffect", "DivineShield",
            "DrinkPotionGeneric", "Healing", "ShieldBlockEffect", "SpearBlockEffect", "SpellBlockEffect",
        };
        private static readonly string[] RollEffectNames = { "CheatDeathTest", "FearAttributeTest", "SanityAttributeTest", "SpearTrapTest" };

        /// <summary>The effect prefabs VisualEffectsManagement loads from Resources/Prefabs/Effects.</summary>
        private static void RegisterEffects()
        {
            foreach (var name in EffectNames)
            {
                var fx = EngineLoop.CreatePrefab(name);
                fx.AddComponent<VisualEffectClientObject>().ManualPlay = true;
                Resources.Register("Prefabs/Effects/" + name, fx);
            }
            foreach (var name in RollEffectNames)
            {
                var fx = EngineLoop.CreatePrefab(name);
                // Each roll effect's AttributeIcon is an "Icon" child with an Animator.
                var roll = fx.AddComponent<RollAttributeEffect>();
                roll.AttributeIcon = Board.Child(fx, "Icon");
                roll.AttributeIcon.AddComponent<Animator>();
                Resources.Register("Prefabs/Effects/" + name, fx);
            }
        }

        /// <summary>The TestQuest boot (GameBoot: profile 0, three heroes, then GameBoard + Game) on the given level, run until Game plays.</summary>
        public static bool BootQuest(QuestLevel level, bool tutorial = false)
        {
            // The level's bytes are registered as the TextAsset resource under
            // GameData.TestQuestLevel.
            Resources.Register(GameData.TestQuestLevel, new TextAsset(level.Bytes()));
            // A fresh start: the game came from the menu, and no quest was won yet.
            PlayerProfile.PreviousScene = PlayerProfile.SceneId.MainMenu;
            HeroCamp.IsVictoriousFromGulak = false;
            RegisterScenes();
            // The tutorial map is set after the boot scene is built and before RunUntil advances
            // the engine.
            BootScene.Build(D_I_V_I_N_E.GameBoot.GameBootOptions.TestQuest);
            // The database asset names its tutorial map; the test quest is it only when asked.
            var database = PlayerProfile.Instance.QuestDatabase_FullGame;
            database.TutorialMap = tutorial ? database.QuestsInOrder[0] : new QuestDatabase.LevelData { UniqueId = new AssetId(999) };
            // The run stops early when an exception is counted or the state reads "Playing", with
            // 600 as RunUntil's limit. The result is true only when the condition was met and no
            // exception was counted; reaching "Playing" together with an exception gives false.
            return EngineLoop.RunUntil(() => EngineLoop.ExceptionCount > 0 || GameState == "Playing", 600) && EngineLoop.ExceptionCount == 0;
        }

        /// <summary>A level loaded onto the board outside a quest (no Game): MapData.Load, Map.Build, floor 0 shown, its blockers handed to pathfinding.</summary>
        public static MapArea LoadLevel(QuestLevel level)
        {
            var settings = new GameObject("GameSettings");
            // One inactive object holds the settings, a profile with empty ProfileData, the
            // library, Map and MapEvents. MapEvents goes here because BuildBoard does not make it.
            settings.SetActive(false);
            settings.AddComponent<GameSettings>();
            var profile = settings.AddComponent<PlayerProfile>();
            profile.ActiveProfile = new PlayerProfile.ProfileData();
            settings.AddComponent<PrefabLibrary>();
            settings.AddComponent<Map>();
            settings.AddComponent<MapEvents>();
            settings.SetActive(true);
            BuildBoard();
            // Without the boot scene the camera has no settings to follow; it plays no part here.
            CameraManagement.Instance.enabled = false;
            // One engine frame runs after the board is built and before the seed and the load.
            EngineLoop.Frame();
            // The fixed seed 1 is used for every LoadLevel call.
            RNG.Initialize(1);
            new MapData().Load(level.Bytes());
            Map.Instance.Build();
            Map.Instance.ActivateMapArea(0);
            // The level's blockers are handed to the pathfinding object that BuildBoard built
            // last.
            Map.Instance.MapAreaRef.ActivatePathfinding();
            return Map.Instance.MapAreaRef;
        }

        /// <summary>Map-object prefabs a test adds to the library before the board is built.</summary>
        public static readonly List<GameObject> ExtraPrefabs = new List<GameObject>();

        /// <summary>A wall skin whose variation roots each hold one variation, as a tileset's skin prefab does.</summary>
        private static GameObject WallSkinPrefab(string name)
        {
            var go = EngineLoop.CreatePrefab(name, typeof(WallSkin));
            var skin = go.GetComponent<WallSkin>();
            // Only public fields of type GameObject or GameObject[] are filled; all other WallSkin
            // fields are left unchanged.
            foreach (var field in typeof(WallSkin).GetFields())
            {
                if (field.FieldType == typeof(GameObject))
                {
                    var root = Board.Child(go, field.Name);
                    // A GameObject field gets a root named after the field, holding one inactive
                    // "Variation0" child.
                    Board.Child(root, "Variation0").SetActive(false);
                    field.SetValue(skin, root);
                }
                else if (field.FieldType == typeof(GameObject[]))
                {
                    var one = Board.Child(go, field.Name);
                    // A GameObject[] field gets a one-element array holding a single inactive
                    // child named after the field.
                    one.SetActive(false);
                    field.SetValue(skin, new[] { one });
                }
            }
            return go;
        }

        // ------------------------------------------------------------------ Game scene

        public static void BuildGame()
        {
            var objects = new List<GameObject>();
            Inactive("Map", objects).AddComponent<Map>();
            Inactive("MapEvents", objects).AddComponent<MapEvents>();
            var gameGo = Inactive("Game", objects);
            var game = gameGo.AddComponent<global::Game>();
            game.CameraStartingPosition = Board.Child(gameGo, "CameraStart").transform;
            game.TextEffectPrefab = EngineLoop.CreatePrefab("TextEffect", typeof(TextMeshPro));
            // There are four player slots: three humans with ids 0 to 2 and a dungeon master in
            // slot 3.
            var list = new Player[4];
            game.Players = list;
            var players = Inactive("Players", objects);
            for (int i = 0; i < 3; i++)
            {
                // All three HumanPlayer components sit on the shared "Players" object, and each
                // gets its own auto-wired cursor child named "Cursor0" to "Cursor2".
                var human = players.AddComponent<HumanPlayer>();
                human.Id = (PlayerId)i;
                human.Cursor = AutoWire(Board.Child(players, "Cursor" + i).AddComponent<InGameCursor>());
                list[i] = human;
            }
            var dm = players.AddComponent<DungeonMaster>();
            dm.Id = PlayerId.ComputerDungeonMaster;
            list[3] = dm;

            Inactive("CharacterTurnSystem", objects).AddComponent<CharacterTurnSystem>();
            Inactive("InputActions", objects).AddComponent<InputActions>();
            AutoWire(Inactive("PlayerInput", objects).AddComponent<PlayerInput>());

            var ui = AutoWire(Inactive("UIGame", objects).AddComponent<UIGame>());
            // AutoWire has already made these children, so the components are added to them
            // afterwards and the monster-turn screen starts hidden.
            ui.UITurnMonsters.AddComponent<UIScreenFader>();
            ui.TopGradient.AddComponent<Image>();
            ui.BottomGradient.AddComponent<Image>();
            ui.UITurnMonsters.SetActive(false);
            var powers = AutoWire(Inactive("UIPowerManager", objects).AddComponent<UIPowerManager>());
            powers.Layout.gameObject.AddComponent<RectTransform>();
            // Eight inactive power cards are created under the layout. On each card, the hero,
            // equipment and rune faces each get an Image on their collision image.
            for (int i = 0; i < 8; i++)
            {
                var card = Support.CampWiring.Child(powers.Layout, "Card" + i);
                card.SetActive(false);
                var power = (UIPower)Support.CampWiring.Add(card, typeof(UIPower));
                foreach (var face in new[] { power.UIHeroCardRef, power.UIEquipmentCardRef, power.UIRuneCardRef })
                    face.CollisionImage.gameObject.AddComponent<Image>();
            }
            EndScreen(Inactive("VictoryDefeatScreen", objects));
            var voice = AutoWire(Inactive("WizardVoice", objects).AddComponent<WizardVoice>());
            voice.SourceRef = voice.gameObject.AddComponent<AudioSource>();
            var music = AutoWire(Inactive("AudioSoundtrack", objects).AddComponent<AudioSoundtrack>());
            music.MusicSource = music.gameObject.AddComponent<AudioSource>();
            // AudioClip.Create(name, 441 samples, 1 channel, 44100 Hz, no streaming) makes one
            // mono track 0.01 seconds long.
            music.Tracks = new[] { AudioClip.Create("dungeon", 441, 1, 44100, false) };
            AutoWire(Inactive("LootBag", objects).AddComponent<LootBag>());
            AutoWire(Inactive("MessageSystem", objects).AddComponent<MessageSystem>());
            var box = AutoWire(Inactive("UIGlobalMessageBox", objects).AddComponent<UIGlobalMessageBox>());
            box.RootScreen.AddComponent<UIScreenFader>();
            box.RootScreen.SetActive(false);
            var pouch = (Pouch)Support.CampWiring.Add(Inactive("Pouch", objects), typeof(Pouch));
            pouch.UIRoot.AddComponent<UIScreenFader>();
            // The pouch's secondary camera renders into a 256x256 texture with no depth buffer.
            pouch.SecondaryCam.targetTexture = new RenderTexture(256, 256, 0);
            // The treasure-card pickup screen: a faded root over three slots, each holding a treasure card.
            var loot = Inactive("UILootCardScreen", objects).AddComponent<UILootCardScreen>();
            loot.Root = Support.CampWiring.Child(loot.transform, "Root");
            loot.Root.AddComponent<UIScreenFader>();
            loot.Root.SetActive(false);
            loot.CardsRoot = Support.CampWiring.Child(loot.Root.transform, "Cards");
            for (int i = 0; i < 3; i++)
            {
                // Each "Card" object sits under a "Slot0" to "Slot2" child of "Cards", and its
                // treasure card refers to a UICard on the same object.
                var card = Support.CampWiring.Child(Support.CampWiring.Child(loot.CardsRoot.transform, "Slot" + i).transform, "Card");
                card.AddComponent<UITreasureCard>().UICardRef = Support.CampWiring.Add<UICard>(card);
            }
            // The tutorial's walkthrough: two hint bubbles (an arrow sprite and a localized text) and the big arrow.
            var tutorial = Inactive("TutorialManager", objects).AddComponent<TutorialManager>();
            // The two objective indicators are "Objective0" and "Objective1". Each holds an
            // "Arrow" sprite and a "Text" child with TextMeshPro and localized text.
            tutorial.ObjectiveIndicators = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                var indicator = Board.Child(tutorial.gameObject, "Objective" + i);
                Board.Child(indicator, "Arrow").AddComponent<SpriteRenderer>();
                var text = Board.Child(indicator, "Text");
                text.AddComponent<TextMeshPro>();
                text.AddComponent<Assets.SimpleLocalization.Scripts.LocalizeTextTMP>();
                tutorial.ObjectiveIndicators[i] = indicator.transform;
            }
            var icon = Board.Child(tutorial.gameObject, "IconIndicator");
            Board.Child(icon, "Arrow").AddComponent<SpriteRenderer>();
            tutorial.IconIndicator = icon.AddComponent<TransformFollower>();

            // The skull's own animation (Spine eyes) plays no part here; it is there for HeroTrappedInsideSkull.
            Inactive("SkullOfFate", objects).AddComponent<SkullOfFate>().enabled = false;

            // Screens the end screen closes if open; their own messages need their full prefabs, so they are set as the inspector would and not woken.
            var monsterScreen = Inactive("UIMonsterScreen", new List<GameObject>()).AddComponent<UIMonsterScreen>();
            monsterScreen.Root = Board.Child(monsterScreen.gameObject, "Root");
            monsterScreen.Root.SetActive(false);
            SingletonMonoBehaviour<UIMonsterScreen>.Instance = monsterScreen;
            var heroScreen = Inactive("UIHeroScreen", new List<GameObject>()).AddComponent<UIHeroScreen>();
            heroScreen.Root = Board.Child(heroScreen.gameObject, "Root");
            heroScreen.Root.SetActive(false);
            SingletonMonoBehaviour<UIHeroScreen>.Instance = heroScreen;
            var menu = Inactive("UIGlobalMenu", new List<GameObject>()).AddComponent<UIGlobalMenu>();
            menu.RootScreen = Board.Child(menu.gameObject, "RootScreen");
            menu.RootScreen.SetActive(false);
            SingletonMonoBehaviour<UIGlobalMenu>.Instance = menu;
            var options = Inactive("OptionsManager", new List<GameObject>()).AddComponent<OptionsManager>();
            var optionsRoot = Board.Child(options.gameObject, "Root");
            optionsRoot.SetActive(false);
            // OptionsManager's root is a private field, so it is reached by name through
            // reflection.
            typeof(OptionsManager).GetField("_root", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(options, optionsRoot);
            SingletonMonoBehaviour<OptionsManager>.Instance = options;

            foreach (var go in objects)
                go.SetActive(true);
        }

        /// <summary>The victory/defeat screen: roots, the star, and the pieces that slide in (three banners and the star; defeat: two banners and two pieces).</summary>
        private static void EndScreen(GameObject go)
        {
            // AutoWire runs first, so it creates Root_Victory, Root_Defeat and Star as children
            // before they are hidden and given a sprite.
            var screen = AutoWire(go.AddComponent<VictoryDefeatScreen>());
            screen.StarSettings = new VictoryDefeatScreen.StarAppearingSettings { StarCurve = new AnimationCurve() };
            screen.Root_Victory.gameObject.SetActive(false);
            screen.Root_Defeat.gameObject.SetActive(false);
            screen.Star.gameObject.AddComponent<SpriteRenderer>();
            // Victory and defeat each get four pieces.
            screen.VictoryObjectsInOrder = Pieces(screen.Root_Victory, 4);
            screen.DefeatObjectsInOrder = Pieces(screen.Root_Defeat, 4);
        }

        private static VictoryDefeatScreen.AppearingObject[] Pieces(Transform root, int count)
        {
            var pieces = new VictoryDefeatScreen.AppearingObject[count];
            for (int i = 0; i < count; i++)
            {
                var pivot = Board.Child(root.gameObject, "Pivot" + i);
                Board.Child(pivot, "Sprite").AddComponent<SpriteRenderer>();
                // The side is the piece index mod 4, so "Pivot0" to "Pivot3" take the enum's first
                // four values; for example, "Pivot2" gets (AppearFrom)2.
                pieces[i] = new VictoryDefeatScreen.AppearingObject { Pivot = pivot.transform, SideOfAppearence = (VictoryDefeatScreen.AppearFrom)(i % 4) };
            }
            return pieces;
        }

        // ------------------------------------------------------------------ helpers

        public static global::Game Game => global::Game.Instance;

        /// <summary>
        /// This is null when no Game instance exists; otherwise it is the state enum's name, such
        /// as "Playing".
        /// </summary>
        public static string GameState => Game == null ? null : Game.State.ToString();

        /// <summary>Fills a component's empty public references as a scene would: plain children for objects and engine components, blank clips and materials.</summary>
        public static T AutoWire<T>(T component) where T : Component
        {
            // Only public instance fields are examined.
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields declared in the assembly that holds MonoBehaviour are skipped, including
                // those inherited from Unity's base components.
                if (field.DeclaringType.Assembly == typeof(MonoBehaviour).Assembly)
                    continue;
                var value = field.GetValue(component);
                var type = field.FieldType;
                // Fields that already hold a value are kept. A destroyed Unity object compares
                // equal to null through Unity's == overload, so it is filled again.
                if (value != null && !(value is UnityEngine.Object o && o == null))
                    continue;
                // The branches run in order, so a Transform or AudioClip[] field is handled before
                // the generic array and Component branches can match it.
                if (type == typeof(GameObject))
                    field.SetValue(component, Board.Child(component.gameObject, field.Name));
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                    field.SetValue(component, Board.Child(component.gameObject, field.Name).transform);
                else if (type == typeof(AudioClip))
                    field.SetValue(component, AudioClip.Create(field.Name, 441, 1, 44100, false));
                else if (type == typeof(AudioClip[]))
                    field.SetValue(component, new[] { AudioClip.Create(field.Name, 441, 1, 44100, false) });
                else if (type == typeof(AnimationCurve))
                    field.SetValue(component, new AnimationCurve());
                else if (type == typeof(Material))
                    field.SetValue(component, new Material((Shader)null));
                else if (type.IsArray && type.GetElementType().IsSubclassOf(typeof(UnityEngine.Object)))
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly != typeof(global::Game).Assembly)
                {
                    var added = Board.Child(component.gameObject, field.Name).AddComponent(type);
                    if (added is Renderer renderer)
                        renderer.sharedMaterial = new Material((Shader)null);
                    field.SetValue(component, added);
                }
            }
            return component;
        }

        /// <summary>
        /// Inactive creates the object already inactive and records it in objects, so the caller
        /// can activate the whole batch after wiring.
        /// </summary>
        private static GameObject Inactive(string name, List<GameObject> objects)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            objects.Add(go);
            return go;
        }
    }
}
