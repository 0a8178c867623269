/*
 * Registers a minimal IPlugin in the PluginManager singleton's Plugins map and checks what
 * PluginsTab builds from it on ReloadPlugins. The tab builds one card per plug-in name in
 * toggleListPanel and one button per plug-in in pluginsFlow, and only the loaded plug-in's card is
 * visible. The entry is removed in finally because the singleton outlives the test.
 */
using System.Reflection;
using vBot.Core.Plugins;
using vBot.Views.Tabs;
using Xunit;

namespace vBot.Tests.Program;

public class PluginsTabTests
{
    /// <summary>
    /// Fixed values for the assertions to compare against. InternalName becomes the card's Name,
    /// and InternalName and DisplayName together form the button text "Active - Active plug-ins".
    /// </summary>
    class Plugin : IPlugin
    {
        public string InternalName => "Active";
        public string DisplayName => "Active plug-ins";
        public bool DisplayAsTab => false;
        public int Index => 0;
        public bool RequireIngame => false;
        /// <summary>
        /// The same Label instance must end up as the first child of the plug-in's card.
        /// </summary>
        public Control View { get; } = new Label { Text = "view" };
        public void Initialize() { }
        public void Translate() { }
    }

    [Fact]
    public void CardsShowTheLoadedPluginAndMarkTheOthersNotInstalled()
    {
        var plugin = new Plugin();
        PluginManager.Instance.Plugins["Active"] = plugin;
        try
        {
            using var tab = new PluginsTab();
            tab.ReloadPlugins();
            var cards = ((Panel)tab.GetType().GetField("toggleListPanel", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(tab)!).Controls.Cast<Control>().ToList();
            var buttons = ((FlowLayoutPanel)tab.GetType().GetField("pluginsFlow", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(tab)!).Controls.Cast<Button>().ToList();

            // The loaded plug-in's card comes first, followed by cards for two names that are not
            // in Plugins.
            Assert.Equal(new[] { "Active", "Plugin Engine", "Harmony Engine" }, cards.Select(c => c.Name));
            Assert.Equal("Active - Active plug-ins", buttons[0].Text);
            Assert.Same(plugin.View, cards[0].Controls[0]);
            // The card for a plug-in that is not loaded shows a status text with "Not installed".
            Assert.Equal("status-good - Not installed", cards[1].Controls[0].Text);
            Assert.True(cards[0].Visible && !cards[1].Visible);
        }
        finally
        {
            PluginManager.Instance.Plugins.Remove("Active");
        }
    }
}
