using System.Numerics;
using vBot.NavMeshApi.Cells;

namespace vBot.NavMeshApi;

/// <summary>A region key as the graph code passes it around.</summary>
public readonly struct TransformKey
{
    private TransformKey(ushort regionId)
    {
        RegionId = regionId;
    }

    public ushort RegionId { get; }

    public static TransformKey FromRegionId(ushort regionId) => new(regionId);
}

/// <summary>
/// A point on the navigation mesh: a region and the offset inside it (X and Z across, Y the
/// height). Region is null after Resolve found no loaded mesh cell under the point.
/// </summary>
public class NavMeshTransform
{
    private RID _rid;

    public NavMeshTransform(RID region, Vector3 offset)
    {
        _rid = region;
        Region = region;
        Offset = offset;
    }

    public NavMeshTransform(Vector3 worldPosition)
        : this(RID.FromWorld(worldPosition), worldPosition - RID.FromWorld(worldPosition).Origin)
    {
    }

    public NavMeshTransform(NavMeshTransform other)
        : this(other._rid, other.Offset)
    {
        Region = other.Region;
        Cell = other.Cell;
    }

    public RID? Region;

    /// <summary>The region the point was given in, whether or not it resolved.</summary>
    public ushort RegionId => Frame.Id;

    public Vector3 Offset { get; set; }

    public NavMeshCell? Cell { get; internal set; }

    public Vector3 WorldPosition => Frame.Origin + Offset;

    /// <summary>The region Offset is in: Region when set (a caller may move the point into another region's frame), else the one given.</summary>
    private RID Frame => Region ?? _rid;

    public Vector3 Position => WorldPosition;

    /// <summary>Moves an overground point whose offset ran past its region's border into the region that holds it.</summary>
    public void Normalize()
    {
        _rid = Frame;
        if (_rid.IsDungeon)
            return;

        var world = WorldPosition;
        _rid = RID.FromWorld(world);
        Region = _rid;
        Offset = world - _rid.Origin;
    }

    public static NavMeshTransform FromKey(TransformKey key, Vector3 offset) => new(new RID(key.RegionId), offset);

    /// <summary>Finds the loaded mesh and the cell under the point; false (and Region null) when there is none.</summary>
    public bool Resolve()
    {
        _rid = Frame;
        Cell = null;
        Region = NavMeshManager.TryGet(_rid.Id, out var mesh) && mesh.ResolveCellAndHeight(this) ? _rid : null;
        return Region != null;
    }

    public NavMeshTransform Clone() => new(this);

    public override string ToString() => $"{Frame} {Offset}";
}
