using System.Net.Sockets;
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Party;
using vBot.Party.Bundle;
using vBot.Party.Bundle.PartyMatching;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Party plug-in, started as the program starts it, against the stand-in game server.</summary>
[Collection("Bot run loop")]
public class PartyTests : IDisposable
{
    readonly TcpListener[] _servers;
    readonly Proxy _proxy;
    readonly List<Packet> _sent = new();

    public PartyTests()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
            {
                ReferenceManager.Load(Path.Combine(dir.FullName, "data", "SampleClient"));
                break;
            }
        Kernel.BasePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vbot-party-" + Guid.NewGuid().ToString("N"))).FullName;
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        var session = new Session("alice", "ecila", "alice_2");
        session.Connect(_proxy.Port);
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        Assert.True(Within(() => Game.Ready));
        PlayerConfig.Load("alice_2");
        var send = _proxy.Server.OnPacketSend;
        _proxy.Server.OnPacketSend = (net, packet) => { send?.Invoke(net, packet); lock (_sent) _sent.Add(packet); };
        new PartyPlugin().Initialize();
    }

    public void Dispose()
    {
        PlayerConfig.Set("Party.AcceptFromList", false);
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    static bool Within(Func<bool> condition, int ms = 3000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(20);
        return condition();
    }

    Packet Sent(ushort opcode)
    {
        Assert.True(Within(() => { lock (_sent) return _sent.Any(p => p.Opcode == opcode); }));
        lock (_sent)
        {
            var packet = _sent.Last(p => p.Opcode == opcode);
            _sent.Clear();
            var copy = new Packet(opcode, false, packet.GetBytes());
            copy.Lock();
            return copy;
        }
    }

    static void FromServer(ushort opcode, Action<Packet> write)
    {
        var packet = new Packet(opcode);
        write(packet);
        typeof(PacketManager).GetMethod("HandlePacket", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { new Packet(opcode, false, packet.GetBytes()), PacketDestination.Client });
    }

    [Fact]
    public void InvitationIsRefusedOrAcceptedByTheAcceptList()
    {
        SpawnedPlayer stranger = null;
        Assert.True(Within(() => SpawnManager.TryGetEntity<SpawnedPlayer>(p => p.Name == "Stranger", out stranger)));
        PlayerConfig.Set("Party.AcceptFromList", true);
        PlayerConfig.Set("Party.AcceptList", "Someone");
        PlayerConfig.Set("PartyInvitationOption", true);

        Game.SelectEntity(stranger);
        var refusal = Sent(0x3080);
        Assert.Equal(new byte[] { 1, 0 }, new[] { refusal.ReadByte(), refusal.ReadByte() });
        Assert.False(Game.Party?.IsInParty == true);

        PlayerConfig.Set("Party.AcceptList", "someone, stranger");
        Game.SelectEntity(stranger);
        Assert.True(Within(() => Game.Party?.Members.Count == 2));
        Assert.Equal("Stranger", Game.Party.Leader.Name);
    }

    [Fact]
    public void MatchingEntryIsCreatedListedJoinedAndUnlisted()
    {
        PlayerConfig.Set("PartyMatching.Purpose", (byte)1);
        PlayerConfig.Set("PartyMatching.MinLevel", (byte)10);
        PlayerConfig.Set("PartyMatching.MaxLevel", (byte)20);
        var matcher = PartyBootstrap.PartyMatching;

        matcher.CreateEntry();
        var create = Sent(0x7069);
        create.ReadUInt(); create.ReadUInt(); create.ReadByte();
        Assert.Equal(new byte[] { 1, 10, 20 }, new[] { create.ReadByte(), create.ReadByte(), create.ReadByte() });
        FromServer(101, p => { p.WriteByte(1); p.WriteUInt(55); p.WriteUInt(0); p.WriteByte(0); p.WriteByte(1); p.WriteByte(10); p.WriteByte(20); p.WriteString("Quest"); });
        Assert.True(matcher.isListed);
        Assert.Equal(55u, matcher.partyId);

        matcher.RequestPage(2);
        Assert.Equal(2, Sent(0x706C).ReadByte());
        FromServer(0xB06C, p =>
        {
            p.WriteByte(1); p.WriteByte(0); p.WriteByte(0); p.WriteByte(1);
            p.WriteUInt(7); p.WriteUInt(0); p.WriteUInt(0); p.WriteString("Bob"); p.WriteByte(0); p.WriteByte(0); p.WriteByte(0); p.WriteByte(0); p.WriteByte(15); p.WriteByte(0); p.WriteString("Hunt");
        });
        Assert.Equal("Bob", matcher.Page.Members.Single().Name);
        Assert.False(matcher.Join(8));
        Assert.True(matcher.Join(7));
        Assert.Equal(7u, Sent(0x706D).ReadUInt());

        matcher.Reset();
        Assert.Equal(55u, Sent(0x706B).ReadUInt());
        Assert.False(matcher.isListed);
    }

    [Theory]
    [InlineData("Bob", "", 1)]
    [InlineData("Bob", "257,258", 1)]
    [InlineData("Bob", "300", 2)]
    [InlineData("Eve", "", 2)]
    public void JoinRequestIsAnsweredByTheNameListAndMasteries(string name, string masteries, byte answer)
    {
        PlayerConfig.Set("PartyMatching.IsAutoAccepting", true);
        PlayerConfig.Set("PartyMatching.AlwaysReply", true);
        PlayerConfig.Set("Defiance.PartyFarming.Party.Blacklist", "bob!Carl");
        PlayerConfig.Set("PartyMatching.AllowedMasteries", masteries);

        FromServer(103, p =>
        {
            p.WriteUInt(9); p.WriteUInt(42); p.WriteUInt(0); p.WriteUInt(257); p.WriteUInt(258); p.WriteByte(0);
            p.WriteUInt(42); p.WriteString(name); p.WriteUInt(1907); p.WriteByte(30); p.WriteByte(0xAA);
            p.WriteUShort(25000); p.WriteSingle(0); p.WriteSingle(0); p.WriteSingle(0); p.WriteString(""); p.WriteUInt(257); p.WriteUInt(258);
        });

        var reply = Sent(113);
        Assert.Equal(new[] { 9u, 42u }, new[] { reply.ReadUInt(), reply.ReadUInt() });
        Assert.Equal(answer, reply.ReadByte());
    }
}
