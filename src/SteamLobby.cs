/*
 * Wraps Steam matchmaking for one lobby at a time; its id is kept in myLobbyId and is Nil when not
 * in a lobby. Creating or joining first leaves the current lobby. myLobbyId is set only when Steam
 * reports a successful enter, which then raises OnEnterLobby and OnLobbyMembersUpdated. Steam
 * callbacks for other lobbies are dropped and the rest are passed on as C# events. SendChat and
 * GetChat frame the game's messages in the lobby chat behind a 9-byte header.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using Steamworks;
using UnityEngine;

/// <summary>
/// The Steam lobby of the co-op session: creating, joining and leaving it, its shared data, and
/// the lobby chat that carries the game's lobby messages (SteamLobbyMessageId).
/// A chat entry is one id byte, the receiver's Steam id (8 bytes, little-endian) and the UTF-8 text.
/// </summary>
public class SteamLobby : SingletonMonoBehaviour<SteamLobby>
{
    /// <summary>
    /// The member limit passed to Steam when a lobby is created.
    /// </summary>
    public int MaxLobbyMembers = 3;
    public ELobbyType LobbyType = ELobbyType.k_ELobbyTypeFriendsOnly;

    [NonSerialized]
    public CSteamID myLobbyId = CSteamID.Nil;

    public event Action<LobbyChatMsg_t> OnChatMessageReceived;
    public event Action<CSteamID, ulong> OnFriendRequestedYouToJoinHisHerLobby;
    public event Action OnEnterLobby;
    public event Action OnLobbyMembersUpdated;
    public event Action OnLobbyDataUpdated;

    /// <summary>
    /// One id byte plus the 8-byte receiver Steam id.
    /// </summary>
    private const int ChatHeaderSize = 9;

    /// <summary>
    /// Reused by every GetChat call, so its contents hold only until the next read.
    /// </summary>
    private readonly byte[] ChatBuffer = new byte[Constants.k_cubChatMetadataMax];

    private CallResult<LobbyCreated_t> LobbyCreatedResult;
    private Callback<LobbyEnter_t> LobbyEnterCallback;
    private Callback<LobbyChatUpdate_t> LobbyChatUpdateCallback;
    private Callback<LobbyChatMsg_t> LobbyChatMsgCallback;
    private Callback<LobbyDataUpdate_t> LobbyDataUpdateCallback;
    private Callback<LobbyInvite_t> LobbyInviteCallback;

    protected override void Awake()
    {
        base.Awake();

        // Created once here and disposed in OnDestroy; CreateLobby arms LobbyCreatedResult for
        // each request.
        LobbyCreatedResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        LobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        LobbyChatUpdateCallback = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        LobbyChatMsgCallback = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMsg);
        LobbyDataUpdateCallback = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
        LobbyInviteCallback = Callback<LobbyInvite_t>.Create(OnLobbyInvite);
    }

    protected override void OnDestroy()
    {
        // The lobby is left before the Steam callbacks are disposed.
        LeaveLobby();

        LobbyCreatedResult.Dispose();
        LobbyEnterCallback.Dispose();
        LobbyChatUpdateCallback.Dispose();
        LobbyChatMsgCallback.Dispose();
        LobbyDataUpdateCallback.Dispose();
        LobbyInviteCallback.Dispose();

        base.OnDestroy();
    }

    public bool IsInLobby()
    {
        return myLobbyId != CSteamID.Nil;
    }

    public bool IsLobbyOwner()
    {
        // False when not in a lobby; otherwise compares Steam's current owner with the local user.
        return IsInLobby() && SteamMatchmaking.GetLobbyOwner(myLobbyId) == SteamUser.GetSteamID();
    }

    /// <summary>
    /// Leaves the current lobby first; OnEnterLobby follows once Steam has created and entered the new one.
    /// </summary>
    public void CreateLobby()
    {
        LeaveLobby();

        SteamAPICall_t call = SteamMatchmaking.CreateLobby(LobbyType, MaxLobbyMembers);
        LobbyCreatedResult.Set(call);
    }

    public void JoinLobby(CSteamID lobbyId)
    {
        // A Nil id, or the lobby already joined, is ignored, so asking to rejoin does not leave
        // and re-enter.
        if (lobbyId == CSteamID.Nil || lobbyId == myLobbyId)
        {
            return;
        }

        LeaveLobby();
        SteamMatchmaking.JoinLobby(lobbyId);
    }

    public void LeaveLobby()
    {
        if (!IsInLobby())
        {
            return;
        }

        SteamMatchmaking.LeaveLobby(myLobbyId);
        // Cleared at once instead of waiting for a Steam reply, so IsInLobby is already false for
        // the handlers of OnLobbyMembersUpdated.
        myLobbyId = CSteamID.Nil;

        OnLobbyMembersUpdated?.Invoke();
    }

    /// <summary>
    /// Opens the Steam overlay to pick a friend to invite.
    /// </summary>
    public void SelectPlayerToInvite()
    {
        if (IsInLobby())
        {
            SteamFriends.ActivateGameOverlayInviteDialog(myLobbyId);
        }
    }

    /// <summary>
    /// Only the owner can write lobby data; a null value removes the key.
    /// </summary>
    public void SetLobbyData(string key, string value)
    {
        if (IsInLobby())
        {
            SteamMatchmaking.SetLobbyData(myLobbyId, key, value);
        }
    }

    public string GetLobbyData(string key)
    {
        if (!IsInLobby())
        {
            // Not being in a lobby gives an empty string, not null.
            return string.Empty;
        }

        return SteamMatchmaking.GetLobbyData(myLobbyId, key);
    }

    /// <summary>
    /// Clears the list and fills it with the members in lobby order; the owner who created the lobby comes first.
    /// </summary>
    public void GetAllLobbyMembers(List<CSteamID> members)
    {
        members.Clear();
        if (!IsInLobby())
        {
            return;
        }

        int count = SteamMatchmaking.GetNumLobbyMembers(myLobbyId);
        for (int i = 0; i < count; i++)
        {
            members.Add(SteamMatchmaking.GetLobbyMemberByIndex(myLobbyId, i));
        }
    }

    /// <summary>
    /// Null both when not in a lobby and when the user is not a member; the index follows the same
    /// order as GetAllLobbyMembers.
    /// </summary>
    public int? GetIndexOfLobbyMember(CSteamID user)
    {
        if (!IsInLobby())
        {
            return null;
        }

        int count = SteamMatchmaking.GetNumLobbyMembers(myLobbyId);
        for (int i = 0; i < count; i++)
        {
            if (SteamMatchmaking.GetLobbyMemberByIndex(myLobbyId, i) == user)
            {
                return i;
            }
        }

        return null;
    }

    /// <summary>
    /// Sends a lobby message to every member; receiver names the member it is meant for.
    /// </summary>
    public bool SendChat(SteamLobbyMessageId id, string text, CSteamID receiver)
    {
        if (!IsInLobby())
        {
            return false;
        }

        // Example: an id byte, a receiver and the text "hi" make 1 + 8 + 2 = 11 bytes; a null text
        // sends just the 9-byte header.
        byte[] body = Encoding.UTF8.GetBytes(text ?? string.Empty);
        byte[] message = new byte[ChatHeaderSize + body.Length];
        message[0] = (byte)id;
        BinaryPrimitives.WriteUInt64LittleEndian(new Span<byte>(message, 1, 8), receiver.m_SteamID);
        Array.Copy(body, 0, message, ChatHeaderSize, body.Length);

        return SteamMatchmaking.SendLobbyChatMsg(myLobbyId, message, message.Length);
    }

    public bool GetChat(uint chatId, out CSteamID sender, out string text, out SteamLobbyMessageId id, out CSteamID receiver)
    {
        // The out values get their defaults first, so a false return still leaves them set: Nil
        // ids, empty text and the Chat id.
        sender = CSteamID.Nil;
        text = string.Empty;
        id = SteamLobbyMessageId.Chat;
        receiver = CSteamID.Nil;

        if (!IsInLobby())
        {
            return false;
        }

        EChatEntryType type;
        int length = SteamMatchmaking.GetLobbyChatEntry(myLobbyId, (int)chatId, out sender, ChatBuffer, ChatBuffer.Length, out type);
        // Entries shorter than the header, or of another entry type, are not game messages and
        // give false.
        if (length < ChatHeaderSize || type != EChatEntryType.k_EChatEntryTypeChatMsg)
        {
            return false;
        }

        // Reads back the layout SendChat writes: the id at byte 0, the receiver in bytes 1 to 8,
        // and the text from byte 9 to the entry's length.
        id = (SteamLobbyMessageId)ChatBuffer[0];
        receiver = new CSteamID(BinaryPrimitives.ReadUInt64LittleEndian(new ReadOnlySpan<byte>(ChatBuffer, 1, 8)));
        text = Encoding.UTF8.GetString(ChatBuffer, ChatHeaderSize, length - ChatHeaderSize);
        return true;
    }

    private void OnLobbyCreated(LobbyCreated_t result, bool ioFailure)
    {
        // Only failures are handled here; on success myLobbyId is set by OnLobbyEntered instead.
        if (ioFailure || result.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogWarning("Failed to create lobby: " + result.m_eResult.ToString());
        }
    }

    private void OnLobbyEntered(LobbyEnter_t result)
    {
        if (result.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Debug.LogWarning("Failed to enter lobby: " + ((EChatRoomEnterResponse)result.m_EChatRoomEnterResponse).ToString());
            return;
        }

        // The only place the lobby id is set, and only after Steam confirms the enter.
        myLobbyId = new CSteamID(result.m_ulSteamIDLobby);

        OnEnterLobby?.Invoke();
        OnLobbyMembersUpdated?.Invoke();
    }

    private void OnLobbyChatUpdate(LobbyChatUpdate_t update)
    {
        // Any join, leave or other member change in this lobby is passed on as a member-list
        // update, without details.
        if (update.m_ulSteamIDLobby == myLobbyId.m_SteamID)
        {
            OnLobbyMembersUpdated?.Invoke();
        }
    }

    private void OnLobbyChatMsg(LobbyChatMsg_t msg)
    {
        // Messages are passed on only while in a lobby and only for that lobby; handlers get the
        // raw Steam message and read it with GetChat.
        if (msg.m_ulSteamIDLobby == myLobbyId.m_SteamID && IsInLobby())
        {
            OnChatMessageReceived?.Invoke(msg);
        }
    }

    private void OnLobbyDataUpdate(LobbyDataUpdate_t update)
    {
        if (update.m_ulSteamIDLobby == myLobbyId.m_SteamID && IsInLobby())
        {
            OnLobbyDataUpdated?.Invoke();
        }
    }

    private void OnLobbyInvite(LobbyInvite_t invite)
    {
        // The inviter is wrapped as a CSteamID, while the lobby id is passed as the raw 64-bit
        // value.
        OnFriendRequestedYouToJoinHisHerLobby?.Invoke(new CSteamID(invite.m_ulSteamIDUser), invite.m_ulSteamIDLobby);
    }
}
