/*
 * Turns the scene's map into a SceneData tree that AbstractStorage writes to the world file for a
 * scene name, and rebuilds the map from such bytes. Save walks each MapArea child of the Map
 * singleton and records every MapObject child as parallel arrays of scene id, prefab id, grid X
 * and Y, rotation index and property group. Objects keep no property values themselves: each
 * PropertyData holds an id and an index into one of three shared Map lists of booleans, positions
 * and bytes. Save compacts these lists first, and Load gives them back to Map before spawning the
 * objects whose properties point into them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapData
{
    /// <summary>
    /// Holds the tree last built by Save or read by Load.
    /// </summary>
    public MapData.SceneData SceneDataRef;

    public byte[] Save(string sceneName)
    {
        SceneDataRef = new SceneData();
        
        // There is one MapAreaData per direct child of the Map transform, in child order; Spawn
        // later finds areas by that child index.
        SceneDataRef.MapAreas = new MapAreaData[SingletonMonoBehaviour<Map>.Instance.transform.childCount];
        SceneDataRef.TilesetType = SingletonMonoBehaviour<TilesetManager>.Instance.CurrentTileset;
        SceneDataRef.HeroesSpawnSetup = SingletonMonoBehaviour<Creator>.Instance.HeroesSpawnData; 
        // Rebuilds the shared lists from the values that remaining objects still reference; the
        // lists are then stored by reference, not copied.
        CleanupDatabasesFromDeletedMapObjects();
        SceneDataRef.Database_Booleans = SingletonMonoBehaviour<Map>.Instance.Database_Booleans;
        SceneDataRef.Database_Positions = SingletonMonoBehaviour<Map>.Instance.Database_Positions;
        SceneDataRef.Database_Bytes = SingletonMonoBehaviour<Map>.Instance.Database_Bytes;
        
        for (int i = 0; i < SingletonMonoBehaviour<Map>.Instance.transform.childCount; i++)
        {
            MapArea mapArea = SingletonMonoBehaviour<Map>.Instance.transform.GetChild(i).GetComponent<MapArea>();

            MapAreaData mapAreaData = new MapAreaData();
            SceneDataRef.MapAreas[i] = mapAreaData;
            mapAreaData.MapObjects = new MapObjectData();
            // All six arrays are sized by the area's child count, and index j in each of them
            // describes the same object.
            mapAreaData.MapObjects.SceneId = new uint[mapArea.transform.childCount];
            mapAreaData.MapObjects.PrefabId = new long[mapArea.transform.childCount];
            mapAreaData.MapObjects.X = new byte[mapArea.transform.childCount];
            mapAreaData.MapObjects.Y = new byte[mapArea.transform.childCount];
            mapAreaData.MapObjects.RotationIndex = new byte[mapArea.transform.childCount];
            mapAreaData.MapObjects.PropertyGroups = new PropertiesGroup[mapArea.transform.childCount];
            for (int j = 0; j < mapArea.transform.childCount; j++)
            {
                MapObject mapObject = mapArea.transform.GetChild(j).GetComponent<MapObject>();
                // The prefab id comes from a GlobalAssetId on the object or any child, including
                // inactive ones.
                GlobalAssetId glob = mapObject.GetComponentInChildren<GlobalAssetId>(true);
                MapObjectRotation rotation =  mapObject.GetComponent<MapObjectRotation>();
                MapObjectProperties properties = mapObject.GetComponentInChildren<MapObjectProperties>(true);
                CreaturePresentation creaturePresentation = mapObject.GetComponent<CreaturePresentation>();
                
                mapAreaData.MapObjects.SceneId[j] = mapObject.SceneId;
                mapAreaData.MapObjects.PrefabId[j] = glob.Id.Id;
                // Coordinates are cast to byte, so values outside 0 to 255 wrap; for example, x =
                // 300 is saved as 44.
                mapAreaData.MapObjects.X[j] = (byte)mapObject.GridPosition.x;
                mapAreaData.MapObjects.Y[j] = (byte)mapObject.GridPosition.y;

                // Objects without MapObjectProperties leave a null entry here, and Load replaces a
                // null entry with an empty group when the spawned object has that component.
                if (properties != null)
                {
                    mapAreaData.MapObjects.PropertyGroups[j] = properties.MyData;
                }
                // The rotation comes from MapObjectRotation first, then from the
                // CreaturePresentation index cast to byte, else 0; Spawn applies it back in the
                // same order.
                if (rotation != null)
                {
                    mapAreaData.MapObjects.RotationIndex[j] = rotation.ActiveRotationIndex;
                }
                else if(creaturePresentation != null)
                {
                    mapAreaData.MapObjects.RotationIndex[j] = (byte)creaturePresentation.ActiveRotationIndex;
                }
                else
                {
                    mapAreaData.MapObjects.RotationIndex[j] = 0;
                }
            }
        }

        var storage = new AbstractStorage(SceneDataRef);

        string path = PlayerProfile.GetWorldFile(sceneName);

        return storage.Save(path);
    }

    /// <summary>
    /// Copies the three lists, empties them, then gives each MapObjectProperties under each MapArea
    /// (inactive ones too) a fresh group and re-adds every stored value read from the copy at its
    /// old index. Only values referenced by remaining objects are added back; for example, if only
    /// index 2 of a three-entry boolean list is still referenced, the list is rebuilt from that one
    /// value.
    /// </summary>
    private void CleanupDatabasesFromDeletedMapObjects()
    {
        var originalBoolDatabase = new List<bool>(SingletonMonoBehaviour<Map>.Instance.Database_Booleans);
        var originalPositionDatabase = new List<LinkedPositionData>(SingletonMonoBehaviour<Map>.Instance.Database_Positions);
        var originalByteDatabase = new List<byte>(SingletonMonoBehaviour<Map>.Instance.Database_Bytes);
        SingletonMonoBehaviour<Map>.Instance.Database_Booleans.Clear();
        SingletonMonoBehaviour<Map>.Instance.Database_Positions.Clear();
        SingletonMonoBehaviour<Map>.Instance.Database_Bytes.Clear();
        var mapObjectProperties = SingletonMonoBehaviour<Map>.Instance.GetComponentsInChildren<MapArea>(true);
        foreach (var area in mapObjectProperties)
        {
            var mapObjectss = area.GetComponentsInChildren<MapObjectProperties>(true);
            foreach (var mapObj in mapObjectss)
            {
                var list = new List<PropertyData>(mapObj.MyData.Properties);
                mapObj.MyData = new PropertiesGroup();
                
                for (int j = 0; j < list.Count; j++)
                {
                    switch (list[j].Id)
                    {
                        // None, and any id missing from this switch, is dropped from the new
                        // group.
                        case StoredPropertyId.None:
                            break;
                        case StoredPropertyId.IsStuck_Bool:
                        case StoredPropertyId.IsVictoryObjectiveEnabled_Bool:
                            // Database_Index points into the copy of the list that matches the
                            // id's type, so an out-of-range index throws here.
                            mapObj.AddOrUpdateProperty_Bool(list[j].Id, originalBoolDatabase[list[j].Database_Index]);
                            break;
                        case StoredPropertyId.TileLink0_Position:
                            mapObj.AddOrUpdateProperty_Position(list[j].Id, originalPositionDatabase[list[j].Database_Index]);
                            break;
                        case StoredPropertyId.ChestState_Byte:
                        case StoredPropertyId.ExitTileState_Byte:
                        case StoredPropertyId.PrisonerType_Byte:
                        case StoredPropertyId.TombState_Byte:
                        case StoredPropertyId.SpecialItem_Byte:
                        case StoredPropertyId.ExtraHealth_Byte:
                        case StoredPropertyId.SpawnerEnemyTypeToSpawn_Byte:
                            mapObj.AddOrUpdateProperty_Byte(list[j].Id, originalByteDatabase[list[j].Database_Index]);
                            break;
                    }
                }
                
            }
        }
        
    }

    /// <summary>
    /// The byte value is written to saves, so renumbering would change how existing saves are read;
    /// the suffix names the shared list that Database_Index points into.
    /// </summary>
    public enum StoredPropertyId : byte
    {
        None = 0,
        IsStuck_Bool = 1,
        TileLink0_Position = 2,
        ChestState_Byte = 3,
        ExitTileState_Byte = 4,
        PrisonerType_Byte = 5,
        TombState_Byte = 6,
        SpecialItem_Byte = 7,
        IsVictoryObjectiveEnabled_Bool = 8,
        ExtraHealth_Byte = 9,
        SpawnerEnemyTypeToSpawn_Byte = 10,
    }
    
    public class MapAreaData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public MapObjectData MapObjects = new MapObjectData();
    }
    
    /// <summary>
    /// Parallel arrays with one entry per object, read up to the length of SceneId.
    /// </summary>
    [System.Serializable]
    public class MapObjectData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public uint[] SceneId;
        [AbstractStorageField]
        public long[] PrefabId;
        [AbstractStorageField]
        public byte[] X;
        [AbstractStorageField]
        public byte[] Y;
        [AbstractStorageField]
        public byte[] RotationIndex;
        [AbstractStorageField]
        public PropertiesGroup[] PropertyGroups;
    }

    public class PropertiesGroup : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public List<PropertyData> Properties = new List<PropertyData>();
    }
    
    
    /// <summary>
    /// Refers to a value by id and by index into the shared list chosen by that id.
    /// </summary>
    public class PropertyData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public StoredPropertyId Id;
        [AbstractStorageField]
        public int Database_Index;
    }
    

    /// <summary>
    /// A grid cell stored as byte X and Y together with a floor byte.
    /// </summary>
    [System.Serializable]
    public class LinkedPositionData :IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public byte X;
        [AbstractStorageField]
        public byte Y;
        [AbstractStorageField]
        public byte Floor;
    }
    
    [System.Serializable]
    public class SceneData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public MapAreaData[] MapAreas;
        [AbstractStorageField]
        public TilesetManager.TilesetType TilesetType;
        [AbstractStorageField]
        public int Version = 1;
        [AbstractStorageField]
        public CreatorHeroSpawnSetupData[] HeroesSpawnSetup = new CreatorHeroSpawnSetupData[3];
        [AbstractStorageField]
        public List<LinkedPositionData> Database_Positions = new List<LinkedPositionData>();
        [AbstractStorageField]
        public List<bool> Database_Booleans = new List<bool>();
        [AbstractStorageField]
        public List<byte> Database_Bytes = new List<byte>();
    }

    public class CreatorHeroSpawnSetupData : IAbstractStorageDataClass
    {
        [AbstractStorageField] public AssetId HeroId = AssetId.Nill;
        [AbstractStorageField] public List<AssetId> PotionIds = new List<AssetId>();
        [AbstractStorageField] public List<AssetId> EquipmentIds = new List<AssetId>();
        [AbstractStorageField] public List<AssetId> RuneIds = new List<AssetId>();
        
    }

    /// <summary>
    /// Load hands the shared lists to Map, then sets up heroes and the tileset, then adds one area
    /// per saved entry and spawns its objects.
    /// </summary>
    public void Load(byte[] bytes)
    {
        // If the bytes decode to another type, the cast gives null and the next line throws a
        // NullReferenceException.
        SceneDataRef = AbstractStorage.Load(bytes) as SceneData;
        SingletonMonoBehaviour<Map>.Instance.Database_Booleans = SceneDataRef.Database_Booleans;
        SingletonMonoBehaviour<Map>.Instance.Database_Positions = SceneDataRef.Database_Positions;
        SingletonMonoBehaviour<Map>.Instance.Database_Bytes = SceneDataRef.Database_Bytes;
        
        if (SingletonMonoBehaviour<Creator>.Instance)
        {
            // With no saved hero setup, Creator builds a default one; otherwise it takes the
            // loaded array itself.
            if (SceneDataRef.HeroesSpawnSetup == null || SceneDataRef.HeroesSpawnSetup[0] == null)
            {
                SingletonMonoBehaviour<Creator>.Instance.InitializeHeroSpawn();
            }
            else
            {
                SingletonMonoBehaviour<Creator>.Instance.HeroesSpawnData = SceneDataRef.HeroesSpawnSetup;
            }
        }

        // A map with no areas returns here, before the tileset is set.
        if (SceneDataRef.MapAreas == null || SceneDataRef.MapAreas.Length == 0)
        {
            return;
        }
        
        SingletonMonoBehaviour<TilesetManager>.Instance.SetTileset(SceneDataRef.TilesetType);
        for (int mapAreaIndex = 0; mapAreaIndex < SceneDataRef.MapAreas.Length; mapAreaIndex++)
        {
            // An area is added even for empty entries, so area indices stay aligned with the saved
            // order; this works only when the Map starts with no area children, because Spawn
            // looks areas up by child index.
            MapArea mapArea = SingletonMonoBehaviour<Map>.Instance.AddMapArea();
            if (SceneDataRef.MapAreas[mapAreaIndex].MapObjects.SceneId == null || SceneDataRef.MapAreas[mapAreaIndex].MapObjects.SceneId.Length == 0)
            {
                continue;
            }
            // Missing rotation or property arrays are filled to the length of SceneId, so each
            // object gets rotation 0 and no property group.
            if (SceneDataRef.MapAreas[mapAreaIndex].MapObjects.RotationIndex == null)
            {
                SceneDataRef.MapAreas[mapAreaIndex].MapObjects.RotationIndex = new byte[SceneDataRef.MapAreas[mapAreaIndex].MapObjects.SceneId.Length];
            }
            if (SceneDataRef.MapAreas[mapAreaIndex].MapObjects.PropertyGroups == null)
            {
                SceneDataRef.MapAreas[mapAreaIndex].MapObjects.PropertyGroups = new PropertiesGroup[SceneDataRef.MapAreas[mapAreaIndex].MapObjects.SceneId.Length];
            }
            for (int roomObjectIndex = 0; roomObjectIndex < SceneDataRef.MapAreas[mapAreaIndex].MapObjects.SceneId.Length; roomObjectIndex++)
            {
                var data = SceneDataRef.MapAreas[mapAreaIndex].MapObjects;
                // X, Y and PrefabId must each have at least as many entries as SceneId.
                Vector2Int position = new Vector2Int(data.X[roomObjectIndex],data.Y[roomObjectIndex]);

                GameObject obj = Spawn(new AssetId(data.PrefabId[roomObjectIndex]), mapAreaIndex, position,
                    data.RotationIndex[roomObjectIndex]);
                // A prefab missing from the library skips this object; Spawn has already logged a
                // warning.
                if (obj == null)
                    continue;

                MapObjectProperties mapObjProp = obj.GetComponentInChildren<MapObjectProperties>(true);
                if (mapObjProp != null)
                {
                    // A null saved group becomes an empty one, so the component never holds null
                    // after loading.
                    if (data.PropertyGroups[roomObjectIndex] == null)
                    {
                        mapObjProp.MyData = new PropertiesGroup();
                    }
                    else
                    {
                        mapObjProp.MyData = data.PropertyGroups[roomObjectIndex];
                    }
                }

                // Spawn handlers and victory objectives run only when a Game singleton exists.
                if (SingletonMonoBehaviour<Game>.Instance != null && obj != null)
                {
                    var eventHandlers = obj.GetComponents<MapObjectSpawnEvent>();
                    if (eventHandlers != null && eventHandlers.Length > 0)
                    {
                        for (int ev = 0; ev < eventHandlers.Length; ev++)
                        {
                            eventHandlers[ev].OnSpawn();
                        }
                    }
                    
                    var victoryObjective = obj.GetComponentInChildren<VictoryObjective>();
                    if (victoryObjective != null)
                    {
                        victoryObjective.Initialize();
                    }
                    
                }
                
                if(SingletonMonoBehaviour<Game>.Instance != null && obj != null)
                {
                    //we wait until we processed all events and properties to make sure we can use the data storage to enable or disable specific instances
                    obj.SetActive(false);
                }
                
            }
        }
    }

    /// <summary>
    /// Looks up the prefab, spawns it at the grid cell in the area at child index mapAreaIndex, and
    /// applies the rotation index to MapObjectRotation or else to CreaturePresentation; it returns
    /// null when the prefab is not found.
    /// </summary>
    private GameObject Spawn(AssetId id, int mapAreaIndex, Vector2Int position, byte rotationIndex)
    {
        GameObject obj = SingletonMonoBehaviour<PrefabLibrary>.Instance.Find(id);

        if (obj == null)
        {
            Debug.LogWarning("Prefab not found in library: " + id.ToString());
            return null;
        }

        Vector2 renderPosition = Queries.GetRenderCoordinatesFromGridCell(position);
        
        
        GameObject returnObj = SingletonMonoBehaviour<Map>.Instance.transform.GetChild(mapAreaIndex).GetComponent<MapArea>().Spawn(obj, position.x, position.y);
        
        MapObjectRotation mor = returnObj.GetComponent<MapObjectRotation>();
        CreaturePresentation cp = returnObj.GetComponent<CreaturePresentation>();
        if (mor != null)
        {
            mor.ActivateRotation(rotationIndex, false);
            
        }
        else if (cp != null)
        {
            cp.RotateByIndex(rotationIndex);
        }

        return returnObj;
    }
}
