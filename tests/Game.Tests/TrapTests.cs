/*
 * Builds small walled rooms with QuestLevel, boots them through QuestScene.BootQuest and drives
 * heroes with the same input commands the player sends, then checks health, cells and trap state.
 * Each test registers the trap prefabs before booting, since the level refers to them by library
 * id. Heroes() zeroes the heroes' skills so the outcomes of rolls are fixed. Move waits for the
 * turn system to take input, switches the active hero, orders the walk and calls Settle. Settle
 * runs frames until no turn events are queued or active and fails the test on any engine
 * exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class TrapTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        private static Creature HeroAt(int x, int y) => Map.Instance.MapAreaRef.TileAt<Creature>(new Vector2Int(x, y));

        /// <summary>The heroes on the start cells (1,1), (1,2), (1,3), with every d10 skill at 0 so each save, defence and test fails.</summary>
        private static Creature[] Heroes()
        {
            // The order matches the start locations Room puts down, so index 0 is the hero on
            // (1,1), 1 on (1,2) and 2 on (1,3).
            var heroes = new[] { HeroAt(1, 1), HeroAt(1, 2), HeroAt(1, 3) };
            foreach (var hero in heroes)
                Creatures.SetSkills(hero, 0);
            return heroes;
        }

        /// <summary>
        /// Floor from (1,1) to (w,4) inside a ring of wall; Room(7), for example, has walls on
        /// columns 0 and 8 and rows 0 and 5. The three start cells run up column 1.
        /// </summary>
        private static QuestLevel Room(int w) => new QuestLevel().Room(w, 4)
            .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3);

        /// <summary>The player picks the hero and orders a move (InputActions' ChangeActiveCharacter and Move); then the turn system settles.</summary>
        private static void Move(Creature hero, int x, int y)
        {
            // Commands go through the active character's owner, so the wait for input must come
            // before that owner is read.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            // The move order applies to the active character, so the hero is made active first and
            // the next wait checks that the switch took effect.
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = hero.AsMapObject.GridPosition });
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter == hero, 600));
            var from = hero.AsMapObject.GridPosition;
            player.CreateCommand(new InputActions.Move_InputCommand { GridPosition = new Vector2Int(x, y) });
            // Only the first step off the start cell is awaited; Settle then plays out the rest of
            // the walk and any trap the hero hits.
            Assert.True(EngineLoop.RunUntil(() => hero.AsMapObject.GridPosition != from, 300), "the hero did not move");
            Settle();
        }

        private static (Creature, Creature, Creature) Three(Creature[] h) => (h[0], h[1], h[2]);

        private static void Settle()
        {
            // A few frames pass before the queues are checked, so the check does not pass at once
            // before the last command's events have been queued.
            EngineLoop.RunFrames(5);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, 1200), "the turn system stays busy");
            // The last exception is the failure message, so a crash inside a trap shows up here.
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        [Fact]
        public void SpearFearAndSanityTrapsStopTheHeroAndActOnAFailedRoll()
        {
            QuestTraps.Register();
            // One trap per row in column 3, each on the path of one hero walking right from column
            // 1 to column 5.
            var level = Room(7).Put(QuestTraps.SpearTrapId, 3, 1).Put(QuestTraps.FearTrapId, 3, 2).Put(QuestTraps.SanityTrapId, 3, 3);
            Assert.True(QuestScene.BootQuest(level));
            var (a, b, c) = Three(Heroes());

            // Spear: the walk stops on the trap, the save fails, 3 damage.
            Move(a, 5, 1);
            // The walk ends on the trap, not on (5,1); health goes from 10 to 7 after the 3
            // damage.
            Assert.Equal(new Vector2Int(3, 1), a.AsMapObject.GridPosition);
            Assert.Equal(7, a.HealthRef.Amount);
            // The spear trap found at (3,1) is inactive once it has fired.
            Assert.False(Map.Instance.MapAreaRef.TileAt<SpearTrap>(new Vector2Int(3, 1), false).gameObject.activeSelf);

            // Fear: the walk stops, the courage test plays, no damage.
            Move(b, 5, 2);
            Assert.Equal(new Vector2Int(3, 2), b.AsMapObject.GridPosition);
            Assert.Equal(10, b.HealthRef.Amount);

            // Sanity: a failed test turns the hero on its ally next to it for one sword blow (2), and back.
            Move(c, 5, 3);
            Assert.Equal(new Vector2Int(3, 3), c.AsMapObject.GridPosition);
            // The sanity test and its one blow take many frames; 200 are run before Settle waits
            // out the remaining events.
            EngineLoop.RunFrames(200);
            Settle();
            // b stands on (3,2), next to c on (3,3), so b takes the blow: 10 - 2 = 8. c ends on
            // the heroes' team again, unhurt.
            Assert.Equal(8, b.HealthRef.Amount);
            Assert.Equal(CreatureTeamId.Heroes, c.Team);
            Assert.Equal(10, c.HealthRef.Amount);
        }

        [Fact]
        public void RemoteTriggerFiresItsArrowTrapAndTheSkullHoldsAHeroUntilOpenedOrTheEscapePotion()
        {
            QuestTraps.Register();
            // WithPosition adds to the object put last, so TileLink0_Position belongs to the
            // trigger at (3,1) and points at the arrow trap on (7,1).
            var level = Room(7)
                .Put(QuestTraps.RemoteTriggerId, 3, 1).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 7, 1)
                .Put(QuestTraps.ArrowTrapId, 7, 1)
                .Put(QuestTraps.SkullFateTrapId, 3, 2).Put(QuestTraps.SkullFateTrapId, 3, 3);
            Assert.True(QuestScene.BootQuest(level));
            var skull = QuestTraps.Skull();
            var (a, b, c) = Three(Heroes());
            foreach (var hero in new[] { b, c })
                hero.GetComponentInChildren<CreatureClothes>().NameInSentenceVO = new[] { AudioClip.Create("name", 441, 1, 44100, false) };

            // The arrow flies from its cell to the hero who crossed the trigger: 2 damage.
            Move(a, 5, 1);
            // The arrow's 2 damage: 10 - 2 = 8.
            Assert.Equal(8, a.HealthRef.Amount);

            // The skull takes the hero off the board; opening it puts the hero back with 1 healed (no cap) or 1 lost.
            Move(b, 5, 2);
            Assert.Same(b.AsMapObject, skull.HeroTrappedInsideSkull);
            Assert.False(b.gameObject.activeSelf);
            // The open command carries no target; it is sent through the active character's owner,
            // whoever that is.
            Turns.ActiveTurnCharacter.PlayerOwnerRef.CreateCommand(new InputActions.OpenSkullFate_InputCommand());
            Settle();
            Assert.Null(skull.HeroTrappedInsideSkull);
            Assert.True(b.gameObject.activeSelf);
            // Either outcome is possible: 9 is the lost point, 11 the healed one, which also shows
            // the heal is not capped at 10.
            Assert.Contains(b.HealthRef.Amount, new[] { 9, 11 });

            // The escape potion frees the hero with no heal or hit.
            Move(c, 5, 3);
            Assert.Same(c.AsMapObject, skull.HeroTrappedInsideSkull);
            // The potion is given to a and used on a's own cell; it still frees c, who comes back
            // on the skull's cell (3,3) with health unchanged.
            var potion = Creatures.Give<Potion_EscapeSkullPower>(a, Creatures.Power<Potion_EscapeSkullPower>("EscapeSkull", CardGroupId.PotionCard, PowerTargetAcquireId.None, PowerCastingTypeId.NoTarget));
            potion.Use(new UsePowerArgs { Caster = a.AsMapObject, TargetPosition = a.AsMapObject.GridPosition, IsPlayerAction = true });
            Settle();
            Assert.Null(skull.HeroTrappedInsideSkull);
            Assert.True(c.gameObject.activeSelf);
            Assert.Equal(10, c.HealthRef.Amount);
            Assert.Equal(new Vector2Int(3, 3), c.AsMapObject.GridPosition);
        }

        [Fact]
        public void SearchTilesSwingTheAxeFireTheDragonAndServeTheFeast()
        {
            QuestTraps.Register();
            // Each search tile sits just left of its trap: axe (4,1) with tile (3,1), feast (7,1)
            // with (6,1), flamethrower (5,3) with (4,3).
            var level = Room(9)
                .Put(QuestTraps.HugeAxeId, 4, 1).Put(QuestTraps.SearchTileId, 3, 1)
                .Put(QuestTraps.FeastId, 7, 1).Put(QuestTraps.SearchTileId, 6, 1)
                .Put(QuestTraps.FlamethrowerId, 5, 3).Put(QuestTraps.SearchTileId, 4, 3);
            Assert.True(QuestScene.BootQuest(level));
            var (a, b, c) = Three(Heroes());

            // The axe: 5 damage to the hero who stepped on its tile.
            Move(a, 3, 1);
            // The axe's 5 damage: 10 - 5 = 5.
            Assert.Equal(5, a.HealthRef.Amount);

            // The dragon burns the three cells to its left: the hero on the tile and the one behind.
            Move(b, 3, 3);
            // b goes first so it is already on (3,3), behind c on (4,3), when c's step fires the
            // flamethrower; each loses 2.
            Move(c, 4, 3);
            Assert.Equal(8, c.HealthRef.Amount);
            Assert.Equal(8, b.HealthRef.Amount);

            // The feast heals its 4 once.
            Move(a, 6, 1);
            // a had 5 after the axe; the feast's 4 makes 9.
            Assert.Equal(9, a.HealthRef.Amount);
            Assert.Equal(global::Feast.State.Revealed, Map.Instance.MapAreaRef.TileAt<global::Feast>(new Vector2Int(7, 1)).CurrentState);
        }

        [Fact]
        public void AFirewallThatEndsTheCombatWhileStillBeingBornGoesOutWhenTheBirthEnds()
        {
            QuestTraps.Register();
            // The two birth effects are slowed before boot so the birth is still playing when the
            // combat ends.
            foreach (var name in new[] { "FirewallBorn1", "FirewallBorn2" })
                Resources.Load<GameObject>("Prefabs/Effects/" + name).GetComponent<VisualEffectClientObject>().Framerate = 1;
            Assert.True(QuestScene.BootQuest(Room(7).Put(PrefabLibrary.SkeletonChickenId, 4, 2)));
            Assert.True(Creatures.StartCombat());
            Creatures.SetSkills(Monsters()[0], 0);
            var a = HeroAt(1, 1);
            var power = Creatures.Give<FirewallPower>(a, Creatures.Power<FirewallPower>("Firewall", CardGroupId.AttackCard, PowerTargetAcquireId.CastToPositionWithDirection, PowerCastingTypeId.CastOnGround));
            power.FirewallPrefab = PowerCase.FirewallPrefab();
            // The damage is fixed at 5 so the single hit does not depend on a roll.
            power.FirewallPrefab.GetComponent<Damage>().MinAmount = power.FirewallPrefab.GetComponent<Damage>().MaxAmount = 5;
            power.MaxSteps = 1;
            // The fire on (4,2) kills the only monster; the combat ends while the fire's 3 s birth still plays.
            power.Use(new UsePowerArgs { Caster = a.AsMapObject, TargetPosition = new Vector2Int(4, 2), Direction = Vector2Int.right, IsPlayerAction = true });
            Assert.True(EngineLoop.RunUntil(() => power.Spawned.Count == 3, 300));
            // The walls are copied out, since Spawned shrinks when a fire goes out.
            var walls = power.Spawned.ToArray();
            // State None means the turn-based combat has ended; this must happen within 150
            // frames.
            Assert.True(EngineLoop.RunUntil(() => Turns.State == CharacterTurnSystem.TurnBasedStateId.None || EngineLoop.ExceptionCount > 0, 150));
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
            EngineLoop.RunFrames(240);
            Assert.All(walls, w => Assert.False(w.activeSelf));
            // After the birth, every wall is inactive and holds no visual effect, not even an
            // inactive one.
            Assert.All(walls, w => Assert.Empty(w.GetComponentsInChildren<IVisualEffect>(true)));
        }

        /// <summary>
        /// Counts the ghost copies; the rooms here hold no other monsters unless one is put in.
        /// </summary>
        private static Creature[] Monsters() => Object.FindObjectsOfType<Creature>().Where(x => x.Team == CreatureTeamId.Monsters).ToArray();

        [Fact]
        public void AMirrorCopiesItsSearcherAsAGhostMonster()
        {
            QuestTraps.Register();
            // The mirror at (4,2) is searched from the tile at (3,2), which hero 1 reaches by
            // walking right from (1,2).
            Assert.True(QuestScene.BootQuest(Room(7).Put(QuestTraps.MirrorId, 4, 2).Put(QuestTraps.SearchTileId, 3, 2)));
            var hero = Heroes()[1];
            Move(hero, 3, 2);
            // Exactly one monster exists afterwards; it has 10 health, is marked as a summon and
            // has the hero's asset id.
            var copy = Assert.Single(Monsters());
            Assert.Equal(10, copy.HealthRef.Amount);
            Assert.True(copy.GetComponentInChildren<CreatureClothes>().IsSummon);
            Assert.Equal(hero.GetComponentInChildren<GlobalAssetId>().Id.Id, copy.GetComponentInChildren<GlobalAssetId>().Id.Id);
        }

        [Fact]
        public void TheGrandMirrorCopiesEveryLivingHeroBesideIt()
        {
            QuestTraps.Register();
            // No hero moves: the wait is for three copies, one per hero.
            Assert.True(QuestScene.BootQuest(Room(9).Put(QuestTraps.MirrorGrandId, 8, 1)));
            Assert.True(EngineLoop.RunUntil(() => Monsters().Length == 3, 600));
            // Its four cells run down the column left of it: (7,1) to (7,4).
            Assert.All(Monsters(), g => Assert.Equal(7, g.AsMapObject.GridPosition.x));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void AFirewallBurnsTheCreatureOnItAndTheOneThatStepsIn()
        {
            QuestTraps.Register();
            Assert.True(QuestScene.BootQuest(Room(7)));
            var (a, b, c) = Three(Heroes());
            var power = Creatures.Give<FirewallPower>(a, Creatures.Power<FirewallPower>("Firewall", CardGroupId.AttackCard, PowerTargetAcquireId.CastToPositionWithDirection, PowerCastingTypeId.CastOnGround));
            power.FirewallPrefab = PowerCase.FirewallPrefab();
            power.MaxSteps = 1;
            // Cast to the right through (2,2): fire on (1,2), (2,2), (3,2); the hero on (1,2) burns at once.
            power.Use(new UsePowerArgs { Caster = a.AsMapObject, TargetPosition = new Vector2Int(2, 2), Direction = Vector2Int.right, IsPlayerAction = true });
            Assert.True(EngineLoop.RunUntil(() => power.Spawned.Count == 3, 300));
            Settle();
            Assert.Equal(9, b.HealthRef.Amount);

            // A hero who walks into the fire is stopped there and burned; that fire goes out.
            Move(c, 3, 2);
            var cell = c.AsMapObject.GridPosition;
            // c, walking from (1,3), is stopped on row 2 in the fire, loses 1, and that fire
            // leaves Spawned (3 to 2); 120 frames later no Firewall is left on its cell.
            Assert.Equal(2, cell.y);
            Assert.Equal(9, c.HealthRef.Amount);
            Assert.Equal(2, power.Spawned.Count);
            EngineLoop.RunFrames(120);
            Assert.Null(Map.Instance.MapAreaRef.TileAt<Firewall>(cell));
        }
    }
}
