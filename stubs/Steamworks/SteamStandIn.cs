// Stand-in for Steamworks.NET (Steamworks): the in-process "Steam" behind the stand-in API.
// Users, lobbies, chat, P2P packets, rich presence and achievements live in memory; each user has
// its own callback queue, and SteamAPI.RunCallbacks delivers the queue of the acting user.
// A test adds other users (AddRemoteUser) and calls the same Steam API as them (ActAs).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamStandIn
    {
        public const ulong DefaultUserId = 76561197960287930ul;

        internal class User
        {
            public ulong Id;
            public string Name;
            public readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
            public readonly HashSet<string> Achievements = new HashSet<string>();
            public bool StatsReceived;
            public readonly List<Packet> Inbox = new List<Packet>();
            public readonly HashSet<ulong> AcceptedP2P = new HashSet<ulong>();
            public readonly HashSet<ulong> RequestedP2P = new HashSet<ulong>();
            public readonly List<Action> Callbacks = new List<Action>();
        }

        internal class Packet
        {
            public ulong Sender;
            public int Channel;
            public byte[] Data;
        }

        internal class ChatEntry
        {
            public ulong Sender;
            public byte[] Data;
            public EChatEntryType Type;
        }

        internal class Lobby
        {
            public ulong Id;
            public ulong Owner;
            public ELobbyType Type;
            public int MaxMembers;
            public bool Joinable = true;
            public readonly List<ulong> Members = new List<ulong>();
            public readonly HashSet<ulong> Invited = new HashSet<ulong>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<ulong, Dictionary<string, string>> MemberData = new Dictionary<ulong, Dictionary<string, string>>();
            public readonly List<ChatEntry> Chat = new List<ChatEntry>();
        }

        private static Dictionary<ulong, User> s_Users;
        private static Dictionary<ulong, Lobby> s_Lobbies;
        private static ulong s_LocalId;
        private static ulong s_NextCall;
        private static ulong s_NextLobby;

        /// <summary>The last overlay page the game asked Steam to open, e.g. "webpage:https://...".</summary>
        public static string LastOverlay { get; internal set; }

        public static CSteamID LocalUser
        {
            get
            {
                EnsureStarted();
                return new CSteamID(s_LocalId);
            }
        }

        /// <summary>Registers another Steam user in this process (a friend or lobby member).</summary>
        public static void AddRemoteUser(ulong id, string name)
        {
            EnsureStarted();
            User user;
            if (!s_Users.TryGetValue(id, out user))
            {
                user = new User { Id = id };
                s_Users[id] = user;
            }
            user.Name = name;
        }

        /// <summary>Makes the Steam API calls that follow act as this user (SteamUser.GetSteamID, RunCallbacks...).</summary>
        public static void ActAs(CSteamID user)
        {
            EnsureStarted();
            if (!s_Users.ContainsKey(user.m_SteamID))
            {
                throw new ArgumentException("Unknown Steam user " + user.m_SteamID + "; add it with SteamStandIn.AddRemoteUser first.");
            }
            s_LocalId = user.m_SteamID;
        }

        /// <summary>Forgets all users, lobbies, packets and pending callbacks; the local user comes from the settings again.</summary>
        public static void Reset()
        {
            s_Users = null;
            s_Lobbies = null;
            LastOverlay = null;
            EnsureStarted();
        }

        internal static void EnsureStarted()
        {
            if (s_Users != null)
            {
                return;
            }
            s_Users = new Dictionary<ulong, User>();
            s_Lobbies = new Dictionary<ulong, Lobby>();
            s_NextCall = 1;
            s_NextLobby = 0x0186000000000001ul;

            ulong id;
            string idText = Environment.GetEnvironmentVariable("STEAM_USER_ID");
            // The local user comes from STEAM_USER_ID (a nonzero number, otherwise DefaultUserId)
            // and STEAM_USER_NAME (otherwise "Player"), unlike Steam, where the logged-in account
            // supplies both.
            if (string.IsNullOrEmpty(idText) || !ulong.TryParse(idText, out id) || id == 0)
            {
                id = DefaultUserId;
            }
            string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            if (string.IsNullOrEmpty(name))
            {
                name = "Player";
            }
            s_Users[id] = new User { Id = id, Name = name };
            s_LocalId = id;
        }

        internal static User Local
        {
            get
            {
                EnsureStarted();
                return s_Users[s_LocalId];
            }
        }

        internal static User FindUser(ulong id)
        {
            EnsureStarted();
            User user;
            s_Users.TryGetValue(id, out user);
            return user;
        }

        internal static Lobby FindLobby(ulong id)
        {
            EnsureStarted();
            Lobby lobby;
            s_Lobbies.TryGetValue(id, out lobby);
            return lobby;
        }

        internal static Lobby NewLobby()
        {
            EnsureStarted();
            var lobby = new Lobby { Id = s_NextLobby++ };
            s_Lobbies[lobby.Id] = lobby;
            return lobby;
        }

        internal static void RemoveLobby(ulong id)
        {
            EnsureStarted();
            s_Lobbies.Remove(id);
        }

        internal static SteamAPICall_t NewCall()
        {
            EnsureStarted();
            return new SteamAPICall_t(s_NextCall++);
        }

        /// <summary>Queues a result for a user: to the call result waiting on call (if valid) and, if broadcast, to every Callback of T.</summary>
        internal static void Post<T>(ulong userId, T data, SteamAPICall_t call, bool broadcast)
        {
            // A result posted for a user that was never added is dropped without notice.
            User user = FindUser(userId);
            if (user == null)
            {
                return;
            }
            user.Callbacks.Add(() =>
            {
                if (call != SteamAPICall_t.Invalid)
                {
                    CallResult<T>.Dispatch(call, data, false);
                }
                if (broadcast)
                {
                    Callback<T>.Dispatch(data);
                }
            });
        }

        internal static void Post<T>(ulong userId, T data)
        {
            Post(userId, data, SteamAPICall_t.Invalid, true);
        }

        /// <summary>
        /// Unlike Steam, which serves one user per process, this delivers only the queue of the
        /// user currently set by ActAs. Other users' results wait until a test acts as them.
        /// </summary>
        internal static void RunCallbacks()
        {
            User user = Local;
            int count = user.Callbacks.Count;
            if (count == 0)
            {
                return;
            }
            // The count is taken before delivery, so results that a handler posts during delivery
            // stay queued for the next call.
            var pending = user.Callbacks.GetRange(0, count);
            user.Callbacks.RemoveRange(0, count);
            foreach (var deliver in pending)
            {
                deliver();
            }
        }
    }
}
