/*
 * Drives the game's Steam lobby end to end against SteamStandIn, with a second member whose calls
 * run under ActAs(Friend). Each test resets SteamStandIn, registers the friend, then calls Boot to
 * build the main menu and wait for SteamLobby.Instance. Every later step is a Steamworks call or
 * UI action followed by EngineLoop frames, so that callbacks reach the game's objects before the
 * next assertion. AsFriend switches the acting identity and restores Me in a finally block, so
 * assertions that follow it run as the local user. The field Me is shared by all helpers and must
 * be set before the first AsFriend call.
 */
using System;
using System.Collections.Generic;
using D_I_V_I_N_E;
using GameTests.Support;
using Steamworks;
using TMPro;
using UnityEngine;
using Xunit;
using static InputActions;

namespace GameTests
{
    /// <summary>The game's lobby with a second member that the stand-in holds. The friend's client is the same
    /// game, so the friend speaks through the game's own SteamLobby/SteamP2P encoders while the stand-in acts as them.</summary>
    public class SteamLobbyTests : EngineTest
    {
        /// <summary>
        /// Fixed id of the remote member. Each test registers it with AddRemoteUser under the name
        /// "Friend" before booting, and the slot titles and chat prefixes asserted below come from
        /// that name.
        /// </summary>
        private static readonly CSteamID Friend = new CSteamID(76561197960287931ul);
        /// <summary>
        /// Local user's id, read from SteamStandIn.LocalUser after Reset. AsFriend restores it, so
        /// it must hold a value before the first AsFriend call.
        /// </summary>
        private CSteamID Me;

        /// <summary>
        /// Builds the main menu scene and fails the test unless SteamLobby.Instance appears within
        /// RunUntil's limit of 200. It then builds the lobby and invitation scenes and runs three
        /// frames so their objects start up before the lobby UI is returned.
        /// </summary>
        private UISteamLobby Boot()
        {
            Me = SteamStandIn.LocalUser;
            BootScene.Build(GameBoot.GameBootOptions.MainMenu);
            Assert.True(EngineLoop.RunUntil(() => SteamLobby.Instance != null, 200));
            var lobby = SteamScenes.Lobby();
            SteamScenes.Invitation();
            EngineLoop.RunFrames(3);
            return lobby;
        }

        /// <summary>
        /// Runs action with SteamStandIn acting as the friend, so Steamworks calls and the game's
        /// singletons answer as the friend's client. The finally restores Me even when an assertion
        /// inside throws, so later steps stay on the host's identity.
        /// </summary>
        private void AsFriend(Action action)
        {
            SteamStandIn.ActAs(Friend);
            try { action(); }
            finally { SteamStandIn.ActAs(Me); }
        }

        /// <summary>Every lobby chat entry as the friend's client reads it.</summary>
        private List<(SteamLobbyMessageId id, string text, CSteamID receiver)> FriendReadsChat()
        {
            var entries = new List<(SteamLobbyMessageId, string, CSteamID)>();
            AsFriend(() =>
            {
                // GetChat is called with rising indices from 0 until it returns false, so the list
                // holds every entry in index order; callers use FindLast to pick the newest entry
                // of one kind.
                for (uint i = 0; SteamLobby.Instance.GetChat(i, out _, out string text, out SteamLobbyMessageId id, out CSteamID receiver); i++)
                    entries.Add((id, text, receiver));
            });
            return entries;
        }

        /// <summary>
        /// Text shown on the slot's ready button, taken from the first TextMeshProUGUI that
        /// GetComponentInChildren finds under it.
        /// </summary>
        private static string ReadyLabel(UISteamLobbySlot slot) => slot.ReadyButton.GetComponentInChildren<TextMeshProUGUI>().text;

