/*
 * Tests the notifications plug-in: alarms raised from fired events, the unique-monster selection
 * dialog, and the view's settings restored after a restart. The constructor makes a new temp
 * directory the Kernel.BasePath with its own settings file and loads the sample client data and
 * Nina's player config. It then subscribes OnAlarm to record alarm names in order and initializes
 * the plug-in. Dispose unsubscribes, flushes the player config and restores the globals. An alarm
 * fires only when both the master Enabled key and that alarm's own key are set, which Enable
 * writes.
 */
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Notifications;
using vBot.Notifications.Components;
using vBot.Notifications.Views;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>
/// The plug-in registers its handlers under names from a hidden string table, whose stand-in
/// gives the id as text; the tests fire those names as the world model would.
/// </summary>
[Collection("Core statics")]
public class NotificationsTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-notifications-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _alarms = new();

    public NotificationsTests()
    {
        Directory.CreateDirectory(_dir);
        Kernel.BasePath = _dir;
        GlobalConfig.Load(Path.Combine(_dir, "settings.json"));
        ReferenceManager.Load(FindSample());
        PlayerConfig.Load("Nina");
        Game.Player = new Player { Name = "Nina", UniqueId = 7 };
        NotificationManager.AlarmRaised += OnAlarm;
        new NotificationPlugin().Initialize();
    }

    public void Dispose()
    {
        NotificationManager.AlarmRaised -= OnAlarm;
        // Called while BasePath still points at this test's directory.
        PlayerConfig.FlushAndSuspendSave();
        Game.Player = null;
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    private void OnAlarm(string alarm, string text) => _alarms.Add(alarm);

    /// <summary>
    /// Walks up from the output directory until a data/SampleClient folder turns up, and throws
    /// once it passes the root without finding one.
    /// </summary>
    private static string FindSample()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, "data", "SampleClient")))
                return Path.Combine(dir.FullName, "data", "SampleClient");
        throw new DirectoryNotFoundException("data/SampleClient");
    }

    private static void Enable(params string[] alarms)
    {
        // Alarm keys are KeyPrefix plus the alarm name, and Enabled is the master switch.
        PlayerConfig.Set(NotificationManager.KeyPrefix + "Enabled", true);
        foreach (var alarm in alarms)
            PlayerConfig.Set(NotificationManager.KeyPrefix + alarm, true);
    }

    [Fact]
    public void WithAlarmsOnAUniqueSpawnAPrivateMessageAnAlchemyResultAndAFullInventoryEachRaiseTheirAlarm()
    {
        Enable("UniqueMonsterAlarm1", "PrivateMessage", "AlchemySuccess", "AlchemyFailure", NotificationManager.InventoryFullAlarm);
        // Only monster id 1933 is watched.
        PlayerConfig.SetArray(NotificationManager.KeyPrefix + "UniqueMonsters", new[] { 1933u });

        var unique = new SpawnedMonster { UniqueId = 100, Id = 1933, Rarity = MonsterRarity.Unique };
        EventManager.FireEvent(StringTable.Get(11043), unique);
        // The same object (unique id 100) is fired a second time.
        EventManager.FireEvent(StringTable.Get(11043), unique);
        EventManager.FireEvent(StringTable.Get(11226), "bob", "hello", ChatType.Private);
        EventManager.FireEvent(StringTable.Get(11226), "bob", "hello", ChatType.Party);
        var before = new InventoryItem { Slot = 13, ItemId = 5, OptLevel = 3 };
        // OptLevel rising from 3 to 4 is expected to count as a success and dropping to 0 as a
        // failure, each raising its own alarm.
        EventManager.FireEvent(StringTable.Get(11189), before, new InventoryItem { Slot = 13, ItemId = 5, OptLevel = 4 }, AlchemyType.Elixir);
        EventManager.FireEvent(StringTable.Get(11189), before, new InventoryItem { Slot = 13, ItemId = 5, OptLevel = 0 }, AlchemyType.Elixir);
        EventManager.FireEvent(StringTable.Get(10762));

        // The unique alarms once per spawn; party chat raises nothing.
        Assert.Equal(new[] { "UniqueMonsterAlarm1", "PrivateMessage", "AlchemySuccess", "AlchemyFailure", "InventoryFull" }, _alarms);
        // Records keeps a text line for each notification, and only the end of the line is
        // matched.
        Assert.Contains(NotificationManager.Records, r => r.EndsWith("Private message from bob: hello"));
    }

    [Fact]
    public void NoAlarmIsRaisedWhileAlarmsAreOffOrTheAlarmsOwnBoxIsOff()
    {
        // Here PrivateMessage is on but the master switch is off; Enable() with no names then
        // turns on only the master switch, so the inventory alarm's own key stays off and neither
        // event raises anything.
        PlayerConfig.Set(NotificationManager.KeyPrefix + "PrivateMessage", true);
        EventManager.FireEvent(StringTable.Get(11226), "bob", "hello", ChatType.Private);
        Enable();
        EventManager.FireEvent(StringTable.Get(10762));
        Assert.Empty(_alarms);
    }

    [Fact]
    public void UniqueMonsterDialogReturnsTheTickedMonstersAndSelectAllTicksEveryRow()
    {
        using var dialog = new UniqueMonsterSelectionDialog();
        dialog.Show();
        // Of the two ids given, only 1933 comes back after OK.
        dialog.SetSelectedIds(new List<uint> { 1933, 999 });
        var buttons = All(dialog).OfType<Button>().ToList();
        buttons.Single(b => b.Text == "OK").PerformClick();
        Assert.Equal(new[] { 1933u }, dialog.SelectedIds);

        using var other = new UniqueMonsterSelectionDialog();
        other.Show();
        // Select All on a second, fresh dialog ticks every catalog row, so the checked count
        // equals the item count.
        All(other).OfType<Button>().Single(b => b.Text == "Select All").PerformClick();
        var catalog = All(other).OfType<CheckedListBox>().Single();
        Assert.NotEmpty(catalog.Items);
        Assert.Equal(catalog.Items.Count, catalog.CheckedItems.Count);
    }

    [Fact]
    public void TheTabTickedBeforeARestartShowsItsAlarmsRepeatsAndWatchedMonstersWhenTheCharacterEntersTheGame()
    {
        var view = new Main();
        // Ticks the master and PrivateMessage boxes, picks a repeat count of Three and saves two
        // watched monster ids, all under Nina's config.
        foreach (var box in All(view).OfType<CheckBox>().Where(b => b.Text is "Enable alarms" or "PrivateMessage"))
            box.Checked = true;
        All(view).OfType<ComboBox>().Single().SelectedItem = SoundRepeatCount.Three;
        PlayerConfig.SetArray(NotificationManager.KeyPrefix + "UniqueMonsters", new[] { 1933u, 1934u });

        // The flush saves Nina's settings before the config switches to a name that has none.
        PlayerConfig.FlushAndSuspendSave();
        PlayerConfig.Load("Nobody"); // after a restart the view is built before the character's config loads
        var again = new Main();
        PlayerConfig.Load("Nina");
        // OnEnterGame makes the view that was already built read Nina's config: both boxes ticked,
        // Three selected and two watched ids.
        EventManager.FireEvent("OnEnterGame");

        Assert.Equal(new[] { "Enable alarms", "PrivateMessage" }, All(again).OfType<CheckBox>().Where(b => b.Checked).Select(b => b.Text).OrderBy(t => t));
        Assert.Equal(SoundRepeatCount.Three, All(again).OfType<ComboBox>().Single().SelectedItem);
        Assert.Contains(All(again).OfType<Label>(), l => l.Text == "2 watched");
    }

    /// <summary>
    /// A depth-first walk over every nested control, because the controls being checked sit inside
    /// containers.
    /// </summary>
    private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
}
