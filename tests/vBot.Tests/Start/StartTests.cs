using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace vBot.Tests.Start;

public class StartTests
{
    /// <summary>
    /// The real program under Xvfb: --managed picks the first saved profile without a dialog, the
    /// main window loads (Main_Load runs to its end) and stays up.
    /// </summary>
    [Fact]
    public void ManagedStartPicksFirstProfileAndOpensTheMainWindow()
    {
        string dir = Path.Combine(Path.GetTempPath(), "vbot-start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "config"));
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Concat(Directory.GetFiles(AppContext.BaseDirectory, "vBot.exe*")))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        File.WriteAllText(Path.Combine(dir, "config", "servers.json"),
            "{\"First\": {\"hosts\": {\"Default\": [\"127.0.0.1\"]}, \"port\": 1, \"server_type\": \"vsro188\", \"path\": \"\", \"version\": 188}," +
            " \"Second\": {\"hosts\": {\"Default\": [\"127.0.0.1\"]}, \"port\": 1, \"server_type\": \"vsro188\", \"path\": \"\", \"version\": 188}}");

        var start = new ProcessStartInfo("mono", "vBot.exe --managed") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using Process process = Process.Start(start)!;
        var output = new System.Text.StringBuilder();
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60) && !process.HasExited && !output.ToString().Contains("Main_Main_Load_Loading_custom_plugins"))
                Thread.Sleep(200);

            string log = output.ToString();
            Assert.Contains("28689First", log);
            Assert.Contains("Main_Main_Load_Loading_custom_plugins", log);
            Assert.False(process.HasExited);
        }
        finally
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>Repeats of one exception type within 30 s are counted, with a summary every 100th.</summary>
    [Fact]
    public void ThreadExceptionRepeatsAreCountedNotLogged()
    {
        Type type = typeof(vBot.Views.Main).Assembly.GetType("vBot.Launcher+ThreadExceptionHandler")!;
        object handler = Activator.CreateInstance(type)!;
        MethodInfo onException = type.GetMethod("OnThreadException", BindingFlags.Instance | BindingFlags.NonPublic)!;
        for (int i = 0; i < 101; i++)
            onException.Invoke(handler, new object[] { this, new ThreadExceptionEventArgs(new InvalidOperationException("x" + i)) });

        Assert.Equal(typeof(InvalidOperationException).FullName, type.GetField("LastMessage")!.GetValue(handler));
        Assert.Equal(100, type.GetField("RepeatCount")!.GetValue(handler));

        onException.Invoke(handler, new object[] { this, new ThreadExceptionEventArgs(new ArgumentException()) });
        Assert.Equal(0, type.GetField("RepeatCount")!.GetValue(handler));
    }
}
