/*
 * Runs the main window's start and stop buttons without showing the window. A botbase whose Worker
 * sets an event is registered with the plugin manager and chosen through the private menu handler,
 * and the buttons' protected OnClick is invoked by reflection. The test checks that start runs the
 * chosen botbase on Kernel.Bot, that stop ends the loop, and that a second start runs it again.
 */
using System.Reflection;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class StartStopControlTests
{
    class Botbase : IBotbase
    {
        public readonly ManualResetEventSlim Worked = new();
        public string Name => "start-stop-test";
        public string DisplayName => Name;
        public string TabText => Name;
        public Control View => null;
        public void Start() { }
        public void Stop() { }
        public void Register() { }
        public void Translate() { }
        public void Worker() => Worked.Set();
        public void Update() { }
        public void Dispose() { }
    }

    [Fact]
    public void MainWindowStartAndStop_RunTheChosenBotbase()
    {
        var botbase = new Botbase();
        // The botbase is registered under its name, which the menu item below carries too.
        PluginManager.Instance.Botbases[botbase.Name] = botbase;
        // A settings file in the temp folder is loaded before the window is built.
        GlobalConfig.Load(Path.Combine(Path.GetTempPath(), "vbot-startstop-settings.json"));
        using var main = new vBot.Views.Main();
        // The Bot menu's botbase choice sets it on the bot; Start only starts.
        typeof(vBot.Views.Main).GetMethod("OnPluginMenuClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(main, new object[] { new ToolStripMenuItem { Name = botbase.Name }, EventArgs.Empty });
        Button Control(string name) => (Button)typeof(vBot.Views.Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(main);
        // The window is not shown: its buttons are enabled only after the licence login, which the
        // stand-in always refuses, so the clicks are raised directly.
        void Click(string name) => typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Control(name), new object[] { EventArgs.Empty });
        try
        {
            Click("PrimaryButton");
            Assert.True(botbase.Worked.Wait(2000));
            Assert.Same(botbase, Kernel.Bot.Botbase);

            Click("SecondaryButton");
            Assert.True(SpinWait.SpinUntil(() => !Kernel.Bot.Running, 1000));

            // The event is reset so the wait below needs a fresh Worker call.
            botbase.Worked.Reset();
            Click("PrimaryButton");
            Assert.True(botbase.Worked.Wait(2000));
        }
        finally
        {
            // The bot is stopped and the botbase unregistered so later tests don't find it.
            Kernel.Bot.Stop();
            PluginManager.Instance.Botbases.Remove(botbase.Name);
        }
    }
}
