namespace vBot.NavMeshApi;

/// <summary>The event zone a cell or edge belongs to: the index of its name in the object's list and its flag.</summary>
public readonly struct NavMeshEventZone : IEquatable<NavMeshEventZone>
{
    public static readonly NavMeshEventZone Empty = default;

    public NavMeshEventZone(int nameIndex, int flag)
    {
        NameIndex = nameIndex;
        Flag = flag;
    }

    public int NameIndex { get; }

    public int Flag { get; }

    public bool Equals(NavMeshEventZone other) => NameIndex == other.NameIndex && Flag == other.Flag;

    public override bool Equals(object? obj) => obj is NavMeshEventZone other && Equals(other);

    public override int GetHashCode() => (NameIndex * 397) ^ Flag;

    public static bool operator ==(NavMeshEventZone left, NavMeshEventZone right) => left.Equals(right);

    public static bool operator !=(NavMeshEventZone left, NavMeshEventZone right) => !left.Equals(right);
}
