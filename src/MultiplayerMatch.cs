/*
 * Relays match input between lobby members over Steam peer-to-peer packets. Awake subscribes
 * OnNewPackets to the SteamP2P event, and OnDestroy or Abandon unsubscribes it. Each incoming
 * packet is typed by its id byte and rebuilt from its payload. It is then queued as a command on
 * the addressed player or applied as a cursor position. The Send overloads serialise a command or
 * a cursor position and send it to every lobby member except the local user, tagged with the id
 * the receiver switches on.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using static InputActions;

public class MultiplayerMatch : SingletonMonoBehaviour<MultiplayerMatch>
{
    protected override void Awake()
    {
        base.Awake();

        SteamP2P.Instance.OnNewPackersAvailable += OnNewPackets;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The SteamP2P singleton may already be gone during teardown, so the unsubscribe is
        // guarded.
        if (SteamP2P.Instance != null)
        {
            SteamP2P.Instance.OnNewPackersAvailable -= OnNewPackets;
        }
    }

    /// <summary>
    /// Stops this object from reacting to incoming packets while it stays alive.
    /// </summary>
    public void Abandon ()
    {
        SteamP2P.Instance.OnNewPackersAvailable -= OnNewPackets;
    }

    void OnNewPackets(List<SteamP2P.DataPacket> packets)
    {
        for (int i = 0; i < packets.Count; i++)
        {
            var packet = packets[i];

            // The id byte is cast back to the enum value that Send wrote through ToPacketId or
            // PacketId. A value not listed below falls to default and is dropped.
            SteamMatchPacketId packetData = (SteamMatchPacketId)packet.WhatPacketIsIt;

            // Cursor position packets are left out of the log, and every other type is logged.
            if(packetData != SteamMatchPacketId.CursorGridPosition)
                Debug.Log("Dealing with packet " + packetData.ToString());

            switch (packetData)
            {
                case SteamMatchPacketId.Empty:
                    //Ignore.
                    break;
                case SteamMatchPacketId.InputCommand_Move:
                    Move_InputCommand moveCommand = new Move_InputCommand(packet.Data);
                    // The player id comes from the remote payload, so it is range-checked before
                    // Players is indexed. A packet with an unknown id is dropped without notice.
                    if (IsKnownPlayerIndex(moveCommand.PlayerId))
                        Game.Instance.Players[moveCommand.PlayerId].CreateCommand(moveCommand);
                    break;
                case SteamMatchPacketId.InputCommand_Interact:
                {
                    Interact_InputCommand command = new Interact_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(command.PlayerId))
                        Game.Instance.Players[command.PlayerId].CreateCommand(command);
                    break;
                }
                case SteamMatchPacketId.InputCommand_AddNewPower:
                {
                    AddNewPower_InputCommand command = new AddNewPower_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(command.PlayerId))
                        Game.Instance.Players[command.PlayerId].CreateCommand(command);
                    break;
                }
                case SteamMatchPacketId.InputCommand_EndTurn:
                    EndTurn_InputCommand endTurnCommand = new EndTurn_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(endTurnCommand.PlayerId))
                        Game.Instance.Players[endTurnCommand.PlayerId].CreateCommand(endTurnCommand);
                    break;
                case SteamMatchPacketId.InputCommand_ChangeActiveCharacter:
                    ChangeActiveCharacter_InputCommand changeActiveCharacterCommand = new ChangeActiveCharacter_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(changeActiveCharacterCommand.PlayerId))
                        Game.Instance.Players[changeActiveCharacterCommand.PlayerId].CreateCommand(changeActiveCharacterCommand);
                    break;
                case SteamMatchPacketId.InputCommand_SkullFate:
                    OpenSkullFate_InputCommand skullFate_InputCommand = new OpenSkullFate_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(skullFate_InputCommand.PlayerId))
                        Game.Instance.Players[skullFate_InputCommand.PlayerId].CreateCommand(skullFate_InputCommand);
                    break;
                case SteamMatchPacketId.InputCommand_UsePower:
                    UsePower_InputCommand usePower_InputCommand = new UsePower_InputCommand(packet.Data);
                    if (IsKnownPlayerIndex(usePower_InputCommand.PlayerId))
                        Game.Instance.Players[usePower_InputCommand.PlayerId].CreateCommand(usePower_InputCommand);
                    break;
                // Cursor positions are not tied to a player index and go straight to Game.
                case SteamMatchPacketId.CursorGridPosition:
                    CursorPosition pos = new CursorPosition(packet.Data);
                    Game.Instance.SetCursorPosition(pos);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// True for 0 up to Players.Count() - 1. With three players, ids 0, 1 and 2 pass, while 3 and
    /// -1 fail.
    /// </summary>
    private static bool IsKnownPlayerIndex(int playerId)
    {
        return playerId >= 0 && playerId < Game.Instance.Players.Count();
    }

    public void Send(InputCommand command)
    {
        Debug.Log("Sending command to players as P2P: " + command.Id.ToString());

        List<byte> data = new List<byte>();
        command.ToBytes(data);

        List<CSteamID> lobbyMembers = new List<CSteamID>();
        // Lobby membership is read again on each send, so members who join or leave are picked up
        // with no extra bookkeeping.
        SteamLobby.Instance.GetAllLobbyMembers(lobbyMembers);
        for (int i = 0; i < lobbyMembers.Count; i++)
        {
            // The local user is skipped, so only remote members receive the packet.
            if (lobbyMembers[i] == SteamUser.GetSteamID())
                continue;

            // Each recipient gets the same serialised bytes, tagged with the command's packet id
            // cast to a byte.
            SteamP2P.Instance.SendP2PPacketToUser(data.ToArray(), (byte)command.ToPacketId(), lobbyMembers[i]);
        }
    }

    public void Send(InputActions.CursorPosition positionData)
    {
        List<byte> data = new List<byte>();
        positionData.ToBytes(data);

        List<CSteamID> lobbyMembers = new List<CSteamID>();
        SteamLobby.Instance.GetAllLobbyMembers(lobbyMembers);
        for (int i = 0; i < lobbyMembers.Count; i++)
        {
            if (lobbyMembers[i] == SteamUser.GetSteamID())
                continue;

            SteamP2P.Instance.SendP2PPacketToUser(data.ToArray(), (byte)positionData.PacketId, lobbyMembers[i]);
        }
    }
}
