/*
 * Carries match traffic over Steam networking. Awake registers a handler for incoming session
 * requests, and OnDestroy disposes of it. SendP2PPacketToUser puts the id byte in front of the
 * data and sends the result reliably. Update drains every waiting packet into one list for the
 * event. Whether a peer's session is accepted depends on SteamLobby's member list at the moment of
 * the request.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// Match packets between lobby members over Steam P2P. Each packet is one id byte (what the
/// packet is, e.g. a SteamMatchPacketId) followed by its data. Packets that arrived are read once
/// per frame and handed over together through OnNewPackersAvailable.
/// </summary>
public class SteamP2P : SingletonMonoBehaviour<SteamP2P>
{
    public class DataPacket
    {
        public byte WhatPacketIsIt;
        public byte[] Data;
    }

    public event Action<List<DataPacket>> OnNewPackersAvailable;

    private Callback<P2PSessionRequest_t> SessionRequestCallback;

    /// <summary>
    /// A receive buffer reused across frames. It only grows, to the size of the largest packet
    /// seen.
    /// </summary>
    private byte[] ReadBuffer = new byte[1024];

    protected override void Awake()
    {
        base.Awake();
        SessionRequestCallback = Callback<P2PSessionRequest_t>.Create(OnSessionRequest);
    }

    protected override void OnDestroy()
    {
        SessionRequestCallback.Dispose();
        base.OnDestroy();
    }

    public bool SendP2PPacketToUser(byte[] data, byte packetId, CSteamID target)
    {
        // One extra byte holds the id: data {5, 6} with id 3 goes out as {3, 5, 6}.
        byte[] packet = new byte[data.Length + 1];
        packet[0] = packetId;
        Array.Copy(data, 0, packet, 1, data.Length);

        bool sent = SteamNetworking.SendP2PPacket(target, packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable);
        if (!sent)
        {
            Debug.LogWarning("Failed to send P2P packet to " + target.ToString());
        }
        return sent;
    }

    private void Update()
    {
        // Stays null on frames with no packets, so no list is made and the event is not raised.
        List<DataPacket> packets = null;

        uint size;
        while (SteamNetworking.IsP2PPacketAvailable(out size))
        {
            if (ReadBuffer.Length < size)
            {
                ReadBuffer = new byte[size];
            }

            uint read;
            CSteamID sender;
            if (!SteamNetworking.ReadP2PPacket(ReadBuffer, size, out read, out sender))
            {
                // A failed read ends this frame's loop, and any other packets wait for the next
                // Update.
                break;
            }

            // An empty packet has not even an id byte, so it is dropped.
            if (read == 0)
            {
                continue;
            }

            DataPacket packet = new DataPacket();
            packet.WhatPacketIsIt = ReadBuffer[0];
            // The copy is bounded by read, not by the buffer's length, because the buffer may be
            // longer than this packet. A 4-byte packet gives 3 data bytes.
            packet.Data = new byte[read - 1];
            Array.Copy(ReadBuffer, 1, packet.Data, 0, read - 1);

            if (packets == null)
            {
                packets = new List<DataPacket>();
            }
            packets.Add(packet);
        }

        if (packets != null)
        {
            OnNewPackersAvailable?.Invoke(packets);
        }
    }

    /// <summary>
    /// Sessions are accepted only from members of the lobby we are in.
    /// </summary>
    private void OnSessionRequest(P2PSessionRequest_t request)
    {
        SteamLobby lobby = SingletonMonoBehaviour<SteamLobby>.Instance;
        if (lobby != null && lobby.GetIndexOfLobbyMember(request.m_steamIDRemote).HasValue)
        {
            SteamNetworking.AcceptP2PSessionWithUser(request.m_steamIDRemote);
        }
        else
        {
            Debug.LogWarning("Ignored P2P session request from " + request.m_steamIDRemote.ToString());
        }
    }
}