        [Fact]
        public void HostCreatesInvitesChatsReadiesKicksAndSendsCommands()
        {
            // Resetting first and adding the friend before Boot gives every test the same two
            // users from the start.
            SteamStandIn.Reset();
            SteamStandIn.AddRemoteUser(Friend.m_SteamID, "Friend");
            var ui = Boot();

            // Create and invite.
            ui.Show();
            ui.OnCreateLobby();
            // CreateLobby answers through Steam callbacks, so three frames pass before myLobbyId
            // and the owner state are read.
            EngineLoop.RunFrames(3);
            var lobbyId = SteamLobby.Instance.myLobbyId;
            Assert.True(SteamLobby.Instance.IsLobbyOwner());
            Assert.True(ui.LobbyScreen_InLobby.activeSelf && !ui.LobbyScreen_NoLobby.activeSelf);
            // The host's own slot is index 0.
            Assert.Equal(Me, ui.LobbySlots[0].User);
            ui.OnInvite();
            // The overlay request is recorded as "invite:" followed by the lobby's 64-bit id.
            Assert.Equal("invite:" + lobbyId.m_SteamID, SteamStandIn.LastOverlay);
            Assert.True(SteamMatchmaking.InviteUserToLobby(lobbyId, Friend));   // the friend picked in the overlay

            // The friend joins; the host's slots show both, and only the other member can be kicked.
            AsFriend(() => SteamMatchmaking.JoinLobby(lobbyId));
            EngineLoop.RunFrames(3);
            Assert.Equal(Friend, ui.LobbySlots[1].User);
            Assert.Equal("Friend", ui.LobbySlots[1].Title.text);
            Assert.False(ui.LobbySlots[0].KickButton.activeSelf);
            Assert.True(ui.LobbySlots[1].KickButton.activeSelf);

            // Ready marks come back to the slots.
            ui.LobbySlots[0].OnMarkIsReadyChanged();
            // The friend's ready flag travels as lobby member data under MetaData_IsReadyToPlay
            // with the string "true"; the host's flag is set by toggling slot 0 on the line above.
            AsFriend(() => SteamMatchmaking.SetLobbyMemberData(lobbyId, UISteamLobby.MetaData_IsReadyToPlay, "true"));
            EngineLoop.RunFrames(3);
            Assert.True(ui.LobbySlots[0].IsReadyToPlay && ui.LobbySlots[1].IsReadyToPlay);
            Assert.Equal("Ready!", ReadyLabel(ui.LobbySlots[0]));
            // Toggling slot 0 a second time flips the host back, so its label returns to "Not
            // Ready".
            ui.LobbySlots[0].OnMarkIsReadyChanged();
            EngineLoop.RunFrames(3);
            Assert.Equal("Not Ready", ReadyLabel(ui.LobbySlots[0]));

            // Chat both ways while the lobby screen is open, and the friend's quest request becomes lobby data.
            ui.ChatHistoryInputText.GetComponent<TMP_InputField>().text = "hi from host";
            // SendText is called with null and sends the text already placed in the chat input
            // field.
            ui.SendText(null);
            AsFriend(() =>
            {
                SteamLobby.Instance.SendChat(SteamLobbyMessageId.Chat, "hi from friend", Friend);
                // PlayerRequestQuest carries the quest index as text; the host answers by writing
                // MetaData_QuestIndex and a numeric MetaData_Seed into lobby data, which the
                // friend reads back below.
                SteamLobby.Instance.SendChat(SteamLobbyMessageId.PlayerRequestQuest, "2", Friend);
            });
            EngineLoop.RunFrames(3);
            // The host's own line carries the prefix "Player", and the friend's line carries its
            // Steam name.
            Assert.Contains("Player: hi from host", ui.ChatHistoryText.text);
            Assert.Contains("Friend: hi from friend", ui.ChatHistoryText.text);
            string quest = null, seed = null;
            AsFriend(() => { quest = SteamMatchmaking.GetLobbyData(lobbyId, UISteamLobby.MetaData_QuestIndex); seed = SteamMatchmaking.GetLobbyData(lobbyId, UISteamLobby.MetaData_Seed); });
            Assert.Equal("2", quest);
            // Only the seed's form is checked: any value that int.TryParse accepts passes.
            Assert.True(int.TryParse(seed, out _));

            // With the screen closed, chat goes to the overlay.
            ui.MultiplayerLobbyRoot.SetActive(false);
            AsFriend(() => SteamLobby.Instance.SendChat(SteamLobbyMessageId.Chat, "overlay", Friend));
            // With the lobby root inactive, incoming chat goes to UISteamChat instead; RunUntil
            // waits with a limit of 60 for the first displayed message.
            Assert.True(EngineLoop.RunUntil(() => UISteamChat.Instance.DisplayedMessages.Count > 0, 60));
            // The expected text has a closing color tag right after the name, so the overlay wraps
            // the sender's name in rich-text color.
            Assert.Contains("Friend</color>: overlay", UISteamChat.Instance.DisplayedMessages[0].Text.text);

            // One command each way round the P2P path: host -> friend as bytes, friend -> host replayed into its player.
            var players = SteamScenes.Match();
            EngineLoop.RunFrames(1);
            MultiplayerMatch.Instance.Send(new Move_InputCommand { PlayerId = 0, GridPosition = new Vector2Int(3, 4) });
            // 64 bytes holds one move packet; ReadP2PPacket writes the real length into size.
            var buffer = new byte[64];
            uint size = 0;
            CSteamID from = CSteamID.Nil;
            AsFriend(() =>
            {
                SteamNetworking.AcceptP2PSessionWithUser(Me);   // the friend's SteamP2P accepts a lobby member's session
                // ReadP2PPacket must succeed with no frame run in between, so the host's Send has
                // already queued the packet for the friend.
                Assert.True(SteamNetworking.ReadP2PPacket(buffer, (uint)buffer.Length, out size, out from));
            });
            Assert.Equal(Me, from);
            // Packet layout: byte 0 is the SteamMatchPacketId and the remaining bytes are the
            // command body. With a packet of size n, buffer[1..n] is what the Move_InputCommand
            // byte constructor decodes.
            Assert.Equal((byte)SteamMatchPacketId.InputCommand_Move, buffer[0]);
            var received = new Move_InputCommand(buffer[1..(int)size]);
            Assert.Equal(new Vector2Int(3, 4), received.GridPosition);

            var reply = new List<byte>();
            // ToBytes fills only the body; the packet id goes to the game's SteamP2P as a separate
            // argument, the same encoder the friend's client uses.
            new Move_InputCommand { PlayerId = 1, GridPosition = new Vector2Int(5, 6) }.ToBytes(reply);
            AsFriend(() => Assert.True(SteamP2P.Instance.SendP2PPacketToUser(reply.ToArray(), (byte)SteamMatchPacketId.InputCommand_Move, Me)));
            EngineLoop.RunFrames(1);
            // One frame lets the host replay the friend's move into player 1's command queue.
            // Player 0 must get nothing, which shows the command was not routed to the host's own
            // player.
            var replayed = players[1].GetNextAvailableCommand() as Move_InputCommand;
            Assert.NotNull(replayed);
            Assert.Equal(new Vector2Int(5, 6), replayed.GridPosition);
            Assert.Null(players[0].GetNextAvailableCommand());
            // Destroying the players' parent object ends the match before the lobby steps
            // continue.
            UnityEngine.Object.Destroy(players[0].transform.parent.gameObject);
            EngineLoop.RunFrames(1);

            // Kick: the friend's client reads a Kick meant for it, leaves, and the host's slot empties.
            ui.LobbySlots[1].OnKickPlayer();
            // A kick reaches the friend as a lobby chat entry of type Kick addressed to it;
            // FindLast takes the newest such entry.
            var kick = FriendReadsChat().FindLast(e => e.id == SteamLobbyMessageId.Kick);
            Assert.Equal(Friend, kick.receiver);
            // The friend's reaction to the kick is played here by leaving; the host's slot empties
            // only once that leave has been processed.
            AsFriend(() => SteamMatchmaking.LeaveLobby(lobbyId));
            EngineLoop.RunFrames(3);
            Assert.Equal(CSteamID.Nil, ui.LobbySlots[1].User);

            // Leave.
            ui.OnCloseLobby();
            EngineLoop.RunFrames(3);
            Assert.False(SteamLobby.Instance.IsInLobby());
            Assert.True(ui.LobbyScreen_NoLobby.activeSelf);
            // EngineLoop counts exceptions raised during frames; a nonzero count fails the test
            // and shows the last exception as the message.
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        /// <summary>
        /// After a member leaves during a quest, the member count drops to one and
        /// HaveAllPlayersLoaded must still report true for the host alone.
        /// </summary>
        [Fact]
        public void HostKeepsBoardInputWhenAMemberLeavesMidQuest()
        {
            SteamStandIn.Reset();
            SteamStandIn.AddRemoteUser(Friend.m_SteamID, "Friend");
            var ui = Boot();
            ui.OnCreateLobby();
            EngineLoop.RunFrames(3);
            var lobbyId = SteamLobby.Instance.myLobbyId;
            AsFriend(() => SteamMatchmaking.JoinLobby(lobbyId));
            EngineLoop.RunFrames(3);

            // Each client's Game marks its member as loaded; then the friend leaves mid-quest.
            SteamMatchmaking.SetLobbyMemberData(lobbyId, UISteamLobby.MetaData_IsLoadComplete, "true");
            // The call on the line above runs outside AsFriend, so it sets the host's own flag;
            // this one sets the friend's flag.
            AsFriend(() => SteamMatchmaking.SetLobbyMemberData(lobbyId, UISteamLobby.MetaData_IsLoadComplete, "true"));
            EngineLoop.RunFrames(3);
            // Both flags are "true", so the check must pass before anyone leaves.
            Assert.True(ui.HaveAllPlayersLoaded());
            AsFriend(() => SteamMatchmaking.LeaveLobby(lobbyId));
            EngineLoop.RunFrames(3);
            Assert.Equal(1, ui.GetTotalPlayers());
            // After the leave only the host's flag remains, still "true", so the check must pass
            // with one member.
            Assert.True(ui.HaveAllPlayersLoaded(), "PlayerInput drops the host's board clicks");
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }

        /// <summary>
        /// The friend owns the lobby and invites this client, which joins through the invitation
        /// screen and drops out when the host disbands.
        /// </summary>
        [Fact]
        public void MemberJoinsByInvitationAndLeavesWhenTheHostDisbands()
        {
            SteamStandIn.Reset();
            SteamStandIn.AddRemoteUser(Friend.m_SteamID, "Friend");
            // Set here rather than by Boot because AsFriend below restores Me before Boot runs.
            Me = SteamStandIn.LocalUser;
            // The friend hosts, before this game starts (its callbacks would reach this game's objects).
            var lobbyId = CSteamID.Nil;
            AsFriend(() =>
            {
                // The CallResult stores the new lobby's id from LobbyCreated_t. It fires only when
                // SteamAPI.RunCallbacks runs, and running that inside AsFriend makes the friend
                // the lobby's owner.
                var created = CallResult<LobbyCreated_t>.Create((r, io) => lobbyId = new CSteamID(r.m_ulSteamIDLobby));
                // A friends-only lobby with room for three members.
                created.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 3));
                SteamAPI.RunCallbacks();
            });
            Assert.NotEqual(CSteamID.Nil, lobbyId);
            var ui = Boot();

