/*
 * Checks the navigation graph library on the sample client data. The graph is loaded from its
 * per-region files and saved and reloaded as one file, as a split directory, as a compact
 * edge-indexed store and as a memory-mapped file, with encryption off and on. The tests also run
 * the validator against the navmesh, convert region ids between grid, world and local coordinates,
 * and cast rays past the wall. The sample graph has 90 nodes: 41 in region 25001 and the island
 * nodes 79 to 81 in 32769, which leaves 46 in 25000. RoutingTests uses the same Sample path.
 */
using System.Numerics;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;
using Xunit;

namespace vBot.Tests.Navigation;

/// <summary>
/// The navigation graph files of data/SampleClient/navgraph (regions 25000 and 25001 side by side
/// with a wall in 25000, and a three-node dungeon island 32769) and the navmesh of
/// data/SampleClient/navmesh, through the library's serializer, stores, crypto and validator.
/// </summary>
[Collection("Navigation statics")]
public class NavGraphTests
{
    /// <summary>
    /// Set once, when the class is first used; if no data folder is found, every test of the class
    /// fails with DirectoryNotFoundException.
    /// </summary>
    internal static readonly string Sample = FindSample();

    /// <summary>
    /// Walks up from the test binary's folder one parent at a time until a data/SampleClient folder
    /// appears, so the search works from any depth of build output.
    /// </summary>
    private static string FindSample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "data", "SampleClient");
            if (Directory.Exists(path))
                return path;
        }
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    internal static string GraphDir => Path.Combine(Sample, "navgraph");

    private static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "navgraph-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void SampleGraph_SavesAndLoadsPlainCompactAndMemoryMapped_AndFindsNearestNode()
    {
        var graph = NavGraphSerializer.LoadFromDirectory(GraphDir);
        Assert.Equal(90, graph.Nodes.Count);
        // Region 25000 has its origin at column 168 and row 97 times the 1920-unit region width,
        // so this is local point (1665, 858) there, and node 0 is the closest node. For the world
        // origin no node is returned.
        var nearest = graph.FindNearestNode(new Vector3(168 * 1920 + 1665, 0, 97 * 1920 + 858), 25000);
        Assert.Equal(0, nearest!.Id);
        Assert.Null(graph.FindNearestNode(new Vector3(0, 0, 0), 25000));

        var dir = TempDir();
        var file = Path.Combine(dir, "graph.bin");
        // Save and Load use a single file; node 5's neighbor list must come back unchanged.
        NavGraphSerializer.Save(graph, file);
        var single = NavGraphSerializer.Load(file);
        Assert.Equal(graph.Nodes[5].Neighbors, single.Nodes[5].Neighbors);

        NavGraphSerializer.SaveToDirectory(single, Path.Combine(dir, "split"));
        // The compact store keeps all edges in one array: node n owns GetNodeEdgeCount(n) entries
        // starting at GetNodeFirstEdge(n), and GetEdge turns an entry into a neighbor id. The
        // assertion below uses this to rebuild node 5's list.
        var compact = NavGraphSerializer.LoadFromDirectoryCompact(Path.Combine(dir, "split"));
        Assert.Equal(90, compact.NodeCount);
        Assert.Equal(graph.Nodes[5].Position, compact.GetNodePosition(5));
        Assert.Equal(graph.Nodes[5].Neighbors, Enumerable.Range(compact.GetNodeFirstEdge(5), compact.GetNodeEdgeCount(5)).Select(compact.GetEdge));
        Assert.Equal(new[] { 79, 80, 81 }, compact.RegionNodes[32769]);

        var mapped = Path.Combine(dir, "graph.mm");
        // The mapped file is built from the compact store, not from the node graph, and IsV1Format
        // checks the layout that was written.
        NavGraphMemoryMapped.CreateFromCompact(compact, mapped);
        Assert.True(NavGraphMemoryMapped.IsV1Format(mapped));
        // The using block releases the mapping before Directory.Delete removes the file.
        using (var mm = new NavGraphMemoryMapped(mapped))
        {
            Assert.Equal(compact.EdgeCount, mm.EdgeCount);
            Assert.Equal(compact.GetNodePosition(40), mm.GetNodePosition(40));
            Assert.Equal(compact.GetEdgeCost(7), mm.GetEdgeCost(7));
            Assert.True(mm.TryGetRegionNodeIds(25001, out var ids) && ids.Length == 41);
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void EncryptedGraph_IsWrittenWithTheMarkAndReadsBack()
    {
        var graph = NavGraphSerializer.LoadFromDirectory(GraphDir);
        var dir = TempDir();
        // Enabled is a static switch, so finally turns it off, keeping later saves plain even if
        // SaveToDirectory throws.
        NavGraphEncryption.Enabled = true;
        try
        {
            NavGraphSerializer.SaveToDirectory(graph, dir);
        }
        finally
        {
            NavGraphEncryption.Enabled = false;
        }

        // Region files are named by region id in hexadecimal; 61A8 is 25000.
        var raw = File.ReadAllBytes(Path.Combine(dir, "region_61A8.nvgr"));
        Assert.True(NavGraphCrypto.IsEncrypted(raw));
        Assert.False(NavGraphCrypto.IsEncrypted(File.ReadAllBytes(Path.Combine(GraphDir, "region_61A8.nvgr"))));
        // The compact loader reads the encrypted files without being told and returns the same 90
        // nodes.
        Assert.Equal(90, NavGraphSerializer.LoadFromDirectoryCompact(dir).NodeCount);

        var plain = new byte[] { 1, 2, 3 };
        File.WriteAllBytes(Path.Combine(dir, "a.dat"), plain);
        // A three-byte plain file is added among the already encrypted region files before the
        // directory pass; OpenRead afterwards returns the original bytes.
        Assert.Equal((1, 0, 0), NavGraphCrypto.EncryptDirectory(dir));
        Assert.Equal(plain, NavGraphCrypto.OpenRead(Path.Combine(dir, "a.dat")).ToArray());
        // A buffer of 24 zero bytes is rejected as encrypted data.
        Assert.Throws<InvalidDataException>(() => NavGraphCrypto.Decrypt(new byte[24]));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Validator_ReportsTheIslandAndTheNodesOffTheMesh()
    {
        // LoadDirectory reports 2 for the sample navmesh folder; the validator needs the mesh
        // loaded to tell which nodes lie off it.
        Assert.Equal(2, NavMeshManager.LoadDirectory(Path.Combine(Sample, "navmesh")));
        var graph = NavGraphSerializer.LoadFromDirectoryCompact(GraphDir);

        var report = NavGraphValidator.ValidateAll(graph);
        Assert.False(report.IsValid);
        Assert.Equal(3, report.ConnectedComponents);
        Assert.Equal(new[] { 79, 80, 81 }, report.OffMeshNodes);
        Assert.Equal(0, report.MissingSurfaceArcs);
        Assert.True(report.ArcsChecked > 100);
        Assert.Equal(0f, NavGraphValidator.ValidateQuick(graph, 50).HealthScore);
    }

    /// <summary>Ids with gaps: the compact store sizes itself by the highest id and leaves the gaps empty.</summary>
    [Fact]
    public void DirectoryRoundTrip_KeepsNonContiguousIds()
    {
        var graph = new NavGraph();
        graph.AddNode(new NavGraphNode { Id = 2, Position = new Vector3(1, 2, 3), RegionId = 7, Neighbors = { 9 }, NeighborCosts = { 4f } });
        graph.AddNode(new NavGraphNode { Id = 9, Position = new Vector3(4, 5, 6), RegionId = 8, Neighbors = { 2 }, NeighborCosts = { 4f } });
        var dir = TempDir();
        NavGraphSerializer.SaveToDirectory(graph, dir);

        var compact = NavGraphSerializer.LoadFromDirectoryCompact(dir);
        // The highest id is 9, so the store has ten slots. Id 5 is a gap with no edges, and node
        // 2's first edge points to node 9.
        Assert.Equal(10, compact.NodeCount);
        Assert.Equal(new Vector3(4, 5, 6), compact.GetNodePosition(9));
        Assert.Equal(0, compact.GetNodeEdgeCount(5));
        Assert.Equal(9, compact.GetEdge(compact.GetNodeFirstEdge(2)));
        // The node graph loader keeps only the two real ids and none of the gaps.
        Assert.Equal(new[] { 2, 9 }, NavGraphSerializer.LoadFromDirectory(dir).Nodes.Keys.OrderBy(k => k));
        Directory.Delete(dir, true);
    }

    /// <summary>A region id holds the grid column (low byte) and row; dungeons (top bit) have no grid origin.</summary>
    [Fact]
    public void RegionIds_ConvertBetweenGridWorldAndOffsets()
    {
        // 25000 is 97 * 256 + 168, so the low byte gives column 168 and the next byte gives row
        // 97.
        var region = new RID(25000);
        Assert.Equal((168, 97, false), (region.GridX, region.GridZ, region.IsDungeon));
        Assert.Equal(25000, new RID(168, 97).Id);
        Assert.Equal(new Vector3(168 * 1920, 0, 97 * 1920), region.Origin);
        // 32769 has the top bit (32768) set, which marks a dungeon, and its origin is zero.
        Assert.True(new RID(32769).IsDungeon);
        Assert.Equal(Vector3.Zero, new RID(32769).Origin);

        // World x 169 * 1920 + 5 falls in column 169 of row 97, which is region 97 * 256 + 169 =
        // 25001, at local offset (5, 3, 7).
        var world = new NavMeshTransform(new Vector3(169 * 1920 + 5, 3, 97 * 1920 + 7));
        Assert.Equal(25001, world.RegionId);
        Assert.Equal(new Vector3(5, 3, 7), world.Offset);
        // Local x 1925 in region 25000 runs past the 1920 width and lands on the same world point
        // as the transform above.
        Assert.Equal(world.WorldPosition, new NavMeshTransform(region, new Vector3(1925, 3, 7)).WorldPosition);
    }

    [Fact]
    public void Raycast_StopsAtTheWallAndPassesAroundIt()
    {
        // The sample navmesh is loaded here too, since xUnit does not promise the validator test
        // runs first.
        NavMeshManager.LoadDirectory(Path.Combine(Sample, "navmesh"));
        var region = new RID(25000);
        var west = new NavMeshTransform(region, new Vector3(1740, 0, 980));
        var east = new NavMeshTransform(region, new Vector3(1840, 0, 980));
        // Both ends must resolve, so the ray starts and ends on mesh cells.
        Assert.True(west.Resolve() && east.Resolve());

        // Raycast returns false when blocked, and the hit lies on the wall between local x 1779
        // and 1782, about 40 units east of the start.
        Assert.False(NavMeshManager.Raycast(west, east, NavMeshRaycastType.Default, out var hit));
        Assert.InRange(hit!.Position.X, 168 * 1920 + 1779f, 168 * 1920 + 1782f);
        // At z 1100 the line clears the wall and crosses into region 25001, ending at local x 40
        // there.
        Assert.True(NavMeshManager.Raycast(new NavMeshTransform(region, new Vector3(1740, 0, 1100)), new NavMeshTransform(new RID(25001), new Vector3(40, 0, 1100)), NavMeshRaycastType.Default, out _));
        // Local x 1790 at z 980 lies inside the wall, where no mesh cell resolves.
        Assert.False(new NavMeshTransform(region, new Vector3(1790, 0, 980)).Resolve());
    }
}
