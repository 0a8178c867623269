using System.Numerics;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation;

/// <summary>The loaded navmesh as the autowalker's detours ask it: which regions around one have a mesh.</summary>
public static class Mesher
{
    private static readonly NavMeshHost Host = new();

    public static NavMeshHost GetNavMeshHost() => Host;
}

public sealed class NavMeshHost
{
    /// <summary>The regions next to this one (not itself) whose navmesh is loaded; a dungeon has none.</summary>
    public IEnumerable<ushort> GetNeighbours(ushort regionId)
        => new Region(regionId).GetSurroundingRegions().Select(r => r.Id).Where(id => id != regionId && NavMeshManager.TryGet(id, out _));
}

/// <summary>Graph walks and mesh reloads behind the autowalker's detours.</summary>
public static class MesherCore
{
    /// <summary>Adds the node and every node within depth edges of it to the set.</summary>
    public static void CollectConnectedNodes(INavGraph graph, int startNode, int depth, HashSet<int> nodes)
    {
        var frontier = new List<int> { startNode };
        nodes.Add(startNode);
        for (var level = 0; level < depth && frontier.Count > 0; level++)
        {
            var next = new List<int>();
            foreach (var node in frontier)
            {
                for (var edge = graph.GetNodeFirstEdge(node); edge < graph.GetNodeLastEdge(node); edge++)
                {
                    var target = graph.GetEdge(edge);
                    if (nodes.Add(target))
                        next.Add(target);
                }
            }

            frontier = next;
        }
    }

    /// <summary>
    /// Loads again, from the folder the navmesh came from, the meshes of the region and of the
    /// regions within radius of it (a dungeon: itself only).
    /// </summary>
    public static void RequestRegionRefresh(RID region, int radius)
    {
        if (NavigationData.MeshDirectory is not { } directory)
            return;

        if (region.IsDungeon)
            radius = 0;
        for (var dz = -radius; dz <= radius; dz++)
        {
            for (var dx = -radius; dx <= radius; dx++)
            {
                var id = region.IsDungeon ? region.Id : new RID((byte)(region.X + dx), (byte)(region.Y + dz)).Id;
                var file = Path.Combine(directory, $"nv_{id:X4}.nvm");
                if (File.Exists(file))
                    NavMeshManager.LoadTerrain(file);
            }
        }
    }
}

/// <summary>The graph queries the autowalker's detours make. Node positions are world points of the mesh (X, Z across, Y up).</summary>
public static class NavGraphQueries
{
    /// <summary>The node of the position's region nearest to it, when within maxDistance (mesh units).</summary>
    public static int? FindNearest(this INavGraph graph, Position position, float maxDistance)
    {
        var transform = NavMesh.ToTransform(position);
        return graph.TryFindClosestNode(transform, out var nodeId)
               && Vector3.Distance(graph.GetNodePosition(nodeId), transform.WorldPosition) <= maxDistance
            ? nodeId
            : null;
    }

    public static IEnumerable<int> EnumerateRegion(this INavGraph graph, ushort regionId)
        => graph.TryGetRegionNodeIds(regionId, out var ids) ? ids : Enumerable.Empty<int>();

    /// <summary>The id of the region (mesh) the node lies in.</summary>
    public static ushort GetNodeMeshBitmask(this INavGraph graph, int nodeId) => graph.GetNodeRegion(nodeId);

    /// <summary>What to add to a world point to get its offset in this region.</summary>
    public static Vector3 GetOffset(this RID region) => -region.Origin;

    public static int GetRegionId(this RID region) => region.Id;
}
