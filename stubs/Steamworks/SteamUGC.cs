// Stand-in for Steamworks.NET (Steamworks): SteamUGC, the workshop. Items are folders under
// Application.persistentDataPath + "/Workshop/<id>/" (item.json with the details, content/ with
// the uploaded files, preview.*). Subscriptions and installs of each user are kept in
// Workshop/users/<steamid>.json and installed copies in Workshop/installed/<steamid>/<id>/.
// Results arrive through SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Steamworks
{
    public static class SteamUGC
    {
        private class Item
        {
            public ulong Id;
            public uint AppId;
            public ulong Owner;
            public int FileType;
            public string Title = string.Empty;
            public string Description = string.Empty;
            public string Metadata = string.Empty;
            public int Visibility = (int)ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
            public uint Created;
            public uint Updated;
            public int Revision;
            public long FileSize;
            public string FileName = string.Empty;
            public string PreviewFile = string.Empty;
            public List<string> ChangeNotes = new List<string>();
            public Dictionary<string, bool> Votes = new Dictionary<string, bool>();
        }

        private class UserState
        {
            public List<ulong> Subscribed = new List<ulong>();
            public Dictionary<string, int> InstalledRevision = new Dictionary<string, int>();
            public Dictionary<string, uint> InstalledTime = new Dictionary<string, uint>();
        }

        private class PendingUpdate
        {
            public ulong ItemId;
            public string Title;
            public string Description;
            public string Metadata;
            public string ContentPath;
            public string PreviewPath;
            public ERemoteStoragePublishedFileVisibility? Visibility;
        }

        private class Query
        {
            public Func<List<Item>> Select;
            public List<ulong> RequestedIds;
            public bool ReturnMetadata;
            public uint Page = 1;
            public readonly List<SteamUGCDetails_t> Results = new List<SteamUGCDetails_t>();
            public readonly List<string> Metadata = new List<string>();
            public readonly List<string> Previews = new List<string>();
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        private static readonly Dictionary<ulong, PendingUpdate> s_Updates = new Dictionary<ulong, PendingUpdate>();
        private static readonly Dictionary<ulong, Query> s_Queries = new Dictionary<ulong, Query>();
        private static readonly HashSet<string> s_Downloading = new HashSet<string>();
        private static ulong s_NextHandle = 1;

        private static string Root
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "Workshop"); }
        }

        // Creating and updating items

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            var local = SteamStandIn.Local;
            Directory.CreateDirectory(Root);
            ulong id = 1;
            // New ids are one above the highest numeric folder under Root, starting at 1, whereas
            // Steam's backend assigns workshop ids.
            foreach (var dir in Directory.GetDirectories(Root))
            {
                ulong existing;
                if (ulong.TryParse(Path.GetFileName(dir), out existing) && existing >= id)
                {
                    id = existing + 1;
                }
            }
            uint now = Now();
            var item = new Item
            {
                Id = id,
                AppId = nConsumerAppId.m_AppId,
                Owner = local.Id,
                FileType = (int)eFileType,
                Created = now,
                Updated = now,
            };
            SaveItem(item);

            var call = SteamStandIn.NewCall();
            // m_bUserNeedsToAcceptWorkshopLegalAgreement is never set here, so it stays false,
            // while Steam can report it as true.
            SteamStandIn.Post(local.Id, new CreateItemResult_t
            {
                m_eResult = EResult.k_EResultOK,
                m_nPublishedFileId = new PublishedFileId_t(id),
            }, call, false);
            return call;
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            var handle = new UGCUpdateHandle_t(s_NextHandle++);
            s_Updates[handle.m_UGCUpdateHandle] = new PendingUpdate { ItemId = nPublishedFileID.m_PublishedFileId };
            return handle;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            var update = FindUpdate(handle);
            if (update == null || pchTitle == null || pchTitle.Length >= Constants.k_cchPublishedDocumentTitleMax)
            {
                return false;
            }
            update.Title = pchTitle;
            return true;
        }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
        {
            var update = FindUpdate(handle);
            if (update == null || pchDescription == null || pchDescription.Length >= Constants.k_cchPublishedDocumentDescriptionMax)
            {
                return false;
            }
            update.Description = pchDescription;
            return true;
        }

        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData)
        {
            var update = FindUpdate(handle);
            if (update == null || pchMetaData == null || pchMetaData.Length >= Constants.k_cchDeveloperMetadataMax)
            {
                return false;
            }
            update.Metadata = pchMetaData;
            return true;
        }

        /// <summary>A folder is uploaded with everything in it; a single file is uploaded on its own.</summary>
        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            var update = FindUpdate(handle);
            if (update == null || string.IsNullOrEmpty(pszContentFolder) || !Directory.Exists(pszContentFolder))
            {
                return false;
            }
            update.ContentPath = Path.GetFullPath(pszContentFolder);
            return true;
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            var update = FindUpdate(handle);
            // The preview file's size is not checked, unlike Steam, which rejects preview images
            // over 1 MB.
            if (update == null || string.IsNullOrEmpty(pszPreviewFile) || !File.Exists(pszPreviewFile))
            {
                return false;
            }
            update.PreviewPath = Path.GetFullPath(pszPreviewFile);
            return true;
        }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
        {
            var update = FindUpdate(handle);
            if (update == null)
            {
                return false;
            }
            update.Visibility = eVisibility;
            return true;
        }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            var local = SteamStandIn.Local;
            var update = FindUpdate(handle);
            if (update == null)
            {
                return SteamAPICall_t.Invalid;
            }
            s_Updates.Remove(handle.m_UGCUpdateHandle);

            var result = EResult.k_EResultOK;
            var item = LoadItem(update.ItemId);
            if (item == null)
            {
                result = EResult.k_EResultFileNotFound;
            }
            else if (item.Owner != local.Id)
            {
                result = EResult.k_EResultAccessDenied;
            }
            else
            {
                if (update.Title != null)
                {
                    item.Title = update.Title;
                }
                if (update.Description != null)
                {
                    item.Description = update.Description;
                }
                if (update.Metadata != null)
                {
                    item.Metadata = update.Metadata;
                }
                if (update.Visibility.HasValue)
                {
                    item.Visibility = (int)update.Visibility.Value;
                }
                if (update.ContentPath != null)
                {
                    string content = ContentDir(item.Id);
                    if (Directory.Exists(content))
                    {
                        Directory.Delete(content, true);
                    }
                    Directory.CreateDirectory(content);
                    if (Directory.Exists(update.ContentPath))
                    {
                        CopyDirectory(update.ContentPath, content);
                        item.FileName = string.Empty;
                    }
                    else
                    {
                        item.FileName = Path.GetFileName(update.ContentPath);
                        File.Copy(update.ContentPath, Path.Combine(content, item.FileName), true);
                    }
                    item.FileSize = FolderSize(content);
                }
                if (update.PreviewPath != null)
                {
                    string itemDir = ItemDir(item.Id);
                    if (!string.IsNullOrEmpty(item.PreviewFile) && File.Exists(Path.Combine(itemDir, item.PreviewFile)))
                    {
                        File.Delete(Path.Combine(itemDir, item.PreviewFile));
                    }
                    item.PreviewFile = "preview" + Path.GetExtension(update.PreviewPath);
                    File.Copy(update.PreviewPath, Path.Combine(itemDir, item.PreviewFile), true);
                }
                if (!string.IsNullOrEmpty(pchChangeNote))
                {
                    item.ChangeNotes.Add(pchChangeNote);
                }
                item.Updated = Now();
                item.Revision++;
                SaveItem(item);
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new SubmitItemUpdateResult_t
            {
                m_eResult = result,
                m_nPublishedFileId = new PublishedFileId_t(update.ItemId),
            }, call, false);
            return call;
        }

        public static SteamAPICall_t DeleteItem(PublishedFileId_t nPublishedFileID)
        {
            var local = SteamStandIn.Local;
            var item = LoadItem(nPublishedFileID.m_PublishedFileId);
            var result = EResult.k_EResultOK;
            if (item == null)
            {
                result = EResult.k_EResultFileNotFound;
            }
            else if (item.Owner != local.Id)
            {
                result = EResult.k_EResultAccessDenied;
            }
            else
            {
                Directory.Delete(ItemDir(item.Id), true);
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new DeleteItemResult_t
            {
                m_eResult = result,
                m_nPublishedFileId = nPublishedFileID,
            }, call, false);
            return call;
        }

        // Queries

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // eMatchingUGCType and nCreatorAppID are ignored, so items of every file type match,
            // while Steam filters the list on the matching type.
            uint app = nConsumerAppID.m_AppId;
            uint account = unAccountID.m_AccountID;
            ulong viewer = SteamStandIn.Local.Id;
            return NewQuery(unPage, () =>
            {
                UserState listOwnerState = null;
                ulong listOwner = 0;
                foreach (var file in Directory.Exists(UsersDir) ? Directory.GetFiles(UsersDir, "*.json") : new string[0])
                {
                    ulong id;
                    if (ulong.TryParse(Path.GetFileNameWithoutExtension(file), out id) && (uint)(id & 0xFFFFFFFFul) == account)
                    {
                        listOwner = id;
                        listOwnerState = LoadUserState(id);
                    }
                }

                var items = AllItems().Where(i => i.AppId == app).Where(i =>
                {
                    switch (eListType)
                    {
                        case EUserUGCList.k_EUserUGCList_Published:
                            return (uint)(i.Owner & 0xFFFFFFFFul) == account && IsListedFor(i, viewer);
                        case EUserUGCList.k_EUserUGCList_Subscribed:
                            return listOwnerState != null && listOwnerState.Subscribed.Contains(i.Id) && IsListedFor(i, viewer);
                        case EUserUGCList.k_EUserUGCList_VotedOn:
                            return listOwner != 0 && i.Votes.ContainsKey(listOwner.ToString()) && IsListedFor(i, viewer);
                        case EUserUGCList.k_EUserUGCList_VotedUp:
                            return listOwner != 0 && i.Votes.TryGetValue(listOwner.ToString(), out bool up) && up && IsListedFor(i, viewer);
                        case EUserUGCList.k_EUserUGCList_VotedDown:
                            return listOwner != 0 && i.Votes.TryGetValue(listOwner.ToString(), out bool up2) && !up2 && IsListedFor(i, viewer);
                        default:
                            return false;
                    }
                });

                switch (eSortOrder)
                {
                    case EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc:
                        items = items.OrderBy(i => i.Created).ThenBy(i => i.Id);
                        break;
                    case EUserUGCListSortOrder.k_EUserUGCListSortOrder_TitleAsc:
                        items = items.OrderBy(i => i.Title, StringComparer.OrdinalIgnoreCase).ThenBy(i => i.Id);
                        break;
                    case EUserUGCListSortOrder.k_EUserUGCListSortOrder_LastUpdatedDesc:
                        items = items.OrderByDescending(i => i.Updated).ThenByDescending(i => i.Id);
                        break;
                    case EUserUGCListSortOrder.k_EUserUGCListSortOrder_VoteScoreDesc:
                        items = items.OrderByDescending(i => VotesUp(i) - VotesDown(i)).ThenByDescending(i => i.Id);
                        break;
                    default:
                        items = items.OrderByDescending(i => i.Created).ThenByDescending(i => i.Id);
                        break;
                }
                return items.ToList();
            });
        }

        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // The matching file type and the creator app are ignored here, unlike Steam, which
            // filters results on them.
            uint app = nConsumerAppID.m_AppId;
            ulong viewer = SteamStandIn.Local.Id;
            return NewQuery(unPage, () =>
            {
                var items = AllItems().Where(i => i.AppId == app && IsListedFor(i, viewer));
                switch (eQueryType)
                {
                    case EUGCQuery.k_EUGCQuery_RankedByPublicationDate:
                    case EUGCQuery.k_EUGCQuery_AcceptedForGameRankedByAcceptanceDate:
                        items = items.OrderByDescending(i => i.Created).ThenByDescending(i => i.Id);
                        break;
                    case EUGCQuery.k_EUGCQuery_RankedByLastUpdatedDate:
                        items = items.OrderByDescending(i => i.Updated).ThenByDescending(i => i.Id);
                        break;
                    default:
                        // Every other query type, including Steam's trend and text-search
                        // rankings, falls back to net vote score here.
                        items = items.OrderByDescending(i => VotesUp(i) - VotesDown(i)).ThenByDescending(i => i.Created);
                        break;
                }
                return items.ToList();
            });
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            var handle = NewQuery(1, null);
            var query = s_Queries[handle.m_UGCQueryHandle];
            query.RequestedIds = new List<ulong>();
            int count = (int)Math.Min(unNumPublishedFileIDs, pvecPublishedFileID != null ? (uint)pvecPublishedFileID.Length : 0u);
            for (int i = 0; i < count; i++)
            {
                query.RequestedIds.Add(pvecPublishedFileID[i].m_PublishedFileId);
            }
            return handle;
        }

        public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata)
        {
            Query query;
            if (!s_Queries.TryGetValue(handle.m_UGCQueryHandle, out query))
            {
                return false;
            }
            query.ReturnMetadata = bReturnMetadata;
            return true;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            Query query;
            if (!s_Queries.TryGetValue(handle.m_UGCQueryHandle, out query))
            {
                return SteamAPICall_t.Invalid;
            }
            query.Results.Clear();
            query.Metadata.Clear();
            query.Previews.Clear();
            uint total;
            if (query.RequestedIds != null)
            {
                foreach (var id in query.RequestedIds)
                {
                    var item = LoadItem(id);
                    AddResult(query, item, id);
                }
                total = (uint)query.Results.Count;
            }
            else
            {
                var items = Directory.Exists(Root) ? query.Select() : new List<Item>();
                total = (uint)items.Count;
                int first = (int)(Math.Max(1u, query.Page) - 1) * Constants.kNumUGCResultsPerPage;
                foreach (var item in items.Skip(first).Take(Constants.kNumUGCResultsPerPage))
                {
                    AddResult(query, item, item.Id);
                }
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(SteamStandIn.Local.Id, new SteamUGCQueryCompleted_t
            {
                m_handle = handle,
                m_eResult = EResult.k_EResultOK,
                m_unNumResultsReturned = (uint)query.Results.Count,
                m_unTotalMatchingResults = total,
            }, call, false);
            return call;
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            Query query;
            if (s_Queries.TryGetValue(handle.m_UGCQueryHandle, out query) && index < query.Results.Count)
            {
                pDetails = query.Results[(int)index];
                return true;
            }
            pDetails = new SteamUGCDetails_t();
            return false;
        }

        public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
        {
            Query query;
            if (s_Queries.TryGetValue(handle.m_UGCQueryHandle, out query) && query.ReturnMetadata && index < query.Metadata.Count)
            {
                pchMetadata = Truncate(query.Metadata[(int)index], cchMetadatasize);
                return true;
            }
            pchMetadata = string.Empty;
            return false;
        }

        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
        {
            Query query;
            if (s_Queries.TryGetValue(handle.m_UGCQueryHandle, out query) && index < query.Previews.Count)
            {
                pchURL = Truncate(query.Previews[(int)index], cchURLSize);
                return true;
            }
            pchURL = string.Empty;
            return false;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            return s_Queries.Remove(handle.m_UGCQueryHandle);
        }

        // Subscriptions, downloads and votes

        public static SteamAPICall_t SubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            var local = SteamStandIn.Local;
            var result = EResult.k_EResultOK;
            if (LoadItem(nPublishedFileID.m_PublishedFileId) == null)
            {
                result = EResult.k_EResultFileNotFound;
            }
            else
            {
                var state = LoadUserState(local.Id);
                if (!state.Subscribed.Contains(nPublishedFileID.m_PublishedFileId))
                {
                    state.Subscribed.Add(nPublishedFileID.m_PublishedFileId);
                    SaveUserState(local.Id, state);
                }
                DownloadItem(nPublishedFileID, false);
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new RemoteStorageSubscribePublishedFileResult_t
            {
                m_eResult = result,
                m_nPublishedFileId = nPublishedFileID,
            }, call, true);
            return call;
        }

        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t nPublishedFileID)
        {
            var local = SteamStandIn.Local;
            var state = LoadUserState(local.Id);
            ulong id = nPublishedFileID.m_PublishedFileId;
            bool wasSubscribed = state.Subscribed.Remove(id);
            state.InstalledRevision.Remove(id.ToString());
            state.InstalledTime.Remove(id.ToString());
            SaveUserState(local.Id, state);
            // The installed copy is deleted at once, while Steam keeps an unsubscribed item
            // installed until the game quits.
            string installed = InstallDir(local.Id, id);
            if (Directory.Exists(installed))
            {
                Directory.Delete(installed, true);
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new RemoteStorageUnsubscribePublishedFileResult_t
            {
                m_eResult = wasSubscribed ? EResult.k_EResultOK : EResult.k_EResultFail,
                m_nPublishedFileId = nPublishedFileID,
            }, call, true);
            return call;
        }

        public static uint GetNumSubscribedItems()
        {
            return (uint)LoadUserState(SteamStandIn.Local.Id).Subscribed.Count;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            var subscribed = LoadUserState(SteamStandIn.Local.Id).Subscribed;
            uint count = 0;
            for (int i = 0; i < subscribed.Count && count < cMaxEntries && pvecPublishedFileID != null && count < pvecPublishedFileID.Length; i++)
            {
                pvecPublishedFileID[count++] = new PublishedFileId_t(subscribed[i]);
            }
            return count;
        }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            ulong user = SteamStandIn.Local.Id;
            ulong id = nPublishedFileID.m_PublishedFileId;
            var state = LoadUserState(user);
            var flags = EItemState.k_EItemStateNone;
            if (state.Subscribed.Contains(id))
            {
                flags |= EItemState.k_EItemStateSubscribed;
            }
            int installedRevision;
            if (state.InstalledRevision.TryGetValue(id.ToString(), out installedRevision) && Directory.Exists(InstallDir(user, id)))
            {
                flags |= EItemState.k_EItemStateInstalled;
                var item = LoadItem(id);
                if (item != null && item.Revision > installedRevision)
                {
                    flags |= EItemState.k_EItemStateNeedsUpdate;
                }
            }
            // k_EItemStateDownloading is never set in this stub; a queued download shows only
            // DownloadPending until it is installed in one step.
            if (s_Downloading.Contains(DownloadKey(user, id)))
            {
                flags |= EItemState.k_EItemStateDownloadPending;
            }
            return (uint)flags;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            ulong user = SteamStandIn.Local.Id;
            ulong id = nPublishedFileID.m_PublishedFileId;
            var state = LoadUserState(user);
            string folder = InstallDir(user, id);
            uint time;
            if (state.InstalledTime.TryGetValue(id.ToString(), out time) && Directory.Exists(folder))
            {
                punSizeOnDisk = (ulong)FolderSize(folder);
                pchFolder = Truncate(folder, cchFolderSize);
                punTimeStamp = time;
                return true;
            }
            punSizeOnDisk = 0;
            pchFolder = string.Empty;
            punTimeStamp = 0;
            return false;
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            // Bytes downloaded always stay 0, because the stub copies the whole item at once
            // inside a callback rather than reporting progress as Steam does.
            punBytesDownloaded = 0;
            punBytesTotal = 0;
            if (!s_Downloading.Contains(DownloadKey(SteamStandIn.Local.Id, nPublishedFileID.m_PublishedFileId)))
            {
                return false;
            }
            var item = LoadItem(nPublishedFileID.m_PublishedFileId);
            punBytesTotal = item != null ? (ulong)item.FileSize : 0;
            return true;
        }

        /// <summary>Queues the download; it is installed and DownloadItemResult_t sent on the next RunCallbacks.</summary>
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            // bHighPriority is ignored, whereas Steam starts a high-priority download at once and
            // pauses other workshop downloads.
            var local = SteamStandIn.Local;
            ulong user = local.Id;
            ulong id = nPublishedFileID.m_PublishedFileId;
            if (LoadItem(id) == null)
            {
                return false;
            }
            string key = DownloadKey(user, id);
            if (!s_Downloading.Add(key))
            {
                return true;
            }
            local.Callbacks.Add(() =>
            {
                s_Downloading.Remove(key);
                var item = LoadItem(id);
                var result = EResult.k_EResultFileNotFound;
                if (item != null)
                {
                    string folder = InstallDir(user, id);
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                    Directory.CreateDirectory(folder);
                    if (Directory.Exists(ContentDir(id)))
                    {
                        CopyDirectory(ContentDir(id), folder);
                    }
                    var state = LoadUserState(user);
                    state.InstalledRevision[id.ToString()] = item.Revision;
                    state.InstalledTime[id.ToString()] = item.Updated;
                    SaveUserState(user, state);
                    result = EResult.k_EResultOK;
                }
                Callback<DownloadItemResult_t>.Dispatch(new DownloadItemResult_t
                {
                    m_unAppID = SteamUtils.GetAppID(),
                    m_nPublishedFileId = new PublishedFileId_t(id),
                    m_eResult = result,
                });
            });
            return true;
        }

        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp)
        {
            var local = SteamStandIn.Local;
            var item = LoadItem(nPublishedFileID.m_PublishedFileId);
            var result = EResult.k_EResultFileNotFound;
            if (item != null)
            {
                item.Votes[local.Id.ToString()] = bVoteUp;
                SaveItem(item);
                result = EResult.k_EResultOK;
            }
            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new SetUserItemVoteResult_t
            {
                m_nPublishedFileId = nPublishedFileID,
                m_eResult = result,
                m_bVoteUp = bVoteUp,
            }, call, false);
            return call;
        }

        // Storage

        private static string UsersDir
        {
            get { return Path.Combine(Root, "users"); }
        }

        private static string ItemDir(ulong id)
        {
            return Path.Combine(Root, id.ToString());
        }

        private static string ContentDir(ulong id)
        {
            return Path.Combine(ItemDir(id), "content");
        }

        private static string InstallDir(ulong user, ulong id)
        {
            return Path.Combine(Root, "installed", user.ToString(), id.ToString());
        }

        private static string DownloadKey(ulong user, ulong id)
        {
            return user + "/" + id;
        }

        private static Item LoadItem(ulong id)
        {
            string file = Path.Combine(ItemDir(id), "item.json");
            if (!File.Exists(file))
            {
                return null;
            }
            return JsonSerializer.Deserialize<Item>(File.ReadAllText(file), JsonOptions);
        }

        private static void SaveItem(Item item)
        {
            Directory.CreateDirectory(ItemDir(item.Id));
            File.WriteAllText(Path.Combine(ItemDir(item.Id), "item.json"), JsonSerializer.Serialize(item, JsonOptions));
        }

        private static List<Item> AllItems()
        {
            var items = new List<Item>();
            foreach (var dir in Directory.GetDirectories(Root))
            {
                ulong id;
                if (ulong.TryParse(Path.GetFileName(dir), out id))
                {
                    var item = LoadItem(id);
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        private static UserState LoadUserState(ulong user)
        {
            string file = Path.Combine(UsersDir, user + ".json");
            if (!File.Exists(file))
            {
                return new UserState();
            }
            return JsonSerializer.Deserialize<UserState>(File.ReadAllText(file), JsonOptions);
        }

        private static void SaveUserState(ulong user, UserState state)
        {
            Directory.CreateDirectory(UsersDir);
            File.WriteAllText(Path.Combine(UsersDir, user + ".json"), JsonSerializer.Serialize(state, JsonOptions));
        }

        // Helpers

        private static PendingUpdate FindUpdate(UGCUpdateHandle_t handle)
        {
            PendingUpdate update;
            s_Updates.TryGetValue(handle.m_UGCUpdateHandle, out update);
            return update;
        }

        private static UGCQueryHandle_t NewQuery(uint page, Func<List<Item>> select)
        {
            var handle = new UGCQueryHandle_t(s_NextHandle++);
            s_Queries[handle.m_UGCQueryHandle] = new Query { Select = select, Page = page };
            return handle;
        }

        private static bool IsListedFor(Item item, ulong viewer)
        {
            var visibility = (ERemoteStoragePublishedFileVisibility)item.Visibility;
            // Friends-only items are listed to every viewer here, while Steam shows them only to
            // the owner's friends.
            return item.Owner == viewer
                || visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic
                || visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityFriendsOnly;
        }

        private static void AddResult(Query query, Item item, ulong id)
        {
            if (item == null)
            {
                query.Results.Add(new SteamUGCDetails_t
                {
                    m_nPublishedFileId = new PublishedFileId_t(id),
                    m_eResult = EResult.k_EResultFileNotFound,
                    m_rgchTitle = string.Empty,
                    m_rgchDescription = string.Empty,
                    m_pchFileName = string.Empty,
                });
                query.Metadata.Add(string.Empty);
                query.Previews.Add(string.Empty);
                return;
            }

            string preview = string.Empty;
            int previewSize = 0;
            if (!string.IsNullOrEmpty(item.PreviewFile))
            {
                string previewPath = Path.Combine(ItemDir(item.Id), item.PreviewFile);
                if (File.Exists(previewPath))
                {
                    // Preview URLs are file URIs on local disk, not web addresses served by Steam.
                    preview = new Uri(Path.GetFullPath(previewPath)).AbsoluteUri;
                    previewSize = (int)new FileInfo(previewPath).Length;
                }
            }
            // Tags, score, URL, banned flag, child count and file handles stay at their defaults,
            // and the creator app id is copied from the consumer app id instead of being kept
            // separately as in Steam.
            query.Results.Add(new SteamUGCDetails_t
            {
                m_nPublishedFileId = new PublishedFileId_t(item.Id),
                m_eResult = EResult.k_EResultOK,
                m_eFileType = (EWorkshopFileType)item.FileType,
                m_nCreatorAppID = new AppId_t(item.AppId),
                m_nConsumerAppID = new AppId_t(item.AppId),
                m_rgchTitle = item.Title,
                m_rgchDescription = item.Description,
                m_ulSteamIDOwner = item.Owner,
                m_rtimeCreated = item.Created,
                m_rtimeUpdated = item.Updated,
                m_eVisibility = (ERemoteStoragePublishedFileVisibility)item.Visibility,
                m_nFileSize = (int)item.FileSize,
                m_nPreviewFileSize = previewSize,
                m_pchFileName = item.FileName,
                m_unVotesUp = (uint)VotesUp(item),
                m_unVotesDown = (uint)VotesDown(item),
            });
            query.Metadata.Add(item.Metadata ?? string.Empty);
            query.Previews.Add(preview);
        }

        private static int VotesUp(Item item)
        {
            return item.Votes.Values.Count(v => v);
        }

        private static int VotesDown(Item item)
        {
            return item.Votes.Values.Count(v => !v);
        }

        private static string Truncate(string text, uint size)
        {
            if (text == null)
            {
                return string.Empty;
            }
            if (size == 0)
            {
                return string.Empty;
            }
            return text.Length >= size ? text.Substring(0, (int)size - 1) : text;
        }

        private static uint Now()
        {
            return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static long FolderSize(string folder)
        {
            long size = 0;
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                size += new FileInfo(file).Length;
            }
            return size;
        }

        private static void CopyDirectory(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(source))
            {
                CopyDirectory(dir, Path.Combine(destination, Path.GetFileName(dir)));
            }
        }
    }
}
