using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class TutorialTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        private static string Hint(TutorialManager tutorial)
        {
            var indicator = tutorial.ObjectiveIndicators[0];
            return indicator.gameObject.activeSelf ? indicator.GetComponentInChildren<TMP_Text>().text : null;
        }

        [Fact]
        public void TutorialHintsAdvanceStepByStep()
        {
            QuestObjects.Register();
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(QuestObjects.DoorId, 7, 2);
            Assert.True(QuestScene.BootQuest(level, tutorial: true));
            var tutorial = Object.FindObjectOfType<TutorialManager>();
            var door = Map.Instance.MapAreaRef.TileAt<Door>(new Vector2Int(7, 2));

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
                camera.localPosition += new Vector3(2f, 0f, 0f);
                EngineLoop.Frame();
            }

            // Step 3: open the door.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenDoor"), 600));
            Assert.NotNull(door.GetComponent<InteractableMapObject>());
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
