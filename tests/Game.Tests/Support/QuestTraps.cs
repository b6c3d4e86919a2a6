// Trap and hazard prefabs the TRAPS helper's tests place in levels, as PrefabLibrary holds them: the map-object
// parts (MapObject, GlobalAssetId, MapPrefab), the trap's own component, its Damage/Healing and inspector values.
using UnityEngine;

namespace GameTests
{
    /// <summary>
    /// Builds the trap and hazard prefabs and queues them in QuestScene.ExtraPrefabs for the next
    /// board; it also registers the effect prefabs the traps play by name. Register first calls
    /// QuestObjects.Register, which empties the list and adds the door, lever and check prefabs,
    /// and then appends the traps, so the whole set must be registered before BuildBoard runs. Tile
    /// builds hidden black tiles of the Monsters team, Searchable builds static path blockers with
    /// one rotation, and Fixed gives a prefab a Body damage with equal minimum and maximum. Skull
    /// finishes the SkullOfFate instance that already exists when it is called.
    /// </summary>
    public static class QuestTraps
    {
        public static readonly AssetId SpearTrapId = new AssetId(900000000000000201);
        public static readonly AssetId FearTrapId = new AssetId(900000000000000202);
        public static readonly AssetId SanityTrapId = new AssetId(900000000000000203);
        public static readonly AssetId SkullFateTrapId = new AssetId(900000000000000204);
        public static readonly AssetId RemoteTriggerId = new AssetId(900000000000000205);
        public static readonly AssetId ArrowTrapId = new AssetId(900000000000000206);
        public static readonly AssetId SearchTileId = new AssetId(900000000000000207);
        public static readonly AssetId HugeAxeId = new AssetId(900000000000000208);
        public static readonly AssetId FlamethrowerId = new AssetId(900000000000000209);
        public static readonly AssetId FeastId = new AssetId(900000000000000210);
        public static readonly AssetId MirrorId = new AssetId(900000000000000211);
        public static readonly AssetId MirrorGrandId = new AssetId(900000000000000212);

        /// <summary>QuestObjects' prefabs plus the traps, for the next board; and the effects the traps play by name.</summary>
        public static void Register()
        {
            QuestObjects.Register();
            // Each of these five effects gets a "Sprite" child renderer and three frames that all
            // point to one sprite with a null texture and a 1x1 rectangle.
            foreach (var name in new[] { "Shake1", "FirewallBorn1", "FirewallBorn2", "FirewallLoop1", "FirewallLoop2" })
            {
                var fx = EngineLoop.CreatePrefab(name);
                var v = fx.AddComponent<VisualEffectClientObject>();
                v.SpriteRenderer = Board.Child(fx, "Sprite").AddComponent<SpriteRenderer>();
                var frame = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
                v.Sprites = new[] { frame, frame, frame };
                Resources.Register("Prefabs/Effects/" + name, fx);
            }
            var extra = QuestScene.ExtraPrefabs;
            // The damage argument decides whether a Damage is added. The spear trap gets a fixed
            // 3, while the fear, sanity and skull-fate tiles pass 0 and get no Damage at all.
            extra.Add(Tile<SpearTrap>("SpearTrap", SpearTrapId, 3));
            extra.Add(Tile<FearTrap>("FearTrap", FearTrapId, 0));
            extra.Add(Tile<SanityTrap>("SanityTrap", SanityTrapId, 0));
            extra.Add(Tile<SkullFateTrap>("SkullFateTrap", SkullFateTrapId, 0));
            extra.Add(RemoteTrigger());
            extra.Add(ArrowTrap());
            extra.Add(SearchTile());
            extra.Add(HugeAxe());
            extra.Add(Flamethrower());
            extra.Add(Feast());
            // The mirror is a plain Searchable with nothing added.
            extra.Add(Searchable<global::Mirror>("Mirror", MirrorId));
            extra.Add(MirrorGrand());
        }

        /// <summary>A hidden black tile of the Monsters team; damage > 0 gives it a Damage of that fixed amount.</summary>
        private static GameObject Tile<T>(string name, AssetId id, int damage) where T : BlackTile
        {
            var go = Board.MapPrefab(name, id, PrefabLibraryGroup.Traps);
            var graphics = Board.Child(go, "Graphics");
            // The "Graphics" child starts inactive and becomes the trap's GraphicsRoot.
            graphics.SetActive(false);
            if (damage > 0)
                Fixed(go, damage);
            var trap = go.AddComponent<T>();
            trap.Team = CreatureTeamId.Monsters;
            trap.GraphicsRoot = graphics;
            trap.RevealSFX = new AudioClip[0];
            // Only the spear trap gets a DamageSfx array.
            if (trap is SpearTrap spear)
                spear.DamageSfx = new AudioClip[0];
            return go;
        }

        private static GameObject RemoteTrigger()
        {
            var go = Board.MapPrefab("RemoteTrigger", RemoteTriggerId, PrefabLibraryGroup.Traps);
            // The remote trigger's one display property is TileLink0_Position.
            go.AddComponent<MapObjectProperties>().MyDisplayProperties = new[] { MapData.StoredPropertyId.TileLink0_Position };
            go.AddComponent<global::RemoteTrigger>();
            return go;
        }

        /// <summary>An arrow trap in a wall: 2 damage by a projectile.</summary>
        private static GameObject ArrowTrap()
        {
            var go = Board.MapPrefab("ArrowTrap", ArrowTrapId, PrefabLibraryGroup.Traps);
            Fixed(go, 2);
            var projectile = EngineLoop.CreatePrefab("Arrow");
            // The arrow trap deals a fixed 2 damage, and its projectile prefab is an "Arrow" with
            // Speed 60.
            projectile.AddComponent<Projectile>().Speed = 60f;
            go.AddComponent<TriggerArrowTrap>().ProjectilePrefab = projectile;
            return go;
        }

