// Stand-in for Steamworks.NET (Steamworks): SteamAPI start-up and callback pump, SteamUser,
// SteamFriends, SteamUtils and SteamUserStats over the in-process SteamStandIn state.
// No billing, licence or network: Init always succeeds with the user from the settings.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private static bool s_Initialized;

        public static bool Init()
        {
            SteamStandIn.EnsureStarted();
            s_Initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            s_Initialized = false;
        }

        public static void RunCallbacks()
        {
            SteamStandIn.RunCallbacks();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return SteamStandIn.LocalUser;
        }

    }

    public static class SteamFriends
    {

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            var user = SteamStandIn.FindUser(steamIDFriend.m_SteamID);
            return user != null ? user.Name : "[unknown]";
        }

        /// <summary>False when the name is already known; otherwise a PersonaStateChange_t follows.</summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly)
        {
            if (SteamStandIn.FindUser(steamIDUser.m_SteamID) != null)
            {
                return false;
            }
            SteamStandIn.Post(SteamStandIn.Local.Id, new PersonaStateChange_t
            {
                m_ulSteamID = steamIDUser.m_SteamID,
                m_nChangeFlags = EPersonaChange.k_EPersonaChangeName,
            });
            return true;
        }

        /// <summary>Image handle for SteamUtils.GetImageSize/GetImageRGBA; 0 when the user has no avatar.</summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            var user = SteamStandIn.FindUser(steamIDFriend.m_SteamID);
            return user != null ? SteamUtils.AvatarHandleFor(user.Id) : 0;
        }

        public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default)
        {
            // Nothing is shown here, and the request is only recorded in LastOverlay; Steam opens
            // its overlay.
            SteamStandIn.LastOverlay = "webpage:" + pchURL;
        }

        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            SteamStandIn.LastOverlay = "store:" + nAppID.m_AppId;
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            SteamStandIn.LastOverlay = "invite:" + steamIDLobby.m_SteamID;
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchKey))
            {
                return false;
            }
            var presence = SteamStandIn.Local.RichPresence;
            if (string.IsNullOrEmpty(pchValue))
            {
                presence.Remove(pchKey);
            }
            else
            {
                presence[pchKey] = pchValue;
            }
            return true;
        }

        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
        {
            var user = SteamStandIn.FindUser(steamIDFriend.m_SteamID);
            string value;
            if (user != null && user.RichPresence.TryGetValue(pchKey, out value))
            {
                return value;
            }
            return string.Empty;
        }

    }

    public static class SteamUtils
    {
        private const int AvatarSize = 64;

        public static AppId_t GetAppID()
        {
            uint id;
            // The id comes from the STEAM_APP_ID environment variable, with a fixed fallback. In
            // Steamworks it is the running app's id.
            string text = Environment.GetEnvironmentVariable("STEAM_APP_ID");
            if (string.IsNullOrEmpty(text) || !uint.TryParse(text, out id))
            {
                id = 480;
            }
            return new AppId_t(id);
        }

        public static bool IsSteamRunningOnSteamDeck()
        {
            return Environment.GetEnvironmentVariable("STEAM_DECK") == "1";
        }

        private static readonly List<ulong> s_AvatarOwners = new List<ulong>();

        internal static int AvatarHandleFor(ulong userId)
        {
            int index = s_AvatarOwners.IndexOf(userId);
            if (index < 0)
            {
                s_AvatarOwners.Add(userId);
                index = s_AvatarOwners.Count - 1;
            }
            return index + 1;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            if (iImage <= 0 || iImage > s_AvatarOwners.Count)
            {
                pnWidth = 0;
                pnHeight = 0;
                return false;
            }
            pnWidth = AvatarSize;
            pnHeight = AvatarSize;
            return true;
        }

        /// <summary>Avatars are blank grey placeholders, rows top to bottom, 4 bytes per pixel.</summary>
        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            int size = AvatarSize * AvatarSize * 4;
            if (iImage <= 0 || iImage > s_AvatarOwners.Count || pubDest == null || nDestBufferSize < size || pubDest.Length < size)
            {
                return false;
            }
            for (int i = 0; i < size; i += 4)
            {
                pubDest[i] = 128;
                pubDest[i + 1] = 128;
                pubDest[i + 2] = 128;
                pubDest[i + 3] = 255;
            }
            return true;
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            var user = SteamStandIn.Local;
            ulong gameId = SteamUtils.GetAppID().m_AppId;
            ulong userId = user.Id;
            user.Callbacks.Add(() =>
            {
                var owner = SteamStandIn.FindUser(userId);
                if (owner != null)
                {
                    owner.StatsReceived = true;
                }
                Callback<UserStatsReceived_t>.Dispatch(new UserStatsReceived_t
                {
                    m_nGameID = gameId,
                    m_eResult = EResult.k_EResultOK,
                    m_steamIDUser = new CSteamID(userId),
                });
            });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            var user = SteamStandIn.Local;
            pbAchieved = user.StatsReceived && user.Achievements.Contains(pchName);
            // Any non-empty name counts as a known achievement here. Steamworks returns false for
            // names that are not defined for the app.
            return user.StatsReceived && !string.IsNullOrEmpty(pchName);
        }

        public static bool SetAchievement(string pchName)
        {
            var user = SteamStandIn.Local;
            if (!user.StatsReceived || string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            user.Achievements.Add(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            var user = SteamStandIn.Local;
            if (!user.StatsReceived || string.IsNullOrEmpty(pchName))
            {
                return false;
            }
            user.Achievements.Remove(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            var user = SteamStandIn.Local;
            if (!user.StatsReceived)
            {
                return false;
            }
            SteamStandIn.Post(user.Id, new UserStatsStored_t
            {
                m_nGameID = SteamUtils.GetAppID().m_AppId,
                m_eResult = EResult.k_EResultOK,
            });
            return true;
        }
    }
}
