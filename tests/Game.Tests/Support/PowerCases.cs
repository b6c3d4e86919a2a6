// One case per power class (POWERS helper): the power prefab as the inspector holds it, who owns it, what the test
// does with it and what must have changed. Fight is the standard board: hero H (2,2), ally A (2,3), monster M (3,2),
// far monster F (6,4); every d10 skill 0 so no roll blocks; the power is given to its owner, then combat starts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameTests.Creatures;

namespace GameTests
{
    /// <summary>
    /// Picks which creature of the Fight gets the power under test. The Fight constructor maps Hero
    /// and Ally to those creatures and any other value to Monster, so the far monster never owns
    /// the power.
    /// </summary>
    public enum PowerOwner { Hero, Ally, Monster }

    /// <summary>
    /// The board for one case. The constructor builds the four creatures, runs the case's Arrange,
    /// gives the power to its owner and starts combat. Run and Check then act through Use, Hit and
    /// EndCombat and read Hp. A new Fight is built for each case, so no state carries from one case
    /// to the next.
    /// </summary>
    public class Fight
    {
        /// <summary>
        /// Grid cells the constructor places the creatures on. Cases also use them as targets and
        /// in position checks: EvasionPower and TeleportOnHitPower expect the hero to have left H,
        /// and Rune_RebirthPower expects the reborn hero back on H.
        /// </summary>
        public static readonly Vector2Int H = new Vector2Int(2, 2), A = new Vector2Int(2, 3), M = new Vector2Int(3, 2), F = new Vector2Int(6, 4);
        /// <summary>
        /// Set once in the constructor. NewCreature compares against all four to find creatures
        /// that appeared later.
        /// </summary>
        public readonly Creature Hero, Ally, Monster, Far;
        /// <summary>
        /// The live power on its owner, read from the owner's power slots after AddNewPower, not
        /// the prefab the case built. Use always casts this one.
        /// </summary>
        public readonly BasePower Power;
        /// <summary>
        /// The size of Turns.Creatures taken after Arrange but before the power is added and combat
        /// starts. Creatures that adding the power or starting combat bring in are therefore not
        /// counted.
        /// </summary>
        public readonly int CreaturesAtStart;

        /// <summary>
        /// The order matters: Arrange runs while Power is still null, so an Arrange delegate can
        /// move creatures, change health or add other powers, but cannot touch f.Power. Those
        /// changes are in place before the power is added and before combat begins.
        /// </summary>
        public Fight(PowerCase c)
        {
            // Creature builders from the statically imported Creatures class. Each is placed at
            // the x and y of its static position.
            Hero = Barbarian(H.x, H.y);
            Ally = Dwarf(A.x, A.y);
            Monster = MummyBasic(M.x, M.y);
            Far = SkeletonChicken(F.x, F.y);
            // The loop covers all four creatures, including the far monster, so targets and
            // attackers alike have skill 0.
            foreach (var x in new[] { Hero, Ally, Monster, Far })
            {
                SetSkills(x, 0);
            }
            // Arrange is optional; a null delegate is skipped.
            c.Arrange?.Invoke(this);
            // Nested conditional: Hero, then Ally, else Monster.
            var owner = c.Owner == PowerOwner.Hero ? Hero : c.Owner == PowerOwner.Ally ? Ally : Monster;
            // Counted before the power exists. Spawns caused by adding the power or by StartCombat
            // therefore show up as extra creatures beyond this count.
            CreaturesAtStart = Turns.Creatures.Count;
            // MakePrefab builds a fresh prefab from the case's fields each time, so one case's
            // Setup changes never leak into another.
            owner.AddNewPower(c.MakePrefab());
            // The match is on the exact runtime type, so a subclass of c.Type is not picked. An
            // earlier slot of another type is also skipped; for example, the FireballPower that
            // Potion_SpellPowerPower's Arrange adds first. If no slot matches, LINQ's Last throws
            // InvalidOperationException and the case fails before combat starts.
            Power = owner.Powers.Last(s => s.PowerPrefabInstance.GetType() == c.Type).PowerPrefabInstance;
            // The power is already on its owner here, so passives see the start of combat.
            // ChargePower and SurpriseAttackPower have no Run and check health right after this
            // step.
            Assert.True(StartCombat());
        }

        /// <summary>
        /// Every Use and Hit ends here, so the next step or check runs against the board as it
        /// stands after Creatures.Settle with a limit of 1200.
        /// </summary>
        public void Settle() => Creatures.Settle(1200);

        /// <summary>
        /// The current health amount. Checks compare absolute values: for example, the weapon cases
        /// fix damage at 2 and expect the monster at 3.
        /// </summary>
        public int Hp(Creature c) => c.HealthRef.Amount;

        /// <summary>
        /// Casts the case's own power. The caster is the power's owner, taken from OwnerRef rather
        /// than from the case's Owner field. target goes into Args. direction is given only by
        /// FirewallPower (Vector2Int.right). nTargets are appended to NTargets: SplitShotPower
        /// passes M and F, and MarchPower passes the ally and its destination (1,5).
        /// </summary>
        public void Use(Vector2Int target, Vector2Int? direction = null, bool playerAction = false, params Vector2Int[] nTargets)
        {
            // playerAction is forwarded to Args. Only the SkipTurnPower case passes true here.
            var args = Args(Power.OwnerRef.GetComponent<Creature>(), target, playerAction);
            args.Direction = direction;
            // The damage team is the owner's team at the moment of use. The monster-owned Sanity
            // ranged case therefore fires as the Monsters team.
            args.TeamDuringDamageEvent = Power.OwnerRef.GetComponent<Creature>().Team;
            // With no nTargets the list gets nothing added, and only the single target travels in
            // Args.
            args.NTargets.AddRange(nTargets);
            Power.Use(args);
            Settle();
        }

