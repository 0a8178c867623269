using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Plugins;
using Xunit;

namespace vBot.Tests.Components;

[Collection("Bot run loop")]
public class BotLoopTests
{
    class CountingBotbase : IBotbase
    {
        public int Updates, Workers;
        /// <summary>The worker (1, 2, ...) that made each Update since the last Clear.</summary>
        public readonly System.Collections.Concurrent.ConcurrentDictionary<int, bool> Callers = new();
        readonly AsyncLocal<int> worker = new();
        public string Name => "counting";
        public string DisplayName => "counting";
        public string TabText => "counting";
        public Control View => null;
        public void Start() { }
        public void Stop() { }
        public void Register() { }
        public void Translate() { }
        public void Worker() => worker.Value = Interlocked.Increment(ref Workers);
        public void Update() { Interlocked.Increment(ref Updates); Callers[worker.Value] = true; }
        public void Dispose() { }
    }

    [Fact]
    public void Update_RunsEvery100ms_OnlyWhileConnectedAndNotPaused()
    {
        var bot = new Bot();
        var botbase = new CountingBotbase();
        var events = new List<string>();
        EventManager.SubscribeEvent("OnStartBot", () => events.Add("start"));
        EventManager.SubscribeEvent("OnStopBot", () => events.Add("stop"));
        bot.SetBotbase(botbase);
        Game.Ready = false;
        try
        {
            bot.Start();
            Thread.Sleep(350);
            Assert.Equal(0, botbase.Updates);

            Game.Ready = true;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(SpinWait.SpinUntil(() => botbase.Updates >= 3, 5000));
            Assert.True(watch.ElapsedMilliseconds >= 200);

            bot.Paused = true;
            Thread.Sleep(250);
            var paused = botbase.Updates;
            Thread.Sleep(400);
            Assert.Equal(paused, botbase.Updates);

            bot.Stop();
            Assert.True(SpinWait.SpinUntil(() => !bot.Running, 1000));
            Assert.Equal(new[] { "start", "stop" }, events);

            // A second Start at once starts no second worker; after a Stop and a quick Start only
            // the new worker updates, and the bot stays running.
            bot.Start();
            bot.Start();
            Thread.Sleep(300);
            bot.Stop();
            bot.Start();
            Thread.Sleep(200);
            botbase.Callers.Clear();
            Thread.Sleep(500);
            Assert.Equal(3, botbase.Workers);
            Assert.Equal(new[] { 3 }, botbase.Callers.Keys);
            Assert.True(bot.Running);
            bot.Stop();
        }
        finally
        {
            Game.Ready = false;
        }
    }
}
