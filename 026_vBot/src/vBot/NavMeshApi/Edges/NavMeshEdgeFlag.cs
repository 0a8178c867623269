namespace vBot.NavMeshApi.Edges;

/// <summary>What an edge is besides a plain border: a door (closed or two-way) or a teleporter (switchable, advertising).</summary>
[Flags]
public enum NavMeshEdgeFlag
{
    None = 0,
    Closed = 1 << 0,
    TwoWayDoor = 1 << 1,
    Switchable = 1 << 2,
    Advertising = 1 << 3,
}
