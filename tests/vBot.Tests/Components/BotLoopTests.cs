/*
 * Drives a Bot with a botbase that counts its Update calls. The test checks that the loop updates
 * only while Game.Ready is true and Paused is false, and that Start and Stop each fire their event
 * once, in that order. Game.Ready is set back to false in finally because other tests in the
 * collection read it.
 */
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
        public int Updates;
        public string Name => "counting";
        public string DisplayName => "counting";
        public string TabText => "counting";
        public Control View => null;
        public void Start() { }
        public void Stop() { }
        public void Register() { }
        public void Translate() { }
        public void Worker() { }
        /// <summary>
        /// Interlocked is used because the loop calls Update on its own thread while the test reads
        /// the count.
        /// </summary>
        public void Update() => Interlocked.Increment(ref Updates);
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
            // While Game.Ready is false, 350 ms pass without a single Update.
            Assert.Equal(0, botbase.Updates);

            Game.Ready = true;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.True(SpinWait.SpinUntil(() => botbase.Updates >= 3, 5000));
            // Three updates 100 ms apart span at least 200 ms, so a loop running faster than its
            // period fails here.
            Assert.True(watch.ElapsedMilliseconds >= 200);

            bot.Paused = true;
            // The first sleep lets an update already under way finish before the count is taken;
            // the second must then add nothing.
            Thread.Sleep(250);
            var paused = botbase.Updates;
            Thread.Sleep(400);
            Assert.Equal(paused, botbase.Updates);

            bot.Stop();
            Assert.True(SpinWait.SpinUntil(() => !bot.Running, 1000));
            // Each event fired exactly once, start before stop.
            Assert.Equal(new[] { "start", "stop" }, events);
        }
        finally
        {
            Game.Ready = false;
        }
    }
}
