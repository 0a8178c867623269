namespace vBot.Tests.Plugins;

/// <summary>Runs the message loop of the test's thread (window timers, posted continuations) until a condition holds.</summary>
internal static class UiPump
{
    public static bool Until(Func<bool> condition, int ms = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition() && DateTime.UtcNow < until)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return condition();
    }
}

/// <summary>
/// Mono's Windows Forms context posts every continuation to one control, made on the first thread that
/// made a control; in a full run that is another test's thread, so a view's awaits never resumed here.
/// This one posts to a control of the test's thread, which UiPump runs.
/// </summary>
internal sealed class ThisThread : SynchronizationContext
{
    readonly Control _control = new();
    public ThisThread() => _control.CreateControl();
    public override void Post(SendOrPostCallback d, object state) => _control.BeginInvoke(d, state);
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
