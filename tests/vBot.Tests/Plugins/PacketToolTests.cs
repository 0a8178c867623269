/*
 * Tests the packet tool against a real proxy that sits between a stub game client and a stub game
 * server. Every logged line reaches the test through the PacketLogger.LineLogged event. The
 * constructor starts the servers, the proxy and the logger, and Dispose undoes this in reverse.
 * Each test first loads a character config and sets the static filter and logging switches. It
 * then connects a session and polls the collected lines, or the tool's private controls, until the
 * expected text appears. The filter state is static and shared, so Dispose resets FilteredIds for
 * the next test.
 */
using vBot.Core;
using vBot.Core.Network;
using vBot.Tests.Network;
using vBot.xPacketTool.Components;
using vBot.xPacketTool.Views;
using Session = vBot.Stubs.GameClient.Program.Session;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The packet tool (025) on the proxy between the stand-in client and servers.</summary>
[Collection("Bot run loop")]
public class PacketToolTests : IDisposable
{
    /// <summary>
    /// The gateway and agent listeners of the stub server. Dispose stops all of them.
    /// </summary>
    readonly System.Net.Sockets.TcpListener[] _servers;
    readonly Proxy _proxy;
    /// <summary>
    /// Every line the logger raises, in arrival order. It is guarded by its own lock because OnLine
    /// and Lines() can run on different threads.
    /// </summary>
    readonly List<string> _lines = new();

    public PacketToolTests()
    {
        // Each test instance gets a fresh base path, so configs saved here do not mix with other
        // runs. Dispose restores the application directory.
        Kernel.BasePath = Path.Combine(Path.GetTempPath(), "vbot-tool-" + Guid.NewGuid().ToString("N"));
        ushort gateway = ProxyTests.FreePort(), agent = ProxyTests.FreePort();
        _servers = Stubs.GameServer.Program.Start(gateway, agent);
        _proxy = Kernel.Proxy = new Proxy("127.0.0.1", gateway, ProxyTests.FreePort());
        _proxy.Start();
        // The handler is subscribed before Start, so no line logged at startup is missed.
        PacketLogger.LineLogged += OnLine;
        PacketLogger.Start();
    }

    public void Dispose()
    {
        // Unsubscribing first stops lines from a connection that is still closing from reaching a
        // disposed test.
        PacketLogger.LineLogged -= OnLine;
        PacketLogger.FilteredIds = new List<ushort>();
        Kernel.BasePath = AppContext.BaseDirectory;
        _proxy.Stop();
        foreach (var server in _servers)
            server.Stop();
    }

    void OnLine(string line)
    {
        // Takes the same lock as Lines(), so a snapshot is never taken while an append is half
        // done.
        lock (_lines) _lines.Add(line);
    }

    string[] Lines() { lock (_lines) return _lines.ToArray(); }

    /// <summary>
    /// Polls the condition for up to 10 seconds through UiPump.Until and returns false if it never
    /// holds.
    /// </summary>
    static bool Within(Func<bool> condition) => UiPump.Until(condition, 10000);

    Session Enter(string user, string character)
    {
        // The password is the user name reversed, for example "tool" gives "loot".
        var session = new Session(user, new string(user.Reverse().ToArray()), character);
        session.Connect(_proxy.Port);
        // Waits up to 10 seconds for the session to reach the world or to end. The caller checks
        // InWorld.IsSet to tell these apart.
        WaitHandle.WaitAny(new[] { session.InWorld.WaitHandle, session.Ended.WaitHandle }, 10000);
        return session;
    }

    [Fact]
    public void PacketsPassingTheProxyAreLoggedByDirectionOpcodeAndBytesWithTheFilters()
    {
        PlayerConfig.Load("tool_1");
        PacketFilterSettings.LogClientPackets = true;
        PacketFilterSettings.LogServerPackets = true;
        PacketFilterSettings.AutoFilter = true;
        // 0x3020 goes on the ignore list and is expected to be absent from the log later.
        PacketFilterSettings.AddIgnoredPacket(0x3020);
        // Pushes the saved filter settings into the logger before any packet flows.
        EditModeForm.LoadFiltersFromConfig();
        PacketLogger.ShowBytes = true;

        Assert.True(Enter("tool", "tool_1").InWorld.IsSet);

        // The first server line is awaited before the other lines are checked, because logging is
        // asynchronous to the test.
        Assert.True(Within(() => Lines().Any(l => l.StartsWith("Server→Client Opcode=0x3013, Payload="))));
        // With ShowBytes on, the client's 0x7001 line carries the exact payload bytes in uppercase
        // hex pairs.
        Assert.Contains(Lines(), l => l.StartsWith("Client→Server Opcode=0x7001, Payload=06 00 74 6F 6F 6C 5F 31"));
        Assert.DoesNotContain(Lines(), l => l.Contains("Opcode=0x3020"));
        // The ignored id survives in the settings as the only entry.
        Assert.Equal(new List<ushort> { 0x3020 }, PacketFilterSettings.IgnoredPacketIds);
    }

