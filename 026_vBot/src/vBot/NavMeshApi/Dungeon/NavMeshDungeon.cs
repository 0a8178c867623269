using System.Numerics;
using vBot.NavMeshApi.Edges;
using vBot.NavMeshApi.Object;

namespace vBot.NavMeshApi.Dungeon;

/// <summary>A cell of a dungeon's voxel grid.</summary>
public class DungeonVoxel
{
}

/// <summary>The wall edges of a block: between two cells (binary) or on the outside (unary).</summary>
public class NavMeshBlockExtension
{
    public List<NavMeshEdge> BinaryEdges { get; } = [];

    public List<NavMeshEdge> UnaryEdges { get; } = [];
}

/// <summary>A placed block of a dungeon, on one floor; its edges are in block-local coordinates.</summary>
public class NavMeshInstBlock
{
    public int FloorIndex { get; set; }

    public int InstanceID { get; set; }

    /// <summary>Rotation about the height axis, in radians.</summary>
    public float Yaw { get; set; }

    public NavMeshObj Object { get; set; } = new();

    public Vector3 Position { get; set; }

    public NavMeshBlockExtension? Extension { get; set; }

    public (Vector3 Start, Vector3 End) GetLine(NavMeshEdge edge)
        => (Position + new Vector3(edge.Line.Start.X, 0f, edge.Line.Start.Z), Position + new Vector3(edge.Line.End.X, 0f, edge.Line.End.Z));
}

/// <summary>The mesh of a dungeon region: its placed blocks and their voxel grid.</summary>
public class NavMeshDungeon : NavMesh
{
    private readonly RID _region;

    public NavMeshDungeon(RID region)
    {
        _region = region;
    }

    public override NavMeshType Type => NavMeshType.Dungeon;

    public override RID Region => _region;

    public List<NavMeshInstBlock> Blocks { get; } = [];

    public IEnumerable<NavMeshInstBlock> GetNavigationBlocks() => Blocks;
}
