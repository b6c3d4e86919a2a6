/*
 * Holds a preview texture, info text and library group.
 */
using UnityEngine;

public class MapPrefab : MonoBehaviour
{
    public Texture2D PreviewTexture;
    public string Info;

    public PrefabLibraryGroup LibraryGroup;
}
