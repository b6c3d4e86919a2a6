/*
 * Creates, updates, deletes and lists the current user's own Workshop items. Each public method
 * that reaches Steam starts an asynchronous SteamUGC call and gives its handle to one of the
 * CallResult fields built in Awake. The matching handler then updates the UISteamworksEditWorlds
 * singleton through OnMyWorldsLoaded, ViewWorld, ShowSuccessOrFail or ReportErrorOnCreateWorld.
 * UpdateMapFromUI reads the title, description, visibility and change notes straight from that UI,
 * so the edit state lives there rather than here. Awake must run before any call, and OnDestroy
 * disposes the CallResults.
 */
#define STEAMWORKS_ERRORS
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using System.IO;

public class SteamworksManager : SingletonMonoBehaviour<SteamworksManager>
{
	// steam callbacks
	protected Steamworks.CallResult<Steamworks.CreateItemResult_t> OnCallbackCreateItem;
	protected Steamworks.CallResult<Steamworks.DeleteItemResult_t> OnCallbackDeleteItem;
	protected Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t> OnCallbackSubmitItem;
	protected Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
	protected Steamworks.CallResult<Steamworks.SteamUGCRequestUGCDetailsResult_t> OnSteamUGCRequestUGCDetailsResultCallResult;

	protected override void Awake()
    {
        base.Awake();

		OnSteamUGCQueryCompletedCallResult = Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t>.Create(OnDownloadMapsCompleted);
		OnSteamUGCRequestUGCDetailsResultCallResult = Steamworks.CallResult<Steamworks.SteamUGCRequestUGCDetailsResult_t>.Create(OnSteamUGCRequestUGCDetailsResult);

		OnCallbackCreateItem = Steamworks.CallResult<Steamworks.CreateItemResult_t>.Create(OnCreateItemCompleted);
		OnCallbackSubmitItem = Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t>.Create(OnSubmitItem);
		OnCallbackDeleteItem = Steamworks.CallResult<Steamworks.DeleteItemResult_t>.Create(OnItemDeleted);
	}

