/*
 * Tests the conditions plugin through ConditionManager's statics. It covers saving a condition and
 * loading it back, the monitor running action steps once the game is entered, skipping removed and
 * disabled conditions, and the private comparison, experience and cooldown checks, which are
 * reached by reflection. Each test gets a fresh temporary base path and a player at 30 of 100
 * health, so a "below 50 percent" condition holds from the start. Log lines that contain
 * "[Condition]" are captured from EventManager.EventFired, and the assertions search them. Dispose
 * stops the manager and resets the Game and Kernel statics, so the class sits in the "Core
 * statics" collection, which xUnit never runs in parallel with itself.
 */
using System.Reflection;
using vBot.Conditions;
using vBot.Conditions.Components;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Objects;
using Xunit;

namespace vBot.Tests.Plugins;

[Collection("Core statics")]
public class ConditionsTests : IDisposable
{
    /// <summary>
    /// A unique directory per test instance; xUnit builds a new instance for every test, so each
    /// one starts with an empty Data folder.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "vbot-conditions-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Guarded by a lock because the monitor adds log lines on its own thread while the test thread
    /// reads them.
    /// </summary>
    private readonly List<string> _lines = new();

    public ConditionsTests()
    {
        Directory.CreateDirectory(_dir);
        // Set before Initialize, so the plugin's files land under the temporary directory, for
        // example Data/Conditions/<profile>_<name>.json.
        Kernel.BasePath = _dir;
        // 30 of 100 is 30 percent, below the 50 used by LowHp, so that condition is met without
        // any further change.
        Game.Player = new Player { Name = "Carl", Health = 30, MaximumHealth = 100 };
        new ConditionsPlugin().Initialize();
        EventManager.EventFired += OnFired;
    }

    public void Dispose()
    {
        EventManager.EventFired -= OnFired;
        // Stops any monitor a test started before the shared statics are reset for the next test.
        ConditionManager.Stop();
        Game.Ready = false;
        Game.Player = null;
        Kernel.BasePath = AppContext.BaseDirectory;
    }

    private void OnFired(string name, object[] args)
    {
        // `args?.Length > 0` is false when args is null, so events without arguments, or whose
        // first argument is not a string, are ignored.
        if (args?.Length > 0 && args[0] is string line && line.Contains("[Condition]"))
            lock (_lines) _lines.Add(line);
    }

    /// <summary>
    /// Filters a copy taken under the lock, so the caller can enumerate it while the monitor keeps
    /// appending.
    /// </summary>
    private string[] Lines(string part) { lock (_lines) return _lines.Where(l => l.Contains(part)).ToArray(); }

    /// <summary>
    /// Met by the test player (30 &lt; 50). The first step's 1 s delay produces a "Waiting 1s" line
    /// that must fall between the two Notify steps.
    /// </summary>
    private static Condition LowHp(int cooldown) => new()
    {
        Name = "low hp",
        Type = ConditionType.PlayerHPPercentage,
        Operator = ConditionOperator.LessThan,
        Value = "50",
        CooldownSeconds = cooldown,
        ActionSteps = new List<ActionStep>
        {
            new() { Type = ActionType.Notify, SourceName = "first", DelaySeconds = 1 },
            new() { Type = ActionType.Notify, SourceName = "second" }
        }
    };

    /// <summary>
    /// Calls a private static ConditionManager method by name and casts its result. If no such
    /// method exists, GetMethod returns null and the call throws.
    /// </summary>
    private static T Call<T>(string method, params object[] args) =>
        (T)typeof(ConditionManager).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    [Fact]
    public void AnAddedConditionIsSavedInTheProfileAndCharacterFileAndComesBack()
    {
        ConditionManager.LoadSettings();
        ConditionManager.AddCondition(LowHp(30));
        // The file name combines the selected profile and the player's name.
        string file = Path.Combine(_dir, "Data", "Conditions", ProfileManager.SelectedProfile + "_Carl.json");
        Assert.True(File.Exists(file));

        // The second LoadSettings reads the file back, so the single result shows the file round
        // trip and not just the in-memory list.
        ConditionManager.LoadSettings();
        var loaded = Assert.Single(ConditionManager.GetConditions());
        Assert.Equal(("low hp", ConditionType.PlayerHPPercentage, 30), (loaded.Name, loaded.Type, loaded.CooldownSeconds));
        Assert.Equal(new[] { "first", "second" }, loaded.ActionSteps.Select(s => s.SourceName));
    }

