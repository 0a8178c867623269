#pragma warning disable
using System;

namespace vBot.NavMeshApi.Dungeon;

/// <summary>
/// Packed voxel ID for a dungeon voxel grid.
/// Bit layout (32-bit int):
/// - X: bits 0-9 (10 bits, 0-1023)
/// - Y: bits 10-19 (10 bits, 0-1023)
/// - Z: bits 20-29 (10 bits, 0-1023)
/// </summary>
public struct DungeonVoxelID : IEquatable<DungeonVoxelID>
{
    private const int X_BITS = 10;
    private const int X_SHIFT = 0;
    private const uint X_MASK = 0x03FFu;  // 10 bits: 0-1023
    private const int Y_BITS = 10;
    private const int Y_SHIFT = 10;
    private const uint Y_MASK = 0x000FFC00u;  // 10 bits at bits 10-19: 0-1023
    private const int Z_BITS = 10;
    private const int Z_SHIFT = 20;
    private const uint Z_MASK = 0x3FF00000u;  // 10 bits at bits 20-29: 0-1023

    /// <summary>
    /// Coordinates use bits 0-29. Equality and hashing compare the whole value, so raw values that
    /// differ only in bits 30-31 are different keys.
    /// </summary>
    public int Value { readonly get; private set; }

    /// <summary>
    /// X coordinate (bits 0-9, 0-1023) / X координата / X koordinatı
    /// </summary>
    public ushort X
    {
        get => (ushort)((Value & X_MASK) >> X_SHIFT);
        // The old bits are cleared and the new value is masked to its field, so the other
        // coordinates are untouched and X = 1025 stores 1.
        set => Value = (int)((Value & ~X_MASK) | (((uint)value << X_SHIFT) & X_MASK));
    }

    /// <summary>
    /// Y coordinate (bits 10-19, 0-1023) / Y координата / Y koordinatı
    /// </summary>
    public ushort Y
    {
        get => (ushort)((Value & Y_MASK) >> Y_SHIFT);
        // Example: (3, 2, 1) packs to 3 + 2 * 1024 + 1 * 1048576 = 1050627.
        set => Value = (int)((Value & ~Y_MASK) | (((uint)value << Y_SHIFT) & Y_MASK));
    }

    /// <summary>
    /// Z coordinate (bits 20-29, 0-1023) / Z координата / Z koordinatı
    /// </summary>
    public ushort Z
    {
        get => (ushort)((Value & Z_MASK) >> Z_SHIFT);
        set => Value = (int)((Value & ~Z_MASK) | (((uint)value << Z_SHIFT) & Z_MASK));
    }

    /// <summary>
    /// Constructor from components / Конструктор из компонентов / Bileşenlerden oluşturucu
    /// </summary>
    public DungeonVoxelID(ushort x, ushort y, ushort z)
    {
        // Value is set first because each setter reads it before writing.
        Value = 0;
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// Constructor from raw value / Конструктор из сырого значения / Ham değerden oluşturucu
    /// </summary>
    public DungeonVoxelID(int value)
    {
        Value = value;
    }

    public static implicit operator DungeonVoxelID(int value)
    {
        return new DungeonVoxelID(value);
    }

    public static implicit operator int(DungeonVoxelID value)
    {
        return value.Value;
    }

    public override string ToString()
    {
        return $"{X}, {Y}, {Z}";
    }

    public override int GetHashCode()
    {
        // The packed value is the identity, so the hash agrees with Equals.
        return Value.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        if (obj is DungeonVoxelID other)
        {
            return Equals(other);
        }
        return false;
    }

    public bool Equals(DungeonVoxelID other)
    {
        return Value == other.Value;
    }
}
