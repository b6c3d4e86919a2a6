/*
 * Plays whole quests as a scripted player and checks both the outcome and what ends up in the
 * saved profile. Each test boots a level through QuestScene, and Play then steps the engine frame
 * by frame. Whenever a hero waits for input, PlayHeroTurn queues a single command: attack, move,
 * take the exit, or end the turn. Every decision and every new monster turn is appended to the
 * turns transcript, which the tests search by substring. Console output is captured from
 * construction until Dispose, which prints the transcript and any exception text to the test
 * output.
 */
using System.Collections.Generic;
using System.IO;
using D_I_V_I_N_E;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace GameTests
{
    public class QuestTests : EngineTest
    {
        /// <summary>
        /// Test output sink; it is written only in Dispose, once the test has finished.
        /// </summary>
        private readonly ITestOutputHelper output;
        private readonly StringWriter log = new StringWriter();
        /// <summary>
        /// The writer that was in place before the constructor swapped it out; Dispose puts it back
        /// so later code prints normally.
        /// </summary>
        private readonly TextWriter console = System.Console.Out;
        private readonly List<string> turns = new List<string>();
        /// <summary>
        /// Set by the defeat test before Play. When true, PlayHeroTurn ends every hero turn without
        /// acting.
        /// </summary>
        private bool giveUp;

        public QuestTests(ITestOutputHelper output)
        {
            this.output = output;
            // Console is process-wide, so the redirect happens before any boot so that engine logs
            // land in log.
            System.Console.SetOut(log);
        }

        public override void Dispose()
        {
            // The transcript is dumped whether the test passed or failed.
            foreach (var t in turns) output.WriteLine(t);
            var text = log.ToString();
            // Only the text from the first "[Exception]" marker onward is shown. Min stops
            // Substring from running past the end: with 5000 characters logged and the marker at
            // 4000, 1000 characters are printed.
            int i = text.IndexOf("[Exception]");
            if (i >= 0) output.WriteLine(text.Substring(i, System.Math.Min(3000, text.Length - i)));
            System.Console.SetOut(console);
            base.Dispose();
        }

        /// <summary>The real TestQuest boot (GameBoot → profile 0, three heroes → GameBoard + Game) on the level the editor saved, run until Game plays.
        /// The library holds its MummyBasic as QuestScene holds the chicken.</summary>
        private static global::Game BootTestQuest()
        {
            // The mummy is made a library prefab in the Enemies group and given a fresh
            // SkeletonDataAsset on its SkeletonAnimation child. Adding it to ExtraPrefabs lets the
            // booted level place it.
            var mummy = Creatures.MonsterSkin("MummyBasic", PrefabLibrary.MummyBasicId, 5);
            mummy.AddComponent<MapPrefab>().LibraryGroup = PrefabLibraryGroup.Enemies;
            mummy.GetComponentInChildren<Spine.Unity.SkeletonAnimation>().skeletonDataAsset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            QuestScene.ExtraPrefabs.Add(mummy);
            Assert.True(QuestScene.BootQuest(QuestLevel.TestQuest()));
            return QuestScene.Game;
        }

        /// <summary>
        /// Read on every use, so it always follows the turn system of the current boot.
        /// </summary>
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;

        /// <summary>The exit of the saved test quest.</summary>
        private static readonly Vector2Int Exit = new Vector2Int(7, 7);

        /// <summary>What a player does on a hero's turn, through the commands PlayerInput queues: attack an adjacent monster, walk up to one, or walk into the exit.</summary>
        private void PlayHeroTurn(Vector2Int exit)
        {
            // Commands go through the hero's owning player, just as PlayerInput's would.
            var hero = Turns.ActiveTurnCharacter;
            var owner = hero.PlayerOwnerRef;
            if (giveUp)
            {
                owner.CreateCommand(new InputActions.EndTurn_InputCommand());
                turns.Add(hero.name + " ends the turn (" + hero.HealthRef.Amount + " health)");
                return;
            }
            var me = hero.AsMapObject;
            // Only the first creature on the Monsters team is ever chased or attacked, so with
            // several monsters the order of Turns.Creatures decides which one.
            Creature monster = Turns.Creatures.Find(c => c.Team == CreatureTeamId.Monsters);
            if (monster != null && Queries.IsTargetAdjacentTo(me, monster.AsMapObject))
            {
                // Uses the first power whose prefab instance is a WeaponPower, passed to the
                // command by index.
                int sword = hero.Powers.FindIndex(p => p.PowerPrefabInstance is WeaponPower);
                owner.CreateCommand(new InputActions.UsePower_InputCommand { PowerIndex = (byte)sword, TargetSquare = monster.AsMapObject.GridPosition, UseFromPosition = me.GridPosition });
                turns.Add(hero.name + " hits " + monster.name + " at " + monster.AsMapObject.GridPosition + " (" + monster.HealthRef.Amount + " health)");
                return;
            }
            // Heroes head for the monster while one remains, and for the exit afterwards.
            var target = monster != null ? monster.AsMapObject.GridPosition : exit;
            Vector2Int? best = null;
            // Picks the neighbour of the target that is standable, reachable without walking over
            // allies, and nearest the hero by DistanceXY. Because the comparison is strict, a tie
            // keeps the cell that came first in AdjacentCells.
            foreach (var offset in Queries.AdjacentCells)
            {
                var cell = target + offset;
                if (Queries.CanCreatureStandOnTile(me, cell) && Queries.FindPathTo(me, cell, PathSearchStyleId.NoWalkingOverAllies) != null
                    && (best == null || Queries.DistanceXY(cell, me.GridPosition) < Queries.DistanceXY(best.Value, me.GridPosition)))
                    best = cell;
            }
            // With no monster left, the exit is used when no neighbour is reachable or the hero
            // already stands next to the exit tile. UseFromPosition then falls back to the hero's
            // own cell.
            if (monster == null && (best == null || Queries.IsCellAdjacentTo(me.GridPosition, Map.Instance.MapAreaRef.TileAt<ExitTile>(exit).GetComponent<MapObject>())))
            {
                owner.CreateCommand(new InputActions.Interact_InputCommand { TargetSquare = exit, UseFromPosition = best ?? me.GridPosition });
                turns.Add(hero.name + " takes the exit at " + exit);
            }
            else if (best != null)
            {
                // The path is clamped to one action's reach, so a long walk spreads over several
                // turns, each of which picks its target again.
                var path = Queries.FindPathTo(me, best.Value, PathSearchStyleId.NoWalkingOverAllies);
                path.ClampToDistance(hero.PrimaryActions.MaxSquaresToMovePerAction);
                owner.CreateCommand(new InputActions.Move_InputCommand { GridPosition = path.LastCell });
                turns.Add(hero.name + " moves " + me.GridPosition + " -> " + path.LastCell);
            }
            else
            {
                // No reachable cell next to the target, so the turn passes instead of stalling the
                // loop.
                owner.CreateCommand(new InputActions.EndTurn_InputCommand());
                turns.Add(hero.name + " ends the turn");
            }
        }

        /// <summary>Runs the quest frame by frame; on each hero turn that waits for input, the player acts. Stops at the end state.</summary>
        private string Play(Vector2Int exit, int maxFrames = 20000)
        {
            // Remembers the previous frame's active character, so a monster's turn is logged once
            // when it starts rather than on every frame.
            Creature lastActive = null;
            // Stops at the frame budget, when the state leaves "Playing", or on the first engine
            // exception.
            for (int f = 0; f < maxFrames && QuestScene.GameState == "Playing" && EngineLoop.ExceptionCount == 0; f++)
            {
                EngineLoop.Frame();
                var active = Turns.ActiveTurnCharacter;
                if (active != null && active != lastActive && active.Team == CreatureTeamId.Monsters)
                    turns.Add(active.name + "'s turn (" + Turns.State + ")");
                lastActive = active;
                // Acts only when the turn system accepts input and the owner has no queued
                // command. Without the second check, a fresh command would be queued every frame
                // while the last one is still pending.
                if (active != null && active.Team == CreatureTeamId.Heroes && Turns.IsAvaiableForPlayerInput() && !active.PlayerOwnerRef.HasCommandsWaiting())
                    PlayHeroTurn(exit);
            }
            // Any exception fails the test even if the quest reached an end state.
            Assert.Equal(0, EngineLoop.ExceptionCount);
            return QuestScene.GameState;
        }

        /// <summary>The profile as saved on disk.</summary>
        internal static PlayerProfile.ProfileData Saved()
        {
            // Reads the profile back from storage rather than using the in-memory copy, so the
            // assertions check what was written.
            return (PlayerProfile.ProfileData)AbstractStorage.Load(PlayerProfile.GetDirectoryForProfiles("Profile0"));
        }

        /// <summary>Presses Space once the end screen takes input, and runs until the next scene has loaded.</summary>
        internal static void Continue(string scene)
        {
            // 200 frames let the end screen start taking input. Space is then held for exactly one
            // frame, giving a single press.
            EngineLoop.RunFrames(200);
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.Frame();
            Input.SetKey(KeyCode.Space, false);
            // Waits up to 600 frames for the named scene to report loaded.
            Assert.True(EngineLoop.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).isLoaded, 600));
        }

        [Fact]
        public void QuestPlaysFromLoadThroughCombatToVictory()
        {
            var game = BootTestQuest();
            Assert.Equal(3, (int)game.RegisteredHeroes.Count);

            Assert.Equal("Victory", Play(Exit));
            Assert.Contains(turns, t => t.StartsWith("SkeletonChicken's turn (Combat)"));
            Assert.Contains(turns, t => t.Contains(" hits SkeletonChicken"));
            Assert.Contains(turns, t => t.Contains(" hits MummyBasic"));
            // Each of the three heroes logs its own exit, hence at least three.
            Assert.True(turns.FindAll(t => t.Contains("takes the exit")).Count >= 3);

            EngineLoop.Frame();
            var saved = Saved();
            // Progress for quest id 1, the test quest.
            var progress = saved.QuestProgressList.Find(q => q.Asset_Id.Id == 1);
            Assert.Equal(1, progress.CompletedAttempts);
            Assert.Equal(0, progress.FailedAttempts);
            Assert.All(saved.UnlockedHeroes, h => Assert.False(h.HasDeathPenalty));
            // The test quest's id is 1, the practise arena, where rest and death penalties stay as they were.
            Assert.All(saved.UnlockedHeroes, h => Assert.Equal(0, h.WellRestedFactor));
            Assert.False(HeroCamp.IsVictoriousFromGulak);

            Continue(SceneLoader.HeroCamp);
            // After returning to camp the game scene is unloaded and no Creature remains, inactive
            // ones included.
            Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(SceneLoader.GameScene).isLoaded);
            Assert.Empty(Object.FindObjectsOfType<Creature>(true));
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void StairsTakeThePartyToTheNextFloor()
        {
            // Floor 0: the start and stairs at (7,4) down to (2,2) on floor 1; floor 1: stairs back up at (2,2), the exit at (7,4).
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(PrefabLibrary.StairsId, 7, 4).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 2, 2, 1)
                .NextFloor().Room(7, 4)
                .Put(PrefabLibrary.StairsId, 2, 2).WithByte(MapData.StoredPropertyId.ExitTileState_Byte, (byte)ExitTile.State.DecorationOnly)
                .Put(PrefabLibrary.ExitId, 7, 4);
            Assert.True(QuestScene.BootQuest(level));
            // The party starts on map area 0.
            Assert.Equal(0, Map.Instance.ActiveMapAreaIndex);

            // On floor 0, (7,4) holds the stairs, so "taking the exit" there walks the party down.
            // On floor 1 the same cell is the real exit.
            Assert.Equal("Victory", Play(new Vector2Int(7, 4)));
            Assert.Equal(1, Map.Instance.ActiveMapAreaIndex);
            // Three heroes take the stairs and then three take the exit, so at least six.
            Assert.True(turns.FindAll(t => t.Contains("takes the exit")).Count >= 6);
        }

        [Fact]
        public void WinningTheTutorialRecordsTheVictory()
        {
            var level = new QuestLevel().Room(7, 4)
                .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3)
                .Put(PrefabLibrary.ExitId, 7, 4);
            Assert.True(QuestScene.BootQuest(level));
            // The tutorial map has its own entry in the database, outside the quests in order.
            var profiles = PlayerProfile.Instance;
            // Registers a tutorial entry with id 999 and points the session's last quest at it, so
            // the victory is booked against that entry.
            var tutorial = profiles.QuestDatabase_FullGame.TutorialMap = new QuestDatabase.LevelData { UniqueId = new AssetId(999) };
            profiles.ActiveProfile.AddNewQuestProgress(tutorial);
            profiles.ActiveProfile.Session.LastQuestId = tutorial.UniqueId;

            Assert.Equal("Victory", Play(new Vector2Int(7, 4)));
            EngineLoop.Frame();
            Assert.Equal(1, Saved().QuestProgressList.Find(q => q.Asset_Id.Id == 999).CompletedAttempts);
        }

        [Fact]
        public void QuestEndsInDefeatWhenAllHeroesFall()
        {
            // The heroes only end their turns.
            BootTestQuest();
            // Heroes only pass their turns, so the monsters wear the party down.
            giveUp = true;
            // The final quest: a defeat there must not count as sparing the Gulak.
            PlayerProfile.Instance.ActiveProfile.Session.LastQuestId = PrefabLibrary.FinalQuestId;
            // Index 0 is relabelled with the final quest's id to match LastQuestId, so the
            // assertions below read that entry.
            PlayerProfile.Instance.ActiveProfile.QuestProgressList[0].Asset_Id = PrefabLibrary.FinalQuestId;

            // A larger frame budget, because defeat takes many monster turns.
            Assert.Equal("Defeat", Play(Exit, 200000));
            EngineLoop.Frame();
            var saved = Saved();
            Assert.Equal(1, saved.QuestProgressList[0].FailedAttempts);
            Assert.Equal(0, saved.QuestProgressList[0].CompletedAttempts);
            // Unlike the victory, the defeat leaves every unlocked hero with a death penalty.
            Assert.All(saved.UnlockedHeroes, h => Assert.True(h.HasDeathPenalty));
            Assert.False(HeroCamp.IsVictoriousFromGulak);

            Continue(SceneLoader.HeroCamp);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
