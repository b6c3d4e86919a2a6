/*
 * Boots small quests built on a 7x4 room with three start locations. It checks what a searchable
 * container, key chest, bookcase-hidden secret door or cage does when a hero reaches the tile
 * beside it. Move drives the player's commands: it switches the active hero to the one on a cell,
 * orders a move and waits until the turn system has no active or waiting events and the hero has
 * stopped. Every assertion after it therefore reads a settled game state. Monster finds a spawned
 * monster by name, and each test ends by requiring zero engine exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>Searchables and hidden things in a running quest: a hero walks onto a search tile (or trigger) and the object next to it reacts.</summary>
    public class ContainerTests : EngineTest
    {
        private static CharacterTurnSystem Turns => CharacterTurnSystem.Instance;
        private static MapArea Area => Map.Instance.MapAreaRef;

        /// <summary>A 7x4 room with the three heroes on the left (1,1), (1,2), (1,3).</summary>
        private static QuestLevel Room() => new QuestLevel().Room(7, 4)
            .Put(Board.StartLocationId, 1, 1).Put(Board.StartLocationId, 1, 2).Put(Board.StartLocationId, 1, 3);

        /// <summary>The player picks the hero on heroCell and moves it to target (InputActions' ChangeActiveCharacter and Move), then the turn system settles.</summary>
        private static Creature Move(Vector2Int heroCell, Vector2Int target)
        {
            // Waits until the turn system accepts player input.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput(), 600));
            // The active character's owning player issues both commands.
            var player = Turns.ActiveTurnCharacter.PlayerOwnerRef;
            player.CreateCommand(new InputActions.ChangeActiveCharacter_InputCommand { GridPosition = heroCell });
            // Waits until the hero switch has taken effect and input is open again.
            Assert.True(EngineLoop.RunUntil(() => Turns.IsAvaiableForPlayerInput() && Turns.ActiveTurnCharacter.AsMapObject.GridPosition == heroCell, 600));
            var hero = Turns.ActiveTurnCharacter;
            player.CreateCommand(new InputActions.Move_InputCommand { GridPosition = target });
            // Gives the move a few frames to begin, so the idle check below cannot pass before the
            // hero has started moving.
            EngineLoop.RunFrames(5);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0 && !hero.GetComponent<GridMovement>().IsMoving, 900), "the turn system stays busy");
            // After the hero stops, the search may still queue events, so a few more frames and a
            // second idle wait let those finish too.
            EngineLoop.RunFrames(5);
            Assert.True(EngineLoop.RunUntil(() => Turns.ActiveEvents.Count == 0 && Turns.WaitingEvents.Count == 0, 900), "the turn system stays busy");
            return hero;
        }

        /// <summary>
        /// Returns null when no monster with that name is on the monsters' team.
        /// </summary>
        private static Creature Monster(string name) => Turns.Creatures.FirstOrDefault(c => c.name == name && c.Team == CreatureTeamId.Monsters);

        // Coins, a monster handed to the dungeon master, or nothing. An open tomb has no lid left to lift: its search threw and held the turn forever.
        [Theory]
        [InlineData("Chest", (int)Chest.State.HasLoot, 2, 3, null)]
        [InlineData("Chest", (int)Chest.State.HasMonster, 0, 0, "ChestMonster")]
        [InlineData("Tomb", (int)Tomb.State.SealedWithLoot, 1, 3, null)]
        [InlineData("Tomb", (int)Tomb.State.SealedWithEnemy, 0, 0, "MummyBasic")]
        [InlineData("Tomb", (int)Tomb.State.OpenAndEmpty, 0, 0, null)]
        [InlineData("CorpseLoot", -1, 0, 1, null)]
        public void SteppingOnASearchTileSearchesTheContainerBesideIt(string kind, int state, int minCoins, int maxCoins, string monster)
        {
            var id = kind == "Chest" ? QuestContainers.ChestId : kind == "Tomb" ? QuestContainers.TombId : QuestContainers.CorpseLootId;
            var level = Room().Put(QuestContainers.SearchTileId, 3, 2).Put(id, 4, 2);
            // Chests and tombs read their state from different stored property ids.
            if (state >= 0)
                level.WithByte(kind == "Chest" ? MapData.StoredPropertyId.ChestState_Byte : MapData.StoredPropertyId.TombState_Byte, (byte)state);
            Assert.True(QuestContainers.BootQuest(level));
            var tile = Area.TileAt<SearchTile>(new Vector2Int(3, 2));
            Assert.Equal(kind, tile.SearchableTile.GetType().Name);

            Move(new Vector2Int(1, 2), new Vector2Int(3, 2));

            // A search tile is deactivated once its container has been searched.
            Assert.False(tile.gameObject.activeSelf);
            Assert.InRange(QuestScene.Game.CoinsCollected, minCoins, maxCoins);
            if (monster != null)
            {
                var spawned = Monster(monster);
                Assert.NotNull(spawned);
                Assert.Equal(PlayerId.ComputerDungeonMaster, spawned.PlayerOwnerRef.Id);
            }
            else
                Assert.DoesNotContain(Turns.Creatures, c => c.Team == CreatureTeamId.Monsters);
            if (kind == "CorpseLoot")
                Assert.Equal(CorpseLoot.State.Looted, ((CorpseLoot)tile.SearchableTile).CurrentState);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void AKeyChestGivesItsStoredKey()
        {
            var level = Room().Put(QuestContainers.SearchTileId, 3, 2)
                .Put(QuestContainers.ChestSpecialItemsId, 4, 2).WithByte(MapData.StoredPropertyId.SpecialItem_Byte, (byte)ChestSpecialItems.SpecialLootId.GoldKey);
            Assert.True(QuestContainers.BootQuest(level));
            var chest = Area.TileAt<ChestSpecialItems>(new Vector2Int(4, 2));

            Move(new Vector2Int(1, 2), new Vector2Int(3, 2));

            Assert.Equal(new[] { ChestSpecialItems.SpecialLootId.GoldKey }, QuestScene.Game.SpecialItemsCollected);
            Assert.Equal("GoldKey(Clone)", chest.SpecialItemRoot.GetChild(0).name);
            Assert.True(chest.Opened[0].activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void ABookcaseSlidesToRevealASecretDoorThatLeadsToItsPartner()
        {
            // Bookcase on (5,2) over a secret door; its partner on (7,4). The search tile is on (4,2).
            var level = Room().Put(QuestContainers.SearchTileId, 4, 2).Put(QuestContainers.BookcaseId, 5, 2)
                .Put(QuestContainers.SecretDoorId, 5, 2).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 7, 4)
                .Put(QuestContainers.SecretDoorId, 7, 4).WithPosition(MapData.StoredPropertyId.TileLink0_Position, 5, 2);
            Assert.True(QuestContainers.BootQuest(level));
            var door = Area.TileAt<SecretDoor>(new Vector2Int(5, 2));
            Assert.False(door.RootVisuals.activeSelf);

            // Stepping onto (4,2) slides the bookcase from (5,2) to (6,2) and makes the secret
            // door under it visible.
            Move(new Vector2Int(1, 2), new Vector2Int(4, 2));
            Assert.Null(Area.TileAt<Bookcase>(new Vector2Int(5, 2)));
            Assert.NotNull(Area.TileAt<Bookcase>(new Vector2Int(6, 2)));
            Assert.True(door.RootVisuals.activeSelf);

            // Another hero takes the revealed door and comes out beside its partner.
            var hero = Move(new Vector2Int(1, 1), new Vector2Int(5, 2));
            // Vector2Int.Distance of exactly 1, compared to 3 decimal places, means the hero ends
            // on a cell orthogonally next to the partner door at (7,4).
            Assert.Equal(1, Vector2Int.Distance(hero.AsMapObject.GridPosition, new Vector2Int(7, 4)), 3);
            Assert.True(hero.gameObject.activeSelf);
            Assert.True(Area.TileAt<SecretDoor>(new Vector2Int(7, 4)).RootVisuals.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }

        [Fact]
        public void SearchingACageFreesItsPrisoner()
        {
            var level = Room().Put(QuestContainers.SearchTileId, 3, 2).Put(QuestContainers.CageId, 4, 2);
            Assert.True(QuestContainers.BootQuest(level));
            var cage = Area.TileAt<CageWithPrisoner>(new Vector2Int(4, 2));
            // The prisoner appears some frames after the quest boots, so the test waits for it
            // before checking its name.
            Assert.True(EngineLoop.RunUntil(() => cage.Prisoner != null, 60));
            Assert.Equal("Archer", cage.Prisoner.name);

            Move(new Vector2Int(1, 2), new Vector2Int(3, 2));

            Assert.True(cage.IsOpen);
            Assert.Equal(new[] { PrefabLibrary.ArcherId }, QuestScene.Game.ReleasedHeroesFromCage);
            Assert.False(cage.Prisoner.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
