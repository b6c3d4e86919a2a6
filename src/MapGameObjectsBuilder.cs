/*
 * Turns the room layout held by the MapRandomLayoutGeneration singleton into scene objects. Build
 * first walks FinalRooms and then FinalRoomConnections, creating one inactive child GameObject
 * with a Room component for each entry, linking the layout entry and the Room both ways, and
 * appending the Room to AllRooms. BuildSkins is a separate pass: it asks each wall and floor skin
 * already in AllWallSkins or AllFloorSkins to pick a variation from the grid position of its
 * nearest MapObject parent.
 */
using System.Collections.Generic;
using UnityEngine;
using static MapRandomLayoutGeneration;

public class MapGameObjectsBuilder : SingletonMonoBehaviour<MapGameObjectsBuilder>
{
    /// <summary>
    /// NonSerialized keeps these public runtime lists out of Unity's saved scene data, so each play
    /// session starts with them empty.
    /// </summary>
    [System.NonSerialized]
    public List<Room> AllRooms = new List<Room>();
    [System.NonSerialized]
    public List<WallSkin> AllWallSkins = new List<WallSkin>();
    [System.NonSerialized]
    public List<FloorSkin> AllFloorSkins = new List<FloorSkin>();

    public void Build()
    {

        // Rooms are built before connections so room names run from 0 and connection names carry
        // on from that count; with 3 rooms the first connection is named "Connection Room 3".
        for (var i = 0; i < MapRandomLayoutGeneration.Instance.FinalRooms.Count; i++)
        {
            BuildRoom(MapRandomLayoutGeneration.Instance.FinalRooms[i]);
        }

        for (var i = 0; i < MapRandomLayoutGeneration.Instance.FinalRoomConnections.Count; i++)
        {
            BuildConnectionBetweenRooms(MapRandomLayoutGeneration.Instance.FinalRoomConnections[i]);
        }
    }

    public void BuildSkins()
    {
        for (var i = 0; i < AllWallSkins.Count; i++)
        {
            // Passing true lets the search find inactive parents, which matters because BuildRoom
            // and BuildConnectionBetweenRooms create their objects inactive.
            var world_MapPos = AllWallSkins[i].GetComponentInParent<MapObject>(true).GridPosition;
            AllWallSkins[i].DecideVariationFromPoint(world_MapPos);
        }

        for (var i = 0; i < AllFloorSkins.Count; i++)
        {
            var mapObjectPoint = AllFloorSkins[i].GetComponentInParent<MapObject>(true).GridPosition;
            AllFloorSkins[i].DecideVariationFromPoint(mapObjectPoint);
        }
    }

    /// <summary>
    /// The name uses AllRooms.Count before the Add below, so the number in each name equals the
    /// Room's index in AllRooms.
    /// </summary>
    public Room BuildRoom(MapLayoutRoom layoutRoom)
    {
        //create empty game object and put it in Board hierarchy
        var roomObj = new GameObject("Room " + AllRooms.Count.ToString());
        roomObj.transform.SetParent(transform);
        roomObj.SetActive(false);

        var room = roomObj.AddComponent<Room>();
        // The two-way link lets code holding either the layout entry or the Room reach the other.
        layoutRoom.RoomRef = room;
        room.LayoutRoom = layoutRoom;

        AllRooms.Add(room);

        //build room walls
        List<Vector2Int> wallPositions = new List<Vector2Int>();

        //top and bottom walls
        for (var x = -1; x <= room.LayoutRoom.Width; x++)
        {
            // Together with the loop below this traces a ring one tile outside the room; for X=2,
            // Y=3, Width=2, Height=1 the ring covers x 1..4 and y 2..4, and each corner tile is
            // added twice.
            wallPositions.Add(new Vector2Int(room.LayoutRoom.X + x, room.LayoutRoom.Y - 1));
            wallPositions.Add(new Vector2Int(room.LayoutRoom.X + x, room.LayoutRoom.Y + room.LayoutRoom.Height));
        }

        //left and right walls
        for (var y = -1; y <= room.LayoutRoom.Height; y++)
        {
            wallPositions.Add(new Vector2Int(room.LayoutRoom.X - 1, room.LayoutRoom.Y + y));
            wallPositions.Add(new Vector2Int(room.LayoutRoom.X + room.LayoutRoom.Width, room.LayoutRoom.Y + y));
        }



        for (var i = 0; i < wallPositions.Count; i++)
        {
            // Ring tiles off the board are skipped; a room at X=0, for example, has its left ring
            // column at x=-1.
            if (SingletonMonoBehaviour<Map>.Instance.IsWithinBoardSize(wallPositions[i].x, wallPositions[i].y))
            {
                var createConnectionObject = HasConnectionRoomObjects(wallPositions[i].x, wallPositions[i].y);
            }
        }


        return room;
    }

    /// <summary>
    /// Rebuilds the list of every connection point on each call and returns true when (x, y) equals
    /// any of them; an empty connection list gives false.
    /// </summary>
    private bool HasConnectionRoomObjects(int x, int y)
    {
        var connectionRooms = new List<Vector2Int>();

        for (var i = 0; i < MapRandomLayoutGeneration.Instance.FinalRoomConnections.Count; i++)
        {
            var position = MapRandomLayoutGeneration.Instance.FinalRoomConnections[i].ConnectionPoint;
            connectionRooms.Add(position);
        }

        for (var i = 0; i < connectionRooms.Count; i++)
        {
            if (connectionRooms[i] == new Vector2Int(x, y))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Connection entries get a Room object but no wall ring.
    /// </summary>
    public Room BuildConnectionBetweenRooms(MapLayoutRoom layoutRoom)
    {
        var roomObj = new GameObject("Connection Room " + AllRooms.Count.ToString());
        roomObj.transform.SetParent(transform);
        roomObj.SetActive(false);

        var room = roomObj.AddComponent<Room>();

        layoutRoom.RoomRef = room;

        room.LayoutRoom = layoutRoom;

        AllRooms.Add(room);

        room.LayoutRoom = layoutRoom;

        return room;
    }

    /// <summary>
    /// Sets the Z angle of the first child to the given value, keeping its X and Y angles, so the
    /// rotation replaces the current Z angle rather than adding to it.
    /// </summary>
    void RotateObjectThroughCenter(GameObject g, int angle)
    {
        var skin = g.transform.GetChild(0);
        var rot = skin.localRotation.eulerAngles;
        skin.localRotation = Quaternion.Euler(rot.x, rot.y, angle);
    }
}
