using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation.Autowalk;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Navigation;

/// <summary>
/// A walk in the world: the game client stand-in enters through vBot's proxy, the reference data
/// (with the sample navmesh and graph) loads, and the autowalker walks the character, whose moves
/// the game server stand-in carries out (stopping at the sample map's wall).
/// </summary>
[Collection("Bot run loop")]
public class WalkTests : IDisposable
{
    private readonly System.Net.Sockets.TcpListener[] _servers;
    private readonly Proxy _proxy;

    public WalkTests()
    {
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        ReferenceManager.Load(NavGraphTests.Sample);
    }

    public void Dispose()
    {
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    [Fact]
    public async Task WalkToCoordinates_GoesAroundTheWall_AndAnUnreachableTargetFails()
    {
        var session = new Session("erin", "nire", "erin_1");
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        var start = Game.Player.Position;
        Assert.Equal(25000, start.Region.Id);

        // East of the wall from the character's place north-west of it: the straight line crosses the wall.
        var target = new Position(6336f + 186f, 960f + 98f);
        using var cts = new CancellationTokenSource(60000);
        Assert.True(await new NavMeshAutowalker().WalkToCoordinatesAsync(target.X, target.Y, 2f, cts.Token));
        Assert.InRange(Game.Player.Position.DistanceTo(target), 0, 2);

        var here = Game.Player.Position;
        Assert.False(await new NavMeshAutowalker().WalkToCoordinatesAsync(100f, 100f, 2f, cts.Token));
        Assert.InRange(Game.Player.Position.DistanceTo(here), 0, 1);
    }

    /// <summary>A gate run goes on to the destination only once the walk crossed into another region (25000 into 25001); a gate tile that crosses nothing fails.</summary>
    [Fact]
    public async Task RunToSingleGate_WalksOnOnlyAfterCrossingIntoTheNextRegion()
    {
        var session = new Session("gina", "anig", "gina_1");
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        using var cts = new CancellationTokenSource(60000);
        var walker = new NavMeshAutowalker();
        var destination = new Position(6528f + 20f, 1070f);

        Assert.False((await walker.RunToSingleGateAsync(Game.Player.Position, cts.Token, destination)).IsSuccess);

        var result = await walker.RunToSingleGateAsync(new Position(6528f + 4f, 1070f), cts.Token, destination);
        Assert.True(result.IsSuccess, result.FailureReason);
        Assert.Equal(25001, Game.Player.Position.Region.Id);
        Assert.InRange(Game.Player.Position.DistanceTo(destination), 0, 2);
    }

    /// <summary>The gate NPC (teleport 1's object) stands west of the character; teleport 1 leads to 2 in region 25001.</summary>
    [Fact]
    public async Task TeleportHop_WalksToTheNpc_SelectsIt_AndEndsInTheTargetRegion()
    {
        var session = new Session("fred", "derf", "fred_1");
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        var gate = new SpawnedNpc { UniqueId = 777, Id = 2001, Position = new Position(6336f + 164f, 960f + 110f) };
        SpawnManager.Add(gate);
        try
        {
            var service = new DynamicTeleportService((x, z, tolerance, token) => new NavMeshAutowalker().WalkIntoInteractionRangeAsync(x, z, tolerance, token));
            using var cts = new CancellationTokenSource(60000);
            var hop = await service.ExecuteTeleportHopAsync(1, 2, cts.Token);

            Assert.Equal(TeleportHopStatus.Success, hop.Status);
            Assert.Equal(25001, Game.Player.Position.Region.Id);
            Assert.Equal(100f, Game.Player.Position.XOffset, 1);
        }
        finally
        {
            SpawnManager.Remove(777);
        }
    }
}
