/*
 * On Awake, enables the objects of each variation whose Id matches TilesetManager's current
 * tileset and disables all the others.
 */
using System;
using UnityEngine;

public class MapObjectTilesetVariation : MonoBehaviour
{
    public VariationData[] Variations;

    private void Awake()
    {
        for (int i = 0; i < Variations.Length; i ++)
        {
            // Every entry with a matching Id is enabled. The tileset is read only here, so a
            // change after Awake is not reflected.
            if(Variations[i].Id == TilesetManager.Instance.CurrentTileset)
            {
                for (int x = 0; x < Variations[i].Root.Length; x++) { Variations[i].Root[x].SetActive(true); }
            }
            else
            {
                for (int x = 0; x < Variations[i].Root.Length; x++) { Variations[i].Root[x].SetActive(false); }
            }
        }
    }

    [Serializable] public class VariationData
    {
        public TilesetManager.TilesetType Id;
        public GameObject[] Root;
    }
}
