/*
 * Declares the "Bot run loop" collection with parallel runs disabled, and checks that Bot.Start
 * calls the botbase's Worker and reports Running until Stop ends the loop.
 */
using System.Threading;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;
using Xunit;

namespace vBot.Tests.Core;

// The run-loop tests start and stop the shared Kernel.Bot, so they run alone.
[CollectionDefinition("Bot run loop", DisableParallelization = true)]
public class BotRunLoop { }

[Collection("Bot run loop")]
public class BotTests
{
    class Botbase : IBotbase
    {
        public readonly ManualResetEventSlim Worked = new();
        public string Name => "test";
        public string DisplayName => "test";
        public string TabText => "test";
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
    public void StartRunsTheBotbaseWorkerAndStopEndsTheLoop()
    {
        var bot = new Bot();
        var botbase = new Botbase();
        bot.SetBotbase(botbase);

        bot.Start();
        // Worker must be called within two seconds of Start.
        Assert.True(botbase.Worked.Wait(2000));
        Assert.True(bot.Running);

        bot.Stop();
        // After Stop, Running is polled for up to a second.
        Assert.True(SpinWait.SpinUntil(() => !bot.Running, 1000));
    }
}
