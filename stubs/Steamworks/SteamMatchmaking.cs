// Stand-in for Steamworks.NET (Steamworks): SteamMatchmaking lobbies and SteamNetworking P2P
// packets, kept in this process. Lobby events and chat reach every member's callback queue;
// a packet sent to a user waits in that user's inbox until read.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.NewLobby();
            lobby.Owner = local.Id;
            lobby.Type = eLobbyType;
            lobby.MaxMembers = Math.Max(1, cMaxMembers);
            lobby.Members.Add(local.Id);

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.Id }, call, true);
            SteamStandIn.Post(local.Id, new LobbyEnter_t
            {
                m_ulSteamIDLobby = lobby.Id,
                m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess,
            });
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            var response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (lobby == null)
            {
                response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            }
            else if (!lobby.Members.Contains(local.Id))
            {
                if (lobby.Members.Count >= lobby.MaxMembers)
                {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
                }
                else if (!lobby.Joinable || (lobby.Type == ELobbyType.k_ELobbyTypePrivate && !lobby.Invited.Contains(local.Id)))
                {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
                }
                else
                {
                    lobby.Members.Add(local.Id);
                    foreach (var member in lobby.Members)
                    {
                        if (member != local.Id)
                        {
                            SteamStandIn.Post(member, new LobbyChatUpdate_t
                            {
                                m_ulSteamIDLobby = lobby.Id,
                                m_ulSteamIDUserChanged = local.Id,
                                m_ulSteamIDMakingChange = local.Id,
                                m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered,
                            });
                        }
                    }
                }
            }

            var call = SteamStandIn.NewCall();
            SteamStandIn.Post(local.Id, new LobbyEnter_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_EChatRoomEnterResponse = (uint)response,
            }, call, true);
            return call;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Remove(local.Id))
            {
                return;
            }
            lobby.MemberData.Remove(local.Id);
            if (lobby.Members.Count == 0)
            {
                SteamStandIn.RemoveLobby(lobby.Id);
                return;
            }
            if (lobby.Owner == local.Id)
            {
                lobby.Owner = lobby.Members[0];
            }
            foreach (var member in lobby.Members)
            {
                SteamStandIn.Post(member, new LobbyChatUpdate_t
                {
                    m_ulSteamIDLobby = lobby.Id,
                    m_ulSteamIDUserChanged = local.Id,
                    m_ulSteamIDMakingChange = local.Id,
                    m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeLeft,
                });
            }
        }

        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Contains(local.Id) || SteamStandIn.FindUser(steamIDInvitee.m_SteamID) == null)
            {
                return false;
            }
            lobby.Invited.Add(steamIDInvitee.m_SteamID);
            SteamStandIn.Post(steamIDInvitee.m_SteamID, new LobbyInvite_t
            {
                m_ulSteamIDUser = local.Id,
                m_ulSteamIDLobby = lobby.Id,
                m_ulGameID = SteamUtils.GetAppID().m_AppId,
            });
            return true;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Contains(SteamStandIn.Local.Id))
            {
                return 0;
            }
            return lobby.Members.Count;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || iMember < 0 || iMember >= lobby.Members.Count || !lobby.Members.Contains(SteamStandIn.Local.Id))
            {
                return CSteamID.Nil;
            }
            return new CSteamID(lobby.Members[iMember]);
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Contains(SteamStandIn.Local.Id))
            {
                return CSteamID.Nil;
            }
            return new CSteamID(lobby.Owner);
        }

        /// <summary>Only the owner may write; a null or empty value removes the key.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || lobby.Owner != SteamStandIn.Local.Id || string.IsNullOrEmpty(pchKey))
            {
                return false;
            }
            SetValue(lobby.Data, pchKey, pchValue);
            foreach (var member in lobby.Members)
            {
                SteamStandIn.Post(member, new LobbyDataUpdate_t
                {
                    m_ulSteamIDLobby = lobby.Id,
                    m_ulSteamIDMember = lobby.Id,
                    m_bSuccess = 1,
                });
            }
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            string value;
            if (lobby != null && pchKey != null && lobby.Data.TryGetValue(pchKey, out value))
            {
                return value;
            }
            return string.Empty;
        }

        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Contains(local.Id) || string.IsNullOrEmpty(pchKey))
            {
                return;
            }
            Dictionary<string, string> data;
            if (!lobby.MemberData.TryGetValue(local.Id, out data))
            {
                data = new Dictionary<string, string>();
                lobby.MemberData[local.Id] = data;
            }
            SetValue(data, pchKey, pchValue);
            foreach (var member in lobby.Members)
            {
                SteamStandIn.Post(member, new LobbyDataUpdate_t
                {
                    m_ulSteamIDLobby = lobby.Id,
                    m_ulSteamIDMember = local.Id,
                    m_bSuccess = 1,
                });
            }
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            Dictionary<string, string> data;
            string value;
            if (lobby != null && pchKey != null && lobby.MemberData.TryGetValue(steamIDUser.m_SteamID, out data) && data.TryGetValue(pchKey, out value))
            {
                return value;
            }
            return string.Empty;
        }

        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            var local = SteamStandIn.Local;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || !lobby.Members.Contains(local.Id) || pvMsgBody == null || cubMsgBody <= 0
                || cubMsgBody > pvMsgBody.Length || cubMsgBody > Constants.k_cubChatMetadataMax)
            {
                return false;
            }
            var body = new byte[cubMsgBody];
            Array.Copy(pvMsgBody, body, cubMsgBody);
            lobby.Chat.Add(new SteamStandIn.ChatEntry { Sender = local.Id, Data = body, Type = EChatEntryType.k_EChatEntryTypeChatMsg });
            uint chatId = (uint)(lobby.Chat.Count - 1);
            foreach (var member in lobby.Members)
            {
                SteamStandIn.Post(member, new LobbyChatMsg_t
                {
                    m_ulSteamIDLobby = lobby.Id,
                    m_ulSteamIDUser = local.Id,
                    m_eChatEntryType = (byte)EChatEntryType.k_EChatEntryTypeChatMsg,
                    m_iChatID = chatId,
                });
            }
            return true;
        }

        /// <summary>Copies the entry into pvData and returns the number of bytes copied (0 if there is no such entry).</summary>
        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser, byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = CSteamID.Nil;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            var lobby = SteamStandIn.FindLobby(steamIDLobby.m_SteamID);
            if (lobby == null || iChatID < 0 || iChatID >= lobby.Chat.Count || pvData == null)
            {
                return 0;
            }
            var entry = lobby.Chat[iChatID];
            pSteamIDUser = new CSteamID(entry.Sender);
            peChatEntryType = entry.Type;
            int count = Math.Min(entry.Data.Length, Math.Min(cubData, pvData.Length));
            Array.Copy(entry.Data, pvData, count);
            return count;
        }

        private static void SetValue(Dictionary<string, string> data, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                data.Remove(key);
            }
            else
            {
                data[key] = value;
            }
        }
    }

    public static class SteamNetworking
    {
        /// <summary>
        /// The send type is ignored: every packet goes straight into the remote inbox and is read
        /// in order. Steam may drop or reorder unreliable sends.
        /// </summary>
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            var local = SteamStandIn.Local;
            var remote = SteamStandIn.FindUser(steamIDRemote.m_SteamID);
            if (remote == null || remote.Id == local.Id || pubData == null || cubData > pubData.Length)
            {
                return false;
            }
            var data = new byte[cubData];
            Array.Copy(pubData, data, (int)cubData);
            remote.Inbox.Add(new SteamStandIn.Packet { Sender = local.Id, Channel = nChannel, Data = data });
            local.AcceptedP2P.Add(remote.Id);
            if (!remote.AcceptedP2P.Contains(local.Id) && remote.RequestedP2P.Add(local.Id))
            {
                SteamStandIn.Post(remote.Id, new P2PSessionRequest_t { m_steamIDRemote = new CSteamID(local.Id) });
            }
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            var local = SteamStandIn.Local;
            if (SteamStandIn.FindUser(steamIDRemote.m_SteamID) == null)
            {
                return false;
            }
            local.AcceptedP2P.Add(steamIDRemote.m_SteamID);
            local.RequestedP2P.Remove(steamIDRemote.m_SteamID);
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            var packet = NextPacket(nChannel);
            pcubMsgSize = packet != null ? (uint)packet.Data.Length : 0;
            return packet != null;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            pcubMsgSize = 0;
            psteamIDRemote = CSteamID.Nil;
            var packet = NextPacket(nChannel);
            if (packet == null || pubDest == null)
            {
                return false;
            }
            SteamStandIn.Local.Inbox.Remove(packet);
            int count = (int)Math.Min((uint)packet.Data.Length, Math.Min(cubDest, (uint)pubDest.Length));
            Array.Copy(packet.Data, pubDest, count);
            pcubMsgSize = (uint)count;
            psteamIDRemote = new CSteamID(packet.Sender);
            return true;
        }

        private static SteamStandIn.Packet NextPacket(int channel)
        {
            var local = SteamStandIn.Local;
            foreach (var packet in local.Inbox)
            {
                if (packet.Channel == channel && local.AcceptedP2P.Contains(packet.Sender))
                {
                    return packet;
                }
            }
            return null;
        }
    }
}
