using vBot.NavMeshApi.Cells;
using vBot.NavMeshApi.Edges;

namespace vBot.NavMeshApi.Object;

/// <summary>The mesh of a placed object: its cells and the tile grid that indexes them.</summary>
public class NavMeshObj
{
    public List<NavMeshCell> Nodes { get; } = [];

    public List<NavMeshCell> Cells => Nodes;

    public List<NavMeshEdge> Edges { get; } = [];

    public List<NavMeshEdge> InternalEdges { get; } = [];

    /// <summary>The names of the object's event zones, by a zone's NameIndex.</summary>
    public List<string> EventZoneNames { get; } = [];
}

/// <summary>One square of an object's grid, listing the object cells that overlap it.</summary>
public class NavMeshObjGridTile
{
    public const float Size = 100f;

    public NavMeshObjGridTile(NavMeshObjGrid grid, int index)
    {
        Grid = grid;
        Index = index;
    }

    public NavMeshObjGrid Grid { get; }

    public int Index { get; }

    public List<NavMeshCell> Cells { get; } = [];

    public void Add(NavMeshCell cell) => Cells.Add(cell);
}
