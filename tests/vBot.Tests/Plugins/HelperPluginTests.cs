/*
 * Tests the Helper plugin's view and its knowledge lookup. The language buttons are identified by
 * a Tag holding a help file name, and the chosen file is saved in GlobalConfig. After that, topics
 * and questions are answered from that file. Questions the local help cannot answer go over HTTP
 * to the Stubs.HelperService program, and its answers appear in the message box.
 * HelpKnowledgeLoader is also tested directly for keyword matches, English aliases and related
 * topics.
 */
using renlaTra.Helper.Components;
using vBot.Core;
using vBot.Helper;
using Xunit;

namespace vBot.Tests.Plugins;

/// <summary>The Helper plug-in's view (010): local help first, else the helper service (its stand-in here).</summary>
[Collection("Bot run loop")]
public class HelperPluginTests
{
    /// <summary>
    /// Single makes the test fail when the name matches no control or more than one.
    /// </summary>
    static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    /// <summary>
    /// Types the question and clicks Send, as a user would.
    /// </summary>
    static void Ask(Control view, string question)
    {
        Find<TextBox>(view, "txtPrompt").Text = question;
        Find<Button>(view, "btnSend").PerformClick();
    }

    [Fact]
    public void PickALanguageClickATopicAndAskALocalQuestion()
    {
        // A fresh config file, so no earlier language choice is carried over.
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-helper-" + Guid.NewGuid().ToString("N") + ".json"));
        using var view = new HelperPlugin().View;
        var messages = Find<RichTextBox>(view, "rtbMessages");

        // The first child of pnlChat holds the language buttons.
        view.Controls.Find("pnlChat", true).Single().Controls[0].Controls.OfType<Button>().Single(b => (string)b.Tag == "help.en.json").PerformClick();
        Assert.Equal("help.en.json", GlobalConfig.Get("renlaTra.Helper.Language", ""));
        Assert.Contains("Hi! Pick a topic", messages.Text);

        var topics = Find<ListBox>(view, "lbTopics");
        Assert.Equal(new[] { "Choosing a server profile", "Connecting the game client", "The log", "Plug-ins" }, topics.Items.Cast<string>());
        // Index 2 is "The log". The click is raised through reflection because the view is never
        // shown.
        topics.SelectedIndex = 2;
        typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(topics, new object[] { EventArgs.Empty });
        Assert.Contains("Every log line shows in the log panel.", messages.Text);

        Ask(view, "Where is my server profile saved?");
        Assert.Contains("Server profiles are kept in config/servers.json.", messages.Text);
    }

    /// <summary>A question the local help does not answer goes to the service (its stand-in here, with the sample answers).</summary>
    [Fact]
    public void TheServiceAnswersFromItsDataElseTheNoAnswerTextAndNoServiceGivesUnavailable()
    {
        var port = Network.ProxyTests.FreePort();
        // The answers file is found relative to the sample client path.
        var service = Stubs.HelperService.Program.Start(port, Path.Combine(SampleData.ClientPath, "..", "..", "stubs", "HelperService", "answers.txt"));
        var url = $"http://127.0.0.1:{port}/api/helper/ask";
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-helper-" + Guid.NewGuid().ToString("N") + ".json"));
        GlobalConfig.Set("renlaTra.Helper.ApiUrl", url);
        var context = SynchronizationContext.Current;
        try
        {
            using var view = new HelperPlugin().View;
            // The view's await resumes on this thread (see ThisThread), as on the window's thread.
            SynchronizationContext.SetSynchronizationContext(new ThisThread());
            var messages = Find<RichTextBox>(view, "rtbMessages");
            view.Controls.Find("pnlChat", true).Single().Controls[0].Controls.OfType<Button>().Single(b => (string)b.Tag == "help.en.json").PerformClick();
            Ask(view, "How do I open a stall?");
            // UiPump.Until pumps until the service's answer appears in the message box.
            Assert.True(UiPump.Until(() => messages.Text.Contains("The Stall tab creates the stall")));
            Ask(view, "How do I add a plug in?");
            Assert.True(UiPump.Until(() => messages.Text.Contains("I don't have an answer to that yet.")));

            // A direct call whose second argument differs from the view's still yields
            // Unavailable. After Stop no service answers, so the next call yields Unavailable too.
            Assert.Equal(SlotKind.Unavailable, HelpApiClient.AskAsync(url, "", "How do I add a plug in?", "help.en.json", "tester").Result.Kind);
            service.Stop();
            Assert.Equal(SlotKind.Unavailable, HelpApiClient.AskAsync(url, "secret", "What is the weather?", "help.en.json", "tester").Result.Kind);
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(context);
            // Closed in finally, so the port is released even when an assertion fails.
            service.Close();
        }
    }

    [Fact]
    public void LookupMatchesKeywordsAndEnglishAliasesAndListsRelatedTopics()
    {
        var hungarian = HelpKnowledgeLoader.Load("help.hu.json");
        var aliases = HelpKnowledgeLoader.LoadEnglishAliases();

        // The Hungarian file matches a Hungarian question by itself. An English question matches
        // only once the English aliases are passed.
        Assert.Equal("profile", hungarian.Find("Hol van a szerverprofil?", null).Match?.Id);
        Assert.Null(hungarian.Find("Where is the profile kept?", null).Match);
        Assert.Equal("profile", hungarian.Find("Where is the profile kept?", aliases).Match?.Id);

        // Matches "client" with nothing related, while "any plug" matches nothing directly but
        // lists "plugins" as related.
        var node = HelpKnowledgeLoader.Load("help.en.json").Find("Can a client use the log?", null);
        Assert.Equal("client", node.Match?.Id);
        Assert.Empty(node.Related);
        Assert.Equal(new[] { "plugins" }, HelpKnowledgeLoader.Load("help.en.json").Find("any plug", null).Related.Select(e => e.Id));
    }
}
