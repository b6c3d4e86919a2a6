/*
 * Attaches one AssetId value to a GameObject, at most one per object.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class GlobalAssetId : MonoBehaviour
{
    public AssetId Id;
}
