/*
 * Tests the Party plug-in against a stub game server reached through the proxy. The constructor
 * logs in as "alice_2", waits until the game is ready and then wraps the server-side OnPacketSend
 * so that every packet sent toward the server is also collected. Only after that does it
 * initialise the plug-in, so the plug-in's own sends are captured. Sent() waits for a collected
 * opcode and returns a locked copy. FromServer() feeds a built packet straight into
 * PacketManager's private handler as if it came from the server. The view tests drive private
 * members of the forms by reflection and read saved options back through a second, freshly loaded
 * view.
 */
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
using vBot.Party.Views;
using vBot.Tests.Network;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Party plug-in, started as the program starts it, against the stand-in game server.</summary>
[Collection("Bot run loop")]
public class PartyTests : IDisposable
{
    /// <summary>
    /// The stub server's listeners. Dispose stops all of them.
    /// </summary>
    readonly TcpListener[] _servers;
    readonly Proxy _proxy;
    /// <summary>
    /// Packets sent toward the server since the last Sent() call. It is filled from the proxy's
    /// send callback and guarded by its own lock.
    /// </summary>
    readonly List<Packet> _sent = new();

    public PartyTests()
    {
        // Walks up from the build output to the first ancestor that holds data/SampleClient and
        // loads its reference data. If no ancestor has it, nothing is loaded.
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
        // The session's Refusal text becomes the failure message if the login does not reach the
        // world within 10 seconds.
        Assert.True(session.InWorld.Wait(10000), session.Refusal);
        // The config is loaded only after Game.Ready, so the character's options apply to the
        // loaded game state.
        Assert.True(Within(() => Game.Ready));
        PlayerConfig.Load("alice_2");
        var send = _proxy.Server.OnPacketSend;
        // The previous callback still runs first, so the proxy keeps forwarding. The copy in _sent
        // is only a side record.
        _proxy.Server.OnPacketSend = (net, packet) => { send?.Invoke(net, packet); lock (_sent) _sent.Add(packet); };
        // The plug-in is initialised last, after the hook is in place.
        new PartyPlugin().Initialize();
    }

