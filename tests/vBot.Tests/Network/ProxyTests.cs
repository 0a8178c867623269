/*
 * Runs a stub game server's gateway and agent listeners on free loopback ports and puts a Proxy in
 * front of them as Kernel.Proxy. Stub client sessions then log in through the proxy port.
 * Assertions read the bot's Game and Kernel state, which is filled from the relayed traffic. xUnit
 * builds a new instance per test, so each test gets its own servers and proxy, and Dispose stops
 * them.
 */
using System.Net;
using System.Net.Sockets;
using vBot.Core;
using vBot.Core.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Network;

/// <summary>
/// The collection keeps these tests from running alongside others that use the static Kernel and
/// Game state.
/// </summary>
[Collection("Bot run loop")]
public class ProxyTests : IDisposable
{
    readonly TcpListener[] _servers;
    readonly Proxy _proxy;

    public ProxyTests()
    {
        ushort gateway = FreePort(), agent = FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, FreePort());
        _proxy.Start();
    }

    public void Dispose()
    {
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port; the listener is stopped so the caller
    /// can bind that port.
    /// </summary>
    internal static ushort FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Waits up to ten seconds for the session to either enter the world or end, and the caller
    /// checks which one happened.
    /// </summary>
    Session Enter(string user, string password, string character)
    {
        var session = new Session(user, password, character);
        session.Connect(_proxy.Port);
        WaitHandle.WaitAny(new[] { session.InWorld.WaitHandle, session.Ended.WaitHandle }, 10000);
        return session;
    }

    /// <summary>
    /// Polls every 20 ms until the condition holds or time runs out, then checks it once more so a
    /// change at the deadline still counts.
    /// </summary>
    static bool Within(int ms, Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(20);
        return condition();
    }

    [Fact]
    public void CharacterEntersTheWorldThroughTheProxy()
    {
        var session = Enter("alice", "ecila", "alice_2");

        Assert.True(session.InWorld.IsSet, session.Refusal);
        // Game state can trail the client's entry into the world, so it is polled, not read at
        // once.
        Assert.True(Within(2000, () => Game.Ready));
        Assert.True(Game.Started);
        Assert.Equal("alice_2", Kernel.Player.Name);
        Assert.Equal(2, Game.Player.Level);
        Assert.True(Within(2000, () => Game.Player.Health == 150));
        Assert.Equal(100, Game.Player.MaximumMana);
        Assert.Equal(168, Game.Player.Position.Region.X);
    }

    [Fact]
    public void WrongPasswordIsRefusedByTheGateway()
    {
        var session = Enter("bob", "wrong", "bob_1");

        Assert.True(session.Ended.IsSet);
        Assert.Equal("Login refused (error 1)", session.Refusal);
    }

    [Fact]
    public void PacketSentToTheServerIsAnsweredThroughAwaitCallback()
    {
        Assert.True(Enter("carol", "lorac", "carol_1").InWorld.IsSet);

        var request = new Packet(0x7050);
        request.WriteUInt(42);
        // The callback waits for opcode 0xB050 and succeeds only when the answer holds a byte 1
        // followed by the 42 that was sent.
        var answer = new AwaitCallback(r => r.ReadByte() == 1 && r.ReadUInt32() == 42 ? AwaitCallbackResult.Success : AwaitCallbackResult.Fail, 0xB050);
        PacketManager.SendPacket(request, PacketDestination.Server, answer);
        Assert.Equal(AwaitCallbackResult.Success, answer.AwaitResponse(5000));
        Assert.True(answer.IsCompleted);

        // With no 0xB051 answer within 300 ms, the result is None and the callback stays
        // incomplete.
        var never = new AwaitCallback(null, 0xB051);
        PacketManager.SendPacket(new Packet(0x3051), PacketDestination.Server, never);
        Assert.Equal(AwaitCallbackResult.None, never.AwaitResponse(300));
        Assert.False(never.IsCompleted);
    }

    [Fact]
    public void LogoutClosesTheSession()
    {
        var session = Enter("dave", "evad", "dave_1");
        Assert.True(Within(2000, () => Game.Ready));

        session.Logout();

        Assert.True(session.Ended.Wait(5000));
        // After logout, both the bot's ready flag and the proxy's server-side link must drop.
        Assert.True(Within(2000, () => !Game.Ready && _proxy.Server?.IsAlive != true));
    }
}
