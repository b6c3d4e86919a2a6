using Steamworks;
using TMPro;
using UnityEngine;

/// <summary>
/// One of the player's published worlds in the "my worlds" grid of UISteamworksEditWorlds.
/// </summary>
public class SteamPublishedEditorMap : MonoBehaviour
{
    public TMP_Text MapNameRef;

    [System.NonSerialized]
    public SteamUGCDetails_t MapDetails;

    [System.NonSerialized]
    public SteamworksManager.UGCMetaData MetaData = new SteamworksManager.UGCMetaData();

    public void OnClick()
    {
        SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ViewWorld(this);
    }
}
