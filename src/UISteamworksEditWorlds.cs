/*
 * Switches between the screens for the user's own Workshop worlds: a list, a waiting screen, a
 * view screen, and a success-or-fail screen. The view screen holds three subscreens: view/edit,
 * change log and delete confirmation. Each action shows the waiting screen and calls
 * SteamworksManager. Its result handlers call back into OnMyWorldsLoaded, ViewWorld,
 * ShowSuccessOrFail or ReportErrorOnCreateWorld to hide the waiting screen again. ViewWorld sets
 * ViewingOrEditingMap, the map that UpdateWorld and OnConfirmDelete act on, so a world must be
 * viewed before either of them runs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISteamworksEditWorlds : SingletonMonoBehaviour<UISteamworksEditWorlds>
{
    public bool IsVisible()
    {
        return RootUI.activeSelf;
    }

    [NaughtyAttributes.Button]
    public void Show()
    {
        // Resets to the list screen with every other screen hidden, then switches at once to the
        // waiting screen while the list reloads.
        RootUI.SetActive(true);
        AllWorldsScreenUI.SetActive(true);
        WaitingForWorkerUI.SetActive(false);
        ViewMyWorldScreenUI.SetActive(false);
        SuccessOrFailUpdateScreenUI.SetActive(false);

        RefreshMyCreatedWorlds();
    }

    [NaughtyAttributes.Button]
    public void Hide()
    {
        RootUI.SetActive(false);
    }

    public void RefreshMyCreatedWorlds()
    {
        WaitingForWorkerUI.SetActive(true);
        AllWorldsScreenUI.SetActive(false);
        SingletonMonoBehaviour<SteamworksManager>.Instance.GetMapsFromSteam(performQuery: true);
    }

    public void ReportErrorOnCreateWorld(string error)
    {
        // Undoes the waiting state that CreateWorld set, returning the user to the list.
        WaitingForWorkerUI.SetActive(false);
        AllWorldsScreenUI.SetActive(true);
    }

    public void CreateWorld()
    {
        // Wait until world is created by spawning a fake editor map
        WaitingForWorkerUI.SetActive(true);
        AllWorldsScreenUI.SetActive(false);
        SingletonMonoBehaviour<SteamworksManager>.Instance.OnCreateNewMap();
    }

    public void UpdateWorld()
    {
        WaitingForWorkerUI.SetActive(true);
        ViewMyWorldScreenUI.SetActive(false);
        // Uses the map last passed to ViewWorld; the manager reads the edited fields from this
        // same UI.
        SingletonMonoBehaviour<SteamworksManager>.Instance.UpdateMapFromUI(ViewingOrEditingMap);
    }

    public void OnConfirmDelete()
    {
        // The match is exact and case-sensitive; any other text leaves everything as it is.
        if(ConfirmDeleteTextbox.text == "DELETE")
        {
            // Cleared so that the next deletion needs the word typed again.
            ConfirmDeleteTextbox.text = string.Empty;
            WaitingForWorkerUI.SetActive(true);
            ViewMyWorldScreenUI.SetActive(false);
            SingletonMonoBehaviour<SteamworksManager>.Instance.DeleteItem(ViewingOrEditingMap);
        }
    }

	public void DeleteWorld()
    {
		// Only opens the confirmation subscreen; the actual delete waits for OnConfirmDelete.
		Subscreen_ConfirmDelete.SetActive(true);
		Subscreen_ViewEditWorld.SetActive(false);
		ConfirmDeleteTextbox.Select();
		ConfirmDeleteTextbox.ActivateInputField();
	}

	public void ViewMyWorldsFromSuccessOrFailScreen()
    {
		WaitingForWorkerUI.SetActive(true);
		SuccessOrFailUpdateScreenUI.SetActive(false);
		SingletonMonoBehaviour<SteamworksManager>.Instance.GetMapsFromSteam(performQuery: true);

	}

	/// <summary>
	/// Ends the waiting state after a submit or a delete; ViewMyWorldsFromSuccessOrFailScreen then
	/// reloads the list.
	/// </summary>
	public void ShowSuccessOrFail(bool isSuccessfull)
    {
		WaitingForWorkerUI.SetActive(false);
		SuccessOrFailUpdateScreenUI.SetActive(true);

	}

	public void GoBackToPreviousScreen()
    {
        // Steps back one level inside the view screen: a subscreen returns to view/edit, and
        // view/edit returns to the list. Nothing happens when the view screen is not active.
        if (ViewMyWorldScreenUI.activeInHierarchy)
        {
            if (Subscreen_ViewEditWorld.activeInHierarchy)
            {
                // Going all the way back to world list
                AllWorldsScreenUI.SetActive(true);
                ViewMyWorldScreenUI.SetActive(false);
            }
            else if(Subscreen_ChangeLog.activeInHierarchy)
            {
                Subscreen_ViewEditWorld.SetActive(true);
                Subscreen_ChangeLog.SetActive(false);
            }
            else if(Subscreen_ConfirmDelete.activeInHierarchy)
            {
                Subscreen_ViewEditWorld.SetActive(true);
                Subscreen_ConfirmDelete.SetActive(false);
            }
        }
    }

    public void ViewWorld(SteamPublishedEditorMap world)
    {
        ViewingOrEditingMap = world;

        // View this world
        AllWorldsScreenUI.SetActive(false);
        WaitingForWorkerUI.SetActive(false);
        ViewMyWorldScreenUI.SetActive(true);

        Subscreen_ChangeLog.SetActive(false);
        Subscreen_ViewEditWorld.SetActive(true);
        Subscreen_ConfirmDelete.SetActive(false);

        // Update UI with this worlds details
        if (world.MapDetails.m_nFileSize > 0)
        {
            // Items with uploaded content, meaning a file size above 0, load their Steam title and
            // description. A freshly created item has size 0 and gets blank fields.
            TitleUI.text = world.MapDetails.m_rgchTitle;
            DescriptionUI.text = world.MapDetails.m_rgchDescription;
        }
        else
        {
            TitleUI.text = string.Empty;
            DescriptionUI.text = string.Empty;
        }

        // The dropdown index equals the enum's integer value, the reverse of the cast that
        // UpdateMapFromUI uses.
        MapVisibilityUI.value = (int)world.MapDetails.m_eVisibility;
        VersionUI.text = world.MetaData.Version.ToString();
    }

    public void GoToChangeLog()
    {
        Subscreen_ChangeLog.SetActive(true);
        Subscreen_ViewEditWorld.SetActive(false);
        // The change notes start empty on every visit.
        ChangeNotesUI.text = string.Empty;
        ChangeNotesUI.Select();
        ChangeNotesUI.ActivateInputField();
    }
    
    public void OnMyWorldsLoaded(List<Steamworks.SteamUGCDetails_t> detailsPerWorld, List<SteamworksManager.UGCMetaData> perMapMetadata)
    {
        // No longer loading maps
        WaitingForWorkerUI.SetActive(false);
        AllWorldsScreenUI.SetActive(true);

        // A null or empty result shows the no-worlds subscreen and leaves the grid untouched.
        if (detailsPerWorld == null || detailsPerWorld.Count == 0)
        {
            SubScreen_MyWorlds.SetActive(false);
            SubScreen_NoWorlds.SetActive(true);
            return;
        }
        else
        {
            SubScreen_MyWorlds.SetActive(true);
            SubScreen_NoWorlds.SetActive(false);
        }

        // Hides all maps ui
        for(int i = 0; i < MyWorldsGridLayout.transform.childCount; i++)
        {
            MyWorldsGridLayout.transform.GetChild(i).gameObject.SetActive(false);
        }

        // Show only maps that we need to show
        for(int j = 0; j < detailsPerWorld.Count; j++)
        {
            // Grid children are prebuilt slots taken by position. There must be at least as many
            // children as worlds, and perMapMetadata must have an entry for each index j.
            SteamPublishedEditorMap map = MyWorldsGridLayout.transform.GetChild(j).GetComponent<SteamPublishedEditorMap>();
            map.gameObject.SetActive(true);

            if (string.IsNullOrEmpty(detailsPerWorld[j].m_rgchTitle))
            {
                // Untitled items, such as newly created ones, show a fixed placeholder name.
                map.MapNameRef.text = "Empty World";
            }
            else
            {
                map.MapNameRef.text = detailsPerWorld[j].m_rgchTitle;
            }
            map.MetaData = perMapMetadata[j];
            map.MapDetails = detailsPerWorld[j];
        }
    }

    /// <summary>
    /// Returns the first inactive grid slot, or null when every slot is active. After
    /// OnMyWorldsLoaded, the inactive slots are the ones past the loaded worlds.
    /// </summary>
    public SteamPublishedEditorMap GetNextAvailableFreeWorldUI()
    {
        for(int i = 0; i < MyWorldsGridLayout.transform.childCount; i++)
        {
            var x = MyWorldsGridLayout.transform.GetChild(i).GetComponent<SteamPublishedEditorMap>();
            if(x.gameObject.activeSelf == false)
            {
                return x;
            }
        }

        return null;
    }

    public GameObject RootUI;

    public GameObject MyWorldsGridLayout;
    public GameObject WaitingForWorkerUI;

    public GameObject AllWorldsScreenUI;
    public GameObject ViewMyWorldScreenUI;
    public GameObject SuccessOrFailUpdateScreenUI;
    public GameObject SubScreen_MyWorlds;
    public GameObject SubScreen_NoWorlds;
    public GameObject Subscreen_ViewEditWorld;
    public GameObject Subscreen_ChangeLog;
    public GameObject Subscreen_ConfirmDelete;
    public TMP_InputField TitleUI;
    public TMP_InputField DescriptionUI;
    public TMP_InputField ChangeNotesUI;
    public TMP_Dropdown MapVisibilityUI;
    public RawImage ImagePreviewUI;
    public TextMeshProUGUI VersionUI;
    public TMP_InputField ConfirmDeleteTextbox;

    /// <summary>
    /// Set only by ViewWorld.
    /// </summary>
    private SteamPublishedEditorMap ViewingOrEditingMap;
}