        /// <summary>
        /// Makes attacker swing its default weapon at defender's cell instead of casting the case
        /// power. This is how the passive cases fire their attack and hit reactions, with either
        /// side as attacker. Like Use, it settles afterward.
        /// </summary>
        public void Hit(Creature attacker, Creature defender, bool playerAction = false)
        {
            // The target is the defender's current grid position, read at call time. A creature
            // moved by Arrange or by an earlier Hit is aimed at where it now stands.
            var args = Args(attacker, defender.AsMapObject.GridPosition, playerAction);
            args.TeamDuringDamageEvent = attacker.Team;
            // This uses the weapon's live power instance on the attacker, so damage changed
            // through SetWeaponDamage or a rune applies.
            attacker.GetDefaultWeapon().PowerPrefabInstance.Use(args);
            Settle();
        }

        /// <summary>Removes every monster; the turn system then leaves combat and raises ExitCombat.</summary>
        public void EndCombat()
        {
            // Only creatures on the Monsters team are removed. That includes Far and any spawned
            // or cloned monsters, while hero-team summons stay. ToList takes a snapshot first, so
            // creatures leaving Turns.Creatures during the loop do not disturb the enumeration.
            foreach (var c in Turns.Creatures.Where(c => c.Team == CreatureTeamId.Monsters).ToList())
            {
                c.DieManually(false, false);
            }
            // Waits until the turn state is None, with 600 as the limit, and fails the case if
            // that is not reached. Checks after EndCombat then test end-of-combat cleanup, such as
            // restored defence, movement or size, removed curses and dead summons.
            Assert.True(EngineLoop.RunUntil(() => Turns.State == CharacterTurnSystem.TurnBasedStateId.None, 600));
            Settle();
        }

        /// <summary>
        /// The first creature in Turns.Creatures that is none of the four, or null if there is
        /// none. When several appear, the list's order decides which is returned. Cases use it for
        /// summons, clones, spawns and the reborn hero.
        /// </summary>
        public Creature NewCreature() => Turns.Creatures.FirstOrDefault(c => c != Hero && c != Ally && c != Monster && c != Far);
    }

    /// <summary>
    /// One case's data. Fight reads Type, Owner, Arrange and MakePrefab, while Run and Check are
    /// handed a Fight. Setup and Arrange default to null; Run and Check default to doing nothing.
    /// </summary>
    public class PowerCase
    {
        /// <summary>
        /// Must be a BasePower type. It names the prefab and is what Fight matches against the
        /// owner's power slots.
        /// </summary>
        public Type Type;
        /// <summary>
        /// Defaults for an active card aimed at targets on the ground. Passive and Weapon override
        /// some of them, and initializers can override any.
        /// </summary>
        public CardGroupId Group = CardGroupId.HeroCard;
        public PowerTargetAcquireId Acquire = PowerTargetAcquireId.NTargets;
        public PowerCastingTypeId Cast = PowerCastingTypeId.CastOnGround;
        /// <summary>
        /// Defaults to the hero. Passive takes an owner argument, and initializers set Monster or
        /// Ally directly.
        /// </summary>
        public PowerOwner Owner = PowerOwner.Hero;
        /// <summary>
        /// Runs on the prefab right after it is built and before it is given to the owner, so it
        /// shapes what the owner's instance starts with.
        /// </summary>
        public Action<GameObject> Setup;
        /// <summary>
        /// Runs on the Fight before the power is added and before combat; see the constructor for
        /// what is and is not available then.
        /// </summary>
        public Action<Fight> Arrange;
        /// <summary>
        /// Both default to no-ops. A case that sets only Check tests what adding the power and
        /// starting combat already did, as SpawnEnemiesPower does.
        /// </summary>
        public Action<Fight> Run = f => { };
        public Action<Fight> Check = f => { };

        /// <summary>
        /// Passes Cast as a PowerCastingTypeId. That binds to the overload that takes a cast type,
        /// with no required states.
        /// </summary>
        public GameObject MakePrefab() => Prefab(Type, Group, Acquire, Setup, Cast);

        /// <summary>
        /// The overload for calls without a cast type; it uses CastOnGround. A four-argument call
        /// binds here, since the other overload requires the cast parameter. Required states are
        /// forwarded unchanged and may be empty.
        /// </summary>
        public static GameObject Prefab(Type type, CardGroupId group, PowerTargetAcquireId acquire, Action<GameObject> setup, params PowerCastingRequiredStateId[] states)
        {
            return Prefab(type, group, acquire, setup, PowerCastingTypeId.CastOnGround, states);
        }

        /// <summary>
        /// Builds the power prefab through Creatures.Power with the type's name as its name, then
        /// applies setup if one is given. A null setup leaves the prefab as built.
        /// </summary>
        public static GameObject Prefab(Type type, CardGroupId group, PowerTargetAcquireId acquire, Action<GameObject> setup, PowerCastingTypeId cast, params PowerCastingRequiredStateId[] states)
        {
            var p = Power(type, type.Name, group, acquire, cast, states);
            setup?.Invoke(p);
            return p;
        }

        // ---------- inspector helpers

        public static GameObject ProjectilePrefab()
        {
            // A minimal projectile for the ranged powers' ProjectilePrefab fields, moving at speed
            // 60.
            var p = EngineLoop.CreatePrefab("Projectile");
            p.AddComponent<Projectile>().Speed = 60f;
            return p;
        }

        /// <summary>
        /// A prefab for FirewallPower to place. It carries a MapObject with no tags, so the
        /// Firewall check can find it on a tile, and a Damage whose MinAmount is 1 and whose
        /// MaxAmount is left unset.
        /// </summary>
        public static GameObject FirewallPrefab()
        {
            var p = EngineLoop.CreatePrefab("Firewall");
            var mo = p.AddComponent<MapObject>();
            mo.Tags = new MapObjectTagId[0];
            p.AddComponent<Firewall>();
            p.AddComponent<Damage>().MinAmount = 1;
            return p;
        }

