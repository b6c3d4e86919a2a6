// Small levels in the game's own level format (MapData.SceneData written by AbstractStorage), placed by
// library id and grid cell as the editor stores them; or the test quest the editor itself saved.
using System.Collections.Generic;
using UnityEngine;

namespace GameTests
{
    public class QuestLevel
    {
        private readonly List<List<(long id, Vector2Int cell, MapData.PropertiesGroup props)>> floors = new List<List<(long, Vector2Int, MapData.PropertiesGroup)>> { new List<(long, Vector2Int, MapData.PropertiesGroup)>() };
        private List<(long id, Vector2Int cell, MapData.PropertiesGroup props)> objects => floors[floors.Count - 1];
        public readonly MapData.SceneData Data = new MapData.SceneData();
        private byte[] saved;

        /// <summary>The test quest as the editor saved it (MapData.Save via Creator) in src/Resources/Levels/TestQuest.bytes: a walled room (2,2)-(7,7),
        /// hero starts at (3,3), (4,3), (5,3), a SkeletonChicken at (5,6), a MummyBasic at (3,6), the exit at (7,7).</summary>
        public static QuestLevel TestQuest() => new QuestLevel { saved = Resources.Load<TextAsset>(GameData.TestQuestLevel).bytes };

        /// <summary>A room of floor from (1,1) to (w,h) with walls round it.</summary>
        public QuestLevel Room(int w, int h)
        {
            for (int x = 0; x <= w + 1; x++)
                for (int y = 0; y <= h + 1; y++)
                    Put(x == 0 || y == 0 || x == w + 1 || y == h + 1 ? Board.WallId : Board.FloorId, x, y);
            return this;
        }

        /// <summary>Starts the next floor (map area); later objects go there.</summary>
        public QuestLevel NextFloor()
        {
            floors.Add(new List<(long, Vector2Int, MapData.PropertiesGroup)>());
            return this;
        }

        public QuestLevel Put(AssetId id, int x, int y, MapData.PropertiesGroup props = null)
        {
            objects.Add((id.Id, new Vector2Int(x, y), props));
            return this;
        }

        /// <summary>Adds a stored property to the object placed last.</summary>
        public QuestLevel WithBool(MapData.StoredPropertyId id, bool value)
        {
            Data.Database_Booleans.Add(value);
            return With(id, Data.Database_Booleans.Count - 1);
        }

        public QuestLevel WithByte(MapData.StoredPropertyId id, byte value)
        {
            Data.Database_Bytes.Add(value);
            return With(id, Data.Database_Bytes.Count - 1);
        }

        public QuestLevel WithPosition(MapData.StoredPropertyId id, int x, int y, int floor = 0)
        {
            Data.Database_Positions.Add(new MapData.LinkedPositionData { X = (byte)x, Y = (byte)y, Floor = (byte)floor });
            return With(id, Data.Database_Positions.Count - 1);
        }

        private QuestLevel With(MapData.StoredPropertyId id, int index)
        {
            var last = objects[objects.Count - 1];
            if (last.props == null)
            {
                last.props = new MapData.PropertiesGroup();
                objects[objects.Count - 1] = last;
            }
            last.props.Properties.Add(new MapData.PropertyData { Id = id, Database_Index = index });
            return this;
        }

        public byte[] Bytes()
        {
            if (saved != null)
                return saved;
            Data.MapAreas = new MapData.MapAreaData[floors.Count];
            for (int f = 0; f < floors.Count; f++)
            {
                var list = floors[f];
                var area = new MapData.MapAreaData();
                int n = list.Count;
                area.MapObjects.SceneId = new uint[n];
                area.MapObjects.PrefabId = new long[n];
                area.MapObjects.X = new byte[n];
                area.MapObjects.Y = new byte[n];
                area.MapObjects.RotationIndex = new byte[n];
                area.MapObjects.PropertyGroups = new MapData.PropertiesGroup[n];
                for (int i = 0; i < n; i++)
                {
                    area.MapObjects.SceneId[i] = (uint)(f * 1000 + i + 1);
                    area.MapObjects.PrefabId[i] = list[i].id;
                    area.MapObjects.X[i] = (byte)list[i].cell.x;
                    area.MapObjects.Y[i] = (byte)list[i].cell.y;
                    area.MapObjects.PropertyGroups[i] = list[i].props;
                }
                Data.MapAreas[f] = area;
            }
            return new AbstractStorage(Data).ConvertDataStorageObjectToBytes();
        }
    }
}
