/*
 * Plays the tutorial quest from start to end inside the engine test harness. It builds a two-floor
 * level and boots the tutorial. After each hint appears, it gives the input that hint asks for and
 * checks that the next hint matches its localized key. Go, Command and Fight turn hero-level goals
 * into player input commands: Go paths a hero one move at a time, Command waits until that hero
 * holds the turn, and Fight alternates approaching and striking. Every wait goes through
 * EngineLoop.RunUntil with a frame cap, so a stuck step fails its assertion instead of hanging.
 */
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class TutorialTests : EngineTest
    {
        /// <summary>
        /// Shorthand for the turn system singleton, read fresh on each access.
        /// </summary>
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        /// <summary>
        /// Returns the text of objective indicator i, or null while that indicator is hidden, so
        /// callers can wait for a hint to appear, change or clear.
        /// </summary>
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
            // down to floor 1: a room with three start locations (where the tutorial's exit sets heroes down) and a spear trap.
            var level = new QuestLevel();
            // Fills the 20 x 6 floor-0 grid, x 0..19 and y 0..5, cell by cell.
            for (int x = 0; x <= 19; x++)
                for (int y = 0; y <= 5; y++)
                {
                    // Border cells are walls, and so are columns 6 and 11 except at y = 2; for
                    // example (6,2) stays floor so the door can be put there.
                    bool wall = x == 0 || y == 0 || x == 19 || y == 5 || ((x == 6 || x == 11) && y != 2);
                    level.Put(wall ? Board.WallId : Board.FloorId, x, y);
                }
            level.Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(QuestObjects.DoorId, 6, 2).Put(QuestObjects.DoorId, 11, 2).Put(PrefabLibrary.SkeletonChickenId, 9, 2)
                .Put(QuestTraps.SkullFateTrapId, 13, 4).Put(QuestTutorial.ChestId, 16, 4).Put(QuestTraps.SearchTileId, 16, 3)
                .Put(PrefabLibrary.ExitId, 18, 2).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 2, 2, 1)
                .NextFloor().Room(7, 4).Put(QuestTraps.SpearTrapId, 5, 2)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3);
            // On a failed boot, the last engine exception becomes the assertion message.
            Assert.True(QuestTutorial.Boot(level), EngineLoop.LastException?.ToString());
            var tutorial = Object.FindObjectOfType<TutorialManager>();
            // The door is fetched once so the test can check that it has no InteractableMapObject
            // during the camera step and gains one afterwards.
            var door = Map.Instance.MapAreaRef.TileAt<Door>(new Vector2Int(6, 2));

            // Step 1: move every hero.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) != null, 300));
            Assert.Equal(LocalizationManager.Localize("Tutorial.Instruction.MoveAllHeroes"), Hint(tutorial));
            // Each hero moves two cells right, from the start cells (1,1..3) to (3,1..3), still
            // left of the wall at x = 6; RunFrames(5) lets the command start before the next wait.
            for (int i = 0; i < 3; i++)
            {
                Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
                var hero = Turns.ActiveTurnCharacter;
                hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = hero.AsMapObject.GridPosition + new Vector2Int(2, 0) });
                EngineLoop.RunFrames(5);
            }

            // Step 2: the camera; the door cannot be used meanwhile.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) != null && Hint(tutorial).Contains(LocalizationManager.Localize("Tutorial.Instruction.HoldRightClick")), 600));
            // The door stays non-interactable until the camera step is done.
            Assert.Null(door.GetComponent<InteractableMapObject>());
            var camera = CameraManagement.Instance.transform;
            // Alternating +5 and -5 on x moves the camera every frame for 40 frames and leaves it
            // where it began; the failure message at the next wait shows the tutorial's moved
            // counter.
            for (int i = 0; i < 40; i++)
            {
                camera.localPosition += new Vector3(i % 2 == 0 ? 5f : -5f, 0f, 0f);
                EngineLoop.Frame();
            }

            // Step 3: open the door.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenDoor"), 600), tutorial.CameraConsideredMovedCounter + " " + Hint(tutorial));
            Assert.NotNull(door.GetComponent<InteractableMapObject>());
            // The hero at (3,2) is the one that started at (1,2) and moved two cells in step 1, so
            // it is in line with the door at (6,2).
            var opener = Map.Instance.MapAreaRef.TileAt<Creature>(new Vector2Int(3, 2));
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            // Makes the opener the active character first, and only then sends the interaction
            // once it holds the turn.
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = opener.AsMapObject.GridPosition });
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter == opener, 600));
            player.CreateCommand(new InputActions.Interact_InputCommand { TargetSquare = new Vector2Int(6, 2), UseFromPosition = new Vector2Int(5, 2) });

            // Step 4: the fight; first the turn order, with the big arrow on the active hero's turn icon.
            string click = LocalizationManager.Localize("Tutorial.Instruction.LeftClick");
            // Opening the door brings the chicken into view; the hint embeds the localized click
            // text as its format argument, and the next line checks that the big arrow is showing.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.TurnOrder", click), 1200), EngineLoop.LastException?.ToString() ?? Hint(tutorial));
            Assert.True(tutorial.IconIndicator.gameObject.activeSelf);
            Assert.Equal(CharacterTurnSystem.TurnBasedStateId.Combat, Turns.State);
            // Space is held for a single frame and then released, to dismiss the turn-order hint.
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Space, false);

            // Then the chicken's stats: the hint moves to the enemy.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.ViewHeroStats"), 1200), EngineLoop.LastException?.ToString() ?? Hint(tutorial));
            // The turn-icon arrow hides once the hint moves on to the enemy.
            Assert.False(tutorial.IconIndicator.gameObject.activeSelf);
            var chicken = Map.Instance.MapAreaRef.TileAt<Creature>(new Vector2Int(9, 2));
            // Mouse button 1 on the chicken's cell is expected to open the monster screen; the
            // test then waits for that screen's tutorial note before closing it with Escape.
            QuestTutorial.Click(new Vector2Int(9, 2), 1);
            Assert.True(UIMonsterScreen.Instance.IsVisible());
            Assert.True(EngineLoop.RunUntil(() => UIMonsterScreen.Instance.TutorialInstruction.activeSelf, 600));
            QuestTutorial.Key(KeyCode.Escape);

            // Then the fight itself, until the chicken falls.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.FightEnemy"), 600), Hint(tutorial));
            Fight(chicken);

            // Step 5: the second door.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenDoor"), 600), Hint(tutorial));
            // Heroes are sorted by x, largest first, so heroes[0] is the one furthest right and
            // nearest the second door.
            var heroes = Turns.Creatures.FindAll(c => c.Team == CreatureTeamId.Heroes);
            heroes.Sort((a, b) => b.AsMapObject.GridPosition.x - a.AsMapObject.GridPosition.x);
            foreach (var hero in heroes)
                hero.GetComponentInChildren<CreatureClothes>().NameInSentenceVO = new[] { AudioClip.Create("name", 441, 1, 44100, false) };
            // (10,2) is the floor cell just left of the door at (11,2).
            Go(heroes[0], new Vector2Int(10, 2));
            Command(heroes[0], new InputActions.Interact_InputCommand { TargetSquare = new Vector2Int(11, 2), UseFromPosition = new Vector2Int(10, 2) });

            // Step 6: the skull of fate takes the hero who steps on it, until opened.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.SkullOfFate"), 600), Hint(tutorial));
            // Stepping onto the skull trap at (13,4) must leave a hero held inside it; any hero
            // whose turn it is can then send the open command.
            Go(heroes[0], new Vector2Int(13, 4));
            Assert.NotNull(SkullOfFate.Instance.HeroTrappedInsideSkull);
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            Turns.ActiveTurnCharacter.PlayerOwnerRef.CreateCommand(new InputActions.OpenSkullFate_InputCommand());
            Assert.True(EngineLoop.RunUntil(() => SkullOfFate.Instance.HeroTrappedInsideSkull == null, 600));

            // Step 7: the chest, searched from the tile beside it.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenChest"), 900), Hint(tutorial));
            // (16,3) is the search tile beside the chest at (16,4), so walking onto it searches
            // the chest.
            Go(heroes[0], new Vector2Int(16, 3));

            // Step 8: the pouch, opened by a click on the loot bag and closed with a right click.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.OpenPouch"), 900), Hint(tutorial));
            // The pouch must be visible at once and then become interactive before the right click
            // (Mouse1) closes it.
            QuestTutorial.ClickLootBag();
            Assert.True(Pouch.Instance.IsVisible());
            Assert.True(EngineLoop.RunUntil(() => Pouch.Instance.IsVisibleAndInteractive(), 600));
            QuestTutorial.Key(KeyCode.Mouse1);

            // Step 9: every hero takes the exit, one after another from the cell before it.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial, 1) == LocalizationManager.Localize("Tutorial.Instruction.MoveToExit"), 900), Hint(tutorial));
            // Heroes go out in sorted order: each one walks to (17,2) and then uses the exit at
            // (18,2) from there.
            for (int i = 0; i < 3; i++)
            {
                Go(heroes[i], new Vector2Int(17, 2));
                Command(heroes[i], new InputActions.Interact_InputCommand { TargetSquare = new Vector2Int(18, 2), UseFromPosition = new Vector2Int(17, 2) });
            }
            // Map area index 1 is floor 1, where the exit sets the heroes down on the start cells.
            Assert.True(EngineLoop.RunUntil(() => Map.Instance.ActiveMapAreaIndex == 1, 900));

            // Step 10: the spear trap, sprung by a hero stepping on it, dismissed with a key.
            Go(heroes[0], new Vector2Int(5, 2));
            // On floor 1 the spear trap sits at (5,2), so the hero's walk there springs it before
            // this hint is expected.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.Trap", click), 900), Hint(tutorial));
            QuestTutorial.Key(KeyCode.Space);

            // Step 11: a hero's stats, by a right click on the active hero.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.ViewHeroStats"), 900), Hint(tutorial));
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            // Button 1 on the active hero's own cell opens the hero screen, and the objective hint
            // hides while that screen is open.
            QuestTutorial.Click(Turns.ActiveTurnCharacter.AsMapObject.GridPosition, 1);
            Assert.True(UIHeroScreen.Instance.IsVisible());
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == null, 600));
            QuestTutorial.Key(KeyCode.Escape);

            // Step 12: the last word, dismissed with a key; the walkthrough ends.
            Assert.True(EngineLoop.RunUntil(() => Hint(tutorial) == LocalizationManager.Localize("Tutorial.Instruction.DefeatEnemiesAndEscape", click), 900), Hint(tutorial));
            QuestTutorial.Key(KeyCode.Space);
            // After the last Space press no hint remains, and the first child of indicator 0 is
            // shown instead.
            Assert.Null(Hint(tutorial));
            Assert.True(tutorial.ObjectiveIndicators[0].GetChild(0).gameObject.activeSelf);
            // Engine exceptions the earlier waits did not report still fail the test here.
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        /// <summary>Gives a hero's player a command once that hero has the turn: outside combat, switching to it, or ending
        /// the others' turns until a new round gives it its action back.</summary>
        private static void Command(Creature hero, InputActions.InputCommand command)
        {
            // Tries at most 10 times; each pass waits for input, then either switches to the hero
            // or passes the turn.
            for (int n = 0; n < 10 && !(Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter == hero); n++)
            {
                Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 900), EngineLoop.LastException?.ToString());
                if (Turns.ActiveTurnCharacter == hero)
                    break;
                // A hero with actions left can be selected directly; one without them has to wait,
                // so the current turn is ended until a new round restores its actions.
                hero.PlayerOwnerRef.CreateCommand(hero.PrimaryActions.HasActionsLeft
                    ? new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = hero.AsMapObject.GridPosition }
                    : new InputActions.EndTurn_InputCommand());
                EngineLoop.RunFrames(5);
            }
            // Whatever happened in the loop, the command is sent only once this hero holds the
            // turn and input is open.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter == hero, 900), Turns.ActiveTurnCharacter + " " + hero);
            hero.PlayerOwnerRef.CreateCommand(command);
            EngineLoop.RunFrames(5);
        }

        /// <summary>Walks a hero to a cell, a move's worth at a time.</summary>
        private static void Go(Creature hero, Vector2Int cell)
        {
            // Makes at most 10 moves, and stops early when the hero reaches the cell or its object
            // turns inactive.
            for (int n = 0; n < 10 && hero.gameObject.activeSelf && hero.AsMapObject.GridPosition != cell; n++)
            {
                // Paths are found again on each pass from the hero's current cell, never walking
                // over allies; a null path fails the test with the hero, its cell and the target
                // in the message.
                var path = Queries.FindPathTo(hero.AsMapObject, cell, PathSearchStyleId.NoWalkingOverAllies);
                Assert.True(path != null, hero.name + hero.AsMapObject.GridPosition + " -> " + cell);
                // Cutting the path to one action's reach lets each loop pass be a single move
                // command.
                path.ClampToDistance(hero.PrimaryActions.MaxSquaresToMovePerAction);
                Command(hero, new InputActions.Move_InputCommand { GridPosition = path.LastCell });
                // Waiting until both event queues are empty lets triggered effects such as traps
                // finish before the next path is computed.
                Assert.True(EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, 900));
            }
        }

        /// <summary>Combat turns: each hero hits the monster when beside it, walks up to it otherwise, until it falls.</summary>
        private static void Fight(Creature monster)
        {
            // Records each hero turn's name, cell and the monster's health, which becomes the
            // failure message if the monster survives 60 turns.
            var log = new System.Text.StringBuilder();
            for (int n = 0; n < 60 && monster.gameObject.activeInHierarchy; n++)
            {
                // Monster turns play out during this wait, which ends at a hero's turn or when the
                // monster's object is inactive.
                Assert.True(EngineLoop.RunUntil(() => !monster.gameObject.activeInHierarchy || (Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter.Team == CreatureTeamId.Heroes), 1200));
                if (!monster.gameObject.activeInHierarchy)
                    break;
                var hero = Turns.ActiveTurnCharacter;
                var me = hero.AsMapObject;
                log.Append(hero.name + me.GridPosition + " hp" + monster.HealthRef.Amount + "; ");
                if (Queries.IsTargetAdjacentTo(me, monster.AsMapObject))
                {
                    // Attacks with the first power whose prefab instance is a WeaponPower, aimed
                    // at the monster's cell from the hero's own cell.
                    int sword = hero.Powers.FindIndex(p => p.PowerPrefabInstance is WeaponPower);
                    hero.PlayerOwnerRef.CreateCommand(new InputActions.UsePower_InputCommand { PowerIndex = (byte)sword, TargetSquare = monster.AsMapObject.GridPosition, UseFromPosition = me.GridPosition });
                }
                else
                {
                    Vector2Int? best = null;
                    // Keeps the last cell, in AdjacentCells order, that is next to the monster,
                    // can be stood on and has a path; earlier matches are overwritten.
                    foreach (var offset in Queries.AdjacentCells)
                    {
                        var cell = monster.AsMapObject.GridPosition + offset;
                        if (Queries.CanCreatureStandOnTile(me, cell) && Queries.FindPathTo(me, cell, PathSearchStyleId.NoWalkingOverAllies) != null)
                            best = cell;
                    }
                    var path = best == null ? null : Queries.FindPathTo(me, best.Value, PathSearchStyleId.NoWalkingOverAllies);
                    // With no reachable cell beside the monster, the hero ends its turn rather
                    // than stalling the loop.
                    if (path == null)
                        hero.PlayerOwnerRef.CreateCommand(new InputActions.EndTurn_InputCommand());
                    else
                    {
                        path.ClampToDistance(hero.PrimaryActions.MaxSquaresToMovePerAction);
                        hero.PlayerOwnerRef.CreateCommand(new InputActions.Move_InputCommand { GridPosition = path.LastCell });
                    }
                }
                EngineLoop.RunFrames(5);
            }
            Assert.False(monster.gameObject.activeInHierarchy, log.ToString());
        }
    }
}
