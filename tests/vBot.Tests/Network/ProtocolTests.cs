/*
 * Checks the framed packet protocol both ways. A server-side SecurityProtocol emits its handshake
 * frame and encodes queued packets. A client-side one rebuilds whole packets from the same bytes,
 * whether they arrive one at a time or all at once. A wrong handshake check value, or a first
 * frame that is not a handshake, makes GetIncomingPackets throw.
 */
using vBot.Core.Network;
using vBot.Core.Network.Protocol;
using Xunit;

namespace vBot.Tests.Network;

public class ProtocolTests
{
    // The 0xF0 handshake frame of identity "Canary" with seed 1234, written out byte by byte.
    static byte[] Handshake(uint check)
    {
        // The payload is a 2-byte little-endian length and the six name bytes, then the seed and
        // the check value as 4-byte little-endian integers: 16 bytes in all.
        var payload = new byte[] { 6, 0, (byte)'C', (byte)'a', (byte)'n', (byte)'a', (byte)'r', (byte)'y' }
            .Concat(BitConverter.GetBytes(1234u)).Concat(BitConverter.GetBytes(check)).ToArray();
        // The frame header is the payload length in 2 bytes, opcode 0xF0 in 2 little-endian bytes,
        // then a zero flag byte.
        return new byte[] { (byte)payload.Length, 0, 0xF0, 0, 0 }.Concat(payload).ToArray();
    }

    [Fact]
    public void FramesAreReadWholeFromSplitAndJoinedBytes()
    {
        var server = new SecurityProtocol("Canary", 1234);
        Assert.Equal(Handshake(SecurityProtocol.Check("Canary", 1234)), server.GetOutgoingPackets().Single());

        var plain = new Packet(0x1234);
        plain.WriteByte(0xAA);
        plain.WriteUShort(0xCCBB);
        var secret = new Packet(0x6101, true);
        secret.WriteString("alice");
        server.AddPacket(plain);
        server.AddPacket(secret);
        var frames = server.GetOutgoingPackets();
        // The header is 3, 0 (length), 0x34, 0x12 (opcode 0x1234) and 0 (plain); the payload is
        // 0xAA, then 0xCCBB written little-endian.
        Assert.Equal(new byte[] { 3, 0, 0x34, 0x12, 0, 0xAA, 0xBB, 0xCC }, frames[0]);
        // A packet built with true goes out with flag byte 1 and a changed payload: byte 7 would
        // hold the first 'a' after the 2-byte string length.
        Assert.Equal(1, frames[1][4]);
        Assert.NotEqual((byte)'a', frames[1][7]);

        var bytes = Handshake(SecurityProtocol.Check("Canary", 1234)).Concat(frames[0]).Concat(frames[1]).ToArray();
        var split = new SecurityProtocol("");
        var received = new List<Packet>();
        foreach (var b in bytes)
        {
            // Feeding one byte at a time checks that a partial frame is held back until it is
            // complete.
            split.AddReceivedBytes(new[] { b }, 0, 1);
            received.AddRange(split.GetIncomingPackets());
        }
        var joined = new SecurityProtocol("");
        joined.AddReceivedBytes(bytes, 0, bytes.Length);

        foreach (var packets in new[] { received, joined.GetIncomingPackets() })
        {
            Assert.Equal(new ushort[] { 0xF0, 0x1234, 0x6101 }, packets.Select(p => p.Opcode));
            Assert.Equal("Canary", packets[0].ReadString(255));
            Assert.Equal(0xAA, packets[1].ReadByte());
            Assert.Equal(0xCCBB, packets[1].ReadUInt16());
            Assert.Equal("alice", packets[2].ReadString());
        }
        Assert.True(joined.IsConnected());
    }

    [Fact]
    public void BadHandshakeRaisesHandshakeSecurityException()
    {
        var wrongCheck = new SecurityProtocol("");
        // One more than the right check value makes the handshake fail.
        var bytes = Handshake(SecurityProtocol.Check("Canary", 1234) + 1);
        wrongCheck.AddReceivedBytes(bytes, 0, bytes.Length);
        Assert.Throws<HandshakeSecurityException>(() => wrongCheck.GetIncomingPackets());

        var noHandshake = new SecurityProtocol("");
        // A well-formed plain frame with opcode 0x1234 that arrives before any handshake is
        // refused too.
        noHandshake.AddReceivedBytes(new byte[] { 1, 0, 0x34, 0x12, 0, 7 }, 0, 6);
        Assert.Throws<HandshakeSecurityException>(() => noHandshake.GetIncomingPackets());
    }
}
