// Shared creature builders (owned by the POWERS helper; others reuse them read-only).
// A hero or monster is built as the game's prefabs hold it: the CreatureTemplate (MapObject, Creature, Health,
// CreaturePresentation, CreatureAnimations, GridMovement, CreatureAI...) and a skin prefab nested under
// SkinVisualsRoot (GlobalAssetId, CreatureClothes, HeroAttributes, starting power prefabs). Creatures are spawned
// through the game's own MapArea.SpawnCreatureAt, inserted in the map and registered with the turn system.
// CombatWorld() is a minimal board with the singletons a fight touches; skip it when a fuller board exists.
using System;
using System.Collections.Generic;
using System.Reflection;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameTests
{
    /// <summary>
    /// CombatWorld sets the static fields here, along with the Map that Area and Spawn go through.
    /// Barbarian to MummyBasic pass Human or DM as the owner, and both are null until CombatWorld
    /// has run.
    /// </summary>
    public static class Creatures
    {
        /// <summary>
        /// The creature template that CombatWorld builds and hands to the library.
        /// </summary>
        public static GameObject Template;
        /// <summary>
        /// The default base given to every skin; Skin makes a new one when this is null.
        /// </summary>
        public static GameObject BasePrefab;
        /// <summary>
        /// One object that carries all four Player components.
        /// </summary>
        public static GameObject HumanPlayerObject;

        // ---------- the world ----------

        /// <summary>
        /// A floor of width x height tiles (from 0,0) on Map/MapArea, pathfinding, the turn system (state None),
        /// MapEvents, PrefabLibrary (CreatureTemplate, Overwhelm and SkipTurn cards), effects, audio, settings and a
        /// fresh profile; Game (Playing) with three HumanPlayers and the DungeonMaster as Players[3]. RNG seeded.
        /// </summary>
        public static void CombatWorld(int width = 8, int height = 6, int seed = 1)
        {
            // The generator is seeded before anything is built.
            RNG.Initialize(seed);
            var objects = new List<GameObject>();

            // Each Single object is created inactive and added to the list, and all of them wake
            // together in the loop after wiring.
            Single<GameSettings>("GameSettings", objects);
            var profile = Single<PlayerProfile>("PlayerProfile", objects);
            // A fresh profile is in place before the profile object is activated.
            profile.ActiveProfile = new PlayerProfile.ProfileData();
            Single<MapEvents>("MapEvents", objects);
            Single<CharacterTurnSystem>("CharacterTurnSystem", objects);
            Single<WorldCameraDirectionEffect>("WorldCameraDirectionEffect", objects);
            Single<MessageSystem>("MessageSystem", objects);

            var audio = Single<AudioManager>("AudioManager", objects);
            audio.OneOffSource = audio.gameObject.AddComponent<AudioSource>();
            Single<AudioFiles>("AudioFiles", objects);
            var voice = Single<WizardVoice>("WizardVoice", objects);
            voice.SourceRef = voice.gameObject.AddComponent<AudioSource>();

            RegisterEffects();
            // The effect pool is limited to two items.
            Single<VisualEffectsManagement>("VisualEffectsManagement", objects).MaxPoolItems = 2;

            var lib = Single<PrefabLibrary>("PrefabLibrary", objects);
            // The chained assignment makes the library's template and Template the same object.
            lib.CreatureTemplate = Template = CreatureTemplate();
            BasePrefab = MakeBasePrefab();
            // Power gives Overwhelm a Damage of 2, and Overwhelm needs a character on the target
            // cell.
            lib.OverwhelmPowerPrefab = Power<OverwhelmPower>("Overwhelm", CardGroupId.AttackCard, PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition, PowerCastingTypeId.CastOnGround, PowerCastingRequiredStateId.MustHaveCharacter);
            lib.SkipTurnPowerPrefab = Power<SkipTurnPower>("SkipTurn", CardGroupId.Unknown, PowerTargetAcquireId.None, PowerCastingTypeId.CastOnGround);
            // The extra-action power shares the skip-turn prefab.
            lib.ExtraActionPowerPrefab = lib.SkipTurnPowerPrefab;
            // Every list starts as an empty array rather than null; Skin later appends each skin
            // it makes to AllPrefabs.
            lib.Equipment = new GameObject[0]; lib.Potions = new GameObject[0]; lib.Artifacts = new GameObject[0];
            lib.Runes = new GameObject[0]; lib.TreasureCards = new GameObject[0]; lib.AllAvailablePlayerCharacters = new GameObject[0];
            lib.AllSummonCreatures = new GameObject[0]; lib.AllPrefabs = new GameObject[0];

            // Pathfinding: AstarPath with one grid graph over the board, the engine's blocker roots.
            var pf = Inactive("PathfindingEngine", objects);
            var astar = pf.AddComponent<AstarPath>();
            var graph = new GridGraph();
            // The graph is sized from Map.BoardSize, not from width and height, with one-unit
            // nodes. Centring it at half the board size places it over 0 to BoardSize on each
            // axis.
            graph.SetDimensions(Map.BoardSize.x, Map.BoardSize.y, 1f);
            graph.center = new Vector3(Map.BoardSize.x * 0.5f, Map.BoardSize.y * 0.5f, 0f);
            astar.data.graphs = new NavGraph[] { graph };
            var engine = pf.AddComponent<PathfindingEngine>();
            engine.AStarRef = astar;
            engine.BlockManagerRef = pf.AddComponent<BlockManager>();
            // Creatures.Child makes plain Transform children, with no RectTransform.
            engine.Obstacles = Child(pf, "Obstacles");
            engine.DynamicObstaclesRoot = Child(pf, "DynamicObstacles");

            // Map with one active floor of tiles.
            var mapGo = Inactive("Map", objects);
            mapGo.AddComponent<Map>();
            var area = new GameObject("Map Area 0");
            area.transform.SetParent(mapGo.transform);
            var mapArea = area.AddComponent<MapArea>();
            // Builds one MapObject and one Floor per cell: the default 8 by 6 gives 48 tiles,
            // Floor 0_0 to Floor 7_5, at grid positions (0,0) to (7,5). Only GridPosition is set;
            // the tile transforms stay at the area's origin.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var tile = new GameObject("Floor " + x + "_" + y);
                    tile.transform.SetParent(area.transform);
                    var mo = tile.AddComponent<MapObject>();
                    mo.Tags = new MapObjectTagId[0];
                    mo.GridPosition = new Vector2Int(x, y);
                    var floor = tile.AddComponent<Floor>();
                    floor.FloorMask_Center = Child(tile, "Mask");
                }
            }

            // Game and the players; Game's own Start/Update (level loading) are not run.
            var game = Inactive("Game", null).AddComponent<Game>();
            Game.Instance = game;
            game.State = Game.GameStateId.Playing;
            var players = new Player[4];
            HumanPlayerObject = Inactive("Players", objects);
            // Adds three HumanPlayer components to the one object, with ids 0, 1 and 2, all
            // disabled.
            for (int i = 0; i < 3; i++)
            {
                var human = HumanPlayerObject.AddComponent<HumanPlayer>();
                human.Id = (PlayerId)i;
                human.enabled = false;
                players[i] = human;
            }
            // The DungeonMaster is also disabled, sits on the same object, and goes last in
            // Players.
            var dm = HumanPlayerObject.AddComponent<DungeonMaster>();
            dm.Id = PlayerId.ComputerDungeonMaster;
            dm.enabled = false;
            players[3] = dm;
            game.Players = players;
            // Human is player 0. Barbarian, Dwarf and Wizard spawn under Human, and the two
            // monster helpers spawn under DM.
            Human = players[0];
            DM = dm;

            // Singletons read on the way whose own messages need a full scene: set as the inspector would, not woken.
            var boot = Inactive("GameBoot", null).AddComponent<D_I_V_I_N_E.GameBoot>();
            // Like Game, these objects are never activated, so their Instance is assigned
            // directly.
            SingletonMonoBehaviour<D_I_V_I_N_E.GameBoot>.Instance = boot;
            SingletonMonoBehaviour<SkullOfFate>.Instance = Inactive("SkullOfFate", null).AddComponent<SkullOfFate>();
            // The monster-turn banner of the game UI; UIGame's own Start (card layout, pulsing) is not run.
            var ui = Inactive("UIGame", objects).AddComponent<UIGame>();
            ui.enabled = false;
            // The banner starts hidden, and its fader gets 0.1-second fades with both scales at 1.
            ui.UITurnMonsters = Child(ui.gameObject, "UITurnMonsters");
            ui.UITurnMonsters.SetActive(false);
            var fader = ui.UITurnMonsters.AddComponent<UIScreenFader>();
            fader.FadeInLength = fader.FadeOutLength = fader.BackgroundImageAlphaLength = 0.1f;
            fader.FadeInFromScale = fader.FadeOutToScale = 1f;
            ui.TopGradient = Child(ui.gameObject, "TopGradient");
            ui.TopGradient.AddComponent<UnityEngine.UI.Image>();
            ui.BottomGradient = Child(ui.gameObject, "BottomGradient");
            ui.BottomGradient.AddComponent<UnityEngine.UI.Image>();

            // The card manager and the player input stay inactive and are reached only through
            // their Instance, which is set by hand.
            var cards = Inactive("UIPowerManager", null).AddComponent<UIPowerManager>();
            cards.Layout = Child(cards.gameObject, "Layout").transform;
            SingletonMonoBehaviour<UIPowerManager>.Instance = cards;
            var input = Inactive("PlayerInput", null).AddComponent<PlayerInput>();
            // Each of the three material fields gets its own new material on the Spine/Skeleton
            // shader.
            input.SlightlyFadedCharacterSpineMat = new Material(Shader.Find("Spine/Skeleton"));
            input.FullFadedCharacterSpineMat = new Material(Shader.Find("Spine/Skeleton"));
            input.GhostCharacterSpineMat = new Material(Shader.Find("Spine/Skeleton"));
            SingletonMonoBehaviour<PlayerInput>.Instance = input;
            // The text effect prefab gets a world-space TextMeshPro.
            var text = EngineLoop.CreatePrefab("TextEffect");
            text.AddComponent<TextMeshPro>();
            game.TextEffectPrefab = text;

            // Activation comes only after all wiring, so every component wakes with its references
            // in place.
            foreach (var go in objects)
            {
                go.SetActive(true);
            }
            // This is set after activation, so the settings object has already run its enable-time
            // code.
            GameSettings.Instance.Options.Gameplay.CameraAutoFocus = ToggleOption.Off;

            // The tiles are built first, one frame runs, and only then is pathfinding switched on
            // for the area.
            mapArea.Build();
            EngineLoop.Frame();
            mapArea.ActivatePathfinding();
        }

        /// <summary>
        /// Area reads Map.Instance on every access, so it follows whichever Map is current.
        /// </summary>
        public static MapArea Area => Map.Instance.MapAreaRef;
        public static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;
        /// <summary>
        /// Set by CombatWorld; null until it runs.
        /// </summary>
        public static DungeonMaster DM;
        public static Player Human;

        // ---------- prefabs ----------

        /// <summary>PrefabLibrary.CreatureTemplate as the prefab holds it.</summary>
        public static GameObject CreatureTemplate()
        {
            // Everything drawn in sort order sits under SortedRoot: the base, the skin root, the
            // health bar, the damage and heal reports, and the turn-order indicator. The attack
            // and jump animations target SortedRoot itself.
            var t = EngineLoop.CreatePrefab("CreatureTemplate");
            var mo = t.AddComponent<MapObject>();
            mo.Tags = new MapObjectTagId[0];
            // The template is a dynamic path blocker.
            mo.IsPathBlocker = PathBlockingType.Dynamic;
            var sorted = Child(t, "SortedRoot");
            var health = t.AddComponent<Health>();
            var creature = t.AddComponent<Creature>();
            creature.HealthRef = health;
            var pres = t.AddComponent<CreaturePresentation>();
            pres.CreatureRef = creature;
            pres.SortedRoot = sorted;
            pres.GroundHighlight = Child(t, "GroundHighlight");
            // Builds three highlight borders, Border1 to Border3, each a sprite with a Square
            // sprite child.
            for (int size = 1; size <= 3; size++)
            {
                var border = Child(pres.GroundHighlight, "Border" + size);
                border.AddComponent<SpriteRenderer>();
                Child(border, "Square").AddComponent<SpriteRenderer>();
            }
            pres.Base = Child(sorted, "Base");
            pres.SkinVisualsRoot = Child(sorted, "SkinVisualsRoot");
            pres.HealthBarRoot = Child(sorted, "HealthBarRoot");
            var bars = Child(pres.HealthBarRoot, "Bars");
            // The bars carry a SortingGroup, but it is disabled.
            bars.AddComponent<SortingGroup>().enabled = false;
            pres.RedHealth = Child(bars, "RedHealth");
            pres.GreenHealth = Child(bars, "GreenHealth");
            pres.HealthText = Child(pres.HealthBarRoot, "HealthText");
            pres.HealthText.AddComponent<TextMeshPro>();
            pres.ArmorRoot = Child(pres.HealthBarRoot, "ArmorRoot");
            pres.MagicArmorRoot = Child(pres.HealthBarRoot, "MagicArmorRoot");
            // The damage and heal reports share one layout, which Report builds.
            pres.DamageReportRoot = Report(sorted, "DamageReportRoot");
            pres.HealReportRoot = Report(sorted, "HealReportRoot");
            pres.TurnOrderIndicatorRef = Child(sorted, "TurnOrderIndicator");
            Child(pres.TurnOrderIndicatorRef, "Number").AddComponent<TextMeshPro>();
            pres.HealthEffect_ReductionCurve = new AnimationCurve();
            var anims = t.AddComponent<CreatureAnimations>();
            anims.CreatureRef = creature;
            // Every animation length on this template is a hundredth or a tenth of a second.
            anims.ErrorShakeTimeLength = 0.1f;
            anims.AttackTimeLength = 0.05f;
            anims.AttackRetractTimeLength = 0.05f;
            anims.AttackDistanceRatio = 0.5f;
            anims.AttackTransformTarget = sorted.transform;
            anims.JumbUpTimeLength = 0.05f;
            anims.JumbDownTimeLength = 0.05f;
            anims.JumbTransformTarget = sorted.transform;
            anims.SpawnFallBaseTimeLength = 0.05f;
            anims.SpawnFallBaseTransformTarget = pres.Base.transform;
            anims.SpawnFallSkinTimeLength = 0.05f;
            anims.SpawnFallSkinTransformTarget = pres.SkinVisualsRoot.transform;
            anims.HitPushbackTimeLength = 0.05f;
            anims.HitRetractTimeLength = 0.05f;
            anims.HitPushbackDistanceRatio = 0.2f;
            anims.DespawnSkinTimeLength = 0.05f;
            anims.DespawnSkinTransformTarget = pres.SkinVisualsRoot.transform;
            var moAnims = t.AddComponent<MapObjectAnimations>();
            moAnims.SpawnFallSkinTimeLength = 0.05f;
            moAnims.SpawnFallSkinTransformTarget = pres.SkinVisualsRoot.transform;
            moAnims.MoveUpFade_TimeLength = 0.05f;
            moAnims.MoveUpFade_TransformTarget = pres.SkinVisualsRoot.transform;
            var move = t.AddComponent<GridMovement>();
            move.MovementAnimationLength = 0.02f;
            move.DelayBetweenGridMoves = 0.01f;
            t.AddComponent<GlowColorManager>();
            // The AI data is added before the AI that points at it.
            var aiData = t.AddComponent<CreatureAIData>();
            var ai = t.AddComponent<CreatureAI>();
            ai.CreatureRef = creature;
            ai.AIDataRef = aiData;
            // The collider sits on a child named Collider, not on the root.
            Child(t, "Collider").AddComponent<BoxCollider>();
            return t;
        }

        /// <summary>A skin prefab (the character prefab of the game's lists) with its stats and starting powers.</summary>
        public static GameObject Skin(string name, AssetId id, CreatureTeamId team, int health, params GameObject[] startingPowers)
        {
            // Sets both minimum and maximum health to health, and sets the category to Heroic for
            // the Heroes team and Minion for any other team. For example,
            // MonsterSkin("SkeletonChicken", id) gives a Minion with 3 health.
            var s = EngineLoop.CreatePrefab(name);
            s.AddComponent<GlobalAssetId>().Id = id;
            var clothes = s.AddComponent<CreatureClothes>();
            clothes.StartingTeam = team;
            clothes.MinStartingHealth = health;
            clothes.MaxStartingHealth = health;
            clothes.DefaultBase = BasePrefab != null ? BasePrefab : MakeBasePrefab();   // Unity null: a prefab of an earlier test is destroyed by EngineLoop.Reset
            clothes.CustomOverheadIconsPosition = Child(s, "OverheadIcons");
            clothes.StartingPowers = startingPowers;
            clothes.HeroCards = new GameObject[0];
            clothes.GlowSprites = new SpriteRenderer[0];
            clothes.DrawSprites = new SpriteRenderer[0];
            clothes.GlowEffects = new GameObject[0];
            clothes.Category = team == CreatureTeamId.Heroes ? CreatureCategoryId.Heroic : CreatureCategoryId.Minion;
            clothes.DefaultName = name;
            s.AddComponent<HeroAttributes>();
            s.AddComponent<MapObjectProperties>();
            s.AddComponent<VictoryObjective>();
            var spine = Child(s, "Spine");
            var skeleton = spine.AddComponent<Spine.Unity.SkeletonAnimation>();
            clothes.SpineAnimationRef = spine.AddComponent<SpineAnimation>();
            clothes.SpineAnimationRef.SpineRef = skeleton;
            // When there is no library yet, the skin is returned without being listed.
            var lib = PrefabLibrary.Instance;
            if (lib != null)
            {
                // Copies the current list (an empty one when it is null) and appends the skin, so
                // a library holding 2 prefabs ends up with 3.
                var all = new List<GameObject>(lib.AllPrefabs ?? new GameObject[0]) { s };
                lib.AllPrefabs = all.ToArray();
            }
            return s;
        }

        /// <summary>A power prefab: the power component with its targeting data, plus Damage for weapon kinds.</summary>
        public static GameObject Power<T>(string name, CardGroupId group, PowerTargetAcquireId acquire, PowerCastingTypeId cast, params PowerCastingRequiredStateId[] states) where T : BasePower
        {
            return Power(typeof(T), name, group, acquire, cast, states);
        }

        public static GameObject Power(Type type, string name, CardGroupId group, PowerTargetAcquireId acquire, PowerCastingTypeId cast, params PowerCastingRequiredStateId[] states)
        {
            // The asset id is the absolute value of the name's hash plus 1000. The hash is widened
            // to long first, so Math.Abs can't overflow on int.MinValue. Equal names give equal
            // ids, so every Sword prefab shares one.
            var p = EngineLoop.CreatePrefab(name);
            p.AddComponent<GlobalAssetId>().Id = new AssetId(Math.Abs((long)name.GetHashCode()) + 1000);
            // For weapon powers and for Overwhelm only, a Damage of 2 is added before the power
            // component.
            if (typeof(BaseWeaponPower).IsAssignableFrom(type) || type == typeof(OverwhelmPower))
            {
                var dmg = p.AddComponent<Damage>();
                dmg.MinAmount = 2;
                dmg.MaxAmount = 2;
            }
            var power = (BasePower)p.AddComponent(type);
            if (typeof(BaseWeaponPower).IsAssignableFrom(type))
            {
                // A power counts as ranged when it is a WeaponRangedPower subtype or exactly
                // ExplosiveRangedPower. Ranged weapons get EnemyRanged AI usage, other weapons get
                // EnemyMelee, and non-weapon powers keep their default.
                bool ranged = typeof(WeaponRangedPower).IsAssignableFrom(type) || type == typeof(ExplosiveRangedPower);
                power.AIHowToUse = ranged ? AIUsagePowerId.EnemyRanged : AIUsagePowerId.EnemyMelee;
            }
            power.Group = group;
            power.Title = name;
            // The target data holds the given cast type, acquisition and required states; the
            // states may be an empty array.
            power.HowToTarget = new BasePower.UsePowerTargetData
            {
                CastType = cast,
                TargetAcquire = acquire,
                RequiredStates = states,
            };
            return p;
        }

        /// <summary>The default melee weapon card: 2 body damage to an adjacent creature.</summary>
        public static GameObject Sword(int min = 2, int max = 2, DamageId id = DamageId.Body)
        {
            // The sword also forbids targeting self. The Damage that Power added is then
            // overwritten with the given range and damage type.
            var p = Power<WeaponPower>("Sword", CardGroupId.AttackCard, PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition, PowerCastingTypeId.CastOnGround, PowerCastingRequiredStateId.MustHaveCharacter, PowerCastingRequiredStateId.CannotTargetSelf);
            var d = p.GetComponent<Damage>();
            d.MinAmount = min; d.MaxAmount = max; d.Id = id;
            return p;
        }

        /// <summary>
        /// Each call makes a new sword and a new skin: heroes have 10 health and a 2-damage sword,
        /// monsters 3 health and a 1-damage sword.
        /// </summary>
        public static GameObject HeroSkin(string name, AssetId id, int health = 10) => Skin(name, id, CreatureTeamId.Heroes, health, Sword());
        public static GameObject MonsterSkin(string name, AssetId id, int health = 3) => Skin(name, id, CreatureTeamId.Monsters, health, Sword(1, 1));

        // ---------- creatures on the board ----------

        /// <summary>Spawns a skin prefab as the game does (SpawnCreatureAt → Setup), inserts it on the map and registers it.</summary>
        public static Creature Spawn(GameObject skin, int x, int y, Player owner = null)
        {
            // The steps run in this order: spawn, insert on the map, register for turns, then hand
            // the creature to its owner when one is given.
            var go = Area.SpawnCreatureAt(skin, x, y);
            Area.InsertMapObject(go.GetComponent<MapObject>());
            var c = go.GetComponent<Creature>();
            c.RegisterWithTurnSystem();
            if (owner != null)
            {
                owner.AddCreatureToMyCommand(c);
            }
            return c;
        }

        /// <summary>
        /// Each call builds a fresh skin prefab, and Skin also appends it to the library's
        /// AllPrefabs.
        /// </summary>
        public static Creature Barbarian(int x, int y) => Spawn(HeroSkin("Barbarian", PrefabLibrary.BarbarianId), x, y, Human);
        public static Creature Dwarf(int x, int y) => Spawn(HeroSkin("Dwarf", PrefabLibrary.DwarfId), x, y, Human);
        public static Creature Wizard(int x, int y) => Spawn(HeroSkin("Wizard", PrefabLibrary.WizardId), x, y, Human);
        public static Creature SkeletonChicken(int x, int y) => Spawn(MonsterSkin("SkeletonChicken", PrefabLibrary.SkeletonChickenId), x, y, DM);
        public static Creature MummyBasic(int x, int y) => Spawn(MonsterSkin("MummyBasic", PrefabLibrary.MummyBasicId, 5), x, y, DM);

        /// <summary>Gives a spawned creature one more card (Creature.AddNewPower) and returns the power instance.</summary>
        public static T Give<T>(Creature c, GameObject powerPrefab) where T : BasePower
        {
            // After AddNewPower, the first slot whose original prefab is this one is returned,
            // cast to T. If the creature already held this prefab, that earlier slot is the one
            // returned. A wrong T throws InvalidCastException, and no match returns null.
            c.AddNewPower(powerPrefab);
            foreach (var slot in c.Powers)
            {
                if (slot.OriginalPrefabRef == powerPrefab)
                {
                    return (T)slot.PowerPrefabInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// The search covers children, because HeroAttributes sits on the skin nested under the
        /// creature, not on its root.
        /// </summary>
        public static HeroAttributes Attributes(Creature c) => c.GetComponentInChildren<HeroAttributes>();

        /// <summary>Sets every d10 skill of a creature (0 always fails, 10 always passes).</summary>
        public static void SetSkills(Creature c, int value)
        {
            var a = Attributes(c);
            // Defence, magic resistance, both saves, courage and sanity all get the same value.
            a.BaseDefence = a.BaseMagicResistance = a.SaveVsDeath = a.SaveVsTraps = a.Courage = a.Sanity = value;
        }

        /// <summary>Runs frames until the turn system has entered combat on its own (monsters and heroes registered),
        /// rolled the turn order and handed the turn to its first creature.</summary>
        public static bool StartCombat(int maxFrames = 3000)
        {
            return EngineLoop.RunUntil(() => Turns.State == CharacterTurnSystem.TurnBasedStateId.Combat && !Turns.IsAnimatingTurnOrder
                && Turns.ActiveTurnCharacter != null && Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, maxFrames);
        }

        /// <summary>Runs frames until no active or waiting events remain (or max frames).</summary>
        public static bool Settle(int maxFrames = 600)
        {
            // One frame always runs before the condition is checked, even when both queues start
            // empty.
            EngineLoop.Frame();
            return EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, maxFrames);
        }

        public static UsePowerArgs Args(Creature caster, Vector2Int target, bool isPlayerAction = true)
        {
            // The caster is passed as its map object, and the call counts as a player action
            // unless stated otherwise.
            return new UsePowerArgs { Caster = caster.AsMapObject, TargetPosition = target, IsPlayerAction = isPlayerAction };
        }

        /// <summary>Asserts that no game message threw, showing the first exception otherwise.</summary>
        public static void NoErrors()
        {
            Xunit.Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        // ---------- helpers ----------

        private static readonly string[] EffectNames =
        {
            "CardTriggerEffect", "AleEffect", "BarrelExplosion", "Bless", "BurningHands", "DefaultShakeEffect", "DivineShield",
            "DrinkPotionGeneric", "Healing", "ShieldBlockEffect", "SpearBlockEffect", "SpellBlockEffect", "Shake1", "Lightning", "Tornado", "FirewallBorn1", "FirewallBorn2", "FirewallLoop1", "FirewallLoop2",
        };
        /// <summary>
        /// The roll effects get a RollAttributeEffect with an animated icon instead of sprite
        /// frames, and they are not added to Effects.
        /// </summary>
        private static readonly string[] RollEffectNames = { "CheatDeathTest", "FearAttributeTest", "SanityAttributeTest", "SpearTrapTest" };

        /// <summary>The effect prefabs under Resources "Prefabs/Effects/", by name (for inspector fields such as EffectPrefab).</summary>
        public static readonly Dictionary<string, GameObject> Effects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Registers both effect lists under "Prefabs/Effects/" plus the name. Visual effects play
        /// manually, hold three frames of the same 1-by-1 sprite with the impact on frame 1, and
        /// are also stored in Effects by name. Entries are written by key, so a second CombatWorld
        /// replaces them instead of adding duplicates.
        /// </summary>
        private static void RegisterEffects()
        {
            foreach (var name in EffectNames)
            {
                var fx = EngineLoop.CreatePrefab(name);
                var v = fx.AddComponent<VisualEffectClientObject>();
                v.ManualPlay = true;
                v.SpriteRenderer = Child(fx, "Sprite").AddComponent<SpriteRenderer>();
                var frame = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
                v.Sprites = new[] { frame, frame, frame };
                v.ImpactFrame = 1;
                Effects[name] = fx;
                Resources.Register("Prefabs/Effects/" + name, fx);
            }
            foreach (var name in RollEffectNames)
            {
                var fx = EngineLoop.CreatePrefab(name);
                var r = fx.AddComponent<RollAttributeEffect>();
                r.AttributeIcon = Child(fx, "Icon");
                r.AttributeIcon.AddComponent<Animator>();
                Resources.Register("Prefabs/Effects/" + name, fx);
            }
        }

        /// <summary>
        /// The default base has only two children, Top and HealthBarPosition.
        /// </summary>
        private static GameObject MakeBasePrefab()
        {
            var b = EngineLoop.CreatePrefab("DefaultBase");
            Child(b, "Top");
            Child(b, "HealthBarPosition");
            return b;
        }

        /// <summary>
        /// The report animates its own root for 0.05 seconds; its Effect child, which holds the
        /// animator and the damage text, starts inactive.
        /// </summary>
        private static GameObject Report(GameObject parent, string name)
        {
            var root = Child(parent, name);
            var anim = root.AddComponent<DamageEffectAnimation>();
            anim.AnimationTarget = root.transform;
            anim.AnimationLength = 0.05f;
            var fx = Child(root, "Effect");
            anim.EffectAnimator = fx.AddComponent<Animator>();
            anim.DamageText = Child(fx, "Text").AddComponent<TextMeshPro>();
            fx.SetActive(false);
            return root;
        }

        /// <summary>
        /// Creates a plain child that keeps its local coordinates; unlike CampWiring.Child, it adds
        /// no RectTransform.
        /// </summary>
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Adds the component to a new inactive object that is recorded in the list.
        /// </summary>
        private static T Single<T>(string name, List<GameObject> objects) where T : Component
        {
            return Inactive(name, objects).AddComponent<T>();
        }

        private static GameObject Inactive(string name, List<GameObject> objects)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            // A null list is allowed: the object is then left out of every activation loop and
            // stays inactive.
            objects?.Add(go);
            return go;
        }
    }
}
