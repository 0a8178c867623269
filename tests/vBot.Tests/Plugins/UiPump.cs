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
