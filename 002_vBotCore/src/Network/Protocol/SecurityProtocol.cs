using System.Text;

namespace vBot.Core.Network.Protocol;

/// <summary>
/// The framing and handshake of one connection. A frame is a 5-byte header - payload size
/// (ushort), opcode (ushort), flags (byte, bit 0 = encrypted) - and the payload, little-endian.
/// The side named by an identity opens with the 0xF0 handshake: the identity string, a random
/// seed and a check of both. The other side (empty identity) checks it and takes the seed as the
/// key of the encrypted payloads; a first packet that is not a valid handshake raises
/// HandshakeSecurityException.
/// </summary>
public class SecurityProtocol
{
    public const ushort HandshakeOpcode = 0xF0;
    public const int HeaderSize = 5;

    private readonly object _lock = new();
    private readonly bool _isClient;
    private readonly List<byte> _received = new();
    private readonly List<byte[]> _outgoing = new();
    private uint _key;
    private bool _hasKey;
    private bool _peerSeen;

    /// <summary>An empty identity is the connecting side; any other opens the handshake with a random seed.</summary>
    public SecurityProtocol(string identity) : this(identity, (uint)Guid.NewGuid().GetHashCode())
    {
    }

    public SecurityProtocol(string identity, uint seed)
    {
        _isClient = string.IsNullOrEmpty(identity);
        if (_isClient)
            return;

        var handshake = new Packet(HandshakeOpcode);
        handshake.WriteString(identity);
        handshake.WriteUInt(seed);
        handshake.WriteUInt(Check(identity, seed));
        _outgoing.Add(Encode(handshake));
        _key = seed;
        _hasKey = true;
    }

    /// <summary>FNV-1a over the identity's bytes and the seed.</summary>
    public static uint Check(string identity, uint seed)
    {
        uint hash = 2166136261;
        foreach (var b in Encoding.UTF8.GetBytes(identity).Concat(BitConverter.GetBytes(seed)))
            hash = (hash ^ b) * 16777619;
        return hash;
    }

    /// <summary>The handshake is done: the key is checked (connecting side) or the peer answered (opening side).</summary>
    public bool IsConnected()
    {
        lock (_lock)
            return _isClient ? _hasKey : _peerSeen;
    }

    public void AddReceivedBytes(byte[] buffer, int offset, int count)
    {
        lock (_lock)
        {
            for (var i = 0; i < count; i++)
                _received.Add(buffer[offset + i]);
        }
    }

    /// <summary>The whole packets received so far; a partial frame waits for its rest.</summary>
    public List<Packet> GetIncomingPackets()
    {
        var packets = new List<Packet>();
        lock (_lock)
        {
            while (_received.Count >= HeaderSize)
            {
                var size = _received[0] | (_received[1] << 8);
                if (_received.Count < HeaderSize + size)
                    break;

                var opcode = (ushort)(_received[2] | (_received[3] << 8));
                var encrypted = (_received[4] & 1) != 0;
                var payload = _received.GetRange(HeaderSize, size).ToArray();
                _received.RemoveRange(0, HeaderSize + size);

                if (encrypted)
                {
                    if (!_hasKey)
                        throw new HandshakeSecurityException("Encrypted packet before the handshake.");
                    Crypt(payload, opcode);
                }

                var packet = new Packet(opcode, encrypted, payload);
                if (_isClient && !_hasKey)
                    AcceptHandshake(packet);
                _peerSeen = true;
                packets.Add(packet);
            }
        }
        return packets;
    }

    private void AcceptHandshake(Packet packet)
    {
        try
        {
            if (packet.Opcode != HandshakeOpcode)
                throw new HandshakeSecurityException($"Expected the handshake, got 0x{packet.Opcode:X4}.");
            var identity = packet.ReadString();
            var seed = packet.ReadUInt32();
            if (packet.ReadUInt32() != Check(identity, seed))
                throw new HandshakeSecurityException("Handshake check does not match.");
            _key = seed;
            _hasKey = true;
        }
        catch (EndOfStreamException)
        {
            throw new HandshakeSecurityException("Handshake too short.");
        }
        finally
        {
            packet.SeekRead(0);
        }
    }

    public void AddPacket(Packet packet)
    {
        lock (_lock)
            _outgoing.Add(Encode(packet));
    }

    public void Send(Packet packet) => AddPacket(packet);

    /// <summary>The framed bytes waiting to be written, oldest first.</summary>
    public List<byte[]> GetOutgoingPackets()
    {
        lock (_lock)
        {
            var chunks = new List<byte[]>(_outgoing);
            _outgoing.Clear();
            return chunks;
        }
    }

    private byte[] Encode(Packet packet)
    {
        var payload = (byte[])packet.GetBytes().Clone();
        if (payload.Length > ushort.MaxValue)
            throw new InvalidOperationException("Packet too large.");
        if (packet.Encrypted)
        {
            if (!_hasKey)
                throw new HandshakeSecurityException("Encrypted packet before the handshake.");
            Crypt(payload, packet.Opcode);
        }

        var frame = new byte[HeaderSize + payload.Length];
        frame[0] = (byte)payload.Length;
        frame[1] = (byte)(payload.Length >> 8);
        frame[2] = (byte)packet.Opcode;
        frame[3] = (byte)(packet.Opcode >> 8);
        frame[4] = (byte)(packet.Encrypted ? 1 : 0);
        Buffer.BlockCopy(payload, 0, frame, HeaderSize, payload.Length);
        return frame;
    }

    /// <summary>XOR with a key stream from the key, the opcode and the size; the same call undoes it.</summary>
    private void Crypt(byte[] payload, ushort opcode)
    {
        var state = _key ^ ((uint)opcode << 16) ^ (uint)payload.Length;
        for (var i = 0; i < payload.Length; i++)
        {
            state = state * 214013 + 2531011;
            payload[i] ^= (byte)(state >> 16);
        }
    }
}
