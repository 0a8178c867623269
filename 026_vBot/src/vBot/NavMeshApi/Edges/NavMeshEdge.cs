using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Mathematics;

namespace vBot.NavMeshApi.Edges;

/// <summary>Which side of an edge a cell lies on.</summary>
public enum NavMeshCellSide
{
    Source,
    Destination
}

/// <summary>A border between cells (or a cell and the outside); Collide marks a wall.</summary>
public class NavMeshEdge
{
    public int Index { get; set; }

    public LineF Line { get; set; }

    public bool Collide { get; set; }

    public NavMeshCell? Source { get; set; }

    public NavMeshCell? Destination { get; set; }

    public NavMeshEdgeFlag Flag { get; set; }

    public NavMeshEventZone? EventZone { get; set; }

    public static explicit operator LineF(NavMeshEdge edge) => edge.Line;

    public override string ToString() => $"NavMeshEdge: {Index}";
}
