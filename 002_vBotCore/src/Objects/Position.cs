namespace vBot.Core.Objects;

/// <summary>
/// A point in the world: the region and the x, y, z offsets within it (a region is 1920 offset
/// units, 192 world units, wide). X and Y are world coordinates; outside dungeons region x 135,
/// y 92 is the world's origin. Z is the height.
/// </summary>
public partial struct Position
{
    /// <summary>Width of a region in world units.</summary>
    public const float RegionSize = 192f;

    public Region Region { get; set; }

    public float XOffset { get; set; }

    public float YOffset { get; set; }

    public float ZOffset { get; set; }

    public int WorldId { get; set; }

    public int LayerId { get; set; }

    /// <summary>Facing angle as the server sends it.</summary>
    public ushort Orientation { get; set; }

    /// <summary>The facing in degrees (a resurrection spot keeps one).</summary>
    public float Direction { get; set; }

    /// <summary>Region and offsets, as the server sends them.</summary>
    public Position(Region region, float xOffset, float yOffset, float zOffset) : this()
    {
        Region = region;
        XOffset = xOffset;
        YOffset = yOffset;
        ZOffset = zOffset;
    }

    public Position(byte regionX, byte regionY, float xOffset, float yOffset, float zOffset)
        : this(new Region(regionX, regionY), xOffset, yOffset, zOffset)
    {
    }

    /// <summary>World coordinates; an empty region outside dungeons is worked out from them.</summary>
    public Position(float x, float y, Region region) : this()
    {
        Region = region;
        if (region.Id == 0)
            Region = new Region((byte)Math.Floor(x / RegionSize + 135), (byte)Math.Floor(y / RegionSize + 92));
        X = x;
        Y = y;
    }

    public Position(float x, float y) : this(x, y, default(Region))
    {
    }

    /// <summary>World x: in a dungeon the offset alone.</summary>
    public float X
    {
        get => Region.IsDungeon ? XOffset / 10f : (Region.X - 135) * RegionSize + XOffset / 10f;
        set => XOffset = (Region.IsDungeon ? value : value - (Region.X - 135) * RegionSize) * 10f;
    }

    /// <summary>World y: in a dungeon the offset alone.</summary>
    public float Y
    {
        get => Region.IsDungeon ? YOffset / 10f : (Region.Y - 92) * RegionSize + YOffset / 10f;
        set => YOffset = (Region.IsDungeon ? value : value - (Region.Y - 92) * RegionSize) * 10f;
    }

    public float Z { get => ZOffset; set => ZOffset = value; }

    public float Height => ZOffset;

    /// <summary>World tile (one tenth of a world unit is an offset unit; a tile is 20 offset units).</summary>
    public int XTile => (int)(X / 2f);

    public int YTile => (int)(Y / 2f);

    /// <summary>The height floored to whole units.</summary>
    public float Floor => (float)Math.Floor(ZOffset);

    public void SetZ(float z) => ZOffset = z;

    /// <summary>Distance in world units on the ground plane.</summary>
    public double DistanceTo(Position other) => Math.Sqrt(DistanceToSqrt(other));

    /// <summary>Squared ground distance (no root taken).</summary>
    public double DistanceToSqrt(Position other)
    {
        double dx = X - other.X, dy = Y - other.Y;
        return dx * dx + dy * dy;
    }

    public double DistanceFrom(Position other) => DistanceTo(other);

    public double DistanceToPosition(Position other) => DistanceTo(other);

    public bool IsInRange(Position other, double range) => DistanceToSqrt(other) <= range * range;

    /// <summary>Distance from the local player, or MaxValue when no character is loaded.</summary>
    public double DistanceToPlayer() => Game.Player == null ? double.MaxValue : DistanceTo(Game.Player.Movement.Source);

    public override string ToString() => $"{Region.Id} ({XOffset}, {YOffset}, {ZOffset})";
}