    public void Dispose()
    {
        // Turns off the option the invitation test switches on, so later tests start without it.
        PlayerConfig.Set("34283", false);
        Game.Party?.Clear();
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    /// <summary>
    /// Waits up to 3000 ms by default and delegates to InventoryTests.Within, which takes the time
    /// first.
    /// </summary>
    static bool Within(Func<bool> condition, int ms = 3000) => InventoryTests.Within(ms, condition);

    Packet Sent(ushort opcode)
    {
        // Fails the test if no packet with the opcode is sent within the default wait.
        Assert.True(Within(() => { lock (_sent) return _sent.Any(p => p.Opcode == opcode); }));
        lock (_sent)
        {
            // If the opcode was sent more than once, the last one is taken.
            var packet = _sent.Last(p => p.Opcode == opcode);
            // Clears every captured packet, not only this opcode, so the next call sees only newer
            // sends.
            _sent.Clear();
            // The packet is rebuilt from its bytes and locked before the caller reads it. This
            // keeps the caller's reads independent of the captured instance.
            var copy = new Packet(opcode, false, packet.GetBytes());
            copy.Lock();
            return copy;
        }
    }

    static void FromServer(ushort opcode, Action<Packet> write)
    {
        var packet = new Packet(opcode);
        write(packet);
        // Calls the private static PacketManager.HandlePacket with PacketDestination.Client, the
        // direction taken by server packets. It runs synchronously on the test thread.
        typeof(PacketManager).GetMethod("HandlePacket", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { new Packet(opcode, false, packet.GetBytes()), PacketDestination.Client });
    }

    [Fact]
    public void InvitationIsRefusedOrAcceptedByTheAcceptList()
    {
        SpawnedPlayer stranger = null;
        // Waits until the player named "Stranger" from the stub server has spawned.
        Assert.True(Within(() => SpawnManager.TryGetEntity<SpawnedPlayer>(p => p.Name == "Stranger", out stranger)));
        // The keys "34283", "33831" and "PartyInvitationOption" are used as they stand. Only their
        // effect on the answer is tested.
        PlayerConfig.Set("34283", true);
        PlayerConfig.Set("33831", "Someone");
        PlayerConfig.Set("PartyInvitationOption", true);

        Game.SelectEntity(stranger);
        // With the list holding only "Someone", selecting Stranger makes the plug-in send 0x3080
        // starting with bytes 1 and 0, and no party forms.
        var refusal = Sent(0x3080);
        Assert.Equal(new byte[] { 1, 0 }, new[] { refusal.ReadByte(), refusal.ReadByte() });
        Assert.False(Game.Party?.IsInParty == true);

        // The list now holds "stranger" in lowercase after a "!" separator, and the invitation
        // from "Stranger" is accepted, so matching ignores case.
        PlayerConfig.Set("33831", "someone! stranger");
        Game.SelectEntity(stranger);
        // The roster is published before its leader is set.
        Assert.True(Within(() => Game.Party?.Members.Count == 2 && Game.Party.Leader != null));
        Assert.Equal("Stranger", Game.Party.Leader.Name);
    }

    [Fact]
    public void MatchingEntryIsListedPagedJoinedAndUnlistedAndAJoinRequestIsAnsweredByTheRules()
    {
        // The entry's purpose, level range 1 to 20, auto-accept and allowed mastery 257 are all
        // taken from config when CreateEntry runs.
        PlayerConfig.Set("PartyMatching.Purpose", (byte)1);
        PlayerConfig.Set("PartyMatching.MinLevel", (byte)1);
        PlayerConfig.Set("PartyMatching.MaxLevel", (byte)20);
        PlayerConfig.Set("PartyMatching.IsAutoAccepting", true);
        PlayerConfig.Set("PartyMatching.AlwaysReply", false);
        PlayerConfig.Set("PartyMatching.AllowedMasteries", "257");
        var matcher = PartyBootstrap.PartyMatching;

        matcher.CreateEntry();
        Assert.True(Within(() => matcher.isListed));
        // The stand-in's other player asks to join our entry; the rules (mastery 257 allowed) accept him.
        Assert.True(Within(() => Game.Party?.Members.Count == 2));

        matcher.RequestPage(0);
        // The first page holds exactly one entry, our own, identified by partyId.
        Assert.True(Within(() => matcher.Page?.Members.SingleOrDefault()?.Id == matcher.partyId));
        Assert.Equal(20, matcher.Page.Members[0].Class);
        var id = matcher.partyId;
        // An id not on the current page is refused without sending anything, while the listed id
        // sends 0x706D carrying that id.
        Assert.False(matcher.Join(12345));
        Assert.True(matcher.Join((int)id));
        Assert.Equal(id, Sent(0x706D).ReadUInt());
        matcher.RequestPage(1);
        // Page 1 has no entries, and PageIndex follows the request.
        Assert.True(Within(() => matcher.PageIndex == 1 && matcher.Page.Members.Count == 0));

        matcher.Reset();
        // Reset unlists the entry by sending 0x706B with the same id, and page 0 is then empty.
        Assert.Equal(id, Sent(0x706B).ReadUInt());
        matcher.RequestPage(0);
        Assert.True(Within(() => matcher.PageIndex == 0 && matcher.Page.Members.Count == 0));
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
        // Both "Bob" cases match "bob" in "bob!Carl" regardless of case. "Eve" matches nothing.
        PlayerConfig.Set("Defiance.PartyFarming.Party.Blacklist", "bob!Carl");
        // Traced answers: Bob with no mastery rule or with "257,258" gets 1. Bob with "300", which
        // the request's 257 and 258 do not meet, gets 2. Eve gets 2.
        PlayerConfig.Set("PartyMatching.AllowedMasteries", masteries);

        FromServer(103, p =>
        {
            // A request with opcode 103 built field by field. Its first two uints, 9 and 42, are
            // expected to be echoed at the start of the reply.
            p.WriteUInt(9); p.WriteUInt(42); p.WriteUInt(0); p.WriteUInt(257); p.WriteUInt(258); p.WriteByte(0);
            p.WriteUInt(42); p.WriteString(name); p.WriteUInt(1907); p.WriteByte(30); p.WriteByte(0xAA);
            p.WriteUShort(25000); p.WriteSingle(0); p.WriteSingle(0); p.WriteSingle(0); p.WriteString(""); p.WriteUInt(257); p.WriteUInt(258);
        });

        // With AlwaysReply on, a reply with opcode 113 is sent in every case.
        var reply = Sent(113);
        Assert.Equal(new[] { 9u, 42u }, new[] { reply.ReadUInt(), reply.ReadUInt() });
        Assert.Equal(answer, reply.ReadByte());
    }

    /// <summary>
    /// Reads an instance field, public or private, by reflection. A missing name fails with a
    /// NullReferenceException.
    /// </summary>
    static T F<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(o);

    /// <summary>
    /// Picks the first private or public instance method with the given name and number of
    /// arguments. Overloads that differ only in parameter types are not told apart.
    /// </summary>
    static object Call(object o, string name, params object[] args) => o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
        .First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);

