/*
 * A serializable value type that wraps a long Id. Equality, the equality operators and the hash
 * code all compare only Id. Nill holds an Id of 0.
 */
using System;

[Serializable]
public struct AssetId : IAbstractStorageDataClass
{
    [AbstractStorageField]
    public long Id;

    public AssetId(long id)
    {
        Id = id;
    }

    /// <summary>
    /// A boxed AssetId is compared by Id; any other object, null included, gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
        bool response = false;
        if (obj is AssetId)
        {
            response = Equals((AssetId)obj);
        }

        return response;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override string ToString()
    {
        return Id.ToString();
    }

    public bool Equals(AssetId other)
    {
        if (Id != other.Id)
        {
            return false;
        }

        return true;
    }

    public static bool operator ==(AssetId a, AssetId b)
    {
        if (a.Id == b.Id)
        {
            return true;
        }

        return false;
    }

    public static bool operator !=(AssetId a, AssetId b)
    {
        if (a.Id != b.Id)
        {
            return true;
        }

        return false;
    }

    public static readonly AssetId Nill = new AssetId(0);
}
