/*
 * Tests EventManager. Each handler receives as many of the fired arguments as its delegate takes,
 * and any missing ones arrive as null. A throwing handler doesn't stop the rest, and
 * UnsubscribeByOwner drops only the handlers subscribed in that owner's scope. A second test
 * checks that error-level log lines reach vbot_fatal.log while notify lines don't.
 */
using vBot.Core;
using vBot.Core.Event;
using Xunit;

namespace vBot.Tests.Core;

[Collection("Core statics")]
public class EventTests
{
    [Fact]
    public void FireEventCallsEachHandlerWithTheArgumentsItTakesAndUnsubscribeByOwnerRemovesOnlyThatOwners()
    {
        // A unique event name keeps handlers from other tests out of the count.
        var name = "OnTest" + Guid.NewGuid().ToString("N");
        var calls = new List<string>();
        string fired = null;
        Action<string, object[]> onFired = (n, a) => { if (n == name) fired = n; };
        EventManager.EventFired += onFired;
        try
        {
            using (EventManager.BeginOwnerScope("plugin-a"))
                EventManager.SubscribeEvent(name, new Action<byte>(b => calls.Add("a" + b)));
            // This handler throws, and the handlers after it are still called.
            EventManager.SubscribeEvent(name, new Action(() => throw new InvalidOperationException()));
            // A handler subscribed while the event runs gets that event too.
            var subscribed = false;
            EventManager.SubscribeEvent(name, new Action(() => { calls.Add("b"); if (!subscribed) { subscribed = true; EventManager.SubscribeEvent(name, new Action(() => calls.Add("late"))); } }));
            // It takes two arguments but the event fires one, so s is null and shows as "-".
            EventManager.SubscribeEvent(name, new Action<byte, string>((b, s) => calls.Add("c" + b + (s ?? "-"))));

            EventManager.FireEvent(name, (byte)7);
            // Handlers run in subscription order, and "late", added during this run, is called in
            // the same run.
            Assert.Equal(new[] { "a7", "b", "c7-", "late" }, calls);
            Assert.Equal(name, fired);

            EventManager.UnsubscribeByOwner("plugin-a");
            calls.Clear();
            EventManager.FireEvent(name, (byte)8);
            Assert.Equal(new[] { "b", "c8-", "late" }, calls);
            // Four handlers remain: the thrower, b, c and late.
            Assert.Equal(4, EventManager.GetListenerCount(name));
        }
        finally
        {
            EventManager.EventFired -= onFired;
        }
    }

    [Fact]
    public void ErrorLinesGoToTheFatalLogAndNotifyLinesDoNot()
    {
        var error = "error-" + Guid.NewGuid().ToString("N");
        var notice = "notice-" + Guid.NewGuid().ToString("N");
        vBot.Core.Log.Write(LogLevel.Error, error);
        vBot.Core.Log.Write(LogCategory.System, notice);

        // The fatal log is searched for in every folder under the base directory.
        var text = string.Concat(Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "vbot_fatal.log", SearchOption.AllDirectories).Select(File.ReadAllText));
        Assert.Contains(error, text);
        Assert.DoesNotContain(notice, text);
    }
}
