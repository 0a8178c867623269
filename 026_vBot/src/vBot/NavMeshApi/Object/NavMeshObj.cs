using vBot.NavMeshApi.Cells;

namespace vBot.NavMeshApi.Object;

/// <summary>The mesh of a placed object: its cells and the tile grid that indexes them.</summary>
public class NavMeshObj
{
    public List<NavMeshCell> Nodes { get; } = [];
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
