/*
 * Wraps a packet's payload as either a writer or a reader, never both at once. The opcode-only
 * constructor starts in write mode; the data constructor starts locked for reading. Lock turns the
 * written bytes into the read buffer once. Any read, SeekRead or Reader access locks the packet
 * implicitly, and writes after that throw. Most methods are aliases that forward to one reader or
 * writer call, and the generic Read and Write map a type onto those calls.
 */
using System.Text;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;

namespace vBot.Core.Network;

/// <summary>
/// One game packet: an opcode, an encryption flag and a little-endian payload. A new packet is
/// written first; the first read locks it, after which the payload is read from the start.
/// Strings are a ushort byte count followed by the bytes.
/// </summary>
public class Packet
{
    /// <summary>
    /// Exactly one of _writer and _reader is non-null at any time; Length, Offset and GetBytes
    /// choose their path by which one it is.
    /// </summary>
    private PacketWriter? _writer;
    private PacketReader? _reader;
    private byte[]? _data;

    public ushort Opcode { get; }

    public bool Encrypted { get; }

    public Packet(ushort opcode, bool encrypted = false)
    {
        Opcode = opcode;
        Encrypted = encrypted;
        _writer = new PacketWriter();
    }

    /// <summary>
    /// A packet built from data starts already locked and positioned at byte 0, so any write
    /// throws.
    /// </summary>
    public Packet(ushort opcode, bool encrypted, byte[] data)
    {
        Opcode = opcode;
        Encrypted = encrypted;
        _data = data;
        _reader = new PacketReader(data);
    }

    public bool Locked => _reader != null;

    public void Lock()
    {
        if (_reader != null)
            return;
        // The bytes are taken before the writer is dropped, which fixes the payload; later writes
        // fail in Writer.
        _data = _writer!.GetBytes();
        _writer = null;
        _reader = new PacketReader(_data);
    }

    /// <summary>The whole payload, whatever has been read of it.</summary>
    public byte[] GetBytes() => _reader != null ? _data! : _writer!.GetBytes();

    public byte[] ToArray() => GetBytes();

    /// <summary>
    /// In write mode this is the number of bytes written so far, and Offset stays 0.
    /// </summary>
    public int Length => _reader != null ? _data!.Length : (int)_writer!.BaseStream.Length;

    public int Offset => _reader != null ? (int)_reader.BaseStream.Position : 0;

    /// <summary>
    /// For example, a 10-byte payload after one ReadUInt32 has 10 - 4 = 6 bytes remaining.
    /// </summary>
    public int Remaining => Length - Offset;

    public int NumberOfBytesLeft() => Remaining;

    /// <summary>Starts reading again from the first byte.</summary>
    public void SeekRead(int offset)
    {
        Lock();
        // Moves the read position to the given offset; a packet still being written is locked
        // first, which ends writing.
        _reader!.BaseStream.Position = offset;
    }

    private PacketReader Reader
    {
        get
        {
            Lock();
            return _reader!;
        }
    }

    /// <summary>
    /// Every write method goes through here, so writing after the packet has been locked throws.
    /// </summary>
    private PacketWriter Writer => _writer ?? throw new InvalidOperationException("The packet is locked for reading.");

    public byte ReadByte() => Reader.ReadByte();
    public byte ReadUInt8() => ReadByte();
    public byte NextByte() => ReadByte();
    public sbyte ReadInt8() => Reader.ReadSByte();
    /// <summary>
    /// Any nonzero byte reads as true.
    /// </summary>
    public bool ReadBool() => Reader.ReadByte() != 0;
    public ushort ReadUInt16() => Reader.ReadUInt16();
    public ushort ReadUShort() => ReadUInt16();
    public ushort NextUShort() => ReadUInt16();
    public short ReadInt16() => Reader.ReadInt16();
    public uint ReadUInt32() => Reader.ReadUInt32();
    public uint ReadUInt() => ReadUInt32();
    public int ReadInt32() => Reader.ReadInt32();
    public int ReadInt() => ReadInt32();
    public ulong ReadUInt64() => Reader.ReadUInt64();
    public ulong ReadULong() => ReadUInt64();
    public long ReadInt64() => Reader.ReadInt64();
    public float ReadSingle() => Reader.ReadSingle();
    public float ReadFloat() => ReadSingle();
    public double ReadDouble() => Reader.ReadDouble();

    /// <summary>The rest of the payload.</summary>
    public byte[] ReadBytes() => Reader.ReadBytes(Remaining);

    public byte[] ReadBytes(int count)
    {
        // Checking against Remaining makes a short packet throw, instead of BinaryReader-style
        // reading returning fewer bytes.
        if (count > Remaining)
            throw new EndOfStreamException();
        return Reader.ReadBytes(count);
    }

    /// <summary>
    /// A ushort length can never exceed ushort.MaxValue, so with this default only the byte check
    /// in ReadBytes can fail.
    /// </summary>
    public string ReadString() => ReadString(ushort.MaxValue);

    /// <summary>A length above maxLength is taken as a broken packet.</summary>
    public string ReadString(int maxLength)
    {
        // For example, the bytes 03 00 followed by 'a', 'b', 'c' read as "abc".
        var length = ReadUInt16();
        if (length > maxLength)
            throw new InvalidDataException($"String length {length} exceeds {maxLength}.");
        // Reads decode only UTF-8, while WriteString can also write in another code page.
        return Encoding.UTF8.GetString(ReadBytes(length));
    }

