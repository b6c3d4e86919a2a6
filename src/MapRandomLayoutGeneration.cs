/*
 * Builds a random dungeon layout as plain grid data. Generate calls BuildMainPath, which places a
 * starting room at the origin and then chains rooms off the previous one, a random number per
 * entry of RoomSizePoolsInOrderOfCreation; if any step fails, the lists are cleared and the whole
 * path is retried. ExpandOnceRandomRoomsToMakeMoreMazeLike then grows side rooms off path rooms.
 * Each growth step goes through Expand, which tries sizes and directions in random order. It
 * places the new room one wall tile away from the previous one and records a connection entry for
 * the wall tile between them. Results accumulate in FinalRooms and FinalRoomConnections, which
 * MapGameObjectsBuilder reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates random rooms given some constraints and in addition provides easy to use API for coder.
/// </summary>
public class MapRandomLayoutGeneration : SingletonMonoBehaviour<MapRandomLayoutGeneration>
{
    /// <summary>
    /// A rectangle of floor tiles covering X..X+Width-1 and Y..Y+Height-1. The same type also
    /// stands for a connection, which BuildConnectionBetweenRooms creates with only
    /// ConnectionPoint, direction and the two linked rooms set.
    /// </summary>
    public class MapLayoutRoom
    {
        public Room RoomRef { get; set; }
        public int X;
        public int Y;
        public int Width;
        public int Height;
        /// <summary>
        /// Filled both ways by BuildConnectionBetweenRooms: a room lists its connection entries and
        /// a connection lists its two rooms.
        /// </summary>
        public List<MapLayoutRoom> AttachedRooms = new List<MapLayoutRoom>();
        /// <summary>
        /// 0 for the starting room; Expand sets each new room to its source room's depth plus one.
        /// </summary>
        public int DungeonDepthFromStartingPoint;
        /// <summary>
        /// Left null by BuildRoom, so it stays null for the starting room and for the room made by
        /// Build; Expand sets it on every room it creates.
        /// </summary>
        public DungeonAreaExpandDirectionId? DirectionItExpanded;
        public bool IsAdditionalEdgeRoom = false;

        public bool IsConnectionRoom = false;
        public Vector2Int ConnectionPoint;
        public MapLayoutRoom ConnectFromRoomA = null;
        public MapLayoutRoom ConnectToRoomB = null;
    }

    /// <summary>
    /// Rooms in creation order: the starting room, then the main path in chain order, then any side
    /// rooms.
    /// </summary>
    public List<MapLayoutRoom> FinalRooms { get; private set; } = new List<MapLayoutRoom>();
    public List<MapLayoutRoom> FinalRoomConnections { get; private set; } = new List<MapLayoutRoom>();

    /// <summary>
    /// RangeOfConsecutiveRooms gives the inclusive minimum and maximum number of rooms drawn from
    /// Pool, the list of width and height pairs.
    /// </summary>
    [Serializable]
    public class RoomSizePoolSpecs
    {
        public string Name;
        public Vector2Int RangeOfConsecutiveRooms;
        public Vector2Int[] Pool;

    }

    public RoomSizePoolSpecs[] RoomSizePoolsInOrderOfCreation;
    public Vector2Int[] roomSizePoolForAdditionalEdgeRooms;
    public Vector2Int[] roomSizePoolForFirstRoom;

    /// <summary>
    /// Adds a fixed 12x12 room at the origin without running the random generation.
    /// </summary>
    public void Build()
    {
        var firstDungeon = BuildRoom(0, 0, 12, 12);
        FinalRooms.Add(firstDungeon);
    }

    /// <summary>
    /// The highest depth among the rooms present when BuildMainPath finished; side rooms added
    /// afterwards do not change it.
    /// </summary>
    public int MaxDungeonDepth { get; private set; }

    void Generate()
    {
        // A failed attempt leaves its partial rooms and connections in the lists, so they are
        // cleared before each retry.
        var generationWasSuccessful = BuildMainPath(FinalRooms, FinalRoomConnections);
        while (!generationWasSuccessful)
        {
            FinalRooms.Clear();
            FinalRoomConnections.Clear();
            // Reset because BuildMainPath only ever raises this value with Mathf.Max.
            MaxDungeonDepth = 0;
            generationWasSuccessful = BuildMainPath(FinalRooms, FinalRoomConnections);
        }

        ExpandOnceRandomRoomsToMakeMoreMazeLike( FinalRooms, FinalRoomConnections);
    }

    public MapLayoutRoom BuildRoom(int startX, int startY, int width, int height)
    {
        return new MapLayoutRoom()
        {
            X = startX,
            Y = startY,
            Width = width,
            Height = height,
        };
    }

    public MapLayoutRoom BuildConnectionBetweenRooms(MapLayoutRoom room1, MapLayoutRoom room2, Vector2Int connectionPoint, DungeonAreaExpandDirectionId expandDirection)
    {
        
        var conn = new MapLayoutRoom()
        {
            IsConnectionRoom = true,
            ConnectionPoint = connectionPoint,
            DirectionItExpanded = expandDirection
        };

        room1.AttachedRooms.Add(conn);
        room2.AttachedRooms.Add(conn);

        conn.AttachedRooms.Add(room1);
        conn.AttachedRooms.Add(room2);

        conn.ConnectFromRoomA = room1;
        conn.ConnectToRoomB = room2;

        return conn;
    }

    void ExpandOnceRandomRoomsToMakeMoreMazeLike(List<MapLayoutRoom> finalRooms, List<MapLayoutRoom> finalRoomConnections)
    {
        // The snapshot keeps side rooms added during the loop from being expanded in turn; the
        // bound Count - 1 leaves out the last entry, which is the end of the main path.
        var originalRoomListCopy = new List<MapLayoutRoom>(finalRooms);

        for (var i = 0; i < originalRoomListCopy.Count - 1; i++)
        {
            // When this roll returns 0, one side room is attempted, and a second roll of 0
            // attempts another from the same source room.
            if (RNG.Next(0, 2) == 0)
            {
                var expandedRoom = Expand(originalRoomListCopy[i], finalRooms, finalRoomConnections, roomSizePoolForAdditionalEdgeRooms);

                // Expand returns null when nothing fits, and that side room is then simply not
                // added.
                if (expandedRoom != null)
                    expandedRoom.IsAdditionalEdgeRoom = true;

                if (RNG.Next(0, 2) == 0)
                {
                    expandedRoom = Expand(originalRoomListCopy[i], finalRooms, finalRoomConnections, roomSizePoolForAdditionalEdgeRooms);

                    if (expandedRoom != null)
                        expandedRoom.IsAdditionalEdgeRoom = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns false at the first room that cannot be placed. Rooms and connections added up to
    /// that point stay in the lists for the caller to clear.
    /// </summary>
    bool BuildMainPath(List<MapLayoutRoom> finalRooms, List<MapLayoutRoom> finalRoomConnections)
    {
        var roomPosition = new Vector2Int(0, 0);
        // The index comes from the range 0 to Length, so the pool must hold at least one size.
        var roomSize = roomSizePoolForFirstRoom[RNG.Next(0, roomSizePoolForFirstRoom.Length)];

        var lastRoom = BuildRoom(roomPosition.x, roomPosition.y, roomSize.x, roomSize.y);

        finalRooms.Add(lastRoom);

        for (var i = 0; i < RoomSizePoolsInOrderOfCreation.Length; i++)
        {
            var ii = 0;

            // The + 1 makes the upper bound inclusive, so a range of (2, 4) yields 2, 3 or 4
            // rooms.
            var howmanyConsecutiveRooms = RNG.Next(RoomSizePoolsInOrderOfCreation[i].RangeOfConsecutiveRooms.x,
                RoomSizePoolsInOrderOfCreation[i].RangeOfConsecutiveRooms.y + 1);
            while (ii < howmanyConsecutiveRooms)
            {
                var expandedRoom = Expand(lastRoom, finalRooms, finalRoomConnections, RoomSizePoolsInOrderOfCreation[i].Pool);

                if (expandedRoom == null)
                    return false;

                ii++;
                // Each new room grows from the one just placed, which makes the main path a single
                // chain.
                lastRoom = expandedRoom;
            }
        }

        for (var i = 0; i < finalRooms.Count; i++)
        {
            MaxDungeonDepth = Mathf.Max(MaxDungeonDepth, finalRooms[i].DungeonDepthFromStartingPoint);
        }

        return true;
    }

    /// <summary>
    /// Tries each size in the pool once, in random order. For each size it tries the remaining
    /// directions in random order and returns the first room that fits with its connection. It
    /// returns null when every size and direction fails, or at once when the pool is empty.
    /// </summary>
    MapLayoutRoom Expand(MapLayoutRoom previousRoom, List<MapLayoutRoom> finalRooms, List<MapLayoutRoom> finalRoomConnections, Vector2Int[] roomSizePool)
    {
        var roomPool = new List<Vector2Int>(roomSizePool);
        var possibleDirectionPool = new List<DungeonAreaExpandDirectionId>();

        while (roomPool.Count > 0)
        {
            //pick a random room size
            possibleDirectionPool.Clear();
            var roomSizeIndex = RNG.Next(0, roomPool.Count);
            var randomRoomSize = roomPool[roomSizeIndex];
            roomPool.RemoveAt(roomSizeIndex);

            //set possibleDirectionPool
            possibleDirectionPool.Add(DungeonAreaExpandDirectionId.Left);
            possibleDirectionPool.Add(DungeonAreaExpandDirectionId.Bottom);
            possibleDirectionPool.Add(DungeonAreaExpandDirectionId.Top);
            possibleDirectionPool.Add(DungeonAreaExpandDirectionId.Right);

            //remove illogical options
            if (previousRoom.DirectionItExpanded != null)
            {
                if (previousRoom.DirectionItExpanded.Value == DungeonAreaExpandDirectionId.Right)
                    possibleDirectionPool.Remove(DungeonAreaExpandDirectionId.Left);

                if (previousRoom.DirectionItExpanded.Value == DungeonAreaExpandDirectionId.Top)
                    possibleDirectionPool.Remove(DungeonAreaExpandDirectionId.Bottom);

                if (previousRoom.DirectionItExpanded.Value == DungeonAreaExpandDirectionId.Bottom)
                    possibleDirectionPool.Remove(DungeonAreaExpandDirectionId.Top);

                if (previousRoom.DirectionItExpanded.Value == DungeonAreaExpandDirectionId.Left)
                    possibleDirectionPool.Remove(DungeonAreaExpandDirectionId.Right);
            }
            var dungeonDepthFromStartingPoint = previousRoom.DungeonDepthFromStartingPoint + 1;
            var newRoomSizeX = randomRoomSize.x;
            var newRoomSizeY = randomRoomSize.y;

            while (possibleDirectionPool.Count > 0)
            {
                var newRoomPosX = previousRoom.X;
                var newRoomPosY = previousRoom.Y;

                // Created anew for each direction attempt; at most one point is added to it, so an
                // expansion makes one connection.
                var connectionRooms = new List<Vector2Int>();

                var expandDirectionIndex = RNG.Next(0, possibleDirectionPool.Count);
                var expandDirection = possibleDirectionPool[expandDirectionIndex];
                possibleDirectionPool.RemoveAt(expandDirectionIndex);

                Vector2Int? selectedConnection = null;

                switch (expandDirection)
                {
                    case DungeonAreaExpandDirectionId.Right:

                        // Each candidate pairs a row r on the previous room's side (Y..Y+Height-1)
                        // with a bottom Y for the new room, r - k for k in 0..newRoomSizeY-1, so
                        // that row r falls inside the new room. For Y=5, Height=2 and a new height
                        // of 3 this gives (5,5) (5,4) (5,3) (6,6) (6,5) (6,4).
                        var randomPositionsList_right = new List<Vector2Int>();

                        var padding_right = 0;

                        for (var x = 0; x < previousRoom.Height - padding_right; x++)
                        {
                            var tempX = previousRoom.Y + x;
                            for (var y = 0; y < newRoomSizeY - padding_right; y++)
                            {
                                var tempY = tempX - y;

                                randomPositionsList_right.Add(new Vector2Int(tempX, tempY));
                            }
                        }

                        while (randomPositionsList_right.Count > 0)
                        {
                            var randomPositionIndex = RNG.Next(0, randomPositionsList_right.Count);
                            selectedConnection = randomPositionsList_right[randomPositionIndex];

                            randomPositionsList_right.RemoveAt(randomPositionIndex);

                            // The saved position is restored when a candidate is rejected, so each
                            // try starts from the previous room's X and Y.
                            var bkPosX = newRoomPosX;
                            var bkPosY = newRoomPosY;

                            // The previous room ends at X+Width-1 and its wall column is X+Width,
                            // so the new room starts one column further; for X=2 and Width=4 the
                            // wall is 6 and the new room starts at 7.
                            newRoomPosX = previousRoom.X + previousRoom.Width + 1;
                            newRoomPosY = selectedConnection.Value.y;

                            // Two adjacent tiles of the shared wall column, at row r and r+1, must
                            // both be free for the candidate to be accepted.
                            var connectionIdBorderTop = new Vector2Int(previousRoom.X + previousRoom.Width, selectedConnection.Value.x);
                            var connectionIdBorderBottom = new Vector2Int(previousRoom.X + previousRoom.Width, selectedConnection.Value.x + 1);

                            // The first candidate that passes all three checks is kept; otherwise
                            // the loop draws another until the list is empty.
                            if (IsNewRoomAllowedOnBoard(newRoomPosX, newRoomPosY, newRoomSizeX, newRoomSizeY,
                                    finalRooms,finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderTop, finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderBottom, finalRooms, finalRoomConnections))
                                break;

                            newRoomPosX = bkPosX;
                            newRoomPosY = bkPosY;

                            selectedConnection = null;
                        }

                        // Inside the switch, continue moves the outer while loop on to the next
                        // direction.
                        if (selectedConnection == null)
                            continue;

                        // The connection sits on the wall column between the two rooms, at the
                        // chosen row.
                        connectionRooms.Add(new Vector2Int(previousRoom.X + previousRoom.Width, selectedConnection.Value.x));
                        break;
                    // Same search as Right with the axes swapped: columns along the previous
                    // room's width paired with a left X for the new room, which is placed above at
                    // Y+Height+1.
                    case DungeonAreaExpandDirectionId.Top:

                        var randomPositionsList_top = new List<Vector2Int>();

                        var padding_top = 0;

                        for (var x = 0; x < previousRoom.Width - padding_top; x++)
                        {
                            var tempX = previousRoom.X + x;
                            for (var y = 0; y < newRoomSizeX - padding_top; y++)
                            {
                                var tempY = tempX - y;

                                randomPositionsList_top.Add(new Vector2Int(tempX, tempY));
                            }
                        }

                        selectedConnection = null;

                        while (randomPositionsList_top.Count > 0)
                        {
                            var randomPositionIndex = RNG.Next(0, randomPositionsList_top.Count);
                            selectedConnection = randomPositionsList_top[randomPositionIndex];

                            randomPositionsList_top.RemoveAt(randomPositionIndex);

                            var bkPosX = newRoomPosX;
                            var bkPosY = newRoomPosY;

                            newRoomPosX = selectedConnection.Value.y;
                            newRoomPosY = previousRoom.Y + previousRoom.Height + 1;

                            var connectionIdBorderTop = new Vector2Int(selectedConnection.Value.x, previousRoom.Y + previousRoom.Height);
                            var connectionIdBorderBottom = new Vector2Int(selectedConnection.Value.x + 1, previousRoom.Y + previousRoom.Height);

                            if (IsNewRoomAllowedOnBoard(newRoomPosX, newRoomPosY, newRoomSizeX, newRoomSizeY,
                                    finalRooms,finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderTop, finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderBottom, finalRooms, finalRoomConnections))
                                break;

                            newRoomPosX = bkPosX;
                            newRoomPosY = bkPosY;

                            selectedConnection = null;
                        }

                        if (selectedConnection == null)
                            continue;

                        connectionRooms.Add(new Vector2Int(selectedConnection.Value.x, previousRoom.Y + previousRoom.Height));
                        break;
                    // Mirrors Right; the new room is placed left of the previous one with its wall
                    // column at X-1.
                    case DungeonAreaExpandDirectionId.Left:

                        var randomPositionsList_left = new List<Vector2Int>();

                        var padding_left = 0;

                        for (var x = 0; x < previousRoom.Height - padding_left; x++)
                        {
                            var tempX = previousRoom.Y + x;
                            for (var y = 0; y < newRoomSizeY - padding_left; y++)
                            {
                                var tempY = tempX - y;

                                randomPositionsList_left.Add(new Vector2Int(tempX, tempY));
                            }
                        }

                        selectedConnection = null;

                        while (randomPositionsList_left.Count > 0)
                        {
                            var randomPositionIndex = RNG.Next(0, randomPositionsList_left.Count);
                            selectedConnection = randomPositionsList_left[randomPositionIndex];

                            randomPositionsList_left.RemoveAt(randomPositionIndex);

                            var bkPosX = newRoomPosX;
                            var bkPosY = newRoomPosY;

                            // This relies on newRoomPosX holding the previous room's X, which the
                            // restore after each rejection keeps true; for X=10 and a new width of
                            // 3 the room covers 6..8 and the wall is 9.
                            newRoomPosX = newRoomPosX - (newRoomSizeX + 1);
                            newRoomPosY = selectedConnection.Value.y;

                            var connectionIdBorderTop = new Vector2Int(previousRoom.X - 1, selectedConnection.Value.x);
                            var connectionIdBorderBottom = new Vector2Int(previousRoom.X - 1, selectedConnection.Value.x + 1);

                            if (IsNewRoomAllowedOnBoard(newRoomPosX, newRoomPosY, newRoomSizeX, newRoomSizeY,
                                    finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderTop, finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderBottom, finalRooms, finalRoomConnections))
                                break;

                            newRoomPosX = bkPosX;
                            newRoomPosY = bkPosY;

                            selectedConnection = null;
                        }

                        if (selectedConnection == null)
                            continue;

                        connectionRooms.Add(new Vector2Int(previousRoom.X - 1, selectedConnection.Value.x));
                        break;
                    // Mirrors Top; the new room is placed below the previous one, with its wall
                    // row at Y-1.
                    case DungeonAreaExpandDirectionId.Bottom:


                        var randomPositionsList_bottom = new List<Vector2Int>();

                        var padding_bottom = 0;

                        for (var x = 0; x < previousRoom.Width - padding_bottom; x++)
                        {
                            var tempX = previousRoom.X + x;
                            for (var y = 0; y < newRoomSizeX - padding_bottom; y++)
                            {
                                var tempY = tempX - y;

                                randomPositionsList_bottom.Add(new Vector2Int(tempX, tempY));
                            }
                        }

                        selectedConnection = null;

                        while (randomPositionsList_bottom.Count > 0)
                        {
                            var randomPositionIndex = RNG.Next(0, randomPositionsList_bottom.Count);
                            selectedConnection = randomPositionsList_bottom[randomPositionIndex];

                            randomPositionsList_bottom.RemoveAt(randomPositionIndex);

                            var bkPosX = newRoomPosX;
                            var bkPosY = newRoomPosY;

                            newRoomPosX = selectedConnection.Value.y;
                            // The same restore keeps newRoomPosY at the previous room's Y; for
                            // Y=10 and a new height of 3 the room spans rows 6..8.
                            newRoomPosY = newRoomPosY - (newRoomSizeY + 1);

                            var connectionIdBorderTop = new Vector2Int(selectedConnection.Value.x, previousRoom.Y - 1);
                            var connectionIdBorderBottom = new Vector2Int(selectedConnection.Value.x + 1, previousRoom.Y - 1);

                            if (IsNewRoomAllowedOnBoard(newRoomPosX, newRoomPosY, newRoomSizeX, newRoomSizeY,
                                    finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderTop, finalRooms, finalRoomConnections) &&
                                IsConnectionAllowedOnBoard(connectionIdBorderBottom, finalRooms, finalRoomConnections))
                                break;

                            newRoomPosX = bkPosX;
                            newRoomPosY = bkPosY;

                            selectedConnection = null;
                        }

                        if (selectedConnection == null)
                            continue;

                        connectionRooms.Add(new Vector2Int(selectedConnection.Value.x, previousRoom.Y - 1));
                        break;
                    default:
                        break;
                }


                //room
                var expandedRoom = BuildRoom(newRoomPosX, newRoomPosY, newRoomSizeX, newRoomSizeY);
                expandedRoom.DirectionItExpanded = expandDirection;
                expandedRoom.DungeonDepthFromStartingPoint = dungeonDepthFromStartingPoint;
                finalRooms.Add(expandedRoom);

                //connection rooms
                for (var i = 0; i < connectionRooms.Count; i++)
                {
                    // The connection takes the new room's direction, linking the previous room as
                    // A and the new room as B.
                    var conn = BuildConnectionBetweenRooms(previousRoom, expandedRoom, connectionRooms[i],
                        expandedRoom.DirectionItExpanded.Value);
                    finalRoomConnections.Add(conn);
                }

                return expandedRoom;
            }
        }

        return null;
    }

    /// <summary>
    /// Accepts a tile inside the board bounds 0..BoardSize-1 that lies in no room. Rect.Contains
    /// includes the minimum edge and excludes the maximum, so for a room with X=2 and Width=4,
    /// tiles 2..5 are inside and tile 6 is not.
    /// </summary>
    bool IsConnectionAllowedOnBoard(Vector2Int position, List<MapLayoutRoom> allRooms, List<MapLayoutRoom> finalRoomConnections)
    {
        if (position.x < 0)
            return false;

        if (position.y < 0)
            return false;

        if (position.x >= Map.BoardSize.x)
            return false;

        if (position.y >= Map.BoardSize.y)
            return false;

        var connPos = new Vector2(position.x, position.y);

        for (var i = 0; i < allRooms.Count; i++)
        {
            var room = new Rect(allRooms[i].X, allRooms[i].Y, allRooms[i].Width, allRooms[i].Height);
            if (room.Contains(connPos))
                return false;
        }
        
        return true;
    }

    /// <summary>
    /// The strict &gt;= test keeps the room's last tile at BoardSize-2 or lower, which leaves the
    /// board edge free for its wall. With BoardSize.x=20 and Width=4, X can be at most 15, so the
    /// room covers 15..18 and the wall sits at 19.
    /// </summary>
    bool IsNewRoomAllowedOnBoard(int roomX, int roomY, int roomWidth, int roomHeight, List<MapLayoutRoom> allRooms, List<MapLayoutRoom> finalRoomConnections)
    {
        if (roomX < 0)
            return false;

        if (roomY < 0)
            return false;

        if (roomX + roomWidth >= Map.BoardSize.x)
            return false;

        if (roomY + roomHeight >= Map.BoardSize.y)
            return false;

        var roomSpace = new Rect(roomX, roomY, roomWidth, roomHeight);
        // Growing the rectangle by one tile on each side, combined with Rect.Overlaps ignoring
        // rects that only touch, allows exactly one shared wall tile between rooms. An existing
        // room covering 2..5 accepts a new room starting at 7, but rejects one starting at 6.
        var roomSpaceWithPaddingAroundRooms = new Rect(roomX - 1, roomY - 1, roomWidth + 2, roomHeight + 2);

        for (var i = 0; i < allRooms.Count; i++)
        {
            var room = new Rect(allRooms[i].X, allRooms[i].Y, allRooms[i].Width, allRooms[i].Height);
            if (roomSpaceWithPaddingAroundRooms.Overlaps(room))
                return false;
        }

        // Rejects the room if the X, Y of any connection entry falls inside the room's unpadded
        // rectangle.
        var connectionRect = new Rect(roomSpace.x, roomSpace.y, roomSpace.width, roomSpace.height);
        for (var i = 0; i < finalRoomConnections.Count; i++)
        {
            var val1 = finalRoomConnections[i].X;
            var val2 = finalRoomConnections[i].Y;
            if (connectionRect.Contains(new Vector2(val1, val2)))
                return false;
        }

        return true;
    }
}