    [Fact]
    public void OnEnteringTheGameTheMonitorRunsTheStepsInOrderWithTheirDelayAndTheCooldownHoldsARepeat()
    {
        ConditionManager.LoadSettings();
        // Enabled and Game.Ready are both set before OnEnterGame, the event the monitor is
        // expected to start on.
        ConditionManager.Settings.Enabled = true;
        ConditionManager.AddCondition(LowHp(60));
        Game.Ready = true;

        EventManager.FireEvent("OnEnterGame");
        Assert.True(ConditionManager.IsRunning);
        // Three seconds covers the 1 s step delay. With a 60 s cooldown no second run can fit, so
        // exactly one "Executing" line is expected.
        Thread.Sleep(3000);

        Assert.Single(Lines("Executing: low hp"));
        var first = Array.FindIndex(_lines.ToArray(), l => l.EndsWith("low hp: first"));
        var wait = Array.FindIndex(_lines.ToArray(), l => l.Contains("Waiting 1s before next step"));
        var second = Array.FindIndex(_lines.ToArray(), l => l.EndsWith("low hp: second"));
        // FindIndex gives -1 for a missing line, so the chain first < wait < second fails if any
        // of the three is absent or out of order; the message dumps every captured line.
        Assert.True(first >= 0 && first < wait && wait < second, string.Join("\n", _lines));
    }

    [Fact]
    public void RemovedAndDisabledConditionsDoNotRun()
    {
        ConditionManager.LoadSettings();
        ConditionManager.Settings.Enabled = true;
        // Cooldown 0, so only the removal, not a cooldown, can keep this condition from running.
        ConditionManager.AddCondition(LowHp(0));
        var disabled = LowHp(0);
        disabled.Name = "off";
        disabled.Enabled = false;
        ConditionManager.AddCondition(disabled);
        // Removes by the Id the manager holds, leaving only the disabled "off" condition.
        ConditionManager.RemoveConditionById(ConditionManager.GetConditions().First(c => c.Name == "low hp").Id);
        Assert.Equal(new[] { "off" }, ConditionManager.GetConditions().Select(c => c.Name));

        Game.Ready = true;
        // Started directly rather than through OnEnterGame. The 1.5 s sleep gives the monitor time
        // to evaluate, and it must log no "Executing" line.
        ConditionManager.Start();
        Thread.Sleep(1500);
        Assert.Empty(Lines("Executing"));
    }

    /// <summary>
    /// Numbers compare by value ("30" equals "30.0"), text ignores case ("abc" equals "ABC"),
    /// Between includes its bound (40 in 40..60), Contains ignores case, IsTrue and IsFalse read
    /// "1" and "0" without an expected value, and a non-number such as "x" never passes
    /// GreaterThan.
    /// </summary>
    [Theory]
    [InlineData("30", ConditionOperator.Equal, "30.0", "", true)]
    [InlineData("abc", ConditionOperator.Equal, "ABC", "", true)]
    [InlineData("30", ConditionOperator.NotEqual, "31", "", true)]
    [InlineData("30", ConditionOperator.GreaterThan, "30", "", false)]
    [InlineData("30", ConditionOperator.GreaterThanOrEqual, "30", "", true)]
    [InlineData("30", ConditionOperator.LessThan, "31", "", true)]
    [InlineData("31", ConditionOperator.LessThanOrEqual, "30", "", false)]
    [InlineData("40", ConditionOperator.Between, "40", "60", true)]
    [InlineData("61", ConditionOperator.Between, "40", "60", false)]
    [InlineData("Long Sword", ConditionOperator.Contains, "sword", "", true)]
    [InlineData("1", ConditionOperator.IsTrue, "", "", true)]
    [InlineData("0", ConditionOperator.IsFalse, "", "", true)]
    [InlineData("x", ConditionOperator.GreaterThan, "1", "", false)]
    public void OperatorsCompareNumbersByValueAndTextIgnoringCase(string value, ConditionOperator op, string expected, string value2, bool result)
    {
        Assert.Equal(result, Call<bool>("CompareValues", value, op, expected, value2));
    }

    [Fact]
    public void AnExperiencePercentConditionIsMetByTheLevelTablesPercent()
    {
        // The sample reference data provides the level table that turns experience into a
        // percentage.
        ReferenceManager.Load(vBot.Tests.RefData.RefDataTests.Sample);
        var above = new Condition { Type = ConditionType.PlayerExperiencePercentage, Operator = ConditionOperator.GreaterThan, Value = "40" };
        Game.Player.Level = 2;
        Game.Player.Experience = 40;
        // At level 2 the table puts 40 experience at or below 40 percent, and 100 experience above
        // it.
        Assert.False(Call<bool>("IsConditionMet", above));
        Game.Player.Experience = 100;
        Assert.True(Call<bool>("IsConditionMet", above));
    }

    [Fact]
    public void CooldownAndRunOnceHoldAConditionBack()
    {
        // Last run 20 s ago with a 30 s cooldown is not ready; moved to 31 s ago it is.
        var cooling = new Condition { CooldownSeconds = 30, LastExecuted = DateTime.Now.AddSeconds(-20) };
        Assert.False(Call<bool>("IsCooldownReady", cooling));
        cooling.LastExecuted = DateTime.Now.AddSeconds(-31);
        Assert.True(Call<bool>("IsCooldownReady", cooling));

        // RunOnce with Triggered holds the condition back whatever the time; OneTimeOnly and
        // HasTriggered read the same two flags.
        var once = new Condition { RunOnce = true, Triggered = true };
        Assert.False(Call<bool>("IsCooldownReady", once));
        Assert.True(once.OneTimeOnly && once.HasTriggered);
    }
}
