/*
 * Places a level-up marker at (3,2) in a quest room with three start locations and moves the first
 * active hero onto it. It counts TextMeshPro objects reading "Level Up" to check that the marker
 * shows one text, that the text later disappears, and that no text appears when a hero steps off
 * and back on.
 */
using System.Linq;
using GameTests.Support;
using TMPro;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class LevelUpTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        /// <summary>
        /// Counts every loaded TextMeshPro in the scene whose text is exactly "Level Up".
        /// </summary>
        private static int LevelUpTexts() => Object.FindObjectsOfType<TextMeshPro>().Count(t => t.text == "Level Up");

        [Fact]
        public void TheFirstHeroOnTheMarkerGetsOneLevelUpText()
        {
            // Registered before the level is built, so the marker id can be placed.
            PadCamp.RegisterLevelUp();
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(PadCamp.LevelUpId, 3, 2);
            Assert.True(QuestScene.BootQuest(level), "" + EngineLoop.LastException);

            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var hero = Turns.ActiveTurnCharacter;
            hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = new Vector2Int(3, 2) });
            Assert.True(EngineLoop.RunUntil(() => LevelUpTexts() == 1, 600), "no Level Up text");
            // Waits until the text is gone and the game accepts input again before the next move.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && LevelUpTexts() == 0, 900));

            // It fires once: the hero stepping off and back on gets nothing more.
            hero = Turns.ActiveTurnCharacter;
            hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = new Vector2Int(4, 2) });
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && hero.AsMapObject.GridPosition == new Vector2Int(4, 2), 900));
            hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = new Vector2Int(3, 2) });
            // Assert.False here means that no such text appeared during the whole 300-frame wait.
            Assert.False(EngineLoop.RunUntil(() => LevelUpTexts() > 0, 300));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