    [Fact]
    public void APacketTypedInTheToolGoesToTheServerAndItsAnswerShows()
    {
        PlayerConfig.Load("tool_2");
        PacketFilterSettings.LogServerPackets = true;
        PacketFilterSettings.LogClientPackets = false;
        PacketFilterSettings.AutoFilter = true;
        // Saving an empty list first clears filters left by earlier runs, so every server opcode
        // is logged.
        EditModeForm.SaveFiltersSafely(new List<ushort>());
        EditModeForm.LoadFiltersFromConfig();
        PacketLogger.ShowBytes = true;
        Assert.True(Enter("tools", "tools_2").InWorld.IsSet);

        // Logs a packet typed into the tool. ParseBytes accepts lowercase hex, and the logged line
        // normalises "0A ff" to "0A FF".
        PacketLogger.LogPacket(0x7050, DesktopForm.ParseBytes("0A ff"), false, PacketDestination.Server);

        Assert.Contains("[Send→Server] Opcode=0x7050, Payload=0A FF", Lines());
        // The stub server answers 0x7050 with 0xB050 and puts 01 in front of the echoed payload:
        // 0A FF becomes 01 0A FF.
        Assert.True(Within(() => Lines().Contains("Server→Client Opcode=0xB050, Payload=01 0A FF")));
    }

    /// <summary>
    /// Reads a private instance field by reflection. A misspelled name gives null from GetField and
    /// then a NullReferenceException.
    /// </summary>
    static T Field<T>(Control view, string name) => (T)view.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(view);

    [Fact]
    public void TheBoxesAndListComeBackWhenTheCharacterLoadsAfterARestartAndASentPacketsAnswerShows()
    {
        // The first view stores the server box, the exclude mode and the 3020 filter in config
        // "toolv_2".
        PlayerConfig.Load("toolv_2");
        var view = new vBot.xPacketTool.PacketToolPlugin().View;
        Field<CheckBox>(view, "checkServer").Checked = true;
        Field<CheckBox>(view, "checkExclude").Checked = true;
        Field<TextBox>(view, "textFilterOpcode").Text = "3020";
        Field<Button>(view, "buttonAddFilter").PerformClick();

        // A restart: the view is built while the character loads, before its config does.
        view.Dispose();
        // The logger's static state is reset, so any restored values can only come from the
        // config.
        PacketLogger.LogEnabled = false;
        PacketLogger.FilteredIds = new List<ushort>();
        PlayerConfig.Load("nobody");
        // The view is built while an unrelated character "nobody" is loaded. The restored state
        // therefore has to arrive after "toolv_2" loads.
        view = new vBot.xPacketTool.PacketToolPlugin().View;
        PlayerConfig.Load("toolv_2");
        Assert.True(Enter("toolv", "toolv_2").InWorld.IsSet);
        Assert.True(Within(() => Field<CheckBox>(view, "checkServer").Checked && Field<CheckBox>(view, "checkExclude").Checked));
        // The typed text "3020" is listed with a 0x prefix.
        Assert.Equal(new[] { "0x3020" }, Field<ListBox>(view, "listFilters").Items.Cast<string>());

        // Opcode 7151 sent from the view should be answered as 0xB151 in the view's own log list.
        Field<TextBox>(view, "textOpcode").Text = "7151";
        Field<Button>(view, "buttonSend").PerformClick();
        var log = Field<ListBox>(view, "listLog");
        Assert.True(Within(() => log.Items.Cast<string>().Any(l => l.StartsWith("Server→Client Opcode=0xB151"))));
        view.Dispose();
    }

    [Theory]
    [InlineData(true, false, true)]   // exclude list: other opcodes show
    [InlineData(true, true, false)]   // exclude list: a listed opcode is hidden
    [InlineData(false, true, true)]   // include-only list: a listed opcode shows
    [InlineData(false, false, false)] // include-only list: others are hidden
    public void TheOpcodeListHidesOrKeepsOnlyItsOpcodes(bool excludeMode, bool listed, bool shown)
    {
        PlayerConfig.Load("tool_3");
        PacketFilterSettings.LogServerPackets = true;
        // LogEnabled is the mode switch here: true makes FilteredIds an exclude list, false makes
        // it an include-only list.
        PacketLogger.LogEnabled = excludeMode;
        PacketLogger.FilteredIds = new List<ushort> { 0x3013 };
        PacketLogger.ShowBytes = false;

        // For example, exclude mode with a listed id writes 0x3013, which is on the list, so the
        // line is hidden and the count is 0.
        PacketLogger.WritePacketLog(listed ? (ushort)0x3013 : (ushort)0x3020, PacketDestination.Server, new byte[] { 1 });

        // With ShowBytes off, the line has no Payload part. Lines from the live connection can be
        // told apart because none are expected here.
        Assert.Equal(shown ? 1 : 0, Lines().Count(l => l.StartsWith("Server→Client Opcode=0x30") && !l.Contains("Payload")));
    }

    [Fact]
    public void SavedFiltersAreLoadedBack()
    {
        PlayerConfig.Load("tool_4");
        PacketLogger.LogEnabled = false;
        PacketLogger.FilteredIds = new List<ushort> { 0x7021, 0x3056 };
        // Saves both the mode and the ids. They are then overwritten, so that loading must bring
        // them back.
        EditModeForm.SaveFiltersToConfig();
        PacketLogger.LogEnabled = true;
        PacketLogger.FilteredIds = new List<ushort>();

        EditModeForm.LoadFiltersFromConfig();

        // For example, mode false with ids 0x7021 and 0x3056 comes back unchanged and in order.
        Assert.False(PacketLogger.LogEnabled);
        Assert.Equal(new List<ushort> { 0x7021, 0x3056 }, PacketLogger.FilteredIds);
    }
}
