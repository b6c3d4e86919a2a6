/*
 * Fills the creator's prefab palette. At start it records the UI state for fading, then places one
 * item per library prefab into a grid group chosen by that prefab's LibraryGroup, and it rebuilds
 * the palette whenever the language changes. Show and Hide play a click sound and go through
 * UIScreenFader, and Show restores the state recorded at start before fading in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.SimpleLocalization.Scripts;

public class UIPrefabLibrary : SingletonMonoBehaviour<UIPrefabLibrary>
{
    public Transform[] GridLayoutGroups;
    public GameObject UIRoot;
    public GameObject MenuLayout;

    [Header("Debug")]
    public int[] CounterPerGridLayoutGroups;

    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_Main = new List<UIScreenFader.StoredUIObject>();

    void Start()
    {
        // The UI state is recorded before anything is changed, so each Show can reset the objects
        // to this starting state before fading in.
        UIRoot.GetComponent<UIScreenFader>().GetStateOfObjectsNow(UIRoot, CachedStoredObjects_Main);
        UpdateGroupNames();
        // The rebuild runs on every language change. OnDestroy removes the handler so it is not
        // called on a destroyed object.
        LocalizationManager.OnLocalizationChanged += UpdateGroupNames;
    }

    protected override void OnDestroy()
    {
        LocalizationManager.OnLocalizationChanged -= UpdateGroupNames;
        base.OnDestroy();
    }

    void UpdateGroupNames()
    {
        
        var font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        for (int i = 0; i < GridLayoutGroups.Length; i++)
        {
            var group = GridLayoutGroups[i].GetComponent<UICreatorPrefabGroup>();
            // Group i is named after the enum value i, so GridLayoutGroups must follow the order
            // of the enum values.
            var name = Enum.GetName(typeof(PrefabLibraryGroup), (PrefabLibraryGroup)(byte)i);
            group.GroupNameText.text = LocalizationManager.Localize($"Menu.Creator.{name}");
            group.GroupNameText.font = font;
            // Every item slot is hidden first, and only the slots filled below are shown again.
            for (int j = 0; j < group.PrefabGroupRoot.childCount; j++)
            {
                group.PrefabGroupRoot.GetChild(j).gameObject.SetActive(false);
            }
        }

        // The counters are reset on every call, so a rebuild after a language change fills from
        // slot 0 again.
        CounterPerGridLayoutGroups = new int[Enum.GetValues(typeof(PrefabLibraryGroup)).Length];
        if (GridLayoutGroups.Length != CounterPerGridLayoutGroups.Length)
        {
            // On a count mismatch all items stay hidden, because the hiding above has already run.
            Debug.LogError("GridLayoutGroups length does not match CounterPerGridLayoutGroups length!");
            return;
        }

        for (int i = 0; i < SingletonMonoBehaviour<PrefabLibrary>.Instance.AllPrefabs.Length; i++)
        {
            var prefabRef = SingletonMonoBehaviour<PrefabLibrary>.Instance.AllPrefabs[i].GetComponent<MapPrefab>();

            var gridIndex = (int)(byte)prefabRef.LibraryGroup;
            // The running counter picks the next premade child. A group needs at least as many
            // children as it has prefabs, or GetChild throws.
            var item = GridLayoutGroups[gridIndex].GetComponent<UICreatorPrefabGroup>().PrefabGroupRoot.GetChild(CounterPerGridLayoutGroups[gridIndex]).GetComponent<UIPrefabLibraryItem>();
            item.gameObject.SetActive(true);
            item.ImageRef.texture = prefabRef.PreviewTexture;
            if (item.ImageRef.texture == null)
            {
                item.ImageRef.texture = null;
            }
            item.Info.text = prefabRef.Info;

            item.PrefabRef = prefabRef;

            CounterPerGridLayoutGroups[gridIndex]++;
        }
    }

    /// <summary>
    /// Scans the prefabs in order and returns the first whose GlobalAssetId matches, or null.
    /// </summary>
    public GameObject FindPrefabByAssetId(AssetId id)
    {
        for (int i = 0; i < SingletonMonoBehaviour<PrefabLibrary>.Instance.AllPrefabs.Length; i++)
        {
            var globalAssetId = SingletonMonoBehaviour<PrefabLibrary>.Instance.AllPrefabs[i].GetComponent<GlobalAssetId>();
            if(globalAssetId.Id == id)
            {
                return globalAssetId.gameObject;
            }
        }

        return null;
    }

    public bool IsVisible()
    {
        return UIRoot.activeSelf;
    }

    public void Hide()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        UIRoot.GetComponent<UIScreenFader>().FadeOut(true);
    }

    public void Show()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        UIRoot.SetActive(true);
        UIRoot.GetComponent<UIScreenFader>().PrepareToFadeIn(UIRoot, CachedStoredObjects_Main);
        UIRoot.GetComponent<UIScreenFader>().FadeIn(true);
    }
}
