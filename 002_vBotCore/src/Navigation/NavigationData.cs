using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;

namespace vBot.Core.Navigation;

/// <summary>The navigation data of the client folder: the navmesh (navmesh/nv_*.nvm) and the navigation graph (navgraph/).</summary>
public static class NavigationData
{
    /// <summary>The folder the navmesh was loaded from (a region's mesh can be loaded again from it).</summary>
    public static string? MeshDirectory { get; private set; }

    /// <summary>
    /// Loads what the folder holds (a region's mesh replaces the one loaded before); without a graph
    /// there are no paths.
    /// </summary>
    public static void Load(string clientPath)
    {
        var meshDir = Path.Combine(clientPath, "navmesh");
        var graphDir = Path.Combine(clientPath, "navgraph");
        var meshes = Directory.Exists(meshDir) ? NavMeshManager.LoadDirectory(meshDir) : 0;
        MeshDirectory = meshes > 0 ? meshDir : null;
        NavGraphAStarPathfinder.DefaultGraph = Directory.Exists(graphDir) ? NavGraphSerializer.LoadFromDirectoryCompact(graphDir) : null;
        Log.Notify($"Navigation data loaded from {clientPath}: {meshes} navmesh regions, {NavGraphAStarPathfinder.DefaultGraph?.NodeCount ?? 0} graph nodes.");
    }
}
