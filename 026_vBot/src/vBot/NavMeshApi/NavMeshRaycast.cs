using System.Numerics;
using vBot.NavMeshApi.Edges;

namespace vBot.NavMeshApi;

public enum NavMeshType
{
    Terrain,
    Dungeon,
    Object
}

public enum NavMeshRaycastType
{
    Default,
    Complicated,
    DETOUR,
    DETOUR_RAY_RAYCAST
}

public enum NavMeshRaycastResult
{
    Collided,
    Reached
}

/// <summary>Where a ray stopped: the world position and the wall edge it met, if any.</summary>
public class NavMeshRaycastHit
{
    public Vector3 Position { get; set; }

    public NavMeshEdge? Edge { get; set; }

    /// <summary>The overground region the hit lies in, and the hit's offset in it.</summary>
    public RID Region => RID.FromWorld(Position);

    public Vector3 Offset => Position - Region.Origin;

    public override string ToString() => $"{Region} {Offset}";
}
