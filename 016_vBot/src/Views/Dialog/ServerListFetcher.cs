/*
 * Connects to a server over TCP and runs a short packet exchange through SecurityProtocol to
 * obtain a list of servers. Received bytes go into the protocol object, which yields decoded
 * packets. Replies queued with AddPacket are written back on each pass of a 50 ms polling loop.
 * The first 0xF0 packet naming "Canary" triggers a handshake, a later 0xF0 triggers the list
 * request, and the first 0xF1 reply is parsed by ReadServers. One timeout, linked to the caller's
 * token, bounds both the connect and the loop.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using vBot.Core.Network.Protocol;

namespace vBot.Views.Dialog;

internal static class ServerListFetcher
{
    /// <summary>
    /// Length cap passed to ReadString and AddString for names and the header, except entry names
    /// in secure mode.
    /// </summary>
    private const int MaxStringLength = 255;

    /// <summary>
    /// Requests the server list from a Canary server.
    /// </summary>
    /// <param name="host">Server IP or hostname</param>
    /// <param name="port">Port of the server</param>
    /// <param name="version">Client version sent during the handshake</param>
    /// <param name="secure">If true, entry names are read without a length limit</param>
    /// <param name="timeoutMs">Socket timeout in milliseconds</param>
    public static async Task<IReadOnlyList<ServerEntry>> FetchServerListAsync(
        string host,
        int port,
        int version,
        bool secure = false,
        int timeoutMs = 12_000,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(host)) throw new ArgumentException("The host is empty.", nameof(host));

        // A single deadline covers the whole call, so a slow connect leaves less time for the
        // exchange.
        using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cancellationTokenSource.CancelAfter(timeoutMs);
        var linkedCancellationToken = cancellationTokenSource.Token;

        using var tcpClient = new TcpClient();
        var connectTask = tcpClient.ConnectAsync(host, port);
        // If the delay finishes or is cancelled first, including by the caller's token, the
        // connect counts as failed and an exception is thrown.
        var completedTask = await Task.WhenAny(connectTask, Task.Delay(timeoutMs, linkedCancellationToken));
        if (completedTask != connectTask || !tcpClient.Connected)
            throw new InvalidOperationException($"Could not connect to {host}:{port} within {timeoutMs} ms.");

        using var networkStream = tcpClient.GetStream();
        // Buffers incoming bytes until whole packets can be decoded, and queues outgoing packets
        // as byte chunks.
        var securityProtocol = new SecurityProtocol("");
        var buffer = new byte[1024];
        var servers = new List<ServerEntry>();

        // These flags order the exchange: header, then handshake, then list request, then the
        // server list.
        bool receivedServers = false;
        bool sentListRequest = false;
        bool alreadyReadHeader = false;

        while (!receivedServers && !linkedCancellationToken.IsCancellationRequested)
        {
            // Reads only when bytes are waiting, so a quiet pass still flushes queued packets and
            // then sleeps.
            if (networkStream.DataAvailable)
            {
                int byteCount = await networkStream.ReadAsync(buffer, 0, buffer.Length, linkedCancellationToken);
                if (byteCount > 0)
                    securityProtocol.AddReceivedBytes(buffer, 0, byteCount);
            }

            List<global::vBot.Core.Network.Packet>? incomingPackets;
            try
            {
                incomingPackets = securityProtocol.GetIncomingPackets();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to fetch quest/mission info: {ex.Message}", ex);
            }
            // Treats a null packet list like an empty one.
            incomingPackets ??= [];

            foreach (var packet in incomingPackets)
            {
                if (packet.Opcode == 0xF0 && !alreadyReadHeader)
                {
                    // A header with another name is skipped and the flags are left unchanged, so a
                    // later 0xF0 is tested for the name again.
                    if (packet.ReadString(MaxStringLength) != "Canary")
                        continue;

                    var handshakePacket = new global::vBot.Core.Network.Packet(0xF1, true);
                    handshakePacket.AddByte(0);
                    handshakePacket.AddString("", MaxStringLength);
                    handshakePacket.AddUInt32((uint)version);
                    securityProtocol.AddPacket(handshakePacket);
                    alreadyReadHeader = true;
                    continue;
                }

                // Reached only after the handshake, so the second 0xF0 becomes the trigger for the
                // empty list request.
                if (packet.Opcode == 0xF0 && !sentListRequest)
                {
                    securityProtocol.AddPacket(new global::vBot.Core.Network.Packet(0xF1, true));
                    sentListRequest = true;
                    continue;
                }

                if (packet.Opcode == 0xF1)
                {
                    ReadServers(packet, secure, servers);
                    receivedServers = true;
                    // Any remaining packets in this batch are ignored once the list is parsed.
                    break;
                }
            }

            if (receivedServers)
                break;

            foreach (var chunk in securityProtocol.GetOutgoingPackets())
                await networkStream.WriteAsync(chunk, 0, chunk.Length, linkedCancellationToken);

            try
            {
                // Cancellation during this pause ends the loop quietly, and the check below then
                // reports failure.
                await Task.Delay(50, linkedCancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        if (!receivedServers)
        {
            throw new InvalidOperationException("No quest-start sequence received.");
        }

        return servers;
    }

    /// <summary>
    /// Skips a first block of entries, each a nonzero flag byte, one byte and a string. It then
    /// reads server entries, each starting with flag 1, until the flag differs or bytes run out.
    /// </summary>
    private static void ReadServers(Core.Network.Packet packet, bool secure, List<ServerEntry> servers)
    {
        while (packet.NumberOfBytesLeft() > 0)
        {
            // The zero flag that ends the first block is consumed here, so the second block starts
            // right after it.
            if (packet.ReadByte() == 0 || packet.NumberOfBytesLeft() < 1)
                break;

            packet.ReadByte();

            if (packet.NumberOfBytesLeft() < 2)
                break;

            packet.ReadString(MaxStringLength);
        }

        // For example, 01, id 7, name "A", 12, 50, status 1 adds server 7 with 12 of 50 players,
        // marked online.
        while (packet.NumberOfBytesLeft() > 0)
        {
            if (packet.ReadByte() != 1 || packet.NumberOfBytesLeft() < 2)
                break;

            var id = packet.ReadUInt16();

            if (packet.NumberOfBytesLeft() < 2)
                break;

            // Secure mode reads the name with no length cap.
            var name = secure ? packet.ReadString() : packet.ReadString(MaxStringLength);

            ushort playerCount = 0;
            ushort maxPlayers = 0;
            byte status = 0;

            // Trailing fields are optional, so a short entry keeps zeros for the missing counts
            // and status.
            if (packet.NumberOfBytesLeft() >= 2)
                playerCount = packet.ReadUInt16();

            if (packet.NumberOfBytesLeft() >= 2)
                maxPlayers = packet.ReadUInt16();

            if (packet.NumberOfBytesLeft() >= 1)
                status = packet.ReadByte();

            // Any nonzero status byte marks the server as online.
            servers.Add(new ServerEntry(id, name, playerCount, maxPlayers, status > 0));
        }
    }

    /// <summary>
    /// One parsed server entry, holding its id, name, player counts and online flag.
    /// </summary>
    public readonly record struct ServerEntry(ushort Id, string Name, ushort PlayerCount, ushort MaxPlayers, bool IsOnline);
}
