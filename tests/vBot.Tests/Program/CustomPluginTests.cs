/*
 * Checks two custom plug-ins: ChatControlPanel, which keeps an ignore list in GlobalConfig and
 * shows incoming chat, and ChatBridge, which turns chat from allowed names into bot commands. Each
 * test loads GlobalConfig from a new temporary file so its settings start empty. Private controls
 * and handlers are reached through reflection.
 */
using System.Reflection;
using vBot.Core;
using vBot.Core.Objects;
using vBot.Core.Plugins;
using vBot.CustomPlugins;
using Xunit;

namespace vBot.Tests.Program;

// ChatBridge starts and stops Kernel.Bot, so this runs with the other run-loop tests.
[Collection("Bot run loop")]
public class CustomPluginTests
{
    /// <summary>
    /// A botbase that does nothing, so Kernel.Bot can start and stop without doing any work.
    /// </summary>
    class Botbase : IBotbase
    {
        public string Name => "chat";
        public string DisplayName => "chat";
        public string TabText => "chat";
        public Control View => null;
        public void Start() { }
        public void Stop() { }
        public void Register() { }
        public void Translate() { }
        public void Worker() { }
        public void Update() { }
        public void Dispose() { }
    }

    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner)!;

    [Fact]
    public void ChatPanelKeepsItsIgnoreListInGlobalConfigAndShowsIncomingChat()
    {
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-chat-" + Guid.NewGuid().ToString("N") + ".json"));
        using var panel = new ChatControlPanel();
        Field<TextBox>(panel, "playerNameInput").Text = " Spammer ";
        // The name is trimmed before it is stored, so " Spammer " becomes "Spammer".
        panel.GetType().GetMethod("AddIgnorePlayerClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(panel, new object[] { panel, EventArgs.Empty });
        Assert.Equal(new[] { "Spammer" }, GlobalConfig.GetArray<string>("vBot.ChatControlPanel.ChatActivityMonitor"));

        // A new panel reads the stored list back from GlobalConfig.
        using var reloaded = new ChatControlPanel();
        Assert.Equal(new[] { "Spammer" }, Field<ListBox>(reloaded, "ignorePlayersListBox").Items.Cast<string>());

        ChatManager.Receive("Friend", "hello", ChatType.Party);
        // Incoming chat shows in the log box as "name: text".
        Assert.Contains("Friend: hello", Field<RichTextBox>(reloaded, "ignoredMessagesLogTextBox").Text);
    }

    [Fact]
    public void ChatBridgeRunsCommandsOfAllowedNamesOnlyAndLogsTheResults()
    {
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-chat-" + Guid.NewGuid().ToString("N") + ".json"));
        // Only the names listed here may give commands. "leader" matching "Leader" shows that the
        // check ignores case.
        GlobalConfig.Set("ChatBridge.AllowedNames", new[] { "Leader" });
        // Loads the custom plug-ins, ChatBridge among them, into a throwaway TabControl.
        CustomPluginManager.Load(new TabControl());
        var log = new List<string>();
        Action<string> collect = line => { lock (log) log.Add(line); };
        LogHub.LogMessage += collect;
        try
        {
            Kernel.Bot.SetBotbase(new Botbase());
            // A name that is not allowed, the capitalised "Start" and a private "pause" all leave
            // the log empty.
            ChatManager.Receive("Stranger", "start", ChatType.Party);
            ChatManager.Receive("leader", "Start", ChatType.Party);
            ChatManager.Receive("leader", "pause", ChatType.Private);
            Assert.Empty(log);

            ChatManager.Receive("leader", " start : now", ChatType.Party);
            // Start may complete later, so the test spins for up to 2 seconds. Stop is checked at
            // once.
            Assert.True(SpinWait.SpinUntil(() => Kernel.Bot.Running, 2000));
            ChatManager.Receive("leader", "pause", ChatType.Guild);
            ChatManager.Receive("leader", "pos", ChatType.Global);
            ChatManager.Receive("leader", "stop", ChatType.Party);
            Assert.False(Kernel.Bot.Running);

            // Pause fails with an extra explanatory line, and the position command fails while not
            // in game. Each result names the sender as it wrote its name, in lower case.
            Assert.Equal(new[]
            {
                "Start requested by leader: OK",
                "Pause requested by leader: FAILED",
                "Pausing is not supported through chat",
                "Position (not in game) requested by leader: FAILED",
                "Stop requested by leader: OK",
            }, log);
        }
        finally
        {
            LogHub.LogMessage -= collect;
            // Stops the bot even if an assertion failed, because Kernel.Bot is shared.
            Kernel.Bot.Stop();
        }
    }
}
