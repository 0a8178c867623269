namespace vBot.Tests.Plugins;

/// <summary>Runs the message loop of the test's thread (window timers, posted continuations) until a condition holds.</summary>
internal static class UiPump
{
    public static bool Until(Func<bool> condition, int ms = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
        {
            (SynchronizationContext.Current as Context)?.Drain();
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return condition();
    }
}

/// <summary>Runs what awaits post back to the test's thread when the pump drains it.</summary>
internal sealed class Context : SynchronizationContext
{
    private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback Callback, object State)> _posted = new();

    public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

    public void Drain()
    {
        while (_posted.TryDequeue(out var work))
            work.Callback(work.State);
    }
}

internal static class SampleData
{
    /// <summary>The repository's data/SampleClient, found from the test's folder upward.</summary>
    public static string ClientPath
    {
        get
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "data", "SampleClient")))
                root = root.Parent;
            return Path.Combine(root.FullName, "data", "SampleClient");
        }
    }
}
