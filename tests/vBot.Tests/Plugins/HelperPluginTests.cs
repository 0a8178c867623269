using renlaTra.Helper.Components;
using vBot.Core;
using vBot.Helper;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>
/// The Helper plug-in's view (010): local help first, else the helper service (its stand-in here).
/// Run alone: the service's address is a setting, and other tests load other settings meanwhile.
/// </summary>
[CollectionDefinition(nameof(HelperPluginTests), DisableParallelization = true)]
[Collection(nameof(HelperPluginTests))]
public class HelperPluginTests
{
    static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    static void Ask(Control view, string question)
    {
        Find<TextBox>(view, "txtPrompt").Text = question;
        Find<Button>(view, "btnSend").PerformClick();
    }

    [Fact]
    public void PickALanguageClickATopicAndAskLocallyThenTheServiceThenNoService()
    {
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new Context());
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-helper-" + Guid.NewGuid().ToString("N") + ".json"));
        var port = Network.ProxyTests.FreePort();
        var service = Stubs.HelperService.Program.Start(port);
        using var view = new HelperPlugin().View;
        var messages = Find<RichTextBox>(view, "rtbMessages");
        try
        {
            view.Controls.Find("pnlChat", true).Single().Controls[0].Controls.OfType<Button>().Single(b => (string)b.Tag == "help.en.json").PerformClick();
            Assert.Equal("help.en.json", GlobalConfig.Get("renlaTra.Helper.Language", ""));
            Assert.Contains("Hi! Pick a topic", messages.Text);

            var topics = Find<ListBox>(view, "lbTopics");
            Assert.Equal(new[] { "Choosing a server profile", "Connecting the game client", "The log", "Plug-ins" }, topics.Items.Cast<string>());
            topics.SelectedIndex = 2;
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(topics, new object[] { EventArgs.Empty });
            Assert.Contains("Every log line shows in the log panel.", messages.Text);

            Ask(view, "Where is my server profile saved?");
            Assert.Contains("Server profiles are kept in config/servers.json.", messages.Text);

            GlobalConfig.Set("renlaTra.Helper.ApiUrl", $"http://127.0.0.1:{port}/api/helper/ask");
            Ask(view, "How do I add a plug in?");
            Assert.True(UiPump.Until(() => messages.Text.Contains("I don't have an answer to that yet."), 20000), messages.Text);
            Assert.Contains("Related topics:\n• Plug-ins", messages.Text.Replace("\r", ""));

            service.Stop();
            Ask(view, "What is the weather?");
            Assert.True(UiPump.Until(() => messages.Text.Contains("The help service is unavailable right now."), 20000));
        }
        finally
        {
            service.Close();
            GlobalConfig.Set("renlaTra.Helper.ApiUrl", string.Empty);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }

    [Fact]
    public void LookupMatchesKeywordsAndEnglishAliasesAndListsRelatedTopics()
    {
        var hungarian = HelpKnowledgeLoader.Load("help.hu.json");
        var aliases = HelpKnowledgeLoader.LoadEnglishAliases();

        Assert.Equal("profile", hungarian.Find("Hol van a szerverprofil?", null).Match?.Id);
        Assert.Null(hungarian.Find("Where is the profile kept?", null).Match);
        Assert.Equal("profile", hungarian.Find("Where is the profile kept?", aliases).Match?.Id);

        var node = HelpKnowledgeLoader.Load("help.en.json").Find("Can a client use the log?", null);
        Assert.Equal("client", node.Match?.Id);
        Assert.Empty(node.Related);
        Assert.Equal(new[] { "plugins" }, HelpKnowledgeLoader.Load("help.en.json").Find("any plug", null).Related.Select(e => e.Id));
    }
}