        /// <summary>
        /// Makes the prefab deal exactly amount damage of the given kind. Min and max are set to
        /// the same value, so no roll varies the result. It reuses an existing Damage component or
        /// adds one, so applying it twice leaves a single component.
        /// </summary>
        static Action<GameObject> Dmg(int amount, DamageId id = DamageId.Body) => p =>
        {
            var d = p.GetComponent<Damage>() ?? p.AddComponent<Damage>();
            d.MinAmount = d.MaxAmount = amount;
            d.Id = id;
        };

        /// <summary>
        /// Makes healing fixed at amount. Unlike Dmg, it adds a new Healing component on every
        /// call. The healing cases set the target to 5 and, with 3 or 2, expect 8 or 7.
        /// </summary>
        static Action<GameObject> Heal(int amount) => p =>
        {
            var h = p.AddComponent<Healing>();
            h.MinAmount = h.MaxAmount = amount;
        };

        /// <summary>
        /// Passes the prefab's existing T component to set. It adds nothing, so T must already be
        /// on the prefab, normally the power component that the prefab builder added for the case
        /// type.
        /// </summary>
        static Action<GameObject> Set<T>(Action<T> set) where T : Component => p => set(p.GetComponent<T>());

        /// <summary>
        /// Applies each action in the order given, as in Dmg(2) followed by setting
        /// ProjectilePrefab.
        /// </summary>
        static Action<GameObject> Both(params Action<GameObject>[] all) => p => { foreach (var a in all) a(p); };

        /// <summary>
        /// Fixes a creature's weapon damage at amount on its live weapon instance. In the
        /// WeakenedAttack case the hero hits for 4 with a debuff of 1, and the check expects the
        /// monster at 2.
        /// </summary>
        static void SetWeaponDamage(Creature c, int amount)
        {
            var d = c.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>();
            d.MinAmount = d.MaxAmount = amount;
        }

        /// <summary>
        /// A passive card: cast type Passive and no target acquisition. The group stays HeroCard
        /// unless an initializer changes it, as the Equipment case does.
        /// </summary>
        static PowerCase Passive<T>(PowerOwner owner = PowerOwner.Hero) where T : BasePower => new PowerCase { Type = typeof(T), Owner = owner, Cast = PowerCastingTypeId.Passive, Acquire = PowerTargetAcquireId.None };
        /// <summary>
        /// An active card with the default NTargets acquisition and ground casting, in the given
        /// group.
        /// </summary>
        static PowerCase Active<T>(CardGroupId group = CardGroupId.HeroCard) where T : BasePower => new PowerCase { Type = typeof(T), Group = group };
        /// <summary>
        /// An adjacent attack card with 2 fixed damage. The ranged cases replace Acquire with
        /// NTargets and extend Setup with a projectile.
        /// </summary>
        static PowerCase Weapon<T>() where T : BasePower => new PowerCase { Type = typeof(T), Group = CardGroupId.AttackCard, Acquire = PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition, Setup = Dmg(2) };

        /// <summary>
        /// Raises the LoadingCompleted world event in place of a Run. The rune cases use it and
        /// then check raised stats; for example, Rune_HealthPower expects hero and ally at 11.
        /// </summary>
        static void Loaded(Fight f) => MapEvents.Instance.RaiseWorldEvent(GameServerObjectEventId.LoadingCompleted);

        /// <summary>
        /// Checks only that the power's slot was used exactly once this combat, for cases whose
        /// effect is not checked directly.
        /// </summary>
        static void Ran(Fight f) => Assert.Equal(1, f.Power.PowerSlotRef.TimesUsedThisCombat);

        /// <summary>
        /// Each entry starts from a helper result copied through the copy constructor. The
        /// initializer then adds Run, Check, Arrange or overrides, and the helper's own object is
        /// discarded. Setup must be set in the initializer after the copy, because the copy takes
        /// the helper's Setup.
        /// </summary>
        public static readonly PowerCase[] All = new[]
        {
            // ----- weapons, ranged and explosive attacks
            new PowerCase(Weapon<WeaponPower>()) { Run = f => f.Use(Fight.M), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Weapon<BurningHandsPower>()) { Run = f => f.Use(Fight.M), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Weapon<PierceThroughPower>()) { Run = f => f.Use(Fight.M), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Weapon<WeaponRangedPower>()) { Acquire = PowerTargetAcquireId.NTargets, Setup = Both(Dmg(2), Set<WeaponRangedPower>(w => w.ProjectilePrefab = ProjectilePrefab())), Run = f => f.Use(Fight.F), Check = f => Assert.Equal(1, f.Hp(f.Far)) },
            new PowerCase(Weapon<WeaponRangedPower_Sanity>()) { Owner = PowerOwner.Monster, Acquire = PowerTargetAcquireId.NTargets, Setup = Both(Dmg(1), Set<WeaponRangedPower_Sanity>(w => w.ProjectilePrefab = ProjectilePrefab())),
                Run = f => { f.Use(Fight.H); EngineLoop.RunFrames(200); f.Settle(); }, Check = f => { Assert.Equal(9, f.Hp(f.Hero)); Assert.Equal(8, f.Hp(f.Ally)); Assert.Equal(CreatureTeamId.Heroes, f.Hero.Team); } },
            new PowerCase(Weapon<ExplosiveRangedPower>()) { Acquire = PowerTargetAcquireId.NTargets, Setup = Both(Dmg(2), Set<ExplosiveRangedPower>(w => w.ProjectilePrefab = ProjectilePrefab())), Run = f => f.Use(Fight.F), Check = f => Assert.Equal(1, f.Hp(f.Far)) },
            new PowerCase(Active<Barbarian_ThrowAxePower>()) { Setup = Both(Dmg(2), Set<Barbarian_ThrowAxePower>(w => w.ProjectilePrefab = ProjectilePrefab())), Run = f => f.Use(Fight.F), Check = f => Assert.Equal(1, f.Hp(f.Far)) },
            new PowerCase(Active<SplitShotPower>()) { Setup = Both(Dmg(2), Set<SplitShotPower>(w => w.ProjectilePrefab = ProjectilePrefab())), Run = f => f.Use(Fight.M, null, false, Fight.M, Fight.F), Check = f => { Assert.Equal(3, f.Hp(f.Monster)); Assert.Equal(1, f.Hp(f.Far)); } },
            new PowerCase(Active<Barbarian_KickPower>()) { Acquire = PowerTargetAcquireId.AdjacentManualSelectTargetAndFromPosition, Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(new Vector2Int(4, 2), f.Monster.AsMapObject.GridPosition); Assert.Equal(0, f.Monster.PrimaryActions.Amount); } },
            new PowerCase(Active<OverwhelmPower>()) { Owner = PowerOwner.Monster, Setup = Both(Dmg(1), Set<OverwhelmPower>(o => o.ExtraDamage = 1)),
                Run = f => { Area.ChangeMapObjectPosition(f.Ally.AsMapObject, new Vector2Int(3, 3)); f.Hit(f.Hero, f.Monster); },
                Check = f => Assert.Equal(2, f.Hp(f.Monster)) },