    /// <summary>A region id and the x, y, z offsets within it.</summary>
    public Position ReadPosition() => new() { Region = ReadUInt16(), X = ReadSingle(), Y = ReadSingle(), Z = ReadSingle() };

    public T Read<T>()
    {
        // An enum is read as its underlying integer type and converted back at the end; an enum
        // backed by byte reads one byte.
        var type = typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T);
        object value = Type.GetTypeCode(type) switch
        {
            TypeCode.Boolean => ReadBool(),
            TypeCode.Byte => ReadByte(),
            TypeCode.SByte => ReadInt8(),
            TypeCode.UInt16 => ReadUInt16(),
            TypeCode.Int16 => ReadInt16(),
            TypeCode.UInt32 => ReadUInt32(),
            TypeCode.Int32 => ReadInt32(),
            TypeCode.UInt64 => ReadUInt64(),
            TypeCode.Int64 => ReadInt64(),
            TypeCode.Single => ReadSingle(),
            TypeCode.Double => ReadDouble(),
            TypeCode.String => ReadString(),
            _ => throw new NotSupportedException(typeof(T).Name)
        };
        return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), value) : (T)value;
    }

    public void WriteByte(byte value) => Writer.Write(value);
    /// <summary>
    /// The object overloads go through Convert, which throws OverflowException on out-of-range
    /// values such as 300 for a byte.
    /// </summary>
    public void WriteByte(object value) => WriteByte(Convert.ToByte(value));
    public void WriteBool(bool value) => WriteByte((byte)(value ? 1 : 0));
    public void WriteUShort(ushort value) => Writer.Write(value);
    public void WriteUShort(object value) => WriteUShort(Convert.ToUInt16(value));
    public void WriteUInt16(ushort value) => WriteUShort(value);
    public void WriteShort(short value) => Writer.Write(value);
    public void WriteUInt(uint value) => Writer.Write(value);
    public void WriteUInt(object value) => WriteUInt(Convert.ToUInt32(value));
    public void WriteUInt32(uint value) => WriteUInt(value);
    public void WriteInt(int value) => Writer.Write(value);
    public void WriteInt(object value) => WriteInt(Convert.ToInt32(value));
    public void WriteULong(ulong value) => Writer.Write(value);
    public void WriteLong(long value) => Writer.Write(value);
    public void WriteSingle(float value) => Writer.Write(value);
    public void WriteFloat(float value) => WriteSingle(value);
    public void WriteDouble(double value) => Writer.Write(value);
    public void WriteBytes(byte[] value) => Writer.Write(value);

    public void WriteString(string value) => WriteString(value, Encoding.UTF8);

    /// <summary>Written in the given code page.</summary>
    public void WriteString(string value, int codePage) => WriteString(value, Encoding.GetEncoding(codePage));

    private void WriteString(string value, Encoding encoding)
    {
        // A null string is written as an empty one, with length 0.
        var bytes = encoding.GetBytes(value ?? string.Empty);
        // The length is the byte count in the chosen encoding, not the character count; "é" in
        // UTF-8 writes a length of 2.
        WriteUShort((ushort)bytes.Length);
        WriteBytes(bytes);
    }

    /// <summary>
    /// Writes exactly as WriteString does, with no condition applied.
    /// </summary>
    public void WriteConditonalString(string value) => WriteString(value);

    /// <summary>Writes a primitive, an enum (as its underlying type) or a string.</summary>
    public void Write<T>(T value) => WriteObject(value!);

    public void WriteValue(object value) => WriteObject(value);

    public void WriteObject(object value)
    {
        switch (value)
        {
            // An enum is converted to its underlying value and written through this same switch;
            // an enum backed by ushort writes two bytes.
            case Enum e: WriteObject(Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()))); break;
            case bool v: WriteBool(v); break;
            case byte v: WriteByte(v); break;
            case sbyte v: Writer.Write(v); break;
            case ushort v: WriteUShort(v); break;
            case short v: WriteShort(v); break;
            case uint v: WriteUInt(v); break;
            case int v: WriteInt(v); break;
            case ulong v: WriteULong(v); break;
            case long v: WriteLong(v); break;
            case float v: WriteSingle(v); break;
            case double v: WriteDouble(v); break;
            case string v: WriteString(v); break;
            // A byte array is written raw, with no length prefix, unlike strings.
            case byte[] v: WriteBytes(v); break;
            // null matches no case and lands here, throwing NotSupportedException with a null
            // message.
            default: throw new NotSupportedException(value?.GetType().Name);
        }
    }

    public void AddByte(byte value) => WriteByte(value);
    public void AddUInt(uint value) => WriteUInt(value);
    public void AddUInt32(uint value) => WriteUInt(value);
    public void AddString(string value) => WriteString(value);

    public void AddString(string value, int maxLength)
    {
        // The limit is checked against the UTF-8 byte count; with maxLength 4, "abcde" throws
        // before anything is written.
        if (Encoding.UTF8.GetByteCount(value ?? string.Empty) > maxLength)
            throw new ArgumentException($"String longer than {maxLength} bytes.", nameof(value));
        WriteString(value);
    }

    public void Add<T>(T value) => Write(value);

    /// <summary>Sends through the packet manager, to the client or to the server.</summary>
    public void Send(PacketDestination destination, params AwaitCallback[] callbacks) => PacketManager.SendPacket(this, destination, callbacks);
}
