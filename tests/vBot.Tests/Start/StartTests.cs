/*
 * Starts the built program as a separate mono process in a fresh temporary folder and reads its
 * standard output. It finds and closes the program's top-level windows through Xlib calls on the
 * display named by the environment, so the start path is checked end to end: which window opens,
 * whether it stays up and the exit code after it closes. The last test calls the launcher's
 * thread-exception handler directly by reflection to check how repeated exceptions are counted.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace vBot.Tests.Start;

public class StartTests
{
    /// <summary>
    /// The real program under Xvfb: --managed picks the first saved profile without a dialog, the
    /// main window loads (Main_Load runs to its end) and stays up; closing it ends the process with 0.
    /// </summary>
    [Fact]
    public void ManagedStartPicksFirstProfileOpensTheMainWindowAndClosingItExitsWith0()
    {
        // Two saved profiles; the --managed start must choose First without showing a dialog.
        using var run = new ProgramRun("--managed", "{\"First\": {\"hosts\": {\"Default\": [\"127.0.0.1\"]}, \"port\": 1, \"server_type\": \"vsro188\", \"path\": \"\", \"version\": 188}," +
            " \"Second\": {\"hosts\": {\"Default\": [\"127.0.0.1\"]}, \"port\": 1, \"server_type\": \"vsro188\", \"path\": \"\", \"version\": 188}}");
        // The test waits until both the log line written near the end of Main_Load and the window
        // titled vBot exist.
        Assert.True(run.WaitFor(() => run.Log.Contains("Main_Main_Load_Loading_custom_plugins") && X11.Find("vBot") != IntPtr.Zero));
        Assert.Contains("28689First", run.Log);
        // The process must still be running after loading, so the main window stays up.
        Assert.False(run.Process.HasExited);

        X11.Close(X11.Find("vBot"));
        // Closing the main window must end the process within 30 seconds with exit code 0.
        Assert.True(run.Process.WaitForExit(30000));
        Assert.Equal(0, run.Process.ExitCode);
    }

    /// <summary>With no saved profile the selector dialog opens instead of the main window; closing it ends the start with 1.</summary>
    [Fact]
    public void StartWithoutProfileOpensTheSelector()
    {
        // No servers.json is written, so there is no saved profile.
        using var run = new ProgramRun("", null);
        Assert.True(run.WaitFor(() => X11.Find("Select Server Configuration") != IntPtr.Zero));
        // While the selector is open, the main window must not exist.
        Assert.Equal(IntPtr.Zero, X11.Find("vBot"));

        X11.Close(X11.Find("Select Server Configuration"));
        Assert.True(run.Process.WaitForExit(30000));
        // Closing the selector without a choice ends the process with exit code 1.
        Assert.Equal(1, run.Process.ExitCode);
    }

    /// <summary>
    /// Owns the started process and collects its standard output. Dispose kills the process if it
    /// is still running.
    /// </summary>
    private sealed class ProgramRun : IDisposable
    {
        private readonly StringBuilder _output = new();
        public Process Process { get; }
        /// <summary>
        /// Output arrives on another thread, so the builder is read and written under the same
        /// lock.
        /// </summary>
        public string Log { get { lock (_output) return _output.ToString(); } }

        public ProgramRun(string arguments, string? servers)
        {
            string dir = Path.Combine(Path.GetTempPath(), "vbot-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "config"));
            // Copies the program and every DLL from the test output folder, so the run starts from
            // its own working folder with its own config folder.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Concat(Directory.GetFiles(AppContext.BaseDirectory, "vBot.exe*")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            if (servers != null)
                File.WriteAllText(Path.Combine(dir, "config", "servers.json"), servers);

            // Both streams are redirected and both are read, so a full pipe cannot block the
            // program. Error lines are read but not kept.
            var start = new ProcessStartInfo("mono", "vBot.exe " + arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            Process = Process.Start(start)!;
            // The handler is attached before BeginOutputReadLine, so no early line is missed.
            Process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        /// <summary>
        /// Checks the condition every 200 ms for up to 60 seconds, or until the process exits. It
        /// then evaluates the condition once more and returns that result.
        /// </summary>
        public bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60) && !Process.HasExited && !condition())
                Thread.Sleep(200);
            return condition();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            // Waits for the process after Kill, so it has ended before the test finishes.
            Process.WaitForExit();
        }
    }

    /// <summary>Finds a top-level window by title and asks it to close, as a window manager's close button does.</summary>
    private static class X11
    {
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, IntPtr[] ev);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);

        /// <summary>
        /// The display connection is opened once for the whole class and is never closed.
        /// </summary>
        private static readonly IntPtr Display = XOpenDisplay(IntPtr.Zero);

        public static IntPtr Find(string title)
        {
            // Only the direct children of the root window are searched.
            XQueryTree(Display, XDefaultRootWindow(Display), out _, out _, out IntPtr children, out int count);
            for (int i = 0; i < count; i++)
            {
                // Reads the child window ids one by one from the array XQueryTree returned.
                IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                // XFetchName returns nonzero on success and may still leave name null for a window
                // without a title.
                if (XFetchName(Display, window, out IntPtr name) != 0 && name != IntPtr.Zero && Marshal.PtrToStringAnsi(name) == title)
                    return window;
            }
            return IntPtr.Zero;
        }

        public static void Close(IntPtr window)
        {
            // XClientMessageEvent: type, serial, send_event, display, window, message_type, format, data.l[0].
            var ev = new IntPtr[24];
            // Type 33 is ClientMessage in the X protocol. The array is 24 longs so it matches the
            // size of an XEvent.
            ev[0] = (IntPtr)33;
            ev[4] = window;
            // WM_PROTOCOLS with format 32 and WM_DELETE_WINDOW in data.l[0] is the request a
            // window manager sends when its close button is used.
            ev[5] = XInternAtom(Display, "WM_PROTOCOLS", false);
            ev[6] = (IntPtr)32;
            ev[7] = XInternAtom(Display, "WM_DELETE_WINDOW", false);
            // An event mask of zero sends the event to the client that created the window. XFlush
            // sends it at once instead of waiting in the output buffer.
            XSendEvent(Display, window, false, IntPtr.Zero, ev);
            XFlush(Display);
        }
    }

    /// <summary>Repeats of one exception type within 30 s are counted, with a summary every 100th.</summary>
    [Fact]
    public void ThreadExceptionRepeatsAreCountedNotLogged()
    {
        // "+" is how reflection names a nested type, here ThreadExceptionHandler inside
        // vBot.Launcher.
        Type type = typeof(vBot.Views.Main).Assembly.GetType("vBot.Launcher+ThreadExceptionHandler")!;
        object handler = Activator.CreateInstance(type)!;
        MethodInfo onException = type.GetMethod("OnThreadException", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // 101 exceptions of one type with different messages: the first sets LastMessage and the
        // other 100 raise RepeatCount.
        for (int i = 0; i < 101; i++)
            onException.Invoke(handler, new object[] { this, new ThreadExceptionEventArgs(new InvalidOperationException("x" + i)) });

        // LastMessage holds the exception type's full name, not the message, so repeats are
        // matched by type.
        Assert.Equal(typeof(InvalidOperationException).FullName, type.GetField("LastMessage")!.GetValue(handler));
        Assert.Equal(100, type.GetField("RepeatCount")!.GetValue(handler));

        // An exception of another type resets RepeatCount to 0.
        onException.Invoke(handler, new object[] { this, new ThreadExceptionEventArgs(new ArgumentException()) });
        Assert.Equal(0, type.GetField("RepeatCount")!.GetValue(handler));
    }
}
