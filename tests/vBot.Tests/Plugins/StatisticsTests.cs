/*
 * Checks the Statistics plug-in's calculator registry and individual calculators. Values are set
 * directly on Game.Player or fed in through core events and a server packet. The calculators read
 * shared statics such as Game.Player, Game.Ready and Kernel.Bot.Running, so each test sets these
 * first and clears them in finally.
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Statistics;
using vBot.Statistics.Stats;
using vBot.Statistics.Stats.Calculators.Live;
using vBot.Statistics.Stats.Calculators.Static;
using Xunit;

namespace vBot.Tests.Plugins;

[Collection("Core statics")]
public class StatisticsTests
{
    [Fact]
    public void PluginRegistersBothHalvesCalculatorsOnceAndItsViewShowsEachValue()
    {
        var plugin = new StatisticsPlugin();
        plugin.Initialize();
        // A second Initialize adds nothing, so the count stays at 15.
        plugin.Initialize();
        Assert.Equal(15, CalculatorRegistry.Calculators.Count);
        Assert.Contains(CalculatorRegistry.Calculators, c => c.Name == "ITEMSPERHOUR");
        Assert.Contains(CalculatorRegistry.Calculators, c => c.Name == "total_xp_gained");

        var view = Assert.IsType<vBot.Statistics.Views.Main>(plugin.View);
        // RefreshValues fills LastFormattedValues with one text per calculator.
        view.RefreshValues();
        Assert.Equal(15, CalculatorRegistry.LastFormattedValues.Count);
        Assert.Equal("Items/hour = 0", CalculatorRegistry.LastFormattedValues["ITEMSPERHOUR"]);
    }

    [Fact]
    public void RollingAveragesStartFromTheCurrentValueAndScaleTheMinuteWindowToAnHour()
    {
        Game.Ready = true;
        Game.Player = new Player { Experience = 1000 };
        try
        {
            var xp = new RollingSumCalculator();
            xp.Initialize();
            // Reset takes the current 1000 as the base, so the value starts at 0.
            xp.Reset();
            Assert.Equal(0d, xp.GetValue());
            Game.Player.Experience = 1090;
            // A gain of 90 within the minute window is multiplied by 60 to give an hourly 5400.
            Assert.Equal(5400d, xp.GetValue());
            Game.Player.Experience = 500;
            // Falling below the base to 500 does not lower the value; it stays at 5400.
            Assert.Equal(5400d, xp.GetValue());

            var gold = new RollingIntAverage();
            gold.Initialize();
            gold.Reset();
            // A gold pickup (the inventory answer's slot 0xFE) through the core's handler.
            DefaultTests.FromServer(0xB034, p => { p.WriteByte(1); p.WriteByte(6); p.WriteByte(0xFE); p.WriteUInt(1); p.WriteUShort(600); p.WriteUInt(0); p.WriteByte(0); });
            // The 600 written in the packet, times 60, gives 36000.
            Assert.Equal(36000d, gold.GetValue());
        }
        finally
        {
            Game.Ready = false;
            Game.Player = null;
        }
    }

    [Fact]
    public void TotalsCountFromTheirBaseAndKillsOnlyWhileTheBotRuns()
    {
        Game.Ready = true;
        Game.Player = new Player { Experience = 1000 };
        try
        {
            var total = new UlongDeltaCalculator();
            total.Reset();
            Game.Player.Experience = 1500;
            // Counts from the base of 1000, so 1500 gives 500.
            Assert.Equal(500L, total.GetValue());
            Game.Player.Experience = 900;
            // Below the base the total is 0, never negative.
            Assert.Equal(0L, total.GetValue());

            ReferenceManager.Load(vBot.Tests.RefData.RefDataTests.Sample);
            Game.Player = new Player { Level = 2, Experience = 160 };
            total.Reset();
            Game.Player.Level = 3;
            Game.Player.Experience = 20;
            // Across the level-up, the total adds what was left of level 2 in the loaded reference
            // data to the 20 gained in level 3, which comes to 60 here.
            Assert.Equal(60L, total.GetValue());

            var kills = new RunningTickCounter();
            kills.Initialize();
            // A kill while the bot is stopped is not counted; only the kill after Running is set
            // counts.
            EventManager.FireEvent("OnKillMonster", 1u);
            Assert.Equal(0, kills.GetValue());
            Kernel.Bot.Running = true;
            EventManager.FireEvent("OnKillMonster", 2u);
            Assert.Equal(1, kills.GetValue());
            kills.Reset();
            Assert.Equal(0, kills.GetValue());
        }
        finally
        {
            Kernel.Bot.Running = false;
            Game.Ready = false;
            Game.Player = null;
        }
    }

    [Fact]
    public void RunningTimeShowsWholeHoursPastADayAndStandsStillWhileStopped()
    {
        var time = new RunningTimeCalculator();
        time.Initialize();
        // With _time set to 26 hours of ticks, the text is "26:00:00": hours are not folded into
        // days.
        typeof(RunningTimeCalculator).GetField("_time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(time, TimeSpan.FromHours(26).Ticks);
        Assert.Equal("26:00:00", time.GetValue());
        Thread.Sleep(1100);
        // The bot is not running, so more than a second later the text is unchanged.
        Assert.Equal("26:00:00", time.GetValue());
    }
}
