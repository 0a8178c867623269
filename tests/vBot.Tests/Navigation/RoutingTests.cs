/*
 * Drives the core's movement code on the sample data: A* over the compact sample graph, teleport
 * and town graphs built from the sample reference files, and travel zones read from a generated
 * region table. It also feeds the stuck detector positions over time. ReferenceManager.Load
 * replaces the global reference data, so a test that loads other data reloads the sample in
 * finally.
 */
using System.Numerics;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation;
using vBot.Core.Navigation.Autowalk;
using vBot.Core.Navigation.DynamicWorld;
using vBot.NavMeshApi;
using vBot.NavMeshApi.NavGraph;
using Xunit;

namespace vBot.Tests.Navigation;

/// <summary>
/// The core's movement layer on the sample data: the A* search over the sample graph, the teleport
/// and town graphs from the sample reference data, travel zones and the stuck detector.
/// </summary>
[Collection("Core statics")]
public class RoutingTests
{
    /// <summary>
    /// Builds a local point in the given region at height 0.
    /// </summary>
    private static NavMeshTransform At(ushort region, float x, float z) => new(new RID(region), new Vector3(x, 0, z));

    private static float LocalX(NavMeshTransform t) => t.Offset.X;

    [Fact]
    public void AStar_GoesAroundTheWall_AcrossTheRegionBorder_AndFindsNoPathToTheIsland()
    {
        var pathfinder = new NavGraphAStarPathfinder(NavGraphSerializer.LoadFromDirectoryCompact(NavGraphTests.GraphDir));

        // The straight line from local x 1740 to 1860 at z 980 crosses the wall. The path must
        // stay out of the box x 1770 to 1810, z 890 to 1070, and go past its north or south end.
        var around = pathfinder.FindPath(At(25000, 1740, 980), At(25000, 1860, 980), 100f, null, CancellationToken.None);
        Assert.True(around.Success, around.ErrorMessage);
        Assert.DoesNotContain(around.Path, t => t.RegionId == 25000 && LocalX(t) > 1770 && LocalX(t) < 1810 && t.Offset.Z > 890 && t.Offset.Z < 1070);
        Assert.Contains(around.Path, t => t.Offset.Z <= 860 || t.Offset.Z >= 1100);

        var across = pathfinder.FindPath(At(25000, 1700, 1100), At(25001, 180, 1100), 100f, null, CancellationToken.None);
        Assert.True(across.Success);
        // The point before the goal already lies in 25001, so the path crosses the border before
        // it ends.
        Assert.Equal(25001, across.Path[across.Path.Count - 2].RegionId);

        // The island 32769 has no edge to the main graph, so the search fails with this message
        // and returns no partial path.
        var island = pathfinder.FindPath(At(25000, 1700, 1100), At(32769, 100, 100), 100f, null, CancellationToken.None);
        Assert.False(island.Success);
        Assert.Equal("No path between start and goal", island.ErrorMessage);
    }

    [Fact]
    public void TeleportAndTownGraphs_FromTheSampleReference_RouteByLevel()
    {
        var refs = ReferenceManager.Load(NavGraphTests.Sample);
        var teleports = TeleportGraph.BuildFromReference(refs);
        // Teleport 1 leads only to 2, and its level range (2, 140) rules out level 1.
        Assert.Equal(new uint[] { 2 }, teleports.GetOutgoing(1));
        Assert.Equal((2, 140), teleports.GetLevelRestriction(1, 2));
        Assert.False(teleports.CanUseTeleportAtLevel(1, 2, 1));
        Assert.Contains(teleports.GetBuildingsForTeleport(1), b => b.RegionId == 25000 && b.CodeName == "STORE_CH_GATE");
        // Near the landing point of teleport 1, the best gate building is reference object 2001.
        Assert.True(teleports.TryGetBestBuildingForTeleport(1, teleports.GetLandingPosition(1), out var gate));
        Assert.Equal(2001u, gate!.RefObjId);
        Assert.Equal(25001, teleports.GetLandingPosition(2).Region.Id);

        // The predicate accepts every region.
        var towns = TownIndex.BuildFromRefRegion(_ => true);
        Assert.True(towns.TryGetTownAreaId(25000, out var jangan));
        Assert.True(towns.TryGetTownAreaId(25001, out var outskirts));
        // One teleport gives the town graph a single edge. A level-30 route uses it, but level 1
        // is below its minimum of 2, so no route exists. The edge runs one way, so the route back
        // from the outskirts is null.
        var (graph, stats) = TownGraphBuilder.Build(towns, teleports);
        Assert.Equal(1, stats.EdgeCount);
        Assert.Equal(1u, Assert.Single(graph.FindRouteEdges(jangan, outskirts, 30)!).OwnerTeleportId);
        Assert.Null(graph.FindRouteEdges(jangan, outskirts, 1));
        Assert.Equal(new[] { jangan, outskirts }, graph.FindRouteTownAreas(jangan, outskirts));
        Assert.Null(graph.FindRouteTownAreas(outskirts, jangan));
    }

