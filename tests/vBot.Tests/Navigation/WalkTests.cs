using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Navigation.Autowalk;
using vBot.Core.Network;
using vBot.Core.Objects;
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
}
