/*
 * Browses Workshop items for the running app and tracks their downloads. DownloadWorldsForPage and
 * DownloadsSubscribedWorldsForPage both send their query through the single CallResult field, so
 * either one ends in OnDownloadWorldsCompleted. That handler passes lists of details, metadata and
 * preview URLs to UISteamworksBrowser.ShowWorldsForPage. DownloadWorldToPlay starts a download
 * whose result comes back through the DownloadItemResult_t callback, while IsItemInstalled,
 * GetItemState and Get100PercentDownloadStatus ask Steam directly. Awake creates both handlers, so
 * it must run before any query.
 */
#define STEAMWORKS_ERRORS
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using System.IO;

public class SteamworksBrowser : SingletonMonoBehaviour<SteamworksBrowser>
{
	protected Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
	protected Steamworks.Callback<Steamworks.DownloadItemResult_t> m_DownloadItemResult;

	protected override void Awake()
    {
        base.Awake();
		OnSteamUGCQueryCompletedCallResult = Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t>.Create(OnDownloadWorldsCompleted);
		// A Callback is not tied to one call handle, so it fires for the download result of any
		// item.
		m_DownloadItemResult = Steamworks.Callback<Steamworks.DownloadItemResult_t >.Create(OnDownloadItemResult);
	}

	// For UI Browsing
	public void DownloadWorldsForPage(uint page)
	{
		UGCQueryHandle_t queryAllMaps = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByPublicationDate, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, SteamUtils.GetAppID(), SteamUtils.GetAppID(), page);

		SteamUGC.SetReturnMetadata(queryAllMaps, true);