    static Main LoadedView()
    {
        var view = new Main();
        // LoadAll is called explicitly, so the view shows the saved config without being shown on
        // screen.
        Call(view, "LoadAll");
        return view;
    }

    [Fact]
    public void PartyOptionsAreSavedAndReadBack()
    {
        var view = LoadedView();
        foreach (var box in new[] { "autoFollowCheckBox", "reviveCheckBox", "hideDeadCheckBox", "acceptInvitesCheck", "autoSaveCheckBox" })
            F<CheckBox>(view, box).Checked = true;

        // A second view reading the same config stands in for the next start.
        var again = LoadedView();
        Assert.All(new[] { "autoFollowCheckBox", "reviveCheckBox", "hideDeadCheckBox", "acceptInvitesCheck", "autoSaveCheckBox" }, box => Assert.True(F<CheckBox>(again, box).Checked, box));
        // cureCheckBox was never ticked and stays off, so ticking the other boxes did not switch
        // it on.
        Assert.False(F<CheckBox>(again, "cureCheckBox").Checked);
    }

    [Fact]
    public void AutoFormDialogSetsPurposeLevelRangeAndTitle()
    {
        using var form = new AutoFormParty();
        var hunting = F<RadioButton>(form, "radioButtonExpHunting");
        hunting.Checked = true;
        F<NumericUpDown>(form, "numericUpDownMinLevel").Value = 20;
        F<NumericUpDown>(form, "numericUpDownMaxLevel").Value = 40;
        F<TextBox>(form, "textBoxLootMembers").Text = "Bob, Eve";
        // The null and EventArgs.Empty make up the two-parameter click handler signature that Call
        // matches on.
        Call(form, "OnOkClick", null, EventArgs.Empty);

        var entry = new vBot.Party.Bundle.PartyMatching.Objects.PartyConfig();
        // A new PartyConfig reads the purpose saved by OK. It should match the hunting radio
        // button's Tag converted to an int and then to a byte.
        Assert.Equal((vBot.Core.Objects.Party.PartyPurpose)(byte)Convert.ToInt32(hunting.Tag), entry.Purpose);
        Assert.Equal((20, 40, "Bob, Eve"), (entry.MinLevel, entry.MaxLevel, entry.DefaultName));
    }

    [Fact]
    public void BuffingMembersGroupsAndBuffsAreSavedAndReadBack()
    {
        var view = LoadedView();
        F<ListView>(view, "assignedListView").Items.Add("Tanks", "Tanks", 0);
        // The group list is saved before the member is added, so the member can be assigned to
        // "Tanks".
        Call(view, "SaveGroupList");
        Call(view, "AddMemberToGroup", new vBot.Core.Objects.Party.PartyMember { Name = "Bob" });
        // The buffs are added to the one member in the private list, then saved with SaveMembers.
        F<List<BuffingPartyMember>>(view, "buffingMembers").Single().Buffs.AddRange(new uint[] { 1, 3 });
        Call(view, "SaveMembers");

        var again = LoadedView();
        var bob = F<List<BuffingPartyMember>>(again, "buffingMembers").Single();
        // The reloaded view's selected group item supplies the group name that Bob's record must
        // carry.
        var group = F<ListViewItem>(again, "selectedItem").Text;
        Assert.Equal(("Bob", group, "1,3"), (bob.Name, bob.Group, string.Join(",", bob.Buffs)));
        var groups = F<ListView>(again, "assignedListView").Items;
        Assert.True(groups.ContainsKey("Tanks"));
        // The second column of the group row reads "1", one member for Bob.
        Assert.Equal("1", groups[group].SubItems[1].Text);
    }
}
