/*
 * Checks the log plug-in's view as fed by Log.Notify. Lines appear with their level tag, and
 * per-category filters drop lines while they are off. The OnClearLogs event empties the view,
 * lines can also go to a per-character file, and the box is trimmed once it grows long. Lines
 * reach the box through polling with UiPump, so every check waits with Shows or UiPump.Until
 * rather than reading the box at once.
 */
extern alias LogPart;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects;
using LogPlugin = LogPart::vBot.Log.LogPlugin;
using LogSettings = LogPart::vBot.Log.LogSettings;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The log view (021) as the program shows it: fed by every log line through the core's Logger.</summary>
[Collection("Bot run loop")]
public class LogPluginTests
{
    // The plug-in's view as the main window takes it; each test makes its own (on its thread) by
    // disposing it at the end, and the new one takes over the Logger registrations.
    static RichTextBox Box(Control view) => view.Controls.OfType<RichTextBox>().Single();

    /// <summary>
    /// Matches on the line's ending, so whatever precedes the text on each line doesn't matter.
    /// </summary>
    static bool Shows(Control view, string line) => UiPump.Until(() => Box(view).Lines.Any(l => l.EndsWith(line)));

    [Fact]
    public void LogLinesShowFiltersHideCategoriesAndClearEmptiesTheView()
    {
        using var view = new LogPlugin().View;
        Log.Notify("Cavebot: walking to waypoint 3");
        Assert.True(Shows(view, "[INFO] Cavebot: walking to waypoint 3"));

        // Both lines sent while Combat is off are expected to be absent, including the one sent
        // without a category.
        LogFilterState.Set(LogCategory.Combat, false);
        Log.Notify(LogCategory.Combat, "Hit the monster for 12");
        Log.Notify("Party invitation from bob");
        LogFilterState.Set(LogCategory.Combat, true);
        Log.Notify(LogCategory.Combat, "Hit the monster for 14");
        // Waiting for the 14 line first orders the checks: once it shows, the earlier lines would
        // have shown too had they been kept.
        Assert.True(Shows(view, "] Hit the monster for 14"));
        Assert.DoesNotContain("for 12", Box(view).Text);
        Assert.DoesNotContain("invitation", Box(view).Text);

        // Clearing is triggered through the event manager rather than the view, and the box is
        // read right away without polling.
        EventManager.FireEvent("OnClearLogs");
        Assert.Equal(string.Empty, Box(view).Text);
    }

    [Fact]
    public void WithSaveToFileLinesGoToTheCharactersFile()
    {
        // The file is named after the player and lies in a Logs folder beside the executable;
        // deleting it first makes the later existence check meaningful.
        var file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Logs", "tester_1.txt");
        File.Delete(file);
        using var view = new LogPlugin().View;
        Game.Player = new Player { Name = "tester_1" };
        // A config under a new temp name is loaded before SaveToFile is set; finally switches
        // SaveToFile off again and clears the player.
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-log-" + Guid.NewGuid().ToString("N") + ".json"));
        LogSettings.SaveToFile = true;
        try
        {
            Log.Notify("Loot: picked up a sword");
            Assert.True(UiPump.Until(() => File.Exists(file) && File.ReadAllText(file).Contains("[INFO] Loot: picked up a sword" + Environment.NewLine)));
        }
        finally
        {
            LogSettings.SaveToFile = false;
            Game.Player = null;
        }
    }

    [Fact]
    public void PastFiveHundredLinesTheOldestAreTrimmedTo250()
    {
        using var view = new LogPlugin().View;
        for (var i = 1; i <= 620; i++)
            Log.Notify($"trim line {i}");

        Assert.True(Shows(view, "trim line 620"));
        var lines = Box(view).Lines.Where(l => l.Length > 0).ToArray();
        Assert.Equal(250, lines.Length);
        Assert.EndsWith("trim line 371", lines[0]);
    }
}
