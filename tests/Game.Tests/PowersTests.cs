/*
 * Tests the combat rules on creatures built as the prefabs hold them: health and damage
 * resolution, the power use pipeline from verification to the spent action, every concrete
 * BasePower subclass, edge cases of single powers, and the monster AI. Most tests call
 * CombatWorld, place creatures on grid cells through the statically imported Creatures helpers,
 * start combat and call Settle so queued turn events finish before asserting, and end with
 * NoErrors. PowerCase supplies the Arrange, Run and Check steps for each class, and Fight holds
 * the hero, ally and monster they act on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameTests.Creatures;

namespace GameTests
{
    /// <summary>
    /// Health and damage, every power class and the monster AI, on creatures built as the prefabs hold them.
    /// </summary>
    public class PowersTests : EngineTest
    {
        // ------------------------------------------------------------------ health and damage

        [Fact]
        public void SwordHitReducesHealthAndKills()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var monster = SkeletonChicken(2, 1);
            // Skills at 0 keep block and resist out of the result, as the skill-10 case in the
            // next test shows. The sword then takes 2 and leaves 1, so the chicken started at 3.
            SetSkills(monster, 0);
            Assert.True(StartCombat());
            var sword = hero.GetDefaultWeapon().PowerPrefabInstance;
            var result = monster.HealthRef.ReceiveDamageSource(sword, hero.AsMapObject);
            Assert.Equal(2, result.HealthLostAfterDamage);
            Assert.Equal(1, monster.HealthRef.Amount);
            monster.HealthRef.ReceiveDamageSource(sword, hero.AsMapObject);
            // Settle lets the death play out: the creature is deactivated and removed from the
            // turn order and from its tile.
            Settle();
            Assert.True(monster.HealthRef.IsDead);
            Assert.False(monster.gameObject.activeSelf);
            Assert.DoesNotContain(monster, Turns.Creatures);
            Assert.Null(Area.TileAt<Creature>(new Vector2Int(2, 1)));
            NoErrors();
        }

        [Fact]
        public void BlockResistReductionCheatDeathAndHeal()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var monster = MummyBasic(2, 1);
            Assert.True(StartCombat());
            var sword = hero.GetDefaultWeapon().PowerPrefabInstance;
            var health = monster.HealthRef;

            // With skills at 10, body damage is blocked and magic damage resisted. PiercesBlock
            // gets past the block, so only its 1 point lands and the mummy goes from 5 to 4
            // health.
            SetSkills(monster, 10);
            var blocked = health.ReceiveDamageSource(sword, 3, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes);
            Assert.Contains(DamageSourceModifierId.Blocked, blocked.DamageModifiers);
            var resisted = health.ReceiveDamageSource(sword, 3, hero.AsMapObject, DamageId.Magic, CreatureTeamId.Heroes);
            Assert.Contains(DamageSourceModifierId.MagicResist, resisted.DamageModifiers);
            var pierced = health.ReceiveDamageSource(sword, 1, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes, new List<DamageSourceModifierId> { DamageSourceModifierId.PiercesBlock });
            Assert.Equal(1, pierced.HealthLostAfterDamage);
            Assert.Equal(4, health.Amount);

            // A reduction larger than the damage takes nothing, and never heals.
            SetSkills(monster, 0);
            // 2 damage against a reduction of 5 clamps at 0 instead of going negative, so health
            // stays at 4.
            var reduced = new DamageSourceEventArgs(2) { Attacker = hero.AsMapObject, Defender = monster.AsMapObject, CardUsed = sword, DamageReduction = 5 };
            health.ReceiveDamageSource(reduced);
            Assert.Equal(0, reduced.FinalDamageToApply);
            Assert.Equal(4, health.Amount);

            // Hit-based health loses one point per hit, whatever the roll.
            health.Type = HealthType.HitBased;
            // A 3-damage roll under HitBased takes health from 4 to 3, one point for the hit.
            health.ReceiveDamageSource(sword, 3, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes);
            Assert.Equal(3, health.Amount);
            health.Type = HealthType.DamageBased;

            // A passed save against death leaves 1 health; a failed one kills.
            Attributes(monster).SaveVsDeath = 10;
            // 9 damage on 3 health would kill. SaveVsDeath 10 leaves 1, the heal of 2 brings it to
            // 3, and with SaveVsDeath 0 the next 9 kills; a dead creature then loses nothing more.
            health.ReceiveDamageSource(sword, 9, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes);
            Assert.Equal(1, health.Amount);
            health.ReceiveHealSource(2, hero.AsMapObject);
            Assert.Equal(3, health.Amount);
            Attributes(monster).SaveVsDeath = 0;
            health.ReceiveDamageSource(sword, 9, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes);
            Assert.True(health.IsDead);
            Assert.Equal(0, health.ReceiveDamageSource(sword, 1, hero.AsMapObject, DamageId.Body, CreatureTeamId.Heroes).HealthLostAfterDamage);
            Settle();
            NoErrors();
        }

        // ------------------------------------------------------------------ the pipeline

        [Fact]
        public void UseWalksToTheTargetAttacksAndSpendsTheAction()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var monster = MummyBasic(4, 1);
            SetSkills(monster, 0);
            Assert.True(StartCombat());
            // Actions are filled first so verification has nothing to object to.
            hero.PrimaryActions.SetToMax();
            var slot = hero.GetDefaultWeapon();
            var args = Args(hero, new Vector2Int(4, 1));
            var errors = new List<FunctionResultId>();
            // VerifyCaRun adds error ids to the list rather than throwing; an empty list means the
            // use may go ahead.
            slot.PowerPrefabInstance.VerifyCaRun(args, errors);
            Assert.Empty(errors);

            // The mummy at (4,1) is three cells away, so Use walks the hero to (3,1) beside it
            // before striking; the 2-point sword takes it from 5 to 3, and the action and one
            // combat use are spent.
            slot.PowerPrefabInstance.Use(args);
            Settle();
            Assert.Equal(new Vector2Int(3, 1), hero.AsMapObject.GridPosition);
            Assert.Equal(3, monster.HealthRef.Amount);
            Assert.False(hero.PrimaryActions.HasActionsLeft);
            Assert.Equal(1, slot.TimesUsedThisCombat);
            bool signalled = false;
            // The callback is seen only after Settle has let the animation component process the
            // signal.
            hero.GetComponent<CreatureAnimations>().PlaySignalCharacter(() => signalled = true);
            Settle();
            Assert.True(signalled);

            // A consumable card loses a charge, and its slot goes with the last one.
            var potion = Give<HealingPotionPower>(hero, PowerCase.Prefab(typeof(HealingPotionPower), CardGroupId.PotionCard, PowerTargetAcquireId.NTargets, p =>
            {
                p.GetComponent<BasePower>().IsConsumable = true;
                p.AddComponent<Healing>();
            }));
            // The potion targets the hero's own cell, and false marks the use as not a player
            // action; the slot is gone from hero.Powers afterwards.
            potion.Use(Args(hero, hero.AsMapObject.GridPosition, false));
            Settle();
            Assert.DoesNotContain(potion.PowerSlotRef, hero.Powers);
            NoErrors();
        }

        [Fact]
        public void VerifyCaRunRefusesBadTargets()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var monster = MummyBasic(2, 1);
            Assert.True(StartCombat());
            var sword = hero.GetDefaultWeapon().PowerPrefabInstance;
            // Builds the arguments for the hero against target and returns the collected error ids
            // without using the power.
            List<FunctionResultId> Verify(BasePower power, Vector2Int target, bool playerAction = true)
            {
                var errors = new List<FunctionResultId>();
                power.VerifyCaRun(Args(hero, target, playerAction), errors);
                return errors;
            }

            hero.PrimaryActions.SetToMax();
            // (1,3) is an empty cell and (1,1) holds the hero itself; neither gives the sword a
            // character to strike.
            Assert.Contains(FunctionResultId.ErrMustHaveCharacter, Verify(sword, new Vector2Int(1, 3)));
            Assert.Contains(FunctionResultId.ErrMustHaveCharacter, Verify(sword, new Vector2Int(1, 1)));
            // With one square per action, the path from (1,1) to the mummy at (6,4) is longer than
            // allowed.
            hero.PrimaryActions.MaxSquaresToMovePerAction = 1;
            var far = MummyBasic(6, 4);
            Assert.Contains(FunctionResultId.ErrPathHasTooManyNodes, Verify(sword, new Vector2Int(6, 4)));
            // With actions at zero, even the adjacent mummy is refused with ErrActionAlreadyDone.
            hero.PrimaryActions.SetToZero();
            Assert.Contains(FunctionResultId.ErrActionAlreadyDone, Verify(sword, new Vector2Int(2, 1)));

            // A power that must be cast in combat is refused while the turn state is None; the
            // state goes back to Combat for the checks below.
            var combatOnly = Give<BlockPower>(hero, PowerCase.Prefab(typeof(BlockPower), CardGroupId.HeroCard, PowerTargetAcquireId.None, null, PowerCastingRequiredStateId.MustBeInCombat));
            Turns.SetStateManually(CharacterTurnSystem.TurnBasedStateId.None);
            Assert.Contains(FunctionResultId.ErrWrongTurnBattle, Verify(combatOnly, new Vector2Int(1, 1), false));
            Turns.SetStateManually(CharacterTurnSystem.TurnBasedStateId.Combat);

            var big = MummyBasic(4, 3);
            // A 2x2 creature is refused by the kick. DivineShield refuses the enemy and is
            // unusable on the empty cell (1,4), and the heroism potion refuses the mummy but
            // accepts the hero's own cell.
            big.AsMapObject.Size = new Vector2Int(2, 2);
            var kick = Give<Barbarian_KickPower>(hero, PowerCase.Prefab(typeof(Barbarian_KickPower), CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, null));
            Assert.Contains(FunctionResultId.SizeMustBeOne, Verify(kick, new Vector2Int(4, 3), false));
            var shield = Give<DivineShieldPower>(hero, PowerCase.Prefab(typeof(DivineShieldPower), CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, null));
            Assert.Contains(FunctionResultId.InvalidTargetToUsePower, Verify(shield, new Vector2Int(2, 1), false));
            Assert.Contains(FunctionResultId.Unusable, Verify(shield, new Vector2Int(1, 4), false));
            var potion = Give<HeroismPotionPower>(hero, PowerCase.Prefab(typeof(HeroismPotionPower), CardGroupId.PotionCard, PowerTargetAcquireId.NTargets, null));
            Assert.Contains(FunctionResultId.PowerVerificationFailed_InvalidTargets, Verify(potion, new Vector2Int(2, 1), false));
            Assert.Empty(Verify(potion, new Vector2Int(1, 1), false));
            NoErrors();
        }

        [Fact]
        public void DamageRunesTheHeroBringsIntoABootedQuestRaiseHisHits()
        {
            // The profile's first hero holds both runes (+2 body, +1 magic) and a 3-damage fireball card.
            var body = PowerCase.Prefab(typeof(Rune_BodyDamagePower), CardGroupId.RuneCard, PowerTargetAcquireId.None, p => p.GetComponent<Rune_BodyDamagePower>().BonusDamage = 2);
            var magic = PowerCase.Prefab(typeof(Rune_MagicDamagePower), CardGroupId.RuneCard, PowerTargetAcquireId.None, null);
            var fireball = PowerCase.Prefab(typeof(FireballPower), CardGroupId.HeroCard, PowerTargetAcquireId.NTargets, p => { var d = p.AddComponent<Damage>(); d.Id = DamageId.Magic; d.MinAmount = d.MaxAmount = 3; });
            // The handler runs when the game scene loads during BootQuest, so the runes and the
            // card are added to the first starting hero's data before the quest builds its heroes
            // from it.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != SceneLoader.GameScene) return;
                PrefabLibrary.Instance.Runes = new[] { body, magic };
                var data = HeroCamp.SelectedStartingHeroes[0].HeroData;
                data.Runes.AddRange(PrefabLibrary.Instance.Runes.Select(r => r.GetComponent<GlobalAssetId>().Id));
                data.HeroCards.Add(fireball.GetComponent<GlobalAssetId>().Id);
                // The fireball is also put on the character prefab's clothes, so the spawned hero
                // holds a fireball power instance that Hit can find.
                PrefabLibrary.Instance.FindCharacter(data.Asset_Id).GetComponentInChildren<CreatureClothes>(true).HeroCards = new[] { fireball };
            };
            Assert.True(QuestScene.BootQuest(new QuestLevel().Room(5, 3).Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)));
            var heroes = QuestScene.Game.RegisteredHeroes.Select(h => h.GetComponent<Creature>()).ToList();
            // heroes[1] is the defender with skills at 0; heroes[0] attacks. The two 4s fit a base
            // weapon hit of 2 plus the body rune's 2, and the 3-point fireball plus the magic
            // rune's 1.
            SetSkills(heroes[1], 0);
            int Hit<T>() where T : BasePower => heroes[1].HealthRef.ReceiveDamageSource(heroes[0].Powers.First(s => s.PowerPrefabInstance is T).PowerPrefabInstance, heroes[0].AsMapObject).HealthLostAfterDamage;
            Assert.Equal((4, 4), (Hit<WeaponPower>(), Hit<FireballPower>()));
            NoErrors();
        }

        // ------------------------------------------------------------------ every power class

        public static IEnumerable<object[]> AllPowers() => PowerCase.All.Select(c => new object[] { c.Type.Name });

        [Fact]
        public void EveryPowerClassHasACase()
        {
            // Reflection over the assembly that defines BasePower: the names of all non-abstract
            // subclasses must equal the names of all cases. A class without a case fails here, and
            // so does a duplicate case, because it adds an extra entry; sorting both lists makes
            // the order irrelevant.
            var classes = typeof(BasePower).Assembly.GetTypes().Where(t => typeof(BasePower).IsAssignableFrom(t) && !t.IsAbstract).Select(t => t.Name).OrderBy(n => n).ToList();
            var covered = PowerCase.All.Select(c => c.Type.Name).OrderBy(n => n).ToList();
            Assert.Equal(classes, covered);
        }

        [Theory]
        [MemberData(nameof(AllPowers))]
        public void EveryPowerRunsAndTakesEffect(string powerName) => RunCase(PowerCase.All.Single(p => p.Type.Name == powerName));

        /// <summary>
        /// Shared runner: a fresh combat world, a Fight built for the case, the case's Run, then
        /// settling. Errors are checked after running and again after Check, so a failure is pinned
        /// to one step or the other.
        /// </summary>
        static void RunCase(PowerCase c)
        {
            CombatWorld();
            var fight = new Fight(c);
            c.Run(fight);
            fight.Settle();
            NoErrors();
            c.Check(fight);
            NoErrors();
        }

        // ------------------------------------------------------------------ edge cases

        public static IEnumerable<object[]> TwoAllyPowers() => new[] { "Potion_ArmorPower", "Potion_ResistancePower", "Potion_StoneskinPower",
            "Potion_MovementPower", "Potion_EnlargePower", "Potion_InvisiblePower", "InvisibilityPower" }.Select(n => new object[] { n });

        [Theory]
        [MemberData(nameof(TwoAllyPowers))]
        public void PowerUsedOnTwoAlliesIsUndoneOnBothWhenCombatEnds(string powerName)
        {
            CombatWorld();
            var f = new Fight(PowerCase.All.Single(p => p.Type.Name == powerName));
            // State gathers what these powers change: base defence, base magic resistance, move
            // range, size and whether the creature can be targeted directly.
            object State(Creature c) => (Attributes(c).BaseDefence, Attributes(c).BaseMagicResistance, c.PrimaryActions.MaxSquaresToMovePerAction, c.AsMapObject.Size, c.CanBeTargetedDirectly());
            var before = new[] { State(f.Ally), State(f.Hero) };
            // Fight.A and Fight.H are the ally's and the hero's cells. The hero's state must
            // change, and after EndCombat both must match their starting values.
            f.Use(Fight.A);
            f.Use(Fight.H);
            Assert.NotEqual(before[1], State(f.Hero));
            f.EndCombat();
            NoErrors();
            Assert.Equal(before, new[] { State(f.Ally), State(f.Hero) });
        }

        /// <summary>
        /// Starts a new case from the one for the named class, so an edge case keeps that case's
        /// setup and replaces only the steps it sets.
        /// </summary>
        static PowerCase Like(string name) => new PowerCase(PowerCase.All.Single(p => p.Type.Name == name));

        /// <summary>
        /// Deactivates every Floor object in the scene, so no free cell is left to place a creature
        /// on.
        /// </summary>
        static void NoFreeCell() { foreach (var floor in UnityEngine.Object.FindObjectsOfType<Floor>()) floor.gameObject.SetActive(false); }

        /// <summary>
        /// Verifies the fight's power against target as a non-player action and returns the error
        /// ids.
        /// </summary>
        static List<FunctionResultId> Verify(Fight f, Vector2Int target)
        {
            var errors = new List<FunctionResultId>();
            f.Power.VerifyCaRun(Args(f.Hero, target, false), errors);
            return errors;
        }

        /// <summary>
        /// BreakArmor keeps the hero's defence at 1 after a hit between monster and hero and the
        /// end of combat. Overwhelm used on the hero leaves the monster directly targetable, and
        /// the sacrifice power refuses an enemy. Enlarge accepts an ally with room. Mirror creates
        /// no creature and clone leaves no active events when no floor is free. Split shot at an
        /// empty cell leaves no active events.
        /// </summary>
        static readonly Dictionary<string, PowerCase> EdgeCases = new Dictionary<string, PowerCase>
        {
            ["BreakArmorBelowPenalty"] = new PowerCase(Like("BreakArmorPower")) { Arrange = f => Attributes(f.Hero).BaseDefence = 1,
                Run = f => { f.Hit(f.Monster, f.Hero); f.EndCombat(); }, Check = f => Assert.Equal(1, Attributes(f.Hero).BaseDefence) },
            ["OverwhelmByMonster"] = new PowerCase(Like("OverwhelmPower")) { Run = f => f.Use(Fight.H), Check = f => Assert.True(f.Monster.CanBeTargetedDirectly()) },
            ["SacrificeOnEnemy"] = new PowerCase(Like("Ruine_SacriificeForAttackPower")) { Check = f => Assert.Contains(FunctionResultId.InvalidTarget, Verify(f, Fight.M)) },
            ["EnlargeAllyWithRoom"] = new PowerCase(Like("Potion_EnlargePower")) { Check = f => Assert.Empty(Verify(f, Fight.A)) },
            ["MirrorWithNoFreeCell"] = new PowerCase(Like("Rune_MirrorPower")) { Run = f => { NoFreeCell(); f.Use(Fight.H); f.EndCombat(); }, Check = f => Assert.Null(f.NewCreature()) },
            ["CloneWithNoFreeCell"] = new PowerCase(Like("CloneEnemyOnAttackPower")) { Run = f => { NoFreeCell(); f.Hit(f.Hero, f.Monster); }, Check = f => Assert.Empty(Turns.ActiveEvents) },
            ["SplitShotAtEmptyCell"] = new PowerCase(Like("SplitShotPower")) { Run = f => f.Use(Fight.M, null, false, new Vector2Int(5, 5)), Check = f => Assert.Empty(Turns.ActiveEvents) },
        };

        /// <summary>
        /// The dictionary keys become theory data, so each edge case runs through RunCase and is
        /// reported separately.
        /// </summary>
        public static IEnumerable<object[]> EdgeCaseNames() => EdgeCases.Keys.Select(k => new object[] { k });

        [Theory]
        [MemberData(nameof(EdgeCaseNames))]
        public void PowerEdgeCasesKeepStateAndTurn(string name) => RunCase(EdgeCases[name]);

        [Fact]
        public void HeroAttackBonusOfTheProfileLeavesMonsterWeapons()
        {
            CombatWorld();
            // A profile attack bonus of 3 takes the barbarian's weapon from 2 to 5 minimum damage,
            // while the mummy's weapon keeps 1.
            PlayerProfile.Instance.ActiveProfile.QuestModifiers.HeroBonusAttackModifier = 3;
            int Damage(Creature c) => c.GetDefaultWeapon().PowerPrefabInstance.GetComponent<Damage>().MinAmount;
            Assert.Equal((5, 1), (Damage(Barbarian(1, 1)), Damage(MummyBasic(4, 4))));
        }

        [Fact]
        public void CreatureWithoutAttributesJoiningCombatDoesNotStallTheTurn()
        {
            CombatWorld();
            Barbarian(1, 1);
            MummyBasic(2, 1);
            Assert.True(StartCombat());
            // A monster skin loses its HeroAttributes and is spawned on the dungeon master's side
            // in the middle of combat; Settle must still return true.
            var skin = MonsterSkin("Blob", PrefabLibrary.SkeletonChickenId);
            UnityEngine.Object.DestroyImmediate(skin.GetComponent<HeroAttributes>());
            Spawn(skin, 5, 4, DM);
            Assert.True(Settle());
            NoErrors();
        }

        // ------------------------------------------------------------------ the monster AI

        [Fact]
        public void DungeonMasterAttacksAdjacentHeroThenApproachesAndEndsTurn()
        {
            CombatWorld();
            // The hero gets 10 health, zero actions per turn and skills at 0, so it does nothing
            // on its turns and its health shows whether the monsters hit.
            var hero = Spawn(Skin("Barbarian", PrefabLibrary.BarbarianId, CreatureTeamId.Heroes, 10, Sword()), 1, 1, Human);
            hero.GetComponentInChildren<CreatureClothes>().ActionsPerTurn = 0;
            SetSkills(hero, 0);
            var mummy = MummyBasic(2, 1);
            var chicken = SkeletonChicken(5, 4);
            // Enabling the dungeon master starts the monsters' turns. The wait ends once the
            // adjacent mummy has hurt the hero and the chicken has left (5,4), or after 3000
            // frames; the chicken must then be closer than 7 by DistanceXY.
            DM.enabled = true;
            EngineLoop.RunUntil(() => hero.HealthRef.Amount < 10 && chicken.AsMapObject.GridPosition != new Vector2Int(5, 4), 3000);
            NoErrors();
            Assert.True(hero.HealthRef.Amount < 10);
            Assert.NotEqual(new Vector2Int(5, 4), chicken.AsMapObject.GridPosition);
            Assert.True(Queries.DistanceXY(chicken.AsMapObject.GridPosition, hero.AsMapObject.GridPosition) < 7);
            NoErrors();
        }

        [Fact]
        public void AiCastsRandomEnemySpellsAndFirewallWithoutThrowing()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var caster = MummyBasic(4, 1);
            Assert.True(StartCombat());
            // The fireball gets a default Damage component and is marked for the AI's random-enemy
            // use. PrepareDataForStandAloneAction is called before each TryUsePower, including
            // after the hero dies.
            var fireball = PowerCase.Prefab(typeof(FireballPower), CardGroupId.AttackCard, PowerTargetAcquireId.NTargets, p => p.AddComponent<Damage>());
            fireball.GetComponent<BasePower>().AIHowToUse = AIUsagePowerId.RandomEnemy;
            caster.AddNewPower(fireball);
            var ai = caster.GetComponent<CreatureAI>();
            ai.PrepareDataForStandAloneAction();
            Assert.True(ai.TryUsePower(caster.Powers.First(s => s.OriginalPrefabRef == fireball)));
            Settle();
            Assert.True(hero.HealthRef.Amount < 10);

            // The firewall gets a prefab to place; the only enemy stands at (1,1), which is where
            // the Firewall must appear.
            var firewall = PowerCase.Prefab(typeof(FirewallPower), CardGroupId.AttackCard, PowerTargetAcquireId.NTargets, p => p.GetComponent<FirewallPower>().FirewallPrefab = PowerCase.FirewallPrefab());
            firewall.GetComponent<BasePower>().AIHowToUse = AIUsagePowerId.RandomEnemy;
            caster.AddNewPower(firewall);
            ai.PrepareDataForStandAloneAction();
            Assert.True(ai.TryUsePower(caster.Powers.First(s => s.OriginalPrefabRef == firewall)));
            Settle();
            Assert.NotNull(Area.TileAt<Firewall>(new Vector2Int(1, 1)));

            // With no enemy left the random-enemy choice finds nothing to do.
            hero.DieManually(false, false);
            Settle();
            ai.PrepareDataForStandAloneAction();
            // The same fireball call now returns false.
            Assert.False(ai.TryUsePower(caster.Powers.First(s => s.OriginalPrefabRef == fireball)));
            NoErrors();
        }
    }
}
