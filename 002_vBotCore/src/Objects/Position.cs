namespace vBot.Core.Objects;

/// <summary>A point in the world: the region and the x, y, z offsets within it.</summary>
public partial struct Position
{
    public Region Region { get; set; }

    public float X { get; set; }

    public float Y { get; set; }

    public float Z { get; set; }

    public override string ToString() => $"{Region.Id} ({X}, {Y}, {Z})";
}
