using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Assertions;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using EPOOutline;
using NaughtyAttributes;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Singleton that swaps the dungeon's visual tileset under Root and keeps the creator dropdown in
/// step with CurrentTileset.
/// </summary>
public class TilesetManager : SingletonMonoBehaviour<TilesetManager> 
{
    //fields
    public enum TilesetType : byte
    {
        /// <summary>
        /// Values double as dropdown indices and as prefab name suffixes, so they must stay
        /// contiguous from zero and match the prefab names.
        /// </summary>
        UndeadRuins = 0,
        TowerOfMirrors = 1,
        BlackDungeon = 2,
        SpiderCave = 3
    }

    public Transform Root;
    public TMP_Dropdown CreatorDropdown;

    [Header("Debug")]
    public TilesetType CurrentTileset;
    
    // Start is called before the first frame update
    void Start()
    {
        if(CreatorDropdown)
        {
            UpdateDropdown();
            // Rebuilds the option labels whenever the language changes; only subscribed when a
            // dropdown exists, and OnDestroy unsubscribes whenever one was assigned.
            LocalizationManager.OnLocalizationChanged += UpdateDropdown;
        }
    }

    protected override void OnDestroy() 
    {
        if(!ReferenceEquals(CreatorDropdown, null))
        {
            // Unsubscribes whenever a dropdown was assigned, even one already destroyed, so the
            // static event does not keep calling into a destroyed object.
            LocalizationManager.OnLocalizationChanged -= UpdateDropdown;
        }
        base.OnDestroy();
    }

    private void UpdateDropdown()
    {
        // construct the dropdown list with localized strings
        TMP_FontAsset fontForCurrentLanguage = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        // Includes inactive children so the dropdown's template items also get the font for the
        // current language.
        TMP_Text[] componentsInChildren = CreatorDropdown.GetComponentsInChildren<TMP_Text>(true);
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].font = fontForCurrentLanguage;
        }
        
        CreatorDropdown.ClearOptions();
        // Options are built in enum declaration order, so option index i maps to the TilesetType
        // with value i.
        string[] enumNames = Enum.GetNames(typeof(TilesetType));
        List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();

        foreach (var name in enumNames)
        {
            // Each label comes from a key of the form "Menu.Creator." plus the enum name, for
            // example "Menu.Creator.SpiderCave".
            string localizedString = LocalizationManager.Localize("Menu.Creator." + name);
            var option = new TMP_Dropdown.OptionData(localizedString);
            dropdownOptions.Add(option);
        }

        // Add the options to the dropdown
        CreatorDropdown.AddOptions(dropdownOptions);
        // Restores the selection without firing onValueChanged, so rebuilding the labels never
        // reloads the tileset.
        CreatorDropdown.SetValueWithoutNotify((int)CurrentTileset);
        CreatorDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Integer overload for the dropdown's value event; indices outside 0 to 3 are logged and
    /// ignored.
    /// </summary>
    public void SetTileset(int newTilesetIndex)
    {
        // Ensure the index is valid
        if (newTilesetIndex < 0 || newTilesetIndex >= Enum.GetValues(typeof(TilesetType)).Length)
        {
            Debug.LogError("Invalid tileset index: " + newTilesetIndex);
            return;
        }

        // Cast the index to TilesetType and call the original SetTileset method
        SetTileset((TilesetType)newTilesetIndex);
    }

    public void SetTileset(TilesetType newTilesetType)
    {
        if(CreatorDropdown)
        {
            // Without notify, so updating the dropdown here does not call back into SetTileset.
            CreatorDropdown.SetValueWithoutNotify((int)newTilesetType);
            CreatorDropdown.RefreshShownValue();
        }
        CurrentTileset = newTilesetType;
        
        // Remove current tile set, if any
        if(Root.childCount > 0)
        {
            // Only the first child is treated as the current tileset; Destroy is deferred to the
            // end of the frame, so the old one is still a child while the new one is added.
            Destroy(Root.GetChild(0).gameObject);
        }

        // Path is built from the enum name, for example "Tilesets/DungeonTileset_BlackDungeon".
        GameObject prefab = Resources.Load<GameObject>
                            ("Tilesets/" + "DungeonTileset_" + CurrentTileset.ToString());
        GameObject newChild = Object.Instantiate(prefab, Root);

        // Ensure the new child has the same local position and rotation
        newChild.transform.localPosition = Vector3.zero;
        newChild.transform.localRotation = Quaternion.identity;

        Debug.Log($"Tileset changed to: {CurrentTileset}");
    }
}