		var call = SteamUGC.SendQueryUGCRequest(queryAllMaps);
		OnSteamUGCQueryCompletedCallResult.Set(call, null);
	}

	/// <summary>
	/// Returns the install folder and state of each subscribed item at once, and also sends a
	/// details query for the same ids whose results arrive later in OnDownloadWorldsCompleted. With
	/// no subscriptions it returns an empty list and sends nothing.
	/// </summary>
	public List<SubscribedInstalledItemData> DownloadsSubscribedWorldsForPage()
    {
		List<PublishedFileId_t> ids = new List<PublishedFileId_t>();
		List<SubscribedInstalledItemData> publishData = new List<SubscribedInstalledItemData>();

		// get all the items user subscribed for
		var SubscribedItemsCount = SteamUGC.GetNumSubscribedItems();
		if(SubscribedItemsCount > 0)
        {
			var SubscribedItems = new PublishedFileId_t[SubscribedItemsCount];
			var ItemsRetrieved = SteamUGC.GetSubscribedItems(SubscribedItems, SubscribedItemsCount);
			// The loop stops at the count Steam actually filled in, which may be lower than the
			// array length.
			for (int i = 0; i < ItemsRetrieved; i++)
			{
				EItemState itemState = (EItemState)SteamUGC.GetItemState(SubscribedItems[i]);
				ulong punSizeOnDisk;
				string pchFolder;
				uint punTimeStamp;
				SteamUGC.GetItemInstallInfo(SubscribedItems[i], out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);
				ids.Add(SubscribedItems[i]);

				SubscribedInstalledItemData data = new SubscribedInstalledItemData()
				{
					Folder = pchFolder,
					State = itemState,
					PublishId = SubscribedItems[i],
				};
				publishData.Add(data);
			}

			if (ids.Count > 0)
			{
				var queryAllMaps = SteamUGC.CreateQueryUGCDetailsRequest(ids.ToArray(), (uint)ids.Count);
				SteamUGC.SetReturnMetadata(queryAllMaps, true);
				var call = SteamUGC.SendQueryUGCRequest(queryAllMaps);
				OnSteamUGCQueryCompletedCallResult.Set(call, null);
			}
		}

		return publishData;
	}

	/// <summary>
	/// Handles both query kinds. Each result whose details can be read goes into maps. Its metadata
	/// stays at Version 0 when Steam returns no string, and is parsed from JSON otherwise, so
	/// {"Version":3} gives Version 3.
	/// </summary>
	private void OnDownloadWorldsCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
	{
		if(bIOFailure == true)
        {
			Debug.Log("Failed to OnDownloadMapsCompleted");
			return;
        }

		// Check if response contains any maps, in which case we will fetch additional metadata
		List<SteamUGCDetails_t> maps = new List<SteamUGCDetails_t>();
		List<SteamworksManager.UGCMetaData> metadata = new List<SteamworksManager.UGCMetaData>();
		List<string> previewUrls = new List<string>();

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
					var metaData = new SteamworksManager.UGCMetaData();

					// Get JSON metadata about the map
					string metaResult = string.Empty;
					if (SteamUGC.GetQueryUGCMetadata(pCallback.m_handle, queryIndex, out metaResult, 5000)
						&& string.IsNullOrEmpty(metaResult) == false)
					{
						metaData = JsonUtility.FromJson<SteamworksManager.UGCMetaData>(metaResult);
					}

					// Can we grab the preview URL?
					string previewResult = string.Empty;
					SteamUGC.GetQueryUGCPreviewURL(pCallback.m_handle, queryIndex, out previewResult, 2048);
					previewUrls.Add(previewResult);

					// Add it to the metadata list
					metadata.Add(metaData);
				}
				catch(Exception e)
                {
					Debug.Log(e.ToString());
                }
			}
		}

		// The handle is released only after every index has been read, because the getters above
		// need it.
		SteamUGC.ReleaseQueryUGCRequest(pCallback.m_handle);

		SingletonMonoBehaviour<UISteamworksBrowser>.Instance.ShowWorldsForPage(maps, metadata, previewUrls);
	}

    public void Subscribe(Steamworks.PublishedFileId_t t)
    {
		SteamUGC.SubscribeItem(t);
	}

	public void Unsubscribe(Steamworks.PublishedFileId_t t)
	{
		SteamUGC.UnsubscribeItem(t);
	}


	public void Vote(Steamworks.PublishedFileId_t t, bool voteUp)
	{
		SteamUGC.SetUserItemVote(t, voteUp);
	}

	/// <summary>
	/// to play a world, we download it first
	/// </summary>
	public void DownloadWorldToPlay(PublishedFileId_t t)
    {
		// True only means the download began; its completion is reported to OnDownloadItemResult.
		if (SteamUGC.DownloadItem(t, true))
        {
			Debug.Log("Will download world with high priority");
        }
        else
        {
			Debug.Log("Failed to begin download world");
        }
    }

	private void OnDownloadItemResult(DownloadItemResult_t pCallback)
    {
		Debug.Log("Result: " + pCallback.m_eResult.ToString());
        if (pCallback.m_eResult == EResult.k_EResultOK)
        {
			ulong punSizeOnDisk;
			string pchFolder;
			uint punTimeStamp;
			if (SteamUGC.GetItemInstallInfo(pCallback.m_nPublishedFileId, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp))
            {
				Debug.Log(punSizeOnDisk);
				Debug.Log(pchFolder);
				Debug.Log(punTimeStamp);
			}
            else
            {
				Debug.Log("failed to get install item data");
            }
		}
    }

	/// <summary>
	/// Epoch seconds are turned into local time, so 0 becomes midnight, January 1 1970 UTC, shown
	/// in the local zone. When Steam has no install info, lastUpdatedOn is just the current time,
	/// so check the return value first.
	/// </summary>
	public bool IsItemInstalled(PublishedFileId_t t, out string path, out DateTime lastUpdatedOn)
    {
		// returns false if not installed - we have to download it first to play it
		ulong sizeInBytes;
		uint epoch;
		if(SteamUGC.GetItemInstallInfo(t, out sizeInBytes, out path, 1024, out epoch))
        {
			lastUpdatedOn = DateTimeOffset.FromUnixTimeSeconds(epoch).LocalDateTime;
			return true;
		}
		else
        {
			lastUpdatedOn = DateTime.Now;
			return false;
		}
    }

	public EItemState GetItemState(PublishedFileId_t t)
    {
		// Steam's item state is a bit set, so the result can combine several flags, such as
		// subscribed and installed.
		return (EItemState)SteamUGC.GetItemState(t);
    }

	// return values 0 to 100
	public int Get100PercentDownloadStatus(PublishedFileId_t t)
    {
		// The int cast truncates, so 512 of 2048 bytes gives 25 and 1999 of 2000 gives 99. A zero
		// total or a failed lookup returns 0 without dividing.
		ulong bytesDownloaded, bytesTotal;
		if(SteamUGC.GetItemDownloadInfo(t, out bytesDownloaded, out bytesTotal) && bytesTotal > 0)
        {
			return (int)(((float)bytesDownloaded / (float)bytesTotal) * 100f);
        }

		// an error occurred
		return 0;
	}

	/// <summary>
	/// One instance per subscribed item, filled by DownloadsSubscribedWorldsForPage.
	/// </summary>
	public class SubscribedInstalledItemData
    {
		public PublishedFileId_t PublishId;
		public string Folder;
		public DateTime LastUpdated;
		public EItemState State;
	}
}