            // The invite shows on this client's invitation screen after a few frames, with the
            // inviter's name and the lobby id.
            AsFriend(() => SteamMatchmaking.InviteUserToLobby(lobbyId, Me));
            EngineLoop.RunFrames(3);
            var invitation = UIInvitationScreen.Instance;
            Assert.Equal("Friend", invitation.Title.text);
            Assert.Equal(lobbyId, invitation.LobbyId);
            invitation.Accept();
            EngineLoop.RunFrames(3);
            Assert.Equal(lobbyId, SteamLobby.Instance.myLobbyId);
            Assert.False(SteamLobby.Instance.IsLobbyOwner());
            // The owner keeps slot 0, so the joiner lands in slot 1 and, as a non-owner, sees no
            // kick button on its own slot.
            Assert.Equal(Friend, ui.LobbySlots[0].User);
            Assert.Equal(Me, ui.LobbySlots[1].User);
            Assert.False(ui.LobbySlots[1].KickButton.activeSelf);

            // The host closes its lobby as UISteamLobby.OnCloseLobby does: DisbandLobby, then leave at once.
            AsFriend(() =>
            {
                // The disband message is sent while the host is still a member, and only then does
                // the host leave.
                SteamLobby.Instance.SendChat(SteamLobbyMessageId.DisbandLobby, UISteamLobby.SteamNullString, Friend);
                SteamMatchmaking.LeaveLobby(lobbyId);
            });
            EngineLoop.RunFrames(3);
            // Leaving must also return this client's UI to the no-lobby screen.
            Assert.False(SteamLobby.Instance.IsInLobby());
            Assert.True(ui.LobbyScreen_NoLobby.activeSelf);
            Assert.True(EngineLoop.ExceptionCount == 0, EngineLoop.LastException?.ToString());
        }
    }
}
