/*
 * Boots small quests built in code and drives heroes through player input commands to test map
 * objects: a stuck door, mechanical doors, a lever linked to a door, and a perception check tile.
 * Interact is the shared driver. It waits for the turn system to accept input, makes the hero on
 * the given cell active, issues the interaction, and then waits until the player's commands and
 * both turn event queues have drained, so each assertion sees a settled board.
 */
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class MapObjectTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        /// <summary>
        /// Returns the component of type T on the tile at (x, y) of the loaded map area; the tests
        /// read a null result as the object being gone.
        /// </summary>
        private static T At<T>(int x, int y) where T : MonoBehaviour => Map.Instance.MapAreaRef.TileAt<T>(new Vector2Int(x, y));

        /// <summary>The player picks the hero on heroCell and has it interact with target (InputActions' ChangeActiveCharacter and Interact), then the turn system settles.</summary>
        private static void Interact(Vector2Int heroCell, Vector2Int target)
        {
            // Every wait is capped at 600 frames and fails the test if the condition never holds.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = heroCell });
            // Changing the active hero is itself a queued command, so this wait also checks that
            // the active character now stands on heroCell.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter.AsMapObject.GridPosition == heroCell, 600));
            player.CreateCommand(new InputActions.Interact_InputCommand { TargetSquare = target, UseFromPosition = heroCell });
            Assert.True(EngineLoop.RunUntil(() => !player.HasCommandsWaiting(), 600));
            // A few free frames let the interaction raise its turn events before the wait below
            // checks that the active and waiting queues are both empty.
            EngineLoop.RunFrames(5);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, 600), "the turn system stays busy");
        }

        [Fact]
        public void DoorsJamOrOpenAndALeverFreesAMechanicalDoor()
        {
            QuestObjects.Register();
            // A 7x4 room with three start cells in column 1 and the doors next to them in column
            // 2; the lever at (1,4) stores a tile link to the stuck mechanical door at (2,4).
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(QuestObjects.DoorId, 2, 1).WithBool(MapData.StoredPropertyId.IsStuck_Bool, true)
                .Put(QuestObjects.MechanicalDoorId, 2, 2).WithBool(MapData.StoredPropertyId.IsStuck_Bool, false)
                .Put(QuestObjects.MechanicalDoorId, 2, 4).WithBool(MapData.StoredPropertyId.IsStuck_Bool, true)
                .Put(QuestObjects.LeverId, 1, 4).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 2, 4);
            Assert.True(QuestScene.BootQuest(level));

            // A jammed door with no portcullis to shake: it stays shut and the turn goes on.
            Interact(new Vector2Int(1, 1), new Vector2Int(2, 1));
            // After the attempt the stuck door is still a dynamic path blocker, so it stayed
            // closed.
            Assert.Equal(PathBlockingType.Dynamic, At<Door>(2, 1).GetComponent<MapObject>().IsPathBlocker);
            Assert.False(At<Creature>(1, 1).PrimaryActions.HasActionsLeft, "the interaction spent no action");

            // The mechanical door stored as not stuck opens.
            Assert.False(At<MechanicalDoor>(2, 2).IsStuck);
            Interact(new Vector2Int(1, 2), new Vector2Int(2, 2));
            // An opened mechanical door no longer resolves on its tile, so the lookup returns
            // null.
            Assert.Null(At<MechanicalDoor>(2, 2));

            // The lever's linked door, stored as stuck, is freed by the pull.
            var linked = At<MechanicalDoor>(2, 4);
            Assert.True(linked.IsStuck);
            // The hero at (1,3) stands next to the lever at (1,4); pulling it marks the lever
            // triggered and clears IsStuck on the door that its TileLink0 position points to.
            Interact(new Vector2Int(1, 3), new Vector2Int(1, 4));
            Assert.True(At<Lever>(1, 4).IsTriggered);
            Assert.False(linked.IsStuck);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void PerceptionCheckRollsWhenAHeroStepsOnItAndASuccessGivesACoin()
        {
            QuestObjects.Register();
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(QuestObjects.PerceptionCheckId, 4, 2);
            Assert.True(QuestScene.BootQuest(level));
            var check = At<PerceptionCheck>(4, 2);
            var game = QuestScene.Game;

            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var hero = Turns.ActiveTurnCharacter;
            hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = new Vector2Int(4, 2) });
            // The check hides its clothes object once it has rolled, which is what this wait
            // watches for.
            Assert.True(EngineLoop.RunUntil(() => !check.ClothesRef.activeSelf, 600), "the check did not roll");
            EngineLoop.RunFrames(200);
            int coins = game.CoinsCollected;
            // The move triggers one roll, which gives either no coin or one.
            Assert.InRange(coins, 0, 1);

            // Each roll is an even chance; every success adds one coin.
            var args = new MoveStepArgs { CreatureRef = hero.AsMapObject };
            // Calling the waiting-event handler directly replays forty rolls without moving the
            // hero; forty even-chance rolls average 20 coins, and the 5 to 35 range leaves wide
            // room for chance.
            for (int i = 0; i < 40; i++)
                check.OnWaitingEventExecuted(args);
            int after = game.CoinsCollected;
            Assert.InRange(after - coins, 5, 35);
            EngineLoop.RunFrames(300);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
