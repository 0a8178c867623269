/*
 * Starts the program: it installs crash handlers, removes leftovers from earlier runs, reads the
 * profile and character named on the command line, loads the global and server configuration, asks
 * for a profile, then runs the main window until it closes. Returning 1 means no profile was
 * chosen; 0 means the window ran and closed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using vBot.Core;
using vBot.Views;

namespace vBot
{
    internal static partial class Launcher
    {
        /// <summary>
        /// The program's start: crash handlers, clean-up, the profile and character named on the
        /// command line (--profile NAME, --character NAME), the profile choice, then the main window.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Sends exceptions on the UI thread to the ThreadException handler; it must be set
            // before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += new ThreadExceptionHandler().OnThreadException;
            AppDomain.CurrentDomain.UnhandledException += EventHandlers.Instance.OnUnhandledException;
            Application.ApplicationExit += EventHandlers.Instance.OnApplicationExit;

            RemoveStaleFiles();
            CleanUpLeftovers();

            // i + 1 < args.Length ensures a flag always has a value; ++i then skips past that
            // value, and a flag given last is ignored.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (string.Equals(args[i], "--profile", StringComparison.OrdinalIgnoreCase))
                    Kernel.SpecifiedServerConfig = args[++i];
                else if (string.Equals(args[i], "--character", StringComparison.OrdinalIgnoreCase))
                    Kernel.SpecifiedCharacter = args[++i];
            }

            GlobalConfig.Load();
            Kernel.StartDiagnostics();
            ServerConfigManager.Load();
            // Stops with exit code 1, before any plugin or window exists, when no server profile
            // is selected.
            if (!SelectServerConfig())
                return 1;

            // The shipped plugins are created before the window, which can then list them while it
            // builds.
            ShippedPlugins.Create();
            Application.Run(new Main());
            return 0;
        }
    }
}