    /// <summary>
    /// Disposing unregisters the handlers, so no Steam result reaches this object after it is
    /// destroyed.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
		// make sure to dispose all callbacks to prevent memory leak
		OnSteamUGCQueryCompletedCallResult.Dispose();
		OnSteamUGCRequestUGCDetailsResultCallResult.Dispose();
		OnCallbackCreateItem.Dispose();
		OnCallbackSubmitItem.Dispose();
		OnCallbackDeleteItem.Dispose();

	}

	/// <summary>
	/// Requests only page 1 of the user's published items, oldest first, with metadata included;
	/// the results go to OnDownloadMapsCompleted.
	/// </summary>
	public void GetMapsFromSteam(bool performQuery = true)
	{
		EUserUGCList userMaps = EUserUGCList.k_EUserUGCList_Published;
		EUGCMatchingUGCType allMaps = EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items;
		EUserUGCListSortOrder sortOrder = EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc;
		uint page = 1;
		var queryMyMaps = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), userMaps, allMaps, sortOrder, AppId_t.Invalid, SteamUtils.GetAppID(), page);

		SteamUGC.SetReturnMetadata(queryMyMaps, true);

		var call = SteamUGC.SendQueryUGCRequest(queryMyMaps);
		OnSteamUGCQueryCompletedCallResult.Set(call, null);
	}


    public void OnCreateNewMap()
    {
		// Creates an empty Workshop item. OnCreateItemCompleted receives its new published file
		// ID, and content arrives only through a later UpdateMapFromUI.
		var call = SteamUGC.CreateItem(new Steamworks.AppId_t(SingletonMonoBehaviour<SteamManager>.Instance.AppId), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
		OnCallbackCreateItem.Set(call);
		Debug.Log("called create item: " + call.m_SteamAPICall.ToString());
	}

	/// <summary>
	/// Saved on each item as JSON through JsonUtility, so Version 2 is stored as {"Version":2}.
	/// </summary>
	[Serializable]
	public class UGCMetaData
	{
		public int Version;
	}
	
	public void DeleteItem(SteamPublishedEditorMap map)
    {
		var call = SteamUGC.DeleteItem(map.MapDetails.m_nPublishedFileId);
		OnCallbackDeleteItem.Set(call);
	}

	/// <summary>
	/// Uploads the world being viewed as a new revision. The world file and a .jpg with the same
	/// base name beside it must both exist, or the method logs and returns before any Steam call.
	/// The visibility dropdown index is cast straight to the visibility enum, so the option order
	/// must match the enum values.
	/// </summary>
	public void UpdateMapFromUI(SteamPublishedEditorMap map)
    {
		var scenePath = PlayerProfile.GetDirectoryForWorldFile(PlayerProfile.ActiveLevelCreatorName);
		if(File.Exists(scenePath) == false)
        {
			Debug.Log("ScenePath does not exist!: " + scenePath);
			return;
        }

		var screenshot = Path.ChangeExtension(scenePath, ".jpg");
		if (File.Exists(screenshot) == false)
		{
			Debug.Log("Screenshot does not exist!: " + screenshot);
			return;
		}

		// start an update for an existing piece of content under our appid
		var updateHandle = SteamUGC.StartItemUpdate(new Steamworks.AppId_t(SingletonMonoBehaviour<SteamManager>.Instance.AppId), map.MapDetails.m_nPublishedFileId);

		// set the title of the item
		if(string.IsNullOrEmpty(SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.TitleUI.text) == false)
			SteamUGC.SetItemTitle(updateHandle, SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.TitleUI.text);
        // Blank title or description fields are skipped, which leaves the item's current text on
        // Steam unchanged.
        if (string.IsNullOrEmpty(SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.DescriptionUI.text) == false)
            SteamUGC.SetItemDescription(updateHandle, SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.DescriptionUI.text);

        // update the SceneFile
        if (!SteamUGC.SetItemContent(updateHandle, Path.GetDirectoryName(scenePath)))
        {
			// Reached when Steam rejects the content folder, which is the whole directory holding
			// the world file and not just that file.
			Debug.Log("SteamUGC.SetItemContent -> scenePath");
		}

		// set the picture after taking screenshot
		if (!SteamUGC.SetItemPreview(updateHandle, screenshot))
        {
			Debug.Log("SteamUGC.SetItemContent -> screenshot");
		}

		// Set metadata
		var metaData = new UGCMetaData();
		// Bumps the version shown for this map, so a stored 3 is submitted as 4.
		metaData.Version = map.MetaData.Version + 1;
		if(SteamUGC.SetItemMetadata(updateHandle, JsonUtility.ToJson(metaData)) == false)
			Debug.Log("Failed to set metadata");

		// set it's visibility to private, friends, or public
		SteamUGC.SetItemVisibility(updateHandle, (ERemoteStoragePublishedFileVisibility)SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.MapVisibilityUI.value);

		// upload it, asynchronous so we need a change note which is shown after upload succeeds in web UI
		var call = SteamUGC.SubmitItemUpdate(updateHandle, SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ChangeNotesUI.text);
		OnCallbackSubmitItem.Set(call);
	}

	/// <summary>
	/// Walks the results the same way as the browser's handler, but without preview URLs. Metadata
	/// defaults to Version 0 when none comes back, and the handle is released before the lists go
	/// to OnMyWorldsLoaded.
	/// </summary>
	private void OnDownloadMapsCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		if (bIOFailure == true)
		{
			Debug.Log("Failed to OnDownloadMapsCompleted");
			return;
		}

		// Check if response contains any maps, in which case we will fetch additional metadata
		List<SteamUGCDetails_t> maps = new List<SteamUGCDetails_t>();
		List<UGCMetaData> metadata = new List<UGCMetaData>();

		for (uint queryIndex = 0; queryIndex < pCallback.m_unNumResultsReturned; queryIndex++)
		{
			SteamUGCDetails_t details;
			if (SteamUGC.GetQueryUGCResult(pCallback.m_handle, queryIndex, out details))
			{
				// Add to the map list
				maps.Add(details);

				// Extra metadata about the map
				try
				{
					var metaData = new UGCMetaData();

					// Get JSON metadata about the map
					string metaResult = string.Empty;
					if (SteamUGC.GetQueryUGCMetadata(pCallback.m_handle, queryIndex, out metaResult, 5000) && string.IsNullOrEmpty(metaResult) == false)
					{
						metaData = JsonUtility.FromJson<UGCMetaData>(metaResult);
					}

					// Add it to the metadata list
					metadata.Add(metaData);
				}
				catch(Exception e)
                {
					Debug.Log(e.ToString());
                }
			}
		}

		SteamUGC.ReleaseQueryUGCRequest(pCallback.m_handle);

		SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.OnMyWorldsLoaded(maps, metadata);
	}

	private void OnSteamUGCRequestUGCDetailsResult(SteamUGCRequestUGCDetailsResult_t pCallback, bool bIOFailure)
    {
		Debug.Log("OnSteamUGCRequestUGCDetailsResult");
    }

    /// <summary>
    /// Success requires an OK result and no I/O failure; a pending legal agreement is only logged
    /// here.
    /// </summary>
    private void OnSubmitItem(Steamworks.SubmitItemUpdateResult_t pCallback, bool bIOFailure)
    {
		Debug.Log(pCallback.m_eResult.ToString() + " - " + bIOFailure.ToString());
        if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
			Debug.Log(" NEED AGREE LICENCE");
        }
        Debug.Log(pCallback.m_eResult == EResult.k_EResultOK && !bIOFailure);
		SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ShowSuccessOrFail(pCallback.m_eResult == EResult.k_EResultOK && !bIOFailure);
	}

	private void OnItemDeleted(Steamworks.DeleteItemResult_t pCallback, bool bIOFailure)
	{
		SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ShowSuccessOrFail(pCallback.m_eResult == EResult.k_EResultOK && !bIOFailure);
	}

	/// <summary>
	/// On OK, takes the first hidden slot in the worlds grid and fills it with the new ID, private
	/// visibility and Version 0. Its file size stays 0, so ViewWorld shows a blank title and
	/// description. Any other result returns the UI to the list.
	/// </summary>
	private void OnCreateItemCompleted(Steamworks.CreateItemResult_t pCallback, bool bIOFailure)
	{
		if (pCallback.m_eResult == EResult.k_EResultOK)
		{
			// Save the published file ID that got created.
			// We can use this identifier to update the PublishedFileId later
			var publishedMap = SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.GetNextAvailableFreeWorldUI();

			publishedMap.MapDetails = new SteamUGCDetails_t();
			publishedMap.MapDetails.m_nPublishedFileId = pCallback.m_nPublishedFileId;
			publishedMap.MapDetails.m_eVisibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
			publishedMap.MetaData = new UGCMetaData();
			// View it after creation
			SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ViewWorld(publishedMap);
		}
        else
        {
			SingletonMonoBehaviour<UISteamworksEditWorlds>.Instance.ReportErrorOnCreateWorld(pCallback.m_eResult.ToString());
        }
		Debug.Log("OnCreateItem IO FAILURE: " + bIOFailure.ToString());
		Debug.Log("Result: " + pCallback.m_eResult.ToString());
        if (pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            Debug.Log("need accept user agreement");
			// Opens the Steam overlay on the new item's community page, built from its numeric ID,
			// where the Workshop agreement can be accepted.
			SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + pCallback.m_nPublishedFileId.m_PublishedFileId.ToString(), EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
		}
    }
}
