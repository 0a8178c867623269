/*
 * Tests the Map plug-in's route planner, minimap drawing, entity details dialog and navmesh window
 * on the sample reference data. The constructor loads the data and a fresh config, rebuilds the
 * town index, teleport graph and town graph, and places a level-30 player at 25000 (100, 1120).
 * Dispose clears the player and reloads the data. Route tests build a hand-made navigation graph
 * with Graph, and Plan makes it the pathfinder's default for one FindRoute call only.
 */
using System.Numerics;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Map;
using vBot.Map.Views.Dialog;
using vBot.Map.RoutePlanning;
using vBot.NavMeshApi.NavGraph;
using vBot.Tests.Navigation;
using Xunit;
using Region = vBot.Core.Objects.Region;

namespace vBot.Tests.Plugins;

/// <summary>
/// The Map plug-in (020) on the sample reference data (its gate in 25000 leads to 25001 from
/// level 2). The route tests walk on a small graph whose nodes stand 40 world units apart.
/// </summary>
[Collection("Core statics")]
public class MapTests : IDisposable
{
    public MapTests()
    {
        ReferenceManager.Load(NavGraphTests.Sample);
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "map-" + Guid.NewGuid().ToString("N"), "settings.json"));
        TownIndexManager.RebuildFromRefRegion();
        TeleportGraphManager.RebuildFromReference(Game.ReferenceManager);
        TownGraphManager.Rebuild();
        Game.Player = new Player { Level = 30, Position = At(25000, 100, 1120) };
    }

    public void Dispose()
    {
        Game.Player = null;
        ReferenceManager.Load(NavGraphTests.Sample);
    }

    private static Position At(ushort region, float x, float y) => new(new Region(region), x, y, 0f);

    /// <summary>
    /// A chain of nodes in 25000 from the start to the gate (where the teleport graph puts it) and one in
    /// 25001 from the gate's landing on; the two are not joined. Without "gate" the first chain stops short.
    /// </summary>
    private static INavGraph Graph(bool gate)
    {
        // Nodes are listed in walking order, and each is linked only to its list neighbours in the
        // same region, so the chain breaks where the region changes.
        var teleports = TeleportGraphManager.Current;
        var nodes = new List<Position> { At(25000, 100, 1120), At(25000, 500, 1120) };
        if (gate)
            nodes.Add(TeleportGraph.GetBuildingPosition(teleports.GetBuildingsForTeleport(1)[0]));
        nodes.AddRange(new[] { teleports.GetLandingPosition(2), At(25001, 500, 100), At(25001, 900, 100) });

        // Flat world coordinates: region X times 1920 plus the X offset, and region Y times 1920
        // plus the Y offset, with height 0.
        var positions = nodes.Select(n => new Vector3(n.Region.X * 1920f + n.XOffset, 0f, n.Region.Y * 1920f + n.YOffset)).ToArray();
        var starts = new List<int>();
        var targets = new List<int>();
        // Compressed adjacency: starts[i] is where node i's targets begin in the flat targets
        // list, and one closing entry is added after the loop. With gate false the five nodes get
        // [1], [0], [3], [2,4], [3], giving starts 0,1,2,3,5,6.
        for (var i = 0; i < nodes.Count; i++)
        {
            starts.Add(targets.Count);
            foreach (var j in new[] { i - 1, i + 1 })
                if (j >= 0 && j < nodes.Count && nodes[j].Region.Id == nodes[i].Region.Id)
                    targets.Add(j);
        }
        starts.Add(targets.Count);
        var index = Enumerable.Range(0, nodes.Count).GroupBy(i => nodes[i].Region.Id).ToDictionary(g => g.Key, g => g.ToArray());
        // Every edge costs 400, every node gets a zero in the fourth array, and the last argument
        // maps each region id to its node indices.
        return new NavGraphCompact(1, positions, nodes.Select(n => n.Region.Id).ToArray(), new int[nodes.Count], starts.ToArray(),
            targets.ToArray(), targets.Select(_ => 400f).ToArray(), index);
    }

    private static RouteResult Plan(INavGraph graph, Position destination)
    {
        // The previous default is put back in finally, so a failed plan doesn't leave the test
        // graph in place for other tests in the collection.
        var previous = NavGraphAStarPathfinder.DefaultGraph;
        NavGraphAStarPathfinder.DefaultGraph = graph;
        try
        {
            return new RoutePlanner().FindRoute(Game.Player.Position, destination, new RouteOptions(), CancellationToken.None);
        }
        finally
        {
            NavGraphAStarPathfinder.DefaultGraph = previous;
        }
    }

    [Fact]
    public void FindRoute_DirectWalk_InOneRegion()
    {
        var result = Plan(Graph(gate: false), At(25000, 500, 1120));

        Assert.True(result.Succeeded, result.Error);
        var walk = Assert.IsType<WalkSegment>(Assert.Single(result.Path.Segments));
        // The walk keeps both chain nodes, at x offsets 100 and then 500.
        Assert.Equal(new float[] { 100, 500 }, walk.Positions.Select(p => p.XOffset));
        Assert.StartsWith("Route plan (empty) for 25000 (100, 1120, 0) -> 25000 (500, 1120, 0) | cost=", result.Path.Describe());
        Assert.EndsWith("waypoints=1 transitions=0", result.Path.Describe());
    }

    [Fact]
    public void FindRoute_WalksToTheGate_Teleports_AndWalksOn()
    {
        var result = Plan(Graph(gate: true), At(25001, 900, 100));

        Assert.True(result.Succeeded, result.Error);
        // Walk to the gate, travel through it, then walk from the landing on to (900, 100).
        Assert.Equal(new[] { typeof(WalkSegment), typeof(TravelSegment), typeof(WalkSegment) }, result.Path.Segments.Select(s => s.GetType()));
        var travel = result.Path.TravelSegments.Single();
        Assert.Equal("STORE_CH_GATE", travel.Label);
        Assert.Equal(25001, travel.Destination.Region.Id);
        Assert.Equal(1, result.Path.TravelCount);
        Assert.Contains("STORE_CH_GATE", result.Path.BuildReport());
    }

    /// <summary>No walk reaches the gate: the next try leaves that teleport out, and then no route is left.</summary>
    [Fact]
    public void FindRoute_AFailingTeleportIsExcluded_ThenFails()
    {
        var result = Plan(Graph(gate: false), At(25001, 900, 100));

        Assert.False(result.Succeeded);
        Assert.Null(result.Path);
        // The whole error text is compared, so any change to how the planner builds its failure
        // message breaks this test.
        Assert.Equal("24350" + "1" + "24377" + "18665", result.Error);
    }

    /// <summary>Below the gate's level range no town route is found.</summary>
    [Fact]
    public void FindRoute_BelowTheTeleportsLevel_Fails()
    {
        // Level 1 is below the gate's range, so planning fails even though the graph reaches the
        // gate.
        Game.Player.Level = 1;
        var result = Plan(Graph(gate: true), At(25001, 900, 100));

        Assert.False(result.Succeeded);
        Assert.StartsWith("18434", result.Error);
    }

    private static Bitmap Draw(Control view)
    {
        // On a 400x400 bitmap the player is drawn at the centre, (200, 200).
        var bitmap = new Bitmap(400, 400);
        using (var g = Graphics.FromImage(bitmap))
            ((vBot.Map.Views.Main)view).DrawMap(g, bitmap.Size);
        return bitmap;
    }

    [Fact]
    public void Minimap_ShowsTheRegionTile_ThePlayerAndEntities_AndFollowsThem()
    {
        // The player is at (960, 960) and the monster 300 units east of it; the monster's dot is
        // expected 30 pixels right of centre, which is 10 world units per pixel.
        Game.Player.Position = At(25000, 960, 960);
        var monster = new SpawnedMonster { UniqueId = 77, Position = At(25000, 1260, 960) };
        SpawnManager.Add(monster);
        try
        {
            using var view = new MapPlugin().View;
            const int cx = 200, cy = 200;
            using (var shot = Draw(view))
            {
                Assert.Equal(Color.White.ToArgb(), shot.GetPixel(cx, cy).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(cx + 30, cy).ToArgb());
                Assert.Equal(Color.FromArgb(0, 128, 0).ToArgb(), shot.GetPixel(cx - 50, cy + 50).ToArgb());
            }

            // Moving the monster 300 units along Y moves its dot 30 pixels up, because screen Y
            // grows downwards.
            monster.Position = At(25000, 960, 1260);
            using (var shot = Draw(view))
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(cx, cy - 30).ToArgb());
        }
        finally
        {
            SpawnManager.Remove(77);
        }
    }

    [Fact]
    public void EntityDetails_ShowsTheEntity()
    {
        var monster = new SpawnedMonster { UniqueId = 77, Id = 1933 };
        using var dialog = new EntityDetailsDialog(monster);
        var grid = dialog.Controls.OfType<PropertyGrid>().Single();

        // The grid shows the very object passed in, not a copy.
        Assert.Same(monster, grid.SelectedObject);
    }

    [Fact]
    public void NavMeshView_OpensFromTheMap_AndDrawsTheWallEdgeOfTheSampleRegion()
    {
        using var map = new MapPlugin().View;
        // The map's button row is its single FlowLayoutPanel, and the window the button opens is
        // found among the open forms by its title.
        map.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Navmesh").PerformClick();
        using var form = Application.OpenForms.OfType<Form>().Single(f => f.Text == "Navmesh");
        var view = form.Controls.OfType<global::Map.Renderer.NavMeshRenderer>().Single();
        // At scale 7 the view shows world X from focus - 76.8 on: the wall edge at X 1780 is 5 units in.
        view.SetFocusTransform(new vBot.NavMeshApi.NavMeshTransform(new vBot.NavMeshApi.RID(25000), new Vector3(1851.8f, 0f, 1051.8f)));
        using var bitmap = new Bitmap(view.Width, view.Height);
        view.DrawToBitmap(bitmap, new Rectangle(0, 0, view.Width, view.Height));

        var wallX = (int)(5 * view.Width / 76.8f * 7);
        Assert.Equal(Color.Magenta.ToArgb(), bitmap.GetPixel(wallX, 170).ToArgb());
        // A pixel one eighth of that distance in, left of the wall, is expected to be black
        // background.
        Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(wallX / 8, 170).ToArgb());
    }
}
