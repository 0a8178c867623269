/*
 * Drives the costume panels, the status strip menu and the character HUD against a Player placed
 * in the static Game.Player. Each test checks the values a control shows after Initialize or a
 * first event, then changes the model, fires an event through EventManager and checks that the
 * control has read the new value. Private controls are reached through Field. Every test that sets
 * Game.Player clears it in finally, so later tests in the same collection start without a
 * character.
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Views.Controls.Cos;
using Xunit;

namespace vBot.Tests.Program;

// The panels read Game.Player, so these run alone with the other run-loop tests.
[Collection("Bot run loop")]
public class PanelTests
{
    /// <summary>
    /// Walks from the runtime type up through its base types and returns the first field with this
    /// name. This is needed because GetField on a derived type does not return private fields
    /// declared on a base class. The cast to T throws InvalidCastException if the field holds
    /// another type, and a name found on no type ends in MissingFieldException.
    /// </summary>
    static T Field<T>(object owner, string name)
    {
        // The loop stops after object, whose BaseType is null.
        for (Type type = owner.GetType(); type != null; type = type.BaseType!)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null)
                return (T)field.GetValue(owner)!;
        }
        throw new MissingFieldException(name);
    }

    // The panels' event names come from the hidden string table; its stand-in hands back the ids.
    [Fact]
    public void GrowthPanelShowsHealthExperienceAndStaminaAndFollowsTheHealthEvent()
    {
        // The Growth is attached to the player before the panel is built, so Initialize has values
        // to read: health 50 of 100 and 70 hunger points.
        var growth = new Growth { Name = "Wolf", Level = 3, Health = 50, MaxHealth = 100, CurrentHungerPoints = 70, Experience = 5 };
        Game.Player = new Player { Growth = growth };
        try
        {
            using var panel = new CostumeSkillPanel();
            panel.Initialize();
            Assert.Equal("Wolf", Field<Label>(panel, "headerLabel").Text);
            Assert.Equal(50, Field<ProgressBar>(panel, "progressBar").Value);
            Assert.Equal(50, panel.MiniCos.HealthBar.Value);
            Assert.Equal(70, Field<ProgressBar>(panel, "staminaBar").Value);
            Assert.Equal(70, panel.MiniCos.StaminaBar.Value);

            // Changing the model alone does not move the bar. The bar shows 80 only after the
            // event fires, so the panel reads the new value when that event arrives.
            growth.Health = 80;
            EventManager.FireEvent("574");
            Assert.Equal(80, Field<ProgressBar>(panel, "progressBar").Value);
            // The event refreshes the value and leaves the maximum at the Growth's MaxHealth of
            // 100.
            Assert.Equal(100, panel.MiniCos.HealthBar.Maximum);
        }
        finally
        {
            Game.Player = null!;
        }
    }

    [Fact]
    public void FellowPanelShowsHealthAndHungerAndFollowsTheHungerEvent()
    {
        // Health 30 and hunger 90 are the figures the bars must show after Initialize.
        var fellow = new Fellow { Name = "Owl", Level = 2, Health = 30, MaxHealth = 60, CurrentHungerPoints = 90 };
        Game.Player = new Player { Fellow = fellow };
        try
        {
            using var panel = new CostumeVitalsPanel();
            panel.Initialize();
            Assert.Equal("Owl", Field<Label>(panel, "headerLabel").Text);
            Assert.Equal(30, panel.MiniCos.HealthBar.Value);
            Assert.Equal(90, Field<ProgressBar>(panel, "hungerBar").Value);

            fellow.CurrentHungerPoints = 40;
            EventManager.FireEvent("812");
            Assert.Equal(40, Field<ProgressBar>(panel, "hungerBar").Value);
            Assert.Equal(40, panel.MiniCos.HungerBar.Value);

            // A starving fellow stays at zero instead of wrapping round to full.
            fellow.CurrentHungerPoints = 0;
            // Moves the private hunger timestamp 100,000,000 ms into the past, so the next Update
            // sees the hunger interval as long elapsed and tries to take a point from 0. The field
            // is declared on Growth, and SetValue on a Fellow works only because Fellow is a
            // Growth.
            typeof(Growth).GetField("_lastHungerTick", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(fellow, Environment.TickCount - 100_000_000);
            fellow.Update(0);
            // The count must stay at 0 rather than wrap to the top of its range.
            Assert.Equal(0, fellow.CurrentHungerPoints);
        }
        finally
        {
            Game.Player = null!;
        }
    }

    [Fact]
    public void AClickOnTheStatusStripsLabelOpensItsMenu()
    {
        using var main = new vBot.Views.Main();
        // PerformClick raises the label's Click handler, which is expected to open a context menu.
        Field<ToolStripStatusLabel>(main, "ClockLabel").PerformClick();
        // Under mono the menu holds only its disabled item (the hidden table's id as text).
        var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // The list of weak references is read from ToolStripManager's private static field and
        // locked while it is enumerated, so that it is not changed during the enumeration.
        lock (strips)
        {
            // Single fails if no visible ContextMenuStrip, or more than one, is still alive.
            var menu = strips.Select(s => s.Target).OfType<ContextMenuStrip>().Single(m => m.Visible);
            Assert.False(Assert.Single(menu.Items.Cast<ToolStripItem>(), i => i.Text == "58126").Enabled);
            // Closing the menu keeps it from staying visible and breaking the Single check in a
            // later test.
            menu.Close();
        }
    }

    [Fact]
    public void CharacterHudShowsNameLevelGaugesAndStatsAndFollowsTheCharacterEvents()
    {
        // Each stat has a distinct number, so the assertions can tell which label or gauge shows
        // which value.
        var player = new Player { Name = "Me", Level = 12, Health = 300, MaximumHealth = 500, Mana = 100, MaximumMana = 200, Gold = 1234, SkillPoints = 55, StatPoints = 3, Experience = 10, ExperienceToLevel = 40 };
        using var hud = new vBot.Views.Controls.Character { Visible = true };
        using var host = new Form();
        host.Controls.Add(hud);
        // Showing the host form creates the HUD's handles before any event reaches it.
        host.Show();
        Game.Player = player;
        try
        {
            // The HUD fills its labels and gauges when this event fires. The assertions below
            // follow the field names as they stand: labelNumberMagic shows the name,
            // labelNumberMana shows "/" followed by the level, progressBarLevel shows health 300,
            // progressBarHealth has maximum mana 200, and progressBarMana has ExperienceToLevel
            // 40.
            EventManager.FireEvent("OnLanguageChanged");
            Assert.Equal("Me", Field<Label>(hud, "labelNumberMagic").Text);
            Assert.Equal("/12", Field<Label>(hud, "labelNumberMana").Text);
            Assert.Equal(300, Field<vBot.Views.Controls.GaugeControl>(hud, "progressBarLevel").Value);
            Assert.Equal(200, Field<vBot.Views.Controls.GaugeControl>(hud, "progressBarHealth").Maximum);
            Assert.Equal(40, Field<vBot.Views.Controls.GaugeControl>(hud, "progressBarMana").Maximum);
            // The expected text is built with the same "#,0" format in the current culture, so the
            // check passes whatever the group separator is (1234 becomes "1,234" in en-US).
            Assert.Equal(1234.ToString("#,0"), Field<Label>(hud, "labelNumberSpeed").Text);

            player.Health = 250;
            player.Level = 13;
            EventManager.FireEvent("OnUpdateHPMP");
            // The level-up event carries the new level as a byte. The label then shows "/13", and
            // the health event has moved the gauge to 250.
            EventManager.FireEvent("OnLevelUp", (byte)13);
            Assert.Equal(250, Field<vBot.Views.Controls.GaugeControl>(hud, "progressBarLevel").Value);
            Assert.Equal("/13", Field<Label>(hud, "labelNumberMana").Text);
        }
        finally
        {
            Game.Player = null!;
        }
    }
}
