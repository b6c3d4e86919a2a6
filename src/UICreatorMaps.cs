/*
 * Lists the saved worlds from PlayerProfile.GetAllWorlds in pages of MaxMapsDisplayed UIMap slots,
 * or shows a no-worlds panel when there are none. Show rereads the list and returns to page 1.
 * NextPage and PreviousPage move the one-based page index and rebuild the slots, and
 * UpdatePageNavigationButtons hides each button at its end of the range. Deleting goes through a
 * popup: OpenConfirmDeletePopUp hides the menu and stores the map name. Confirming or aborting
 * fades the popup out and calls Show, so the list is read again. Each of the two roots keeps its
 * own UIScreenFader snapshot.
 */
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UICreatorMaps : SingletonMonoBehaviour<UICreatorMaps>
{
    public GameObject RootScreen;
    
    public GameObject NoWorldsScreen;
    public GameObject MapsScreen;
    
    public Transform UIMapsRoot;
    public GameObject NextPageButton;
    public GameObject PreviousPageButton;

    [Header("Confirm Delete")] 
    public GameObject ConfirmDeleteRoot;
    public TMP_Text ConfirmDelete_text;
    /// <summary>
    /// Set by OpenConfirmDeletePopUp and read by ConfirmMapDeletion.
    /// </summary>
    public string MapForDeletion;

    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_MapMenu = new();
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_ConfirmDelete = new();

    [Header("Debug")] 
    public int CurrentPageIndex_oneBased = 1;
    /// <summary>
    /// Also the number of UIMapsRoot children used per page, so UIMapsRoot needs at least this
    /// many.
    /// </summary>
    public readonly int MaxMapsDisplayed = 12;
    /// <summary>
    /// Refreshed only in Show.
    /// </summary>
    public DirectoryInfo[] CachedLevels;
    protected override void Awake()
    {
        base.Awake();
        ConfirmDeleteRoot.GetComponent<UIScreenFader>().GetStateOfObjectsNow(ConfirmDeleteRoot, CachedStoredObjects_ConfirmDelete);
        RootScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(RootScreen, CachedStoredObjects_MapMenu);
    }

    public bool IsVisible()
    {
        // Still true while the confirm popup is up, even after the menu itself is hidden.
        return RootScreen.activeSelf || ConfirmDeleteRoot.activeSelf;
    }

    public void Show(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        CachedLevels = PlayerProfile.GetAllWorlds();
        
        // With no worlds, neither the page index nor the slots are refreshed.
        if (CachedLevels.Length == 0)
        {
            NoWorldsScreen.SetActive(true);
            MapsScreen.SetActive(false);
        }
        else
        {
            NoWorldsScreen.SetActive(false);
            MapsScreen.SetActive(true);

            CurrentPageIndex_oneBased = 1;
            RefreshUIMaps();
        }
        
        RootScreen.gameObject.SetActive(true);
        RootScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(RootScreen, CachedStoredObjects_MapMenu);
        RootScreen.GetComponent<UIScreenFader>().FadeIn(true);
    }
    
    public void Hide(bool withSound = true)
    {
        if (withSound == true)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        }
        
        RootScreen.GetComponent<UIScreenFader>().FadeOut(true);
    }

    public void RefreshUIMaps()
    {
        // Page 2 starts at index (2 - 1) * 12 = 12.
        int startIndex = (CurrentPageIndex_oneBased - 1) * MaxMapsDisplayed;
        
        // Calculate the end index, ensuring we don't exceed the collection size
        int endIndex = startIndex + MaxMapsDisplayed;
        // With 30 worlds on page 3: start 24, end Min(36, 30) = 30, so 6 maps.
        endIndex = Mathf.Min(endIndex, CachedLevels.Length);
        
        var mapCountForPage = new List<DirectoryInfo>();
        for (int i = startIndex; i < endIndex; i++)
        {
            mapCountForPage.Add(CachedLevels[i]);
        }
        
        for (int i = 0; i < UIMapsRoot.childCount; i++)
        {
            UIMapsRoot.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < mapCountForPage.Count; i++)
        {
            var uiMap = UIMapsRoot.GetChild(i).GetComponent<UIMap>();
            uiMap.gameObject.SetActive(true);
            // Each slot receives only the world's directory name.
            uiMap.Initialize(mapCountForPage[i].Name);
        }
        
        UpdatePageNavigationButtons();
    }

    public void NextPage()
    {
        CurrentPageIndex_oneBased++;
        RefreshUIMaps();
    }
    
    public void PreviousPage()
    {
        CurrentPageIndex_oneBased--;
        RefreshUIMaps();
    }

    private void UpdatePageNavigationButtons()
    {
        if (CachedLevels.Length <= MaxMapsDisplayed)
        {
            NextPageButton.SetActive(false);
            PreviousPageButton.SetActive(false);
        }
        else
        {
            // With 30 worlds: 30 / 12 = 2.5, rounded up to 3 pages.
            int totalPages = Mathf.CeilToInt(CachedLevels.Length / (float)MaxMapsDisplayed);
            
            if (CurrentPageIndex_oneBased == totalPages)
            {
                NextPageButton.SetActive(false);
            }
            else
            {
                NextPageButton.SetActive(true);   
            }

            if (CurrentPageIndex_oneBased == 1)
            {
                PreviousPageButton.SetActive(false);
            }
            else
            {
                PreviousPageButton.SetActive(true);   
            }
        }
    }

    public void OpenConfirmDeletePopUp(string mapName)
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

        // The map menu fades out before the popup fades in.
        Hide();
        
        MapForDeletion = mapName;
        ConfirmDelete_text.text = "Are you certain you wish to erase " + MapForDeletion + " from existence?";
        
        ConfirmDeleteRoot.gameObject.SetActive(true);
        ConfirmDeleteRoot.GetComponent<UIScreenFader>().PrepareToFadeIn(ConfirmDeleteRoot, CachedStoredObjects_ConfirmDelete);
        ConfirmDeleteRoot.GetComponent<UIScreenFader>().FadeIn(true);
    }

    public void ConfirmMapDeletion()
    {
        // The result is only logged; the popup closes and Show runs either way.
        bool result = PlayerProfile.DeleteWorld(MapForDeletion);
        Debug.Log("Deleting " + MapForDeletion + " result: " + result);
        
        ConfirmDeleteRoot.GetComponent<UIScreenFader>().FadeOut(true);
        // Show rereads the worlds and resets to page 1.
        Show(withSound: true);
    }

    public void AbortMapDeletion()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
        
        ConfirmDeleteRoot.GetComponent<UIScreenFader>().FadeOut(true);
        Show(withSound: true);
    }
}
