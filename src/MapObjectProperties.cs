/*
 * Keeps a map object's typed property values in shared lists on Map.Instance, with one list each
 * for bool, byte and LinkedPositionData. MyData.Properties records, per StoredPropertyId, the
 * index of that value in its list. A write searches the records: a matching id overwrites the row
 * in place, and a missing id appends a new row plus a record pointing at it. A read searches the
 * same records and returns null when the id is absent. The record does not store which list it
 * points into, so an id must always be written and read through the same type.
 */
using UnityEngine;
using static MapData;

public class MapObjectProperties : MonoBehaviour
{
    public MapData.StoredPropertyId[] MyDisplayProperties;

    //Used in the inspector to inspect the members
    public MapData.PropertiesGroup MyData = new MapData.PropertiesGroup();

    /// <summary>
    /// This is an inspector button that logs whether MyData is null, then the id and list index of
    /// each record.
    /// </summary>
    [NaughtyAttributes.Button]
    public void TestNull()
    {
        Debug.Log(MyData == null);
        if (MyData != null)
        {
            Debug.Log("Properties count: " + MyData.Properties.Count);
            foreach (var p in MyData.Properties)
            {
                Debug.Log(p.Id + " - " + p.Database_Index);
            }
        }
    }

    public void AddOrUpdateProperty_Bool(StoredPropertyId id, bool value)
    {
        UpdateDatabase<bool>(id, value, Map.Instance.Database_Booleans);
    }
    public void AddOrUpdateProperty_Byte(StoredPropertyId id, byte value)
    {
        UpdateDatabase<byte>(id, value, Map.Instance.Database_Bytes);
    }
    public void AddOrUpdateProperty_Position(StoredPropertyId id, LinkedPositionData value)
    {
        UpdateDatabase<LinkedPositionData>(id, value, Map.Instance.Database_Positions);
    }

    /// <summary>
    /// The search is linear and the first matching record wins. Example: a record {Id=A,
    /// Database_Index=7} makes a write to A set database[7]. With no such record and a list of 10
    /// rows, the value is appended at index 10 and recorded there.
    /// </summary>
    void UpdateDatabase<T>(StoredPropertyId id, T value, System.Collections.Generic.List<T> database)
    {
        for(int i = 0; i < MyData.Properties.Count; i ++)
        {
            if(MyData.Properties[i].Id == id)
            {
                //We found an entry, so we update the map which holds the property's rows
                database[MyData.Properties[i].Database_Index] = value;
                return;
            }
        }
        //We didnt find an entry, so we add one to the map
        database.Add(value);

        //And we hold record of the new entry.
        MyData.Properties.Add(new MapData.PropertyData() { Id = id, Database_Index = database.Count - 1 });
    }

    /// <summary>
    /// The nullable return lets callers tell a missing property apart from a stored false.
    /// </summary>
    public bool? GetData_Bool(MapData.StoredPropertyId id)
    {
        for (int i = 0; i < MyData.Properties.Count; i++)
        {
            if (MyData.Properties[i].Id == id)
            {
                return Map.Instance.Database_Booleans[MyData.Properties[i].Database_Index];
            }
        }
        return null;
    }
    /// <summary>
    /// This returns null when no record has the id, so a stored 0 is distinct from absence.
    /// </summary>
    public byte? GetData_Byte(MapData.StoredPropertyId id)
    {
        for (int i = 0; i < MyData.Properties.Count; i++)
        {
            if (MyData.Properties[i].Id == id)
            {
                return Map.Instance.Database_Bytes[MyData.Properties[i].Database_Index];
            }
        }
        return null;
    }

    /// <summary>
    /// When the id is not found, this returns null rather than a default position.
    /// </summary>
    public LinkedPositionData GetData_Position(MapData.StoredPropertyId id)
    {
        for (int i = 0; i < MyData.Properties.Count; i++)
        {
            if (MyData.Properties[i].Id == id)
            {
                return Map.Instance.Database_Positions[MyData.Properties[i].Database_Index];
            }
        }
        return null;
    }
}