        /// <summary>The floor tile next to a searchable: heroes that step on it stop and search.</summary>
        private static GameObject SearchTile()
        {
            var go = Board.MapPrefab("SearchTile", SearchTileId, PrefabLibraryGroup.Triggers);
            var tile = go.AddComponent<global::SearchTile>();
            tile.Team = CreatureTeamId.Heroes;
            // The search tile belongs to the Heroes team and uses the InteruptMovement type.
            tile.Id = global::SearchTile.SearchTileType.InteruptMovement;
            return go;
        }

        /// <summary>A searchable that blocks its cell, with one rotation.</summary>
        private static GameObject Searchable<T>(string name, AssetId id) where T : global::Searchable
        {
            var go = Board.MapPrefab(name, id, PrefabLibraryGroup.Traps);
            // These blockers are Static, while QuestObjects' doors are Dynamic.
            go.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Static;
            var rotation = go.AddComponent<MapObjectRotation>();
            rotation.Rotations = new[] { new MapObjectRotation.RotationGroupData { Root = Board.Child(go, "Rotation0"), Size = new Vector2Int(1, 1) } };
            var searchable = go.AddComponent<T>();
            // Type.GetField(string) finds only a public field. When T has no public "Sfx" field,
            // the lookup returns null and the assignment is skipped.
            var sfx = typeof(T).GetField("Sfx");
            sfx?.SetValue(searchable, new AudioClip[0]);
            return go;
        }

        private static GameObject HugeAxe()
        {
            var go = Searchable<HugeAxeTrap>("HugeAxe", HugeAxeId);
            // The axe is built as a Searchable and then given a fixed 5 damage, one "Pivot" child
            // and the Heroes team as its target.
            Fixed(go, 5);
            var axe = go.GetComponent<HugeAxeTrap>();
            axe.AxePivots = new[] { Board.Child(go, "Pivot").transform };
            axe.TeamsToAttack = new[] { CreatureTeamId.Heroes };
            return go;
        }

        private static GameObject Flamethrower()
        {
            var go = Searchable<DragonFlamethrower>("DragonFlamethrower", FlamethrowerId);
            Fixed(go, 2);
            var dragon = go.GetComponent<DragonFlamethrower>();
            // The flamethrower deals a fixed 2 damage through one ParticleSystem on a "Flame"
            // child and attacks only Heroes.
            dragon.Flamethrowers = new[] { Board.Child(go, "Flame").AddComponent<ParticleSystem>() };
            dragon.TeamsToAttack = new[] { CreatureTeamId.Heroes };
            return go;
        }

        private static GameObject Feast()
        {
            var go = Searchable<global::Feast>("Feast", FeastId);
            var heal = go.AddComponent<Healing>();
            // Healing is fixed at 4. The "Food" child holds "Meat" and "Bread" children and is the
            // feast's only food graphic.
            heal.MinAmount = heal.MaxAmount = 4;
            var food = Board.Child(go, "Food");
            Board.Child(food, "Meat");
            Board.Child(food, "Bread");
            go.GetComponent<global::Feast>().FoodGraphics = new[] { food };
            return go;
        }

        private static GameObject MirrorGrand()
        {
            var go = Board.MapPrefab("MirrorGrand", MirrorGrandId, PrefabLibraryGroup.Traps);
            go.GetComponent<MapObject>().IsPathBlocker = PathBlockingType.Static;
            var rotation = go.AddComponent<MapObjectRotation>();
            // MirrorGrand has two 1x1 rotation groups, "Rotation0" and "Rotation1", where
            // Searchable gives only one.
            rotation.Rotations = new[]
            {
                new MapObjectRotation.RotationGroupData { Root = Board.Child(go, "Rotation0"), Size = new Vector2Int(1, 1) },
                new MapObjectRotation.RotationGroupData { Root = Board.Child(go, "Rotation1"), Size = new Vector2Int(1, 1) },
            };
            go.AddComponent<global::MirrorGrand>().Sfx = new AudioClip[0];
            return go;
        }

        private static void Fixed(GameObject go, int amount)
        {
            var damage = go.AddComponent<Damage>();
            // Equal minimum and maximum make the amount fixed; for example, Fixed(go, 2) gives
            // 2..2 Body damage.
            damage.MinAmount = damage.MaxAmount = amount;
            damage.Id = DamageId.Body;
        }

        /// <summary>The skull's scene values the quest scene leaves out: no portraits, its sounds, and its Spine animation.</summary>
        public static SkullOfFate Skull()
        {
            // This relies on SkullOfFate.Instance being set when Skull is called; if it is null,
            // the next line throws.
            var skull = SkullOfFate.Instance;
            var spine = Board.Child(skull.gameObject, "Spine");
            // The "Spine" child stays inactive while its skeleton and wrapper are added and
            // linked, and it is activated only after the "cast" animation name is set.
            spine.SetActive(false);
            var skeleton = spine.AddComponent<Spine.Unity.SkeletonAnimation>();
            skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            skull.SpineRef = spine.AddComponent<SpineAnimation>();
            skull.SpineRef.SpineRef = skeleton;
            skull.SpineRef.CastSpellAnimation = "cast";
            spine.SetActive(true);
            // The skull gets no hero portraits and empty sound arrays.
            skull.ImageLinks = new SkullOfFate.HeroImageData[0];
            skull.HeroTrapSfx = new AudioClip[0];
            skull.OpenSkullSfx = new AudioClip[0];
            return skull;
        }
    }
}
