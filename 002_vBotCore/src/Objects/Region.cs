/*
 * Represents a 16-bit region id that can also be read as X and Y bytes sharing the same storage,
 * with the top bit marking dungeon regions. It converts implicitly to and from ushort, parses from
 * text, writes its id to a packet, and lists the block of regions around a field region.
 */
using System.Runtime.InteropServices;
using vBot.Core.Network;

namespace vBot.Core.Objects;

/// <summary>
/// The explicit layout overlaps X and Y with the two bytes of Id. On little-endian platforms, X is
/// the low byte and Y the high byte.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct Region
{
    [FieldOffset(0)]
    public ushort Id;

    [FieldOffset(0)]
    public byte X;

    [FieldOffset(1)]
    public byte Y;

    /// <summary>
    /// When bit 15 is set, the region is a dungeon, and X and Y are not grid coordinates.
    /// </summary>
    public bool IsDungeon => (Id & 0x8000) != 0;

    /// <summary>The dungeon's number (the id without the dungeon bit); 0 outside dungeons.</summary>
    public int CaveId => IsDungeon ? Id & 0x7FFF : 0;

    /// <summary>Whether the region's navmesh is loaded.</summary>
    public bool IsNavMeshRegion => vBot.NavMeshApi.NavMeshManager.TryGet(Id, out _);

    public Region(ushort id)
    {
        Id = id;
    }

    public Region(byte x, byte y)
    {
        X = x;
        Y = y;
    }

    public static implicit operator ushort(Region wrapper)
    {
        return wrapper.Id;
    }

    public static implicit operator Region(ushort value)
    {
        return new Region(value);
    }

    /// <summary>
    /// Field regions return nine entries, row by row from Y+1 down to Y-1, with this region in the
    /// middle. Byte arithmetic wraps, so a region at X 0 gets neighbours at X 255.
    /// </summary>
    public Region[] GetSurroundingRegions()
    {
        if (IsDungeon)
            return [this]; // Dungeons and other minimap regions don't have paths for surrounding

        return
        [
            new Region((byte)(X - 1), (byte)(Y + 1)),
            new Region(X, (byte)(Y + 1)),
            new Region((byte)(X + 1), (byte)(Y + 1)),
            new Region((byte)(X - 1), Y),
            new Region(X, Y),
            new Region((byte)(X + 1), Y),
            new Region((byte)(X - 1), (byte)(Y - 1)),
            new Region(X, (byte)(Y - 1)),
            new Region((byte)(X + 1), (byte)(Y - 1))
        ];
    }

    internal void Serialize(Packet packet)
    {
        packet.Write(Id);
    }

    public static bool TryParse(string? value, out Region parsedValue)
    {
        parsedValue = new Region(0);
        // On failure the output stays region 0. The int is narrowed to ushort without a range
        // check, so 65537 becomes 1 in the default unchecked context.
        if (!int.TryParse(value, out int parsedInt))
            return false;

        parsedValue = new Region((ushort)parsedInt);
        return true;
    }

    public static bool TryParse(ReadOnlySpan<char> value, out Region parsedValue)
    {
        parsedValue = new Region(0);
        if (!int.TryParse(value, out int parsedInt))
            return false;

        parsedValue = new Region((ushort)parsedInt);
        return true;
    }

    public override string ToString() => $"{Id}";
}
