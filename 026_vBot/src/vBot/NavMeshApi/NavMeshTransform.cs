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
    private readonly RID _rid;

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

    public RID? Region { get; private set; }

    /// <summary>The region the point was given in, whether or not it resolved.</summary>
    public ushort RegionId => _rid.Id;

    public Vector3 Offset { get; set; }

    public NavMeshCell? Cell { get; internal set; }

    public Vector3 WorldPosition => _rid.Origin + Offset;

    public static NavMeshTransform FromKey(TransformKey key, Vector3 offset) => new(new RID(key.RegionId), offset);

    /// <summary>Finds the loaded mesh and the cell under the point; false (and Region null) when there is none.</summary>
    public bool Resolve()
    {
        Cell = null;
        Region = NavMeshManager.TryGet(_rid.Id, out var mesh) && mesh.ResolveCellAndHeight(this) ? _rid : null;
        return Region != null;
    }

    public NavMeshTransform Clone() => new(this);

    public override string ToString() => $"{_rid} {Offset}";
}
