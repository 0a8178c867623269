/*
 * Exercises ScriptRecorder by sending server packets through DefaultTests.FromServer and events
 * through EventManager, then reading the lines in its private RichTextBox. InGame loads the sample
 * reference data, puts a player with UniqueId 9 at (6400, 800) into Game.Player and spawns NPC 77
 * with reference id 2000, so the recorder has an NPC to name. Private handlers are invoked through
 * Call. Modal prompts are answered by Answer, which fills and confirms dialogs on a WinForms timer
 * while the prompt blocks in its own message loop.
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Tests.Plugins;
using vBot.Views;
using Xunit;

namespace vBot.Tests.Program;

/// <summary>
/// The script recorder with the character in Game.Player and the sample client's reference data.
/// Lines whose tokens come from the hidden string table hold the stand-in's ids.
/// </summary>
[Collection("Bot run loop")]
public class ScriptRecorderTests
{
    /// <summary>
    /// Finds only non-public instance methods. An exception thrown by the handler arrives wrapped
    /// in a TargetInvocationException.
    /// </summary>
    static object Call(object owner, string name, params object[] args) =>
        owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(owner, args)!;

    static RichTextBox Box(ScriptRecorder recorder) => (RichTextBox)typeof(ScriptRecorder).GetField("scriptBox", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(recorder)!;

    /// <summary>
    /// Climbs from the test output folder until one of its ancestors holds data/SampleClient, so
    /// the path works at any build output depth. The search throws once it reaches the root without
    /// finding the folder.
    /// </summary>
    static string Sample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    /// <summary>Answers the next modal dialog: fill sets its fields, then OK is clicked.</summary>
    static string Answer(Func<string> prompt, params Action<Form>[] fills)
    {
        // Index of the next fill to use; each dialog that appears takes exactly one fill, in
        // order.
        int next = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // The last open form that is modal and visible is taken as the dialog on top.
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            // A non-null Tag marks a dialog that has already been answered, so a dialog still
            // closing on the next tick is not filled twice. Once all fills are used, later dialogs
            // are left alone.
            if (dialog == null || next >= fills.Length || dialog.Tag != null)
                return;
            // The Tag is set before the fill and the click, so a tick that arrives during them
            // skips this dialog.
            dialog.Tag = next;
            fills[next++](dialog);
            ((Button)dialog.AcceptButton).PerformClick();
        };
        // The timer starts before prompt runs because prompt blocks in ShowDialog, and the ticks
        // are delivered by that modal message loop on this thread. The timer is disposed when
        // Answer returns.
        timer.Start();
        return prompt();
    }

    static Player InGame()
    {
        ReferenceManager.Load(Sample());
        var player = new Player { Name = "Me", UniqueId = 9 };
        // The source position is the player position that the position editor and the spawn packet
        // use.
        player.Movement.Source = new Position(6400f, 800f);
        Game.Player = player;
        SpawnManager.Add(new SpawnedNpcNpc { UniqueId = 77, Id = 2000 });
        return player;
    }

    [Fact]
    public void RecordingWritesMovesTalkAndSpawnCommentsAndSavesTheScript()
    {
        Player player = InGame();
        using var recorder = new ScriptRecorder();
        recorder.Show();
        // The first refresh tick starts recording, as IsRecording confirms.
        Call(recorder, "OnRefreshTick", recorder, EventArgs.Empty);
        Assert.True(recorder.IsRecording);

        // The server's movement answers (the destination, then the start) and a spawn, through the core's handlers.
        Walk(new Position(6410.5f, 812.25f) { ZOffset = 3 });
        // A position built with region coordinates (1, 128) records those two numbers after x, y
        // and z: "move 100 200 5 1 128".
        Walk(new Position(1, 128, 100f, 200f, 5f));
        EventManager.FireEvent("OnTalkNpc", 77u, TalkOption.Store);
        // Spawns unique id 78 with reference id 2000, the same reference as NPC 77, at the
        // player's position. It is recorded as a comment naming that reference's code name.
        DefaultTests.FromServer(0x3015, p => { p.WriteByte(2); p.WriteUInt(78); p.WriteUInt(2000); Write(p, player.Position); });
        // Lets the recorder process queued UI work before its lines are read.
        Application.DoEvents();

        // The last, empty element comes from the text ending in a newline.
        Assert.Equal(new[] { "move 6410.5 812.25 3", "move 100 200 5 1 128", "// Talk to store: NPC_CH_POTION", "// Spawned bionic: NPC_CH_POTION", "" }, Box(recorder).Lines);

        // A second refresh tick stops recording, so the walk after it adds no line and the count
        // stays at 5.
        Call(recorder, "OnRefreshTick", recorder, EventArgs.Empty);
        Walk(new Position(6420f, 800f));
        Application.DoEvents();
        Assert.Equal(5, Box(recorder).Lines.Length);

        string file = Path.Combine(Path.GetTempPath(), "vbot-script-" + Guid.NewGuid().ToString("N") + ".lua");
        // Setting the private scriptName makes OnSaveClick write to this unique temp path.
        typeof(ScriptRecorder).GetField("scriptName", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(recorder, file);
        Call(recorder, "OnSaveClick", recorder, EventArgs.Empty);
        // The saved file must match the box text exactly.
        Assert.Equal(Box(recorder).Text, File.ReadAllText(file));
        Game.Player = null!;
    }

    [Fact]
    public void PromptsAddTheirLines()
    {
        Player player = InGame();
        using var recorder = new ScriptRecorder();
        recorder.Show();

        // Position editor: x and y come filled from the player (format id 6036); separators are id 6032.
        Assert.Equal($"move6032{6400f.ToString("6036")}6032{800f.ToString("6036")}60326067", Answer(() => (string)Call(recorder, "ShowPositionEditor", "move"), _ => { }));

        // Item count: the NPC picked from those in sight, then the count.
        string line = Answer(() => (string)Call(recorder, "PromptForItemCountLine"),
            dialog => dialog.Controls.OfType<ListBox>().Single().SelectedIndex = 0,
            dialog => dialog.Controls.OfType<TextBox>().Single().Text = "3");
        // The expected line is the exact text the prompt builds from the first NPC in sight and
        // the count 3.
        Assert.Equal("12793NPC_CH_POTION126343", line);

        // Talk: the NPC, the iterations, then one of its shop goods as the dialog line.
        line = Answer(() => (string)Call(recorder, "PromptForNpcDialogLine"),
            dialog => dialog.Controls.OfType<ListBox>().Single().SelectedIndex = 0,
            dialog => dialog.Controls.OfType<TextBox>().Single().Text = "2",
            dialog => dialog.Controls.OfType<ListBox>().Single().SelectedIndex = 1);
        // Two parts are joined here: the NPC part with 2 iterations, then the dialog part naming
        // the second entry of the list, which is the sample's potion package.
        Assert.Equal("15944NPC_CH_POTION161442" + "16144PACKAGE_ITEM_ETC_HP_POTION_01", line);

        // Command text: a blank distance still records the command; a distance gets its prefix.
        Assert.Equal("155061442415790", Answer(() => (string)Call(recorder, "PromptForCommandText"), _ => { }));
        // Typing 10 into the first text box appends a prefix and the value after the
        // blank-distance text above.
        Assert.Equal("15506144241579015529" + "10", Answer(() => (string)Call(recorder, "PromptForCommandText"), dialog => dialog.Controls.OfType<TextBox>().First().Text = "10"));

        // AppendFormattedText writes the text as the box's first line.
        Call(recorder, "AppendFormattedText", "move 1 2 3");
        Assert.Equal("move 1 2 3", Box(recorder).Lines[0]);
        Game.Player = null!;
    }

    [Fact]
    public void PlaybackStartsAndStopsFromTheRecorder()
    {
        Player player = InGame();
        using var recorder = new ScriptRecorder();
        recorder.Show();
        // A comment line plus one move to a point away from the player gives playback something to
        // run.
        Box(recorder).Text = "// far away\nmove 7000 900 0";

        // The first activation pauses the recorder and starts playback. The box then turns
        // read-only and ScriptManager reports Running.
        Call(recorder, "OnFormActivated", recorder, EventArgs.Empty);
        Assert.True(recorder.IsPaused);
        // The condition pumps messages on every check and is retried for up to 3 seconds.
        Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return Box(recorder).ReadOnly && IsRunning(); }, 3000));

        // The second activation undoes the first: playback stops and the box becomes editable
        // again.
        Call(recorder, "OnFormActivated", recorder, EventArgs.Empty);
        Assert.False(recorder.IsPaused);
        Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return !IsRunning() && !Box(recorder).ReadOnly; }, 3000));
        Game.Player = null!;
    }

    /// <summary>
    /// Writes the player's UniqueId 9 and a byte, then the destination, then the current position
    /// as the start, matching the order the recorder expects.
    /// </summary>
    static void Walk(Position to) => DefaultTests.FromServer(0xB021, p => { p.WriteUInt(9); p.WriteByte(1); Write(p, to); Write(p, Game.Player.Position); });

    /// <summary>
    /// Field order matters to the reader: the region id as a ushort, then X, Y and Z as singles.
    /// </summary>
    static void Write(Packet p, Position at)
    {
        p.WriteUShort(at.Region.Id);
        p.WriteSingle(at.X);
        p.WriteSingle(at.Y);
        p.WriteSingle(at.Z);
    }

    /// <summary>
    /// Reads the static Running property of vBot.ScriptManager by reflection. It throws if that
    /// type or property is not found.
    /// </summary>
    static bool IsRunning() => (bool)typeof(ScriptRecorder).Assembly.GetType("vBot.ScriptManager")!.GetProperty("Running")!.GetValue(null)!;
}
