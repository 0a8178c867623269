using System.Numerics;

namespace vBot.NavMeshApi;

/// <summary>The ray test as the path code calls it; the meshes it passes are NavMeshManager's.</summary>
public static class NavMeshPathfinder
{
    public static bool Raycast(NavMeshTransform src, NavMeshTransform dst, NavMeshRaycastType type, out NavMeshRaycastHit? hit) => NavMeshManager.Raycast(src, dst, type, out hit);
}

public static class Vector3Extensions
{
    public static float DistanceSquared(this Vector3 value, Vector3 other) => Vector3.DistanceSquared(value, other);
}