            // ----- spells
            new PowerCase(Active<FireballPower>()) { Setup = Dmg(2, DamageId.Magic), Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(3, f.Hp(f.Monster)); Assert.Equal(8, f.Hp(f.Hero)); Assert.Equal(8, f.Hp(f.Ally)); } },
            new PowerCase(Active<LightingStorm>()) { Setup = Both(Dmg(2, DamageId.Magic), Set<LightingStorm>(l => { l.EffectPrefab = Effects["Lightning"]; l.MinTargets = l.MaxTargets = 2; })),
                Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(3, f.Hp(f.Monster)); Assert.Equal(1, f.Hp(f.Far)); } },
            new PowerCase(Active<Wizard_TornadoPower>()) { Setup = Both(Dmg(2, DamageId.Magic), Set<Wizard_TornadoPower>(t => { t.TornadoEffectPrefab = Effects["Tornado"]; t.TornadoTravelSpeed = 20f; t.MaxSizeItStuns = 1; t.SFX = t.gameObject.AddComponent<AudioSource>(); })),
                Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(3, f.Hp(f.Monster)); Assert.Equal(0, f.Monster.PrimaryActions.Amount); } },
            new PowerCase(Active<Wizard_PolymorphPower>()) { Setup = Set<Wizard_PolymorphPower>(w => w.SubTemplate = MonsterSkin("SkeletonChicken", PrefabLibrary.SkeletonChickenId)),
                Run = f => f.Use(Fight.M),
                Check = f => { Assert.False(f.Monster.gameObject.activeSelf); Assert.Equal(PrefabLibrary.SkeletonChickenId, Area.TileAt<Creature>(Fight.M).GetComponentInChildren<GlobalAssetId>().Id); Assert.Contains(Area.TileAt<Creature>(Fight.M), DM.CreaturesUnderMyCommand); } },
            new PowerCase(Active<Wizard_TeleportPower>()) { Run = f => f.Use(new Vector2Int(5, 1)), Check = f => { Assert.Equal(new Vector2Int(5, 1), f.Hero.AsMapObject.GridPosition); Assert.Same(f.Hero, Area.TileAt<Creature>(new Vector2Int(5, 1))); } },
            new PowerCase(Active<FirewallPower>()) { Setup = Set<FirewallPower>(w => w.FirewallPrefab = FirewallPrefab()),
                Run = f => f.Use(new Vector2Int(4, 3), Vector2Int.right), Check = f => { Assert.NotNull(Area.TileAt<Firewall>(new Vector2Int(4, 3))); Assert.True(((FirewallPower)f.Power).Spawned.Count > 1); } },
            new PowerCase(Active<MarchPower>()) { Run = f => f.Use(Fight.A, null, false, Fight.A, new Vector2Int(1, 5)), Check = f => Assert.Equal(new Vector2Int(1, 5), f.Ally.AsMapObject.GridPosition) },
            new PowerCase(Active<CommandPower>()) { Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(2, f.Hp(f.Far)); Assert.Equal(CreatureTeamId.Monsters, f.Monster.Team); } },
            new PowerCase(Active<TauntPower>()) { Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(9, f.Hp(f.Hero)); Assert.Equal(0, f.Monster.PrimaryActions.Amount); } },
            new PowerCase(Active<Prince_RecruitPower>()) { Run = f => f.Use(Fight.M), Check = f => { Assert.Equal(CreatureTeamId.Heroes, f.Monster.Team); Assert.Contains(f.Monster, Human.CreaturesUnderMyCommand); } },
            new PowerCase(Active<AntiMagicPower>()) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<BlockPower>()) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<SkipTurnPower>(CardGroupId.AttackCard)) { Arrange = f => f.Hero.PrimaryActions.SetToMax(), Run = f => { f.Hero.PrimaryActions.SetToMax(); f.Use(Fight.H, null, true); }, Check = f => Assert.False(f.Hero.PrimaryActions.HasActionsLeft) },

            // ----- buffs and curses
            new PowerCase(Active<DamagePotionPower>(CardGroupId.PotionCard)) { Run = f => { f.Use(Fight.H); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.True(f.Monster.HealthRef.IsDead) },
            new PowerCase(Active<Lady_BlessPower>()) { Run = f => { f.Use(Fight.H); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.True(f.Monster.HealthRef.IsDead) },
            new PowerCase(Active<Dwarf_AlePower>()) { Run = f => { f.Use(Fight.H); Attributes(f.Monster).BaseDefence = 10; f.Hit(f.Hero, f.Monster); }, Check = f => Assert.True(f.Monster.HealthRef.IsDead) },
            new PowerCase(Active<DevotionPower>()) { Run = f => f.Use(Fight.A), Check = f => Assert.Equal(2, f.Ally.PrimaryActions.Amount) },
            new PowerCase(Active<HeroismPotionPower>(CardGroupId.PotionCard)) { Run = f => f.Use(Fight.A), Check = f => Assert.Equal(2, f.Ally.PrimaryActions.Amount) },
            new PowerCase(Active<DivineShieldPower>()) { Setup = Set<DivineShieldPower>(d => d.ShieldHealth = 1),
                Run = f => { f.Use(Fight.H); f.Hit(f.Monster, f.Hero); Assert.Equal(10, f.Hp(f.Hero)); f.Hit(f.Monster, f.Hero); }, Check = f => Assert.Equal(9, f.Hp(f.Hero)) },
            new PowerCase(Active<InvisibilityPower>()) { Run = f => f.Use(Fight.A), Check = f => { Assert.False(f.Ally.CanBeTargetedDirectly()); f.EndCombat(); Assert.True(f.Ally.CanBeTargetedDirectly()); } },
            new PowerCase(Active<ProtectionPower>()) { Arrange = f => Area.ChangeMapObjectPosition(f.Ally.AsMapObject, new Vector2Int(3, 3)),
                Run = f => { f.Use(new Vector2Int(3, 3)); f.Hit(f.Monster, f.Ally); }, Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Active<Ruine_SacriificeForAttackPower>()) { Run = f => f.Use(Fight.A), Check = f => { Assert.Equal(7, f.Ally.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>().MinAmount); Assert.True(f.Hero.HealthRef.IsDead); } },
            new PowerCase(Passive<Curse_ReducedMovementPower>()) { Setup = Set<Curse_ReducedMovementPower>(c => c.MovementDebuff = 2),
                Check = f => { Assert.Equal(3, f.Hero.PrimaryActions.MaxSquaresToMovePerAction); f.EndCombat(); Assert.Equal(5, f.Hero.PrimaryActions.MaxSquaresToMovePerAction); Assert.DoesNotContain(f.Power.PowerSlotRef, f.Hero.Powers); } },
            new PowerCase(Passive<Curse_WeakenedAttackPower>()) { Setup = Set<Curse_WeakenedAttackPower>(c => c.DamageDebuff = 1), Arrange = f => SetWeaponDamage(f.Hero, 4),
                Run = f => f.Hit(f.Hero, f.Monster), Check = f => { Assert.Equal(2, f.Hp(f.Monster)); f.EndCombat(); Assert.DoesNotContain(f.Power.PowerSlotRef, f.Hero.Powers); } },
            new PowerCase(Passive<CastCursesPower>()) { Setup = Set<CastCursesPower>(c => { c.WhenToCastCurse = CastCursesPower.CastTrigger.AfterSuccefulAttack; c.CurseToCastPrefab = Prefab(typeof(Curse_ReducedMovementPower), CardGroupId.Unknown, PowerTargetAcquireId.None, null); }),
                Run = f => f.Hit(f.Hero, f.Monster), Check = f => { Assert.True(f.Monster.HasPowerType<Curse_ReducedMovementPower>()); Assert.Equal(3, f.Monster.PrimaryActions.MaxSquaresToMovePerAction); } },
            new PowerCase(Passive<BreakArmorPower>(PowerOwner.Monster)) { Arrange = f => Attributes(f.Hero).BaseDefence = 2,
                Run = f => f.Hit(f.Monster, f.Hero), Check = f => { Assert.Equal(0, Attributes(f.Hero).BaseDefence); Assert.Equal(9, f.Hp(f.Hero)); f.EndCombat(); Assert.Equal(2, Attributes(f.Hero).BaseDefence); } },
            new PowerCase(Passive<RoomModifierPower>(PowerOwner.Monster)) { Setup = Set<RoomModifierPower>(r => r.DamageBuff = 2), Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(7, f.Hp(f.Hero)) },
            new PowerCase(Passive<EmpowerWeaponsPower>(PowerOwner.Ally)) { Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(2, f.Hp(f.Monster)) },
            new PowerCase(Passive<WeakenPower>(PowerOwner.Ally)) { Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(2, f.Hp(f.Monster)) },

            // ----- potions
            new PowerCase(Active<HealingPotionPower>(CardGroupId.PotionCard)) { Setup = Heal(3), Arrange = f => f.Ally.HealthRef.Set(5), Run = f => f.Use(Fight.A), Check = f => Assert.Equal(8, f.Hp(f.Ally)) },
            new PowerCase(Active<Potion_BloodPower>(CardGroupId.PotionCard)) { Setup = Heal(3), Arrange = f => f.Ally.HealthRef.Set(5), Run = f => f.Use(Fight.A), Check = f => Assert.Equal(8, f.Hp(f.Ally)) },
            new PowerCase(Active<Potion_AntiVenomPower>(CardGroupId.PotionCard)) { Arrange = f => { f.Ally.AddModifiedState(ModifiedStateId.CannotMove); f.Ally.AddModifiedState(ModifiedStateId.CannotUsePowers); },
                Run = f => f.Use(Fight.A), Check = f => { Assert.False(f.Ally.IsInModifiedState(ModifiedStateId.CannotMove)); Assert.False(f.Ally.IsInModifiedState(ModifiedStateId.CannotUsePowers)); } },
            new PowerCase(Active<Potion_LuckyHealingPower>(CardGroupId.PotionCard)) { Run = f => f.Use(Fight.A), Check = Ran },
            new PowerCase(Active<Potion_ArmorPower>(CardGroupId.PotionCard)) { Setup = Set<Potion_ArmorPower>(p => p.Amount = 2), Run = f => f.Use(Fight.A),
                Check = f => { Assert.Equal(2, Attributes(f.Ally).BaseDefence); f.EndCombat(); Assert.Equal(0, Attributes(f.Ally).BaseDefence); } },
            new PowerCase(Active<Potion_ResistancePower>(CardGroupId.PotionCard)) { Setup = Set<Potion_ResistancePower>(p => p.Amount = 2), Run = f => f.Use(Fight.A),
                Check = f => { Assert.Equal(2, Attributes(f.Ally).BaseMagicResistance); f.EndCombat(); Assert.Equal(0, Attributes(f.Ally).BaseMagicResistance); } },
            new PowerCase(Active<Potion_StoneskinPower>(CardGroupId.PotionCard)) { Setup = Set<Potion_StoneskinPower>(p => p.Amount = 2), Run = f => f.Use(Fight.A),
                Check = f => { Assert.Equal(2, Attributes(f.Ally).BaseDefence); Assert.Equal(2, Attributes(f.Ally).BaseMagicResistance); f.EndCombat(); Assert.Equal(0, Attributes(f.Ally).BaseDefence); } },
            new PowerCase(Active<Potion_MovementPower>(CardGroupId.PotionCard)) { Run = f => f.Use(Fight.A),
                Check = f => { Assert.Equal(10, f.Ally.PrimaryActions.MaxSquaresToMovePerAction); f.EndCombat(); Assert.Equal(5, f.Ally.PrimaryActions.MaxSquaresToMovePerAction); } },
            new PowerCase(Active<Potion_EnlargePower>(CardGroupId.PotionCard)) { Setup = Set<Potion_EnlargePower>(p => p.ScaleSize = 1.5f), Run = f => f.Use(Fight.A),
                Check = f => { Assert.Equal(new Vector2Int(2, 2), f.Ally.AsMapObject.Size); Assert.Same(f.Ally, Area.TileAt<Creature>(new Vector2Int(3, 4))); f.EndCombat(); Assert.Equal(Vector2Int.one, f.Ally.AsMapObject.Size); } },
            new PowerCase(Active<Potion_InvisiblePower>(CardGroupId.PotionCard)) { Run = f => f.Use(Fight.A), Check = f => { Assert.False(f.Ally.CanBeTargetedDirectly()); f.EndCombat(); Assert.True(f.Ally.CanBeTargetedDirectly()); } },
            new PowerCase(Active<Potion_MaxIncomingDamagePower>(CardGroupId.PotionCard)) { Setup = Set<Potion_MaxIncomingDamagePower>(p => p.LimitDamage = 1), Arrange = f => SetWeaponDamage(f.Monster, 4),
                Run = f => { f.Use(Fight.H); f.Hit(f.Monster, f.Hero); }, Check = f => Assert.Equal(9, f.Hp(f.Hero)) },
            new PowerCase(Active<Potion_SpellPowerPower>(CardGroupId.PotionCard)) { Setup = Set<Potion_SpellPowerPower>(p => p.BonusDamage = 5),
                Arrange = f => f.Hero.AddNewPower(Prefab(typeof(FireballPower), CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, Dmg(1, DamageId.Magic))),
                Run = f => { f.Use(Fight.H); var fireball = f.Hero.Powers.First(s => s.PowerPrefabInstance is FireballPower).PowerPrefabInstance; fireball.Use(Args(f.Hero, Fight.F, false)); f.Settle(); },
                Check = f => Assert.True(f.Far.HealthRef.IsDead) },
            new PowerCase(Active<Potion_RefreshMindPower>(CardGroupId.PotionCard)) { Run = f => { f.Ally.Powers[0].TimesUsedThisCombat = 1; f.Use(Fight.A); }, Check = f => Assert.Equal(0, f.Ally.Powers[0].TimesUsedThisCombat) },
            new PowerCase(Active<Potion_EscapeSkullPower>(CardGroupId.PotionCard)) { Run = f => f.Use(Fight.H), Check = Ran },

            // ----- equipment and runes
            new PowerCase(Passive<Equipment>()) { Group = CardGroupId.EquipmentCard, Setup = Set<Equipment>(e => e.Attributes = new[] {
                    new Equipment.EquipmentAttributeBonusData { Id = Equipment.EquipmentAttributeId.BodyBlock, Amount = 2 },
                    new Equipment.EquipmentAttributeBonusData { Id = Equipment.EquipmentAttributeId.Health, Amount = 3 },
                    new Equipment.EquipmentAttributeBonusData { Id = Equipment.EquipmentAttributeId.BodyDamage, Amount = 1 } }),
                Check = f => { Assert.Equal(2, Attributes(f.Hero).BaseDefence); Assert.Equal(13, f.Hp(f.Hero)); Assert.Equal(3, f.Hero.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>().MinAmount); } },
            new PowerCase(Active<Equipment_FeatherBootsPower>(CardGroupId.EquipmentCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Equipment_PotionBagPower>(CardGroupId.EquipmentCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Rune_BackpackPower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Rune_EquipmentPower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Rune_OverwhelmPower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Rune_PotionPower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H), Check = Ran },
            new PowerCase(Active<Rune_BodyDamagePower>(CardGroupId.RuneCard)) { Run = Loaded, Check = f => { Assert.Equal(3, f.Hero.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>().MinAmount); Assert.Equal(3, f.Ally.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>().MinAmount); } },
            new PowerCase(Active<Rune_MagicDamagePower>(CardGroupId.RuneCard)) { Arrange = f => f.Ally.AddNewPower(Prefab(typeof(FireballPower), CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, Dmg(1, DamageId.Magic))), Run = Loaded,
                Check = f => Assert.Equal(2, f.Ally.Powers.First(s => s.PowerPrefabInstance is FireballPower).PowerPrefabInstance.GetComponent<Damage>().MinAmount) },
            new PowerCase(Active<Rune_HealthPower>(CardGroupId.RuneCard)) { Run = Loaded, Check = f => { Assert.Equal(11, f.Hp(f.Hero)); Assert.Equal(11, f.Hp(f.Ally)); } },
            new PowerCase(Active<Rune_SacrificePower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H), Check = f => { Assert.Equal(20, f.Hp(f.Ally)); Assert.True(f.Hero.HealthRef.IsDead); } },
            new PowerCase(Active<Rune_MirrorPower>(CardGroupId.RuneCard)) { Run = f => f.Use(Fight.H),
                Check = f => { var copy = f.NewCreature(); Assert.NotNull(copy); Assert.Equal(CreatureTeamId.Heroes, copy.Team); Assert.True(copy.IsSummon); f.EndCombat(); Assert.True(copy.HealthRef.IsDead); } },
            new PowerCase(Active<Rune_DuplicateCardPower>(CardGroupId.RuneCard)) { Run = f => { }, Check = f =>
                {
                    // A fresh list, so only errors from this one verification are inspected.
                    var errors = new List<FunctionResultId>();
                    // Targeting the monster's cell with the hero as caster must yield
                    // InvalidTarget among the errors. Run does nothing, so the power has not been
                    // used before this.
                    f.Power.VerifyCaRun(Args(f.Hero, Fight.M, false), errors);
                    Assert.Contains(FunctionResultId.InvalidTarget, errors);
                } },
            new PowerCase(Active<Rune_RebirthPower>(CardGroupId.RuneCard)) { Arrange = f =>
                {
                    // Replaces the playable characters with the dwarf and barbarian prefabs before
                    // the power is added. Run then deals 20 damage to the hero, and Check expects
                    // a new creature on H under the human player's command.
                    PrefabLibrary.Instance.AllAvailablePlayerCharacters = new[] { PrefabLibrary.Instance.Find(PrefabLibrary.DwarfId), PrefabLibrary.Instance.Find(PrefabLibrary.BarbarianId) };
                    // Three starting heroes with the dwarf listed twice. Each entry carries only
                    // an asset id in its unlocked-character data.
                    HeroCamp.SelectedStartingHeroes = new[] { PrefabLibrary.DwarfId, PrefabLibrary.BarbarianId, PrefabLibrary.DwarfId }
                        .Select(id => new HeroCamp.StartingHeroData { HeroData = new PlayerProfile.UnlockedCharacterData { Asset_Id = id } }).ToArray();
                },
                Run = f => { f.Hero.HealthRef.ReceiveDamageSource(f.Monster.GetDefaultWeapon().PowerPrefabInstance, 20, f.Monster.AsMapObject, DamageId.Body, CreatureTeamId.Monsters); f.Settle(); },
                Check = f => { var reborn = f.NewCreature(); Assert.NotNull(reborn); Assert.Equal(Fight.H, reborn.AsMapObject.GridPosition); Assert.Contains(reborn, Human.CreaturesUnderMyCommand); } },

            // ----- summons and spawners
            new PowerCase(Active<SummonCreaturePower>()) { Setup = Set<SummonCreaturePower>(s => s.SubTemplate = Skin("Wolf", new AssetId(7001), CreatureTeamId.Heroes, 4, Sword())),
                Run = f => f.Use(new Vector2Int(1, 2)), Check = f => { var wolf = Area.TileAt<Creature>(new Vector2Int(1, 2)); Assert.True(wolf.IsSummon); Assert.True(wolf.GetComponentInChildren<CreatureClothes>().IsSummon); f.EndCombat(); Assert.True(wolf.HealthRef.IsDead); } },
            new PowerCase(Active<Dwarf_HideBarrelPower>()) { Setup = Set<Dwarf_HideBarrelPower>(s => { s.SubTemplate = Skin("Barrel", new AssetId(7002), CreatureTeamId.Heroes, 1); s.SubTemplate.GetComponent<HeroAttributes>().SaveVsDeath = 0; s.SubTemplate.GetComponent<HeroAttributes>().BaseDefence = 0; }),
                Run = f => { f.Use(new Vector2Int(3, 3)); Assert.False(f.Hero.gameObject.activeSelf); f.Hit(f.Monster, Area.TileAt<Creature>(new Vector2Int(3, 3))); },
                Check = f => { Assert.True(f.Hero.gameObject.activeSelf); Assert.Same(f.Hero, Area.TileAt<Creature>(Fight.H)); Assert.Equal(3, f.Hp(f.Monster)); } },
            new PowerCase(Passive<SpawnEnemiesPower>(PowerOwner.Monster)) { Check = f => Assert.Equal(CreatureTeamId.Monsters, f.NewCreature().Team) },
            new PowerCase(Passive<SpawnCreaturesOnHealthPower>(PowerOwner.Monster)) { Setup = Set<SpawnCreaturesOnHealthPower>(s => s.CreaturesToSpawn = new[] { MonsterSkin("SkeletonChicken", PrefabLibrary.SkeletonChickenId) }),
                Run = f => { f.Hit(f.Hero, f.Monster); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.NotNull(f.NewCreature()) },
            new PowerCase(Passive<DuplicateOnHitPower>(PowerOwner.Monster)) { Setup = Set<DuplicateOnHitPower>(s => s.SubTemplate = MonsterSkin("MummyBasic", PrefabLibrary.MummyBasicId, 5)),
                Run = f => f.Hit(f.Hero, f.Monster), Check = f => { var copy = f.NewCreature(); Assert.Equal(3, f.Hp(copy)); Assert.True(copy.IsSummon); } },
            new PowerCase(Passive<ExplosionBarrelPower>(PowerOwner.Monster)) { Setup = Dmg(2), Arrange = f => f.Monster.HealthRef.Set(1),
                Run = f => f.Hit(f.Hero, f.Monster), Check = f => { Assert.Equal(8, f.Hp(f.Hero)); Assert.Equal(8, f.Hp(f.Ally)); } },
            new PowerCase(Passive<CloneEnemyOnAttackPower>()) { Run = f => f.Hit(f.Hero, f.Monster),
                Check = f => { var clone = f.NewCreature(); Assert.Equal(CreatureTeamId.Heroes, clone.Team); Assert.Equal(1, f.Hp(clone)); } },

            // ----- passives that react to events
            new PowerCase(Passive<Artifact_LightingOrbPower>()) { Setup = Both(Dmg(2, DamageId.Magic), Set<Artifact_LightingOrbPower>(a => a.EffectPrefab = Effects["Lightning"])),
                Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(4, f.Hp(f.Monster) + f.Hp(f.Far)) },
            new PowerCase(Passive<AttractPower>()) { Arrange = f => Area.ChangeMapObjectPosition(f.Ally.AsMapObject, new Vector2Int(3, 3)),
                Run = f => { var ai = f.Monster.GetComponent<CreatureAI>(); ai.PrepareDataForStandAloneAction_AgainstSpecificEnemy(f.Ally); Assert.True(ai.TryUsePower(f.Monster.GetDefaultWeapon())); f.Settle(); },
                Check = f => { Assert.Equal(9, f.Hp(f.Hero)); Assert.Equal(10, f.Hp(f.Ally)); } },
            new PowerCase(Passive<Barbarian_CounterAttackPower>()) { Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Passive<ParryPower>()) { Arrange = f => Attributes(f.Hero).BaseDefence = 10, Run = f => f.Hit(f.Monster, f.Hero), Check = f => { Assert.Equal(10, f.Hp(f.Hero)); Assert.Equal(3, f.Hp(f.Monster)); } },
            new PowerCase(Passive<BloodthirstyPower>()) { Run = f => { f.Hero.PrimaryActions.SetToMax(); f.Hit(f.Hero, f.Monster, true); }, Check = f => Assert.Equal(1, f.Hp(f.Monster)) },
            new PowerCase(Passive<DoubleAttackPassivePower>()) { Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(1, f.Hp(f.Monster)) },
            new PowerCase(Passive<CriticalStrikePower>()) { Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(1, f.Hp(f.Monster)) },
            new PowerCase(Passive<ChargePower>()) { Check = f => Assert.Equal(6, f.Hp(f.Monster) + f.Hp(f.Far)) },
            new PowerCase(Passive<SurpriseAttackPower>()) { Check = f => Assert.Equal(6, f.Hp(f.Monster) + f.Hp(f.Far)) },
            new PowerCase(Passive<FollowMePower>()) { Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(1, f.Hp(f.Monster)) },
            new PowerCase(Passive<ShieldBashPower>()) { Run = f => { f.Monster.PrimaryActions.SetToMax(); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.Equal(0, f.Monster.PrimaryActions.Amount) },
            new PowerCase(Passive<LifestealPower>()) { Setup = Heal(2), Arrange = f => f.Hero.HealthRef.Set(5), Run = f => f.Hit(f.Hero, f.Monster), Check = f => Assert.Equal(7, f.Hp(f.Hero)) },
            new PowerCase(Passive<EnragePower>()) { Run = f => { f.Hit(f.Monster, f.Hero); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.Equal(2, f.Hp(f.Monster)) },
            new PowerCase(Passive<CheatDeathPower>()) { Arrange = f => f.Hero.HealthRef.Set(1), Run = f => f.Hit(f.Monster, f.Hero), Check = f => { Assert.Equal(1, f.Hp(f.Hero)); Assert.True(f.Hero.gameObject.activeSelf); } },
            new PowerCase(Passive<EvasionPower>()) { Run = f => f.Hit(f.Monster, f.Hero), Check = f => { Assert.Equal(10, f.Hp(f.Hero)); Assert.NotEqual(Fight.H, f.Hero.AsMapObject.GridPosition); } },
            new PowerCase(Passive<InnerLightPower>()) { Setup = Dmg(2, DamageId.Magic), Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Passive<ReflectDamagePower>()) { Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(4, f.Hp(f.Monster)) },
            new PowerCase(Passive<ReturnDamagePower>()) { Setup = Dmg(2), Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(3, f.Hp(f.Monster)) },
            new PowerCase(Passive<ShieldPower>()) { Setup = Set<ShieldPower>(s => { s.DefendVisual = Child(s.gameObject, "DefendVisual"); s.DefendVisual.SetActive(false); }),
                Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(10, f.Hp(f.Hero)) },
            new PowerCase(Passive<MagicResistancePower>()) { Run = f => f.Hero.HealthRef.ReceiveDamageSource(f.Monster.GetDefaultWeapon().PowerPrefabInstance, 3, f.Monster.AsMapObject, DamageId.Magic, CreatureTeamId.Monsters),
                Check = f => Assert.Equal(10, f.Hp(f.Hero)) },
            new PowerCase(Passive<SacrificePower>()) { Setup = Heal(2), Arrange = f => f.Ally.HealthRef.Set(5), Run = f => f.Hit(f.Monster, f.Hero), Check = f => Assert.Equal(7, f.Hp(f.Ally)) },
            new PowerCase(Passive<TeleportOnHitPower>()) { Run = f => f.Hit(f.Monster, f.Hero), Check = f => { Assert.NotEqual(Fight.H, f.Hero.AsMapObject.GridPosition); Assert.Same(f.Hero, Area.TileAt<Creature>(f.Hero.AsMapObject.GridPosition)); } },
        };

        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so this keeps new
        /// PowerCase { ... } working for the helpers.
        /// </summary>
        public PowerCase() { }

        /// <summary>
        /// Copies the six prefab and owner fields, sharing the same Setup delegate. Arrange, Run
        /// and Check are not copied, so they return to their defaults (null and no-ops) unless the
        /// entry's initializer sets them.
        /// </summary>
        public PowerCase(PowerCase from)
        {
            Type = from.Type; Group = from.Group; Acquire = from.Acquire; Cast = from.Cast; Owner = from.Owner; Setup = from.Setup;
        }
    }
}