    /// <summary>A level range is inclusive; a 0 bound is no bound on that side.</summary>
    [Fact]
    public void TeleportEdge_LevelRule()
    {
        Assert.True(new TeleportGraph.Edge(1, 2, MinLevel: 20).CanUseAtLevel(90));
        Assert.False(new TeleportGraph.Edge(1, 2, MinLevel: 20).CanUseAtLevel(19));
        Assert.True(new TeleportGraph.Edge(1, 2, 20, 40).CanUseAtLevel(40));
        Assert.False(new TeleportGraph.Edge(1, 2, 20, 40).CanUseAtLevel(41));
        // With no bounds given, any level passes.
        Assert.True(new TeleportGraph.Edge(1, 2).CanUseAtLevel(1));
    }

    [Fact]
    public void TravelZones_FromTheRegionsContinents()
    {
        // The region table is tab-separated text with a header row: region id, grid x and y,
        // continent, area and a battlefield flag.
        var dir = Path.Combine(Path.GetTempPath(), "zones-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "regionname.txt"),
            "REGIONID\tX\tY\tCONTINENT\tAREA\tBATTLEFIELD\n25000\t168\t97\tJangan\tTown\t0\n23687\t135\t92\tHotan\tTown\t0\n100\t100\t0\tGiza\tField\t1\n101\t101\t0\tAlexandria\tField\t1\n");
        ReferenceManager.Load(dir);
        // Zones are cached, so the cache is cleared before the new table is read and again
        // afterwards.
        TravelZones.ClearCache();
        try
        {
            Assert.Equal(TravelZones.ZONE_JANGAN, TravelZones.GetZone(25000));
            Assert.Equal("Hotan", TravelZones.GetZoneName(TravelZones.GetZone(23687)));
            Assert.Equal(TravelZones.ZONE_UNKNOWN, TravelZones.GetZone(999));
            // Jangan and Hotan are different continents, so travel between them needs a teleport;
            // a trip to an unknown region (999) is reported as needing none.
            Assert.True(TravelZones.RequiresTeleport(25000, 23687));
            Assert.False(TravelZones.RequiresTeleport(100, 101));
            Assert.False(TravelZones.RequiresTeleport(25000, 999));
        }
        finally
        {
            TravelZones.ClearCache();
            // Puts the sample reference data back for the collection's other tests.
            ReferenceManager.Load(NavGraphTests.Sample);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void StuckDetector_NoticesAPlayerWhoDoesNotMove()
    {
        // Five samples 210 ms apart cover about a second. Moving 0.5 units per sample counts as
        // stuck, 5 units per sample does not, and Reset clears the first history so the second run
        // is judged alone.
        var detector = new StuckDetector();
        for (var i = 0; i < 5; i++)
        {
            detector.RecordPosition(100 + i * 0.5f, 200);
            Thread.Sleep(210);
        }
        Assert.True(detector.IsStuck());

        detector.Reset();
        for (var i = 0; i < 5; i++)
        {
            detector.RecordPosition(100 + i * 5f, 200);
            Thread.Sleep(210);
        }
        Assert.False(detector.IsStuck());
    }
}
