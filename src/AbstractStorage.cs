/*
 * Turns the public instance fields marked with AbstractStorageField on an object into a flat byte
 * layout and back, and writes or reads that layout as a file. The constructor collects the marked
 * fields once. Saving sends each field through BuildDictionaryViaReflection, which picks a
 * DataTypeId from the field's type and encodes the value, and ConvertDataStorageObjectToBytes
 * frames the result as a type name followed by name/value pairs. Loading reverses this: the static
 * Load resolves the type name and creates an instance, then the instance Load decodes each pair
 * into the matching field. Nested storage objects, lists and arrays recurse through the same
 * encode and decode methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Handles serializing an object and all of its members marked with the
/// [AbstractStorageField] attribute.
/// 
/// This handles both Save Files and object property serialization.
/// </summary>
public class AbstractStorage
{
    /// <summary>
    /// Marked fields of the wrapped object, filled once by the constructor; it stays an empty array
    /// when none are marked, which Save and SaveAsync treat as nothing to save.
    /// </summary>
    [NonSerialized]
    FieldInfo[] MyFields = new FieldInfo[0];
    /// <summary>
    /// The object whose field values are read when saving and assigned when loading.
    /// </summary>
    [NonSerialized]
    private object ToSerializeAndDeserialize;

    // Custom serialization types.  Must support additional types as required.
    enum DataTypeId
    {
        /// <summary>
        /// The tag chooses the encoding but is never written to the byte stream, so on load it is
        /// derived again from the field's declared type and both sides must agree.
        /// </summary>
        Boolean,
        Byte,
        SByte,
        Char,
        /// <summary>
        /// GetBytesForDataType has no case for Decimal, so such a field is left out of the saved
        /// data and such an element is written with zero length.
        /// </summary>
        Decimal,
        Double,
        Single,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Int16,
        UInt16,
        String,
        DataStorageObject,
        /// <summary>
        /// Fallback for any type that no other check in GetTypeForType matches; like Decimal it has
        /// no encoding either way.
        /// </summary>
        GeneralObject,
        Array,
        List,
        Enumeration,
        DateTime,
        Int2,
        Int3,
        Vector2,
        Vector3,
        Quaternion,
        Vector3Int
    }
    /// <summary>
    /// Keeps only public instance fields whose attributes include AbstractStorageField or a type
    /// deriving directly from it; private fields and properties are never stored.
    /// </summary>
    public AbstractStorage(object objectToSerializeDeserialize)
    {
        this.ToSerializeAndDeserialize = objectToSerializeDeserialize;

        // Get all of the class's public instance fields via reflection.
        // Eventually this result is stored in MyFields.
        List<FieldInfo> myFields = new List<FieldInfo>();

        FieldInfo[] fields = this.ToSerializeAndDeserialize.GetType().GetFields(
            BindingFlags.Instance | BindingFlags.Public);
        for (int f = 0; f < fields.Length; ++f)
        {
            if (AbstractStorage.HasAttribute(fields[f], typeof(AbstractStorageField)))
            {
                myFields.Add(fields[f]);
            }
        }
        // When no field matches, MyFields keeps its initial empty array rather than becoming null.
        if (myFields.Count > 0)
        {
            MyFields = myFields.ToArray();
        }
    }

    // Quick helper func.
    public static bool AttributesHaveType(object[] attributes, Type requiredType)
    {
        // Matches only the exact runtime type of each attribute, so a subclass of requiredType
        // does not count here, unlike in HasAttribute.
        for (int ndx = 0; ndx < attributes.Length; ++ndx)
        {
            if (attributes[ndx].GetType() == requiredType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads only attributes declared on the member itself, since inherit is false, and accepts
    /// requiredType or an attribute whose immediate base class is requiredType; a class two levels
    /// below it is not matched.
    /// </summary>
    public static bool HasAttribute(MemberInfo member, Type requiredType)
    {
        Attribute[] attrs = (Attribute[])member.GetCustomAttributes(typeof(Attribute), false);
        if (attrs != null && attrs.Length > 0)
        {
            for (int a = 0; a < attrs.Length; ++a)
            {
                if (attrs[a].GetType() == requiredType)
                    return true;
                if (attrs[a].GetType().BaseType == requiredType)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps each marked field's name to its encoded value. A field holding null, or one whose type
    /// has no encoding and so yields null bytes, gets no entry; on load such a field keeps whatever
    /// the new instance's constructor gave it.
    /// </summary>
    protected Dictionary<string, byte[]> BuildDictionaryViaReflection()
    {
        Dictionary<string, byte[]> fieldNameToBytes = new Dictionary<string, byte[]>();
        foreach (FieldInfo field in this.MyFields)
        {
            object fieldValue = field.GetValue(this.ToSerializeAndDeserialize);
            if (fieldValue != null)
            {
                // The tag follows the declared field type, which is also what Load uses to decode,
                // so no tag needs to be stored.
                DataTypeId dataTypeId = GetTypeForField(field);
                byte[] bytes = GetBytesForDataType(dataTypeId, fieldValue);
                if (bytes != null)
                {
                    fieldNameToBytes.Add(field.Name, bytes);
                }
            }
        }
        return fieldNameToBytes;
    }

    /// <summary>
    /// Reads the pair count and then each name/value pair from startIndex, leaving startIndex just
    /// past the last pair so a caller embedding this layout can continue after it. Fields missing
    /// from the data keep their current values, and a name that matches no field is skipped because
    /// its value length has already been consumed.
    /// </summary>
    protected void Load(byte[] bytes, ref int startIndex)
    {
        int keyCount = BitConverter.ToInt32(bytes, startIndex);
        startIndex += sizeof(int);
        for (int k = 0; k < keyCount; ++k)
        {
            int keyStringLength = BitConverter.ToInt32(bytes, startIndex);
            startIndex += sizeof(int);
            string keyName = Encoding.UTF8.GetString(bytes, startIndex, keyStringLength);
            startIndex += keyStringLength;

            int valueByteCount = BitConverter.ToInt32(bytes, startIndex);
            startIndex += sizeof(int);
            // The declared length must fit in what is left of the buffer; with 10 bytes left, a
            // length of 12 throws InvalidDataException before Array.Copy runs.
            if (valueByteCount < 0 || valueByteCount > bytes.Length - startIndex)
            {
                throw new InvalidDataException("Value length for field " + keyName + " is out of range.");
            }
            // Specific value length
            byte[] valueBytes = new byte[valueByteCount];
            Array.Copy(bytes, startIndex, valueBytes, 0, valueByteCount);
            startIndex += valueBytes.Length;

            // find the field.
            FieldInfo fieldInfo = null;
            // Fields are found by a linear scan on exact name, so values saved under a name that
            // no marked field carries are skipped.
            foreach (FieldInfo thisFieldInfo in MyFields)
            {
                if (thisFieldInfo.Name == keyName)
                {
                    fieldInfo = thisFieldInfo;
                    break;
                }
            }
            if (fieldInfo != null)
            {
                // Each value is decoded from its own copied buffer starting at zero, and count is
                // that buffer's full length, which the String case uses to size the text.
                int index = 0;
                DataTypeId dataTypeId = GetTypeForField(fieldInfo);
                object realValue = GetValueFromBytes(valueBytes, dataTypeId, fieldInfo.FieldType, ref index, valueBytes.Length);
                fieldInfo.SetValue(ToSerializeAndDeserialize, realValue);
            }
        }
    }

    /// <summary>
    /// Decodes one value of the given tag starting at startIndex and advances startIndex past what
    /// it read. count is the total byte length of this value and matters only to the String case;
    /// fieldType supplies the enum type, the element type of arrays and lists, and the type a
    /// nested storage object must fit. Tags with no case return null.
    /// </summary>
    private object GetValueFromBytes(byte[] valueBytes, DataTypeId dataTypeId, Type fieldType, ref int startIndex, int count)
    {
        switch (dataTypeId)
        {
            // Fixed-size cases read their components in the same order GetBytesForDataType writes
            // them, and BitConverter uses the machine's byte order on both sides.
            case DataTypeId.Int2:
                {
                    int x = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    int y = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return new int2(x, y);
                }
            case DataTypeId.Int3:
                {
                    int x = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    int y = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    int z = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return new int3( x, y, z );
                }
            case DataTypeId.Vector3:
                {
                    float x = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float y = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float z = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    return new Vector3(x, y, z);
                }
            case DataTypeId.Vector3Int:
                {
                    int x = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    int y = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    int z = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return new Vector3Int(x, y, z);
                }
            // Components are stored x, y, z, w, 16 bytes in all, matching the encoder's order.
            case DataTypeId.Quaternion:
                {
                    float x = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float y = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float z = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float w = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    return new Quaternion(x, y, z, w);
                }
            case DataTypeId.Vector2:
                {
                    float x = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    float y = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    return new Vector2(x, y);
                }
            // A Boolean takes one byte, and BitConverter.ToBoolean reads any non-zero byte as
            // true.
            case DataTypeId.Boolean:
                {
                    object data = BitConverter.ToBoolean(valueBytes, startIndex);
                    startIndex += sizeof(byte);
                    return data;
                }
            case DataTypeId.Byte:
                {
                    object data = valueBytes[startIndex];
                    startIndex += sizeof(byte);
                    return data;
                }
            case DataTypeId.SByte:
                {
                    // The byte is reinterpreted as signed, so a stored 0xFF comes back as -1, the
                    // reverse of the encoder's cast through sbyte.
                    object data = (sbyte)valueBytes[startIndex];
                    startIndex += sizeof(sbyte);
                    return data;
                }
            // A char is two bytes holding one UTF-16 code unit.
            case DataTypeId.Char:
                {
                    object data = BitConverter.ToChar(valueBytes, startIndex);
                    startIndex += sizeof(char);
                    return data;
                }
            case DataTypeId.Double:
                {
                    object data = BitConverter.ToDouble(valueBytes, startIndex);
                    startIndex += sizeof(double);
                    return data;
                }
            case DataTypeId.Single:
                {
                    object data = BitConverter.ToSingle(valueBytes, startIndex);
                    startIndex += sizeof(float);
                    return data;
                }
            case DataTypeId.Int32:
                {
                    object data = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return data;
                }
            case DataTypeId.UInt32:
                {
                    object data = BitConverter.ToUInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return data;
                }
            case DataTypeId.Int64:
                {
                    object data = BitConverter.ToInt64(valueBytes, startIndex);
                    startIndex += sizeof(long);
                    return data;
                }
            case DataTypeId.UInt64:
                {
                    object data = BitConverter.ToUInt64(valueBytes, startIndex);
                    startIndex += sizeof(ulong);
                    return data;
                }
            case DataTypeId.Int16:
                {
                    object data = BitConverter.ToInt16(valueBytes, startIndex);
                    startIndex += sizeof(short);
                    return data;
                }
            case DataTypeId.UInt16:
                {
                    object data = BitConverter.ToUInt16(valueBytes, startIndex);
                    startIndex += sizeof(short);
                    return data;
                }
            // Layout is a one-byte flag followed by UTF-8 text filling the rest of the value, so
            // the text length is count minus one; "hi" is stored as 3 bytes and read back as 2
            // bytes of text. An empty value is the flag byte alone, giving zero bytes of text and
            // an empty string.
            case DataTypeId.String:
                {
                    bool hasValue = BitConverter.ToBoolean(valueBytes, startIndex);
                    startIndex += sizeof(byte);
                    string value = System.Text.Encoding.UTF8.GetString(valueBytes, startIndex, count - sizeof(byte));
                    startIndex += count - sizeof(byte);
                    return value;
                }
            // The nested layout matches a whole save file: a length-prefixed type name followed by
            // the pair count and pairs, which the nested instance Load reads on from startIndex.
            case DataTypeId.DataStorageObject:
                {
                    int stringSize = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    string storageObjectName = System.Text.Encoding.UTF8.GetString(valueBytes, startIndex, stringSize);
                    startIndex += stringSize;

                    // The stored name must resolve to a type that implements
                    // IAbstractStorageDataClass and can be assigned to the field; otherwise the
                    // name is logged and the value comes back as null.
                    Type storageType = Type.GetType(storageObjectName);
                    if (storageType == null
                        || !typeof(IAbstractStorageDataClass).IsAssignableFrom(storageType)
                        || !fieldType.IsAssignableFrom(storageType))
                    {
                        Debug.Log("ABSTRACT STORAGE: " + storageObjectName);
                        return null;
                    }
                    object newObj;
                    try
                    {
                        // CreateInstance needs a public parameterless constructor; a failure here
                        // or in the nested load is logged the same way and also yields null.
                        newObj = Activator.CreateInstance(storageType);
                        AbstractStorage ds = new AbstractStorage(newObj);
                        ds.Load(valueBytes, ref startIndex);
                    }
                    catch (Exception)
                    {
                        Debug.Log("ABSTRACT STORAGE: " + storageObjectName);
                        return null;
                    }
                    return newObj;
                }
            // Stored as a 32-bit integer and turned back into the declared enum type with
            // Enum.ToObject, so a number with no named member still loads.
            case DataTypeId.Enumeration:
                {
                    int data = BitConverter.ToInt32(valueBytes, startIndex);
                    startIndex += sizeof(int);
                    return Enum.ToObject(fieldType, data);
                }
            case DataTypeId.DateTime:
                {
                    long data = BitConverter.ToInt64(valueBytes, startIndex);
                    startIndex += sizeof(long);
                    return DateTime.FromBinary(data);
                }
            case DataTypeId.List:
                {
                    // The count is read before the list is built, but startIndex only moves past
                    // it afterwards. Each element is stored with an int length prefix, and that
                    // length is passed on as count and then skipped, so an element that reads back
                    // as null leaves the next one in place.
                    int count2 = BitConverter.ToInt32(valueBytes, startIndex);
                    // The list is built as List<T> of the field's generic argument, and each
                    // element is decoded with the tag of that T.
                    IList newList = (IList)typeof(List<>).MakeGenericType(fieldType.GetGenericArguments()[0]).GetConstructor(Type.EmptyTypes).Invoke(null);
                    startIndex += sizeof(int);
                    for (int i = 0; i < count2; ++i)
                    {
                        int arrayValueBytes = BitConverter.ToInt32(valueBytes, startIndex);
                        startIndex += sizeof(int);
                        int elementIndex = startIndex;
                        object theValue = arrayValueBytes == 0 ? null : GetValueFromBytes(valueBytes, GetTypeForType(fieldType.GetGenericArguments()[0]), fieldType.GetGenericArguments()[0], ref elementIndex, arrayValueBytes);
                        startIndex += arrayValueBytes;
                        newList.Add(theValue);
                    }
                    return newList;
                }
            // Layout is a one-byte flag, then, when it is set, a 32-bit element count followed by
            // each element as a 32-bit length and its bytes. A cleared flag or a zero count loads
            // as null rather than as an empty array.
            case DataTypeId.Array:
                {
                    bool containsData = BitConverter.ToBoolean(valueBytes, startIndex);
                    startIndex += sizeof(byte);
                    if (containsData)
                    {
                        int count2 = BitConverter.ToInt32(valueBytes, startIndex);
                        startIndex += sizeof(int);
                        if (count2 == 0)
                        {
                            return null;
                        }
                        // Every element carries at least a four-byte length, so the count cannot
                        // exceed the remaining bytes divided by four; with 20 bytes left, at most
                        // 5 elements are accepted.
                        if (count2 < 0 || count2 > (valueBytes.Length - startIndex) / sizeof(int))
                        {
                            throw new InvalidDataException("Array length is out of range.");
                        }

                        Array arrayType = Array.CreateInstance(fieldType.GetElementType(), count2);
                        for (int i = 0; i < count2; ++i)
                        {
                            int arrayValueBytes = BitConverter.ToInt32(valueBytes, startIndex);
                            startIndex += sizeof(int);

                            // A zero length marks an element that was null or had no encoding; the
                            // slot is skipped and keeps the element type's default value.
                            if (arrayValueBytes != 0)
                            {
                                // The element is read through a separate index, and the outer
                                // index then moves by the stored length, so the next element's
                                // prefix is found whatever the decoder consumed.
                                int elementIndex = startIndex;
                                object theValue = GetValueFromBytes(valueBytes, GetTypeForType(fieldType.GetElementType()), fieldType.GetElementType(), ref elementIndex, arrayValueBytes);
                                startIndex += arrayValueBytes;
                                arrayType.SetValue(theValue, i);
                            }
                        }
                        return arrayType;
                    }
                    return null;
                }
            default:
                return null;
        }
    }

    /// <summary>
    /// Encodes one value by its tag into a new array and returns null for tags with no case, which
    /// callers treat as nothing to store. The value must be boxed as the exact type its tag names,
    /// because each case unboxes with a direct cast.
    /// </summary>
    private byte[] GetBytesForDataType(DataTypeId dataTypeId, object valueData)
    {
        byte[] bytes = null;
        switch (dataTypeId)
        {
            // Multi-component values are their four-byte components appended in order: an int2 is
            // 8 bytes, an int3, Vector3 or Vector3Int 12, and a Quaternion 16.
            case DataTypeId.Int2:
                {
                    int2 realValue = (int2)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Int3:
                {
                    int3 realValue = (int3)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.z));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Quaternion:
                {
                    Quaternion realValue = (Quaternion)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.z));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.w));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Vector3:
                {
                    Vector3 realValue = (Vector3)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.z));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Vector3Int:
                {
                    Vector3Int realValue = (Vector3Int)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.z));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Vector2:
                {
                    Vector2 realValue = (Vector2)valueData;
                    List<byte> finalBytes = new List<byte>();
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.x));
                    finalBytes.AddRange(BitConverter.GetBytes(realValue.y));
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.Boolean:
                bytes = BitConverter.GetBytes((bool)valueData);
                break;
            case DataTypeId.Byte:
                bytes = new byte[] { (byte)valueData };
                break;
            case DataTypeId.SByte:
                // Casting through sbyte to byte keeps the bit pattern, so -1 is written as 0xFF.
                bytes = new byte[] { (byte)(sbyte)valueData };
                break;
            case DataTypeId.Char:
                bytes = BitConverter.GetBytes((char)valueData);
                break;
            case DataTypeId.Double:
                bytes = BitConverter.GetBytes((double)valueData);
                break;
            case DataTypeId.Single:
                bytes = BitConverter.GetBytes((float)valueData);
                break;
            case DataTypeId.Int32:
                bytes = BitConverter.GetBytes((int)valueData);
                break;
            case DataTypeId.UInt32:
                bytes = BitConverter.GetBytes((uint)valueData);
                break;
            case DataTypeId.Int64:
                bytes = BitConverter.GetBytes((long)valueData);
                break;
            case DataTypeId.UInt64:
                bytes = BitConverter.GetBytes((ulong)valueData);
                break;
            case DataTypeId.Int16:
                bytes = BitConverter.GetBytes((short)valueData);
                break;
            case DataTypeId.UInt16:
                bytes = BitConverter.GetBytes((ushort)valueData);
                break;
            case DataTypeId.String:
                {
                    string sValueData = (string)valueData;
                    List<byte> finalBytes = new List<byte>();
                    // An empty string is written as the false flag alone, one byte, and loads back
                    // as an empty string.
                    if (valueData == null || sValueData == string.Empty)
                    {
                        finalBytes.AddRange(BitConverter.GetBytes(false));
                    }
                    else
                    {
                        finalBytes.AddRange(BitConverter.GetBytes(true));
                        finalBytes.AddRange(Encoding.UTF8.GetBytes(sValueData));
                    }
                    bytes = finalBytes.ToArray();
                } break;
            case DataTypeId.DateTime:
                bytes = BitConverter.GetBytes(((DateTime)valueData).Ticks);
                break;
            // A nested storage object is written under its own runtime type name, so a derived
            // class held in a base-typed field loads back as that derived class.
            case DataTypeId.DataStorageObject:
                AbstractStorage dataStore = new AbstractStorage(valueData);
                bytes = dataStore.ConvertDataStorageObjectToBytes();
                break;
            // Enums are written through Convert.ToInt32 as four bytes.
            case DataTypeId.Enumeration:
                bytes = BitConverter.GetBytes(Convert.ToInt32((Enum)valueData));
                break;
            case DataTypeId.List:
                {
                    // A null element, or one that fails to encode, is written with a zero length
                    // and reads back as null.
                    IList listData = (IList)valueData as IList;
                    List<byte> listBytes = new List<byte>();
                    // Layout is a 32-bit element count, then for each element a 32-bit length and
                    // its bytes; each element's tag comes from its runtime type, while the loader
                    // uses the list's declared element type.
                    listBytes.AddRange(BitConverter.GetBytes(listData.Count));
                    for (int i = 0; i < listData.Count; ++i)
                    {
                        try
                        {
                            DataTypeId valueDataId = GetTypeForType(listData[i].GetType());
                            byte[] listDataBytes = GetBytesForDataType(valueDataId, listData[i]);
                            listBytes.AddRange(BitConverter.GetBytes(listDataBytes.Length));
                            listBytes.AddRange(listDataBytes);
                        }
                        catch (Exception)
                        {
                            listBytes.AddRange(BitConverter.GetBytes(0));
                        }
                    }
                    bytes = listBytes.ToArray();
                } break;
            case DataTypeId.Array:
                {
                    List<byte> listBytes = new List<byte>();
                    // An empty array writes only a false flag, one byte, and so loads back as
                    // null.
                    if (((Array)valueData).Length == 0)
                    {
                        listBytes.AddRange(BitConverter.GetBytes(false));
                    }
                    else
                    {
                        listBytes.AddRange(BitConverter.GetBytes(true));
                        // Copying into an object[] boxes every element, so arrays of value types
                        // and of reference types go through the same per-element path.
                        Array arrayData = new object[((Array)valueData).Length];
                        ((Array)valueData).CopyTo(arrayData, 0);
                        listBytes.AddRange(BitConverter.GetBytes(arrayData.Length));
                        for (int i = 0; i < arrayData.Length; ++i)
                        {
                            object d = arrayData.GetValue(i);
                            if (d == null)
                            {
                                int size = 0;
                                listBytes.AddRange(BitConverter.GetBytes(size));
                                continue;
                            }
                            DataTypeId valueDataId = GetTypeForType(d.GetType());
                            byte[] arrayDataBytes = GetBytesForDataType(valueDataId, arrayData.GetValue(i));
                            // An element with no encoding, or one that encodes to zero bytes, is
                            // written with length zero like a null element, so the loader leaves
                            // that slot at its default.
                            if (arrayDataBytes == null || arrayDataBytes.Length == 0)
                            {
                                int size = 0;
                                listBytes.AddRange(BitConverter.GetBytes(size));
                            }
                            else
                            {
                                listBytes.AddRange(BitConverter.GetBytes(arrayDataBytes.Length));
                                listBytes.AddRange(arrayDataBytes);
                            }
                        }
                    }
                    bytes = listBytes.ToArray();
                } break;
        }
        return bytes;
    }

    /// <summary>
    /// Layout: a 32-bit length and the UTF-8 full type name, a 32-bit pair count, then for each
    /// pair a 32-bit name length, the UTF-8 name, a 32-bit value length and the value bytes. A type
    /// named Foo with one int field hp equal to 5 gives 4+3+4+4+2+4+4 = 25 bytes.
    /// </summary>
    public byte[] ConvertDataStorageObjectToBytes()
    {
        Dictionary<string, byte[]> bytesDictionary = BuildDictionaryViaReflection();
        string storageObjectName = this.ToSerializeAndDeserialize.GetType().FullName;
        byte[] storageObjectNameBytes = Encoding.UTF8.GetBytes(storageObjectName);

        List<byte> theBytes = new List<byte>();

        theBytes.AddRange(BitConverter.GetBytes(storageObjectNameBytes.Length));
        theBytes.AddRange(storageObjectNameBytes);

        // add keys of dictionary
        theBytes.AddRange(BitConverter.GetBytes(bytesDictionary.Count));

        // Keys are copied out once so each name is written next to its own value; pair order does
        // not matter to Load, which finds fields by name.
        string[] keys = new string[bytesDictionary.Count];
        bytesDictionary.Keys.CopyTo(keys, 0);
        for (int i = 0; i < bytesDictionary.Count; ++i)
        {
            byte[] keyStringBytes = Encoding.UTF8.GetBytes(keys[i]);
            byte[] valueBytesForKey = bytesDictionary[keys[i]];
            theBytes.AddRange(BitConverter.GetBytes(keyStringBytes.Length));
            theBytes.AddRange(keyStringBytes);

            theBytes.AddRange(BitConverter.GetBytes(valueBytesForKey.Length));
            theBytes.AddRange(valueBytesForKey);
        }
        return theBytes.ToArray();
    }

    private DataTypeId GetTypeForField(FieldInfo field)
    {
        return GetTypeForType(field.FieldType);
    }
    /// <summary>
    /// Exact type matches come first, then enums, arrays and List&lt;T&gt;, and only then the
    /// IAbstractStorageDataClass check; anything else is GeneralObject. A nullable int, for
    /// example, matches none of these and ends as GeneralObject, so it is not stored.
    /// </summary>
    private DataTypeId GetTypeForType(Type type)
    {
        if (type == typeof(bool))
        {
            return DataTypeId.Boolean;
        }
        if (type == typeof(byte))
        {
            return DataTypeId.Byte;
        }
        if (type == typeof(sbyte))
        {
            return DataTypeId.SByte;
        }
        if (type == typeof(char))
        {
            return DataTypeId.Char;
        }
        if (type == typeof(decimal))
        {
            return DataTypeId.Decimal;
        }
        if (type == typeof(double))
        {
            return DataTypeId.Double;
        }
        if (type == typeof(float))
        {
            return DataTypeId.Single;
        }
        if (type == typeof(int))
        {
            return DataTypeId.Int32;
        }
        if (type == typeof(uint))
        {
            return DataTypeId.UInt32;
        }
        if (type == typeof(long))
        {
            return DataTypeId.Int64;
        }
        if (type == typeof(ulong))
        {
            return DataTypeId.UInt64;
        }
        if (type == typeof(short))
        {
            return DataTypeId.Int16;
        }
        if (type == typeof(ushort))
        {
            return DataTypeId.UInt16;
        }
        if (type == typeof(string))
        {
            return DataTypeId.String;
        }
        if (type == typeof(int2))
        {
            return DataTypeId.Int2;
        }
        if (type == typeof(int3))
        {
            return DataTypeId.Int3;
        }
        if (type == typeof(Vector3))
        {
            return DataTypeId.Vector3;
        }
        if (type == typeof(Vector2))
        {
            return DataTypeId.Vector2;
        }
        if (type == typeof(Quaternion))
        {
            return DataTypeId.Quaternion;
        }
        if (type == typeof(Vector3Int))
        {
            return DataTypeId.Vector3Int;
        }
        if (type == typeof(DateTime))
        {
            return DataTypeId.DateTime;
        }
        if (type.IsEnum)
        {
            return DataTypeId.Enumeration;
        }
        if (type.IsArray)
        {
            return DataTypeId.Array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return DataTypeId.List;
        }

        // check against interfaces.
        Type[] interfaces = type.GetInterfaces();
        // GetInterfaces includes interfaces implemented by base classes, so a subclass of a
        // storage class is a storage object too.
        foreach (Type t in interfaces)
        {
            if (t == typeof(IAbstractStorageDataClass))
            {
                return DataTypeId.DataStorageObject;
            }
        }
        return DataTypeId.GeneralObject;
    }

    /// <summary>
    /// Returns the bytes it wrote, or null without touching the file when there are no marked
    /// fields or no bytes. FileMode.Create replaces any existing file, and BinaryWriter.Write with
    /// a byte array writes the raw bytes with no length prefix, so the file holds exactly the
    /// layout from ConvertDataStorageObjectToBytes.
    /// </summary>
    public byte[] Save(string filename)
    {
        if (MyFields == null || MyFields.Length == 0)
        {
            // Nothing to save.
            return null;
        }

        byte[] theBytes = ConvertDataStorageObjectToBytes();
        if (theBytes == null || theBytes.Length == 0)
        {
            return null;
        }

        // Write file
        using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
        {
            using (BinaryWriter writer = new BinaryWriter(fileStream))
            {
                writer.Write(theBytes);
            }
        }
        return theBytes;
    }

    /// <summary>
    /// Static, so every AbstractStorage instance shares it: background saves run one at a time,
    /// whatever their file names.
    /// </summary>
    static object WriteFileLock = new object();
    /// <summary>
    /// Returns at once with no result; each call starts a new thread that waits on WriteFileLock
    /// and then runs Save.
    /// </summary>
    public void SaveAsync(string filename)
    {
        if (MyFields == null || MyFields.Length == 0)
        {
            return;
        }

        // The lock covers the write inside Save, so two saves to the same file take turns.
        // Field values are read on the worker thread when it runs, not when SaveAsync is
        // called.
        System.Threading.Thread writeFileWorker = new System.Threading.Thread(delegate ()
        {
            lock (WriteFileLock)
            {
                Save(filename);
            }
        });
        writeFileWorker.Start();
    }

    /// <summary>
    /// The root type name must resolve and the type must declare at least one marked field, or
    /// InvalidDataException is thrown. The instance is then created with its parameterless
    /// constructor, and the rest of the buffer is decoded into it by the instance Load.
    /// </summary>
    public static object Load(byte[] bytes)
    {
        int startIndex = 0;
        // object type:
        int rootObjectStringSize = BitConverter.ToInt32(bytes, startIndex);
        startIndex += sizeof(int);
        string rootObjectTypeName = Encoding.UTF8.GetString(bytes, startIndex, rootObjectStringSize);
        startIndex += rootObjectStringSize;

        // Type.GetType with a full name that is not assembly-qualified looks only in the calling
        // assembly and the core library.
        Type rootObjectType = Type.GetType(rootObjectTypeName);
        if (!HasStorageFields(rootObjectType))
        {
            throw new InvalidDataException("Type " + rootObjectTypeName + " has no storage fields.");
        }
        object rootObject = Activator.CreateInstance(rootObjectType);
        AbstractStorage ds = new AbstractStorage(rootObject);

        ds.Load(bytes, ref startIndex);

        return rootObject;
    }

    /// <summary>
    /// Uses the same filter as the constructor, so a type that passes here also gets a non-empty
    /// MyFields; a null type, from a name that did not resolve, counts as having none.
    /// </summary>
    private static bool HasStorageFields(Type type)
    {
        if (type == null)
        {
            return false;
        }
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (HasAttribute(field, typeof(AbstractStorageField)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A missing file yields null rather than an exception; an existing one is read whole and
    /// parsed by the byte overload, which still throws on bad content.
    /// </summary>
    public static object Load(string filename)
    {
        if (File.Exists(filename))
        {
            byte[] bytes = File.ReadAllBytes(filename);
            return Load(bytes);

        }
        return null;
    }

    /// <summary>
    /// Opens the file read-only and sizes the buffer to the file's length; it returns the bytes
    /// without parsing the save layout.
    /// </summary>
    public static byte[] FileToByteArray(string fileName)
    {
        byte[] buff = null;
        using (FileStream fs = new FileStream(fileName,
                                           FileMode.Open,
                                           FileAccess.Read))
        {
            buff = new byte[fs.Length];
            fs.Read(buff, 0, (int)fs.Length);
        }
        return buff;
    }
}
