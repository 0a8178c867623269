using System.Numerics;

namespace vBot.NavMeshApi;

/// <summary>
/// A region id: the low byte is the grid column (X), the high byte the grid row (Z). Ids with the
/// top bit set are dungeons, which have no place on the grid. An overground region is
/// RegionSize units wide; its origin is its grid cell times RegionSize.
/// </summary>
public sealed class RID
{
    public const float RegionSize = 1920f;

    public RID(ushort id)
    {
        Id = id;
    }

    public RID(byte x, byte z)
    {
        Id = (ushort)(x | (z << 8));
    }

    public ushort Id { get; }

    public byte X => (byte)(Id & 0xFF);

    public byte Y => (byte)(Id >> 8);

    public byte Z => Y;

    public int GridX => X;

    public int GridZ => Y;

    public bool IsDungeon => (Id & 0x8000) != 0;

    public Vector3 Origin => IsDungeon ? Vector3.Zero : new Vector3(X * RegionSize, 0f, Y * RegionSize);

    /// <summary>The region that holds a world position (overground only).</summary>
    public static RID FromWorld(Vector3 world) => new((byte)Math.Floor(world.X / RegionSize), (byte)Math.Floor(world.Z / RegionSize));

    public static explicit operator uint(RID rid) => rid.Id;

    public override bool Equals(object? obj) => obj is RID other && other.Id == Id;

    public override int GetHashCode() => Id;

    public override string ToString() => IsDungeon ? $"{Id}" : $"{Id} ({X}, {Y})";
}
