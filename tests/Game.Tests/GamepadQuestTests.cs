using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;

namespace GameTests
{
    public class GamepadQuestTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        private static void Press(ButtonControl button)
        {
            InputState.Press(button);
            EngineLoop.Frame();
            InputState.Release(button);
            EngineLoop.RunFrames(20);
        }

        [Fact]
        public void PadMovesCursorHeroCardsAndCamera()
        {
            var pad = InputSystem.AddDevice<Gamepad>();
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3);
            Assert.True(PadQuest.Boot(level), EngineLoop.LastException?.ToString());
            Press(pad.selectButton); // the first press makes the pad the primary one
            Assert.NotNull(GamepadManager.Instance.PrimaryGamepad);
            var input = GameGamepadInput.Instance;
            Assert.True(EngineLoop.RunUntil(() => input.InitFinished && Turns.IsAvaiableForPlayerInput(), 600));
            Assert.False(PlayerInput.Instance.enabled);
            var cards = UIPowerManager.Instance;
            var hero = Turns.ActiveTurnCharacter;
            var start = hero.AsMapObject.GridPosition;

            // B hides the hand, X shows it, B hides it again.
            Press(pad.bButton);
            Assert.False(cards.CardsAreInVisiblePosition_Gamepad);
            Press(pad.xButton);
            Assert.True(cards.CardsAreInVisiblePosition_Gamepad);
            Press(pad.bButton);
            Assert.False(cards.CardsAreInVisiblePosition_Gamepad);

            // LEFTSTICK puts the cursor on the active hero; the d-pad steps it one cell at a time.
            Press(pad.leftStickButton);
            Assert.Equal(start, input.CursorGridPosition);
            Press(pad.dpad.right);
            Press(pad.dpad.right);
            Press(pad.dpad.down);
            var target = start + new Vector2Int(2, 1);
            Assert.Equal(target, input.CursorGridPosition);

            // A on the free cell shows the walk path, A again walks the hero there.
            Press(pad.aButton);
            Assert.True(WalkPath.Instance.IsVisibleFor(target));
            Press(pad.aButton);
            Assert.True(EngineLoop.RunUntil(() => hero.AsMapObject.GridPosition == target && Turns.IsAvaiableForPlayerInput(), 900), "hero at " + hero.AsMapObject.GridPosition);

            // The left stick walks the cursor back over the board.
            InputState.Set(pad.leftStick, Vector2.left);
            Assert.True(EngineLoop.RunUntil(() => input.CursorGridPosition.x < target.x, 120), "cursor at " + input.CursorGridPosition);
            InputState.Set(pad.leftStick, Vector2.zero);

            // X shows the hand; d-pad left wraps to its last card, skip turn; A plays it and the turn passes.
            Press(pad.xButton);
            Assert.True(cards.CardsAreInVisiblePosition_Gamepad);
            Press(pad.dpad.left);
            var skip = cards.Layout.GetChild(cards.HighlightedCardIndex).GetComponent<UIPower>();
            Assert.IsType<SkipTurnPower>(skip.PowerRef);
            var next = Turns.ActiveTurnCharacter; // the move ended the first hero's turn
            Assert.NotSame(hero, next);
            Press(pad.aButton);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveTurnCharacter != next && Turns.IsAvaiableForPlayerInput(), 900), "the turn never passed");

            // The right stick scrolls the camera.
            var camera = CameraManagement.Instance.transform;
            float x = camera.localPosition.x;
            InputState.Set(pad.rightStick, Vector2.right);
            EngineLoop.RunFrames(30);
            InputState.Set(pad.rightStick, Vector2.zero);
            EngineLoop.RunFrames(5);
            Assert.True(camera.localPosition.x > x + 1f, "camera " + x + " -> " + camera.localPosition.x);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void PadHandDropsToItsHiddenPlaceOnAMonstersTurn()
        {
            var pad = InputSystem.AddDevice<Gamepad>();
            var level = new QuestLevel().Room(7, 4).Put(PrefabLibrary.SkeletonChickenId, 6, 2)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3);
            Assert.True(PadQuest.Boot(level), EngineLoop.LastException?.ToString());
            Press(pad.selectButton);
            Assert.True(EngineLoop.RunUntil(() => GameGamepadInput.Instance.InitFinished && Turns.IsAvaiableForPlayerInput(), 600));
            var cards = UIPowerManager.Instance;
            Assert.True(cards.CardsAreInVisiblePosition_Gamepad);

            // The heroes end their turns until the chicken's comes; the raised hand then drops out of sight.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                var active = Turns.ActiveTurnCharacter;
                if (active?.Team == CreatureTeamId.Heroes && Turns.IsAvaiableForPlayerInput() && !active.PlayerOwnerRef.HasCommandsWaiting())
                    active.PlayerOwnerRef.CreateCommand(new InputActions.EndTurn_InputCommand());
                return active?.Team == CreatureTeamId.Monsters;
            }, 3000), "no monster's turn came");
            var layout = cards.Layout.GetComponent<RectTransform>();
            Assert.True(EngineLoop.RunUntil(() => (layout.anchoredPosition - cards.LayoutAtHiddenPos).magnitude < 1f, 60), "the hand stays at " + layout.anchoredPosition);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
