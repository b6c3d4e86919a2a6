// Stand-in for Steamworks.NET (Steamworks): callback and call-result registration, and the
// callback structs the game receives. SteamAPI.RunCallbacks delivers them.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> Registered = new List<Callback<T>>();

        private DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            Registered.Add(callback);
            return callback;
        }

        public void Register(DispatchDelegate func)
        {
            m_Func = func;
            if (!Registered.Contains(this))
            {
                Registered.Add(this);
            }
        }

        public void Unregister()
        {
            Registered.Remove(this);
        }

        public void Dispose()
        {
            Unregister();
        }

        internal static void Dispatch(T param)
        {
            foreach (var callback in Registered.ToArray())
            {
                if (Registered.Contains(callback) && callback.m_Func != null)
                {
                    callback.m_Func(param);
                }
            }
        }
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private static readonly List<CallResult<T>> Waiting = new List<CallResult<T>>();

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func)
        {
            m_Func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                m_Func = func;
            }
            // No check is made that a function was ever supplied, so a call result without one is
            // dropped at dispatch. Steamworks.NET's Set throws when neither Create nor Set gave it
            // a function.
            m_hAPICall = hAPICall;
            if (hAPICall == SteamAPICall_t.Invalid)
            {
                Waiting.Remove(this);
            }
            else if (!Waiting.Contains(this))
            {
                Waiting.Add(this);
            }
        }

        public bool IsActive()
        {
            return m_hAPICall != SteamAPICall_t.Invalid;
        }

        public void Cancel()
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            Waiting.Remove(this);
        }

        public void Dispose()
        {
            Cancel();
        }

        internal static void Dispatch(SteamAPICall_t call, T param, bool ioFailure)
        {
            foreach (var result in Waiting.ToArray())
            {
                if (result.m_hAPICall == call)
                {
                    result.m_hAPICall = SteamAPICall_t.Invalid;
                    Waiting.Remove(result);
                    if (result.m_Func != null)
                    {
                        result.m_Func(param, ioFailure);
                    }
                }
            }
        }
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>
    /// Carries only the lobby id and the enter response. Steamworks.NET's LobbyEnter_t also has
    /// m_rgfChatPermissions and m_bLocked.
    /// </summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUserChanged;
        public ulong m_ulSteamIDMakingChange;
        public uint m_rgfChatMemberStateChange;
    }

    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        public byte m_eChatEntryType;
        public uint m_iChatID;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    public struct LobbyInvite_t
    {
        public ulong m_ulSteamIDUser;
        public ulong m_ulSteamIDLobby;
        public ulong m_ulGameID;
    }

    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }

    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public EPersonaChange m_nChangeFlags;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public EWorkshopFileType m_eFileType;
        public AppId_t m_nCreatorAppID;
        public AppId_t m_nConsumerAppID;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public ulong m_ulSteamIDOwner;
        public uint m_rtimeCreated;
        public uint m_rtimeUpdated;
        public ERemoteStoragePublishedFileVisibility m_eVisibility;
        public int m_nFileSize;
        public int m_nPreviewFileSize;
        public string m_pchFileName;
        public uint m_unVotesUp;
        public uint m_unVotesDown;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct DeleteItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
        public uint m_unTotalMatchingResults;
        public bool m_bCachedData;
    }

    /// <summary>
    /// Only the cached flag is kept here. In Steamworks.NET this struct also carries the item's
    /// details in m_details.
    /// </summary>
    public struct SteamUGCRequestUGCDetailsResult_t
    {
        public bool m_bCachedData;
    }

    public struct DownloadItemResult_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
    }

    public struct RemoteStorageSubscribePublishedFileResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct RemoteStorageUnsubscribePublishedFileResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SetUserItemVoteResult_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public bool m_bVoteUp;
    }
}
