/*
 * Builds a board with map, random layout, game-object builder and room content components, then
 * checks that a generated room, an added second room and a connection between them become named
 * room objects. All of them stay hidden until one room is shown together with its attachments. The
 * board starts inactive, so all four components are added before any of them initializes.
 */
using UnityEngine;
using Xunit;

namespace GameTests
{
    public class LayoutTests : EngineTest
    {
        [Fact]
        public void LayoutRoomsAndConnectionBecomeRoomObjects()
        {
            var board = new GameObject("Board");
            board.SetActive(false);
            board.AddComponent<Map>();
            var layout = board.AddComponent<MapRandomLayoutGeneration>();
            var builder = board.AddComponent<MapGameObjectsBuilder>();
            board.AddComponent<RoomContentGenerator>();
            board.SetActive(true);

            // Build yields a single room at (0,0) sized 12x12; the second room starts at x 13,
            // which leaves column 12 free for the door at (12,4) opening to the right.
            layout.Build();
            var first = Assert.Single(layout.FinalRooms);
            Assert.Equal((0, 0, 12, 12), (first.X, first.Y, first.Width, first.Height));
            var second = layout.BuildRoom(13, 2, 4, 5);
            layout.FinalRooms.Add(second);
            var door = layout.BuildConnectionBetweenRooms(first, second, new Vector2Int(12, 4), DungeonAreaExpandDirectionId.Right);
            layout.FinalRoomConnections.Add(door);
            Assert.Equal(new[] { first, second }, door.AttachedRooms);
            Assert.Same(door, Assert.Single(first.AttachedRooms));
            Assert.True(door.IsConnectionRoom);

            // The builder names rooms first and connections after, so the door becomes the third
            // object at index 2.
            builder.Build();
            builder.BuildSkins();
            EngineLoop.Frame();
            Assert.Equal(new[] { "Room 0", "Room 1", "Connection Room 2" }, builder.AllRooms.ConvertAll(r => r.name));
            Assert.Same(builder.AllRooms[2], door.RoomRef);
            Assert.All(builder.AllRooms, r => Assert.False(r.gameObject.activeSelf));

            // Showing the first room also activates its attached door, but not the room on the
            // door's far side.
            first.RoomRef.ShowRoomWithAttachments();
            Assert.True(first.RoomRef.gameObject.activeSelf && door.RoomRef.gameObject.activeSelf);
            Assert.False(second.RoomRef.gameObject.activeSelf);
            Assert.Equal(0, EngineLoop.ExceptionCount);
        }
    }
}
