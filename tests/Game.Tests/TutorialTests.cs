using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class TutorialTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        private static string Hint(TutorialManager tutorial, int i = 0)
        {
            var indicator = tutorial.ObjectiveIndicators[i];
            return indicator.gameObject.activeSelf ? indicator.GetComponentInChildren<TMP_Text>().text : null;
        }

        [Fact]
        public void TutorialHintsAdvanceStepByStep()
        {
            // Floor 0: three rooms in a row, split by walls at x = 6 and x = 11 with doors at (6,2) and (11,2); a skeleton chicken
            // waits in the second; the third holds the skull trap (13,4), a chest (16,4) searched from (16,3) and the exit (18,2)
            // down to floor 1, a room with a spear trap.
            var level = new QuestLevel();
            for (int x = 0; x <= 19; x++)
                for (int y = 0; y <= 5; y++)
                {
                    bool wall = x == 0 || y == 0 || x == 19 || y == 5 || ((x == 6 || x == 11) && y != 2);
                    level.Put(wall ? Board.WallId : Board.FloorId, x, y);
                }
            level.Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(QuestObjects.DoorId, 6, 2).Put(QuestObjects.DoorId, 11, 2).Put(PrefabLibrary.SkeletonChickenId, 9, 2)
                .Put(QuestTraps.SkullFateTrapId, 13, 4).Put(QuestTutorial.ChestId, 16, 4).Put(QuestTraps.SearchTileId, 16, 3)
                .Put(PrefabLibrary.ExitId, 18, 2).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 2, 2, 1)
                .NextFloor().Room(7, 4).Put(QuestTraps.SpearTrapId, 5, 2);
            Assert.True(QuestTutorial.Boot(level), EngineLoop.LastException?.ToString());
            var tutorial = Object.FindObjectOfType<TutorialManager>();
            var door = Map.Instance.MapAreaRef.TileAt<Door>(new Vector2Int(6, 2));

            // Step 1: move every hero.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) != null, 300));
            Assert.Equal(LocalizationManager.Localize("Tutorial.Instruction.MoveAllHeroes"), Hint(tutorial));
            for (int i = 0; i < 3; i++)
            {
                Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
                var hero = Turns.ActiveTurnCharacter;
                hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = hero.AsMapObject.GridPosition + new Vector2Int(2, 0) });
                EngineLoop.RunFrames(5);
            }

            // Step 2: the camera; the door cannot be used meanwhile.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) != null && Hint(tutorial).Contains(LocalizationManager.Localize("Tutorial.Instruction.HoldRightClick")), 600));
            Assert.Null(door.GetComponent<InteractableMapObject>());
            var camera = CameraManagement.Instance.transform;
            for (int i = 0; i < 40; i++)
            {
                camera.localPosition += new Vector3(i % 2 == 0 ? 5f : -5f, 0f, 0f);
                EngineLoop.Frame();
            }

            // Step 3: open the door.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenDoor"), 600), tutorial.CameraConsideredMovedCounter + " " + Hint(tutorial));
            Assert.NotNull(door.GetComponent<InteractableMapObject>());
            var opener = Map.Instance.MapAreaRef.TileAt<Creature>(new Vector2Int(3, 2));
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = opener.AsMapObject.GridPosition });
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter == opener, 600));
            player.CreateCommand(new InputActions.Interact_InputCommand { TargetSquare = new Vector2Int(6, 2), UseFromPosition = new Vector2Int(5, 2) });

            // Step 4: the fight; first the turn order, with the big arrow on the active hero's turn icon.
            string click = LocalizationManager.Localize("Tutorial.Instruction.LeftClick");
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.TurnOrder", click), 1200), EngineLoop.LastException?.ToString() ?? Hint(tutorial));
            Assert.True(tutorial.IconIndicator.gameObject.activeSelf);
            Assert.Equal(CharacterTurnSystem.TurnBasedStateId.Combat, Turns.State);
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Space, false);

            // Then the chicken's stats: the hint moves to the enemy.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.ViewHeroStats"), 1200), EngineLoop.LastException?.ToString() ?? Hint(tutorial));
            Assert.False(tutorial.IconIndicator.gameObject.activeSelf);
            QuestTutorial.Click(new Vector2Int(9, 2), 1);
            Assert.True(UIMonsterScreen.Instance.IsVisible());
            Assert.True(EngineLoop.RunUntil(() => UIMonsterScreen.Instance.TutorialInstruction.activeSelf, 600));
            QuestTutorial.Key(KeyCode.Escape);

            // Then the fight itself: the hint moves onto the chicken.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.FightEnemy"), 600), Hint(tutorial));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
