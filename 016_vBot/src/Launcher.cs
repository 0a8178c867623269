/*
 * Prepares application startup: the static constructor reads product, file version and description
 * from the executing assembly's attributes, and helper routines delete leftover files and folders
 * while ignoring any I/O error. SelectServerConfig settles which server configuration is active
 * and copies its values into GlobalConfig through ApplyServerConfig, returning false when startup
 * should stop. The nested handlers log unhandled and UI-thread exceptions, end the process on a
 * security alert and call Kernel.Shutdown on application exit. Kernel is the shared state: the
 * config name and character it was given are read here, and the chosen ServerConfig is written
 * back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using vBot.Core;
using vBot.Views.Dialog;

namespace vBot
{
    internal static partial class Launcher
    {
        private static readonly object SyncRoot;

        public static string ProductName;

        public static string BuildLabel;

        public static string FileVersion;

        public static string Description;

        /// <summary>
        /// Looked up on every read rather than cached, unlike the fields filled in by the static
        /// constructor.
        /// </summary>
        public static string AppTitle
        {
            get { return StringTable.Get(18580); }
        }

        /// <summary>
        /// Runs once, before the first use of any Launcher member. A missing assembly attribute
        /// leaves its field null instead of throwing, so readers such as AboutDialog must accept
        /// null.
        /// </summary>
        static Launcher()
        {
            SyncRoot = new object();
            AssemblyProductAttribute productAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>();
            ProductName = (productAttribute == null) ? null : productAttribute.Product;
            BuildLabel = StringTable.Get(29922);
            AssemblyFileVersionAttribute versionAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>();
            FileVersion = (versionAttribute == null) ? null : versionAttribute.Version;
            AssemblyDescriptionAttribute descriptionAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyDescriptionAttribute>();
            Description = (descriptionAttribute == null) ? null : descriptionAttribute.Description;
        }

        private static string GetExecutablePath()
        {
            return Application.ExecutablePath;
        }

        /// <summary>
        /// Tries three fixed paths one after another. Each deletion has its own try block, so a
        /// failure on one path, such as access denied or a bad folder, still lets the remaining
        /// paths be tried.
        /// </summary>
        private static void RemoveStaleFiles()
        {
            try
            {
                string localFile = Path.Combine(AppContext.BaseDirectory, StringTable.Get(17001));
                if (File.Exists(localFile))
                {
                    File.Delete(localFile);
                }
            }
            catch
            {
            }

            try
            {
                // The special folder is picked by a numeric value cast to
                // Environment.SpecialFolder.
                string folderFile = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)ConstantDecoder.Get(0)), StringTable.Get(17326), StringTable.Get(17001));
                if (File.Exists(folderFile))
                {
                    File.Delete(folderFile);
                }
            }
            catch
            {
            }

            try
            {
                string nestedFile = Path.Combine(AppContext.BaseDirectory, StringTable.Get(17164), StringTable.Get(17179));
                if (File.Exists(nestedFile))
                {
                    File.Delete(nestedFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes files matching two search patterns, one folder (with its contents), one file in
        /// the base directory and matching folders under the temp path. The inner try blocks let
        /// one locked item fail while the rest are still removed, and the outer try covers errors
        /// such as the base directory not being enumerable.
        /// </summary>
        private static void CleanUpLeftovers()
        {
            try
            {
                string baseDirectory = AppContext.BaseDirectory;

                foreach (string file in Directory.GetFiles(baseDirectory, StringTable.Get(17570)))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }

                foreach (string file in Directory.GetFiles(baseDirectory, StringTable.Get(17596)))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }

                string leftoverDirectory = Path.Combine(baseDirectory, StringTable.Get(17639));
                if (Directory.Exists(leftoverDirectory))
                {
                    try
                    {
                        Directory.Delete(leftoverDirectory, true);
                    }
                    catch
                    {
                    }
                }

                string leftoverFile = Path.Combine(baseDirectory, StringTable.Get(17647));
                if (File.Exists(leftoverFile))
                {
                    try
                    {
                        File.Delete(leftoverFile);
                    }
                    catch
                    {
                    }
                }

                string tempPath = Path.GetTempPath();
                string[] prefixes = new string[3];
                prefixes[0] = StringTable.Get(17612);
                prefixes[1] = StringTable.Get(17453);
                prefixes[2] = StringTable.Get(17422);

                foreach (string prefix in prefixes)
                {
                    try
                    {
                        // Each pattern is a prefix joined to a shared suffix. GetDirectories can
                        // throw for a prefix, so it has its own try block and the other prefixes
                        // are still searched.
                        foreach (string directory in Directory.GetDirectories(tempPath, prefix + StringTable.Get(17831)))
                        {
                            try
                            {
                                Directory.Delete(directory, true);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when startup may go on, even if no config ended up loaded. It returns false
        /// only when the user cancels the selector or managed mode cannot load any config.
        /// </summary>
        private static bool SelectServerConfig()
        {
            if (!string.IsNullOrEmpty(Kernel.SpecifiedServerConfig))
            {
                // A named config that does not exist only produces a message box here; the code
                // then falls through to the managed or dialog branch below.
                if (ServerConfig.Exists(Kernel.SpecifiedServerConfig))
                {
                    Log.Write(LogCategory.System, StringTable.Get(30769) + Kernel.SpecifiedServerConfig);
                    Kernel.ServerConfig = ServerConfig.Load(Kernel.SpecifiedServerConfig);
                    ServerConfig.SetLastUsed(Kernel.SpecifiedServerConfig);
                }
                else
                {
                    MessageBox.Show(string.Concat(StringTable.Get(28846), Kernel.SpecifiedServerConfig, StringTable.Get(28816)));
                }
            }

            string[] arguments = Environment.GetCommandLineArgs();
            // The method group checks every argument, including the executable path at index 0,
            // for a case-insensitive match of the managed flag.
            bool managed = arguments.Any(EventHandlers.Instance.IsManagedArgument);

            // In managed mode a config is chosen without prompting: the named one first, then the
            // first available name. An interactive start shows the selector dialog instead.
            if (Kernel.ServerConfig == null)
            {
                if (managed)
                {
                    ServerConfig config = null;
                    if (!string.IsNullOrEmpty(Kernel.SpecifiedServerConfig))
                    {
                        config = ServerConfig.Load(Kernel.SpecifiedServerConfig);
                        if (config == null)
                        {
                            MessageBox.Show(string.Concat(StringTable.Get(28846), Kernel.SpecifiedServerConfig, StringTable.Get(28732)));
                            return false;
                        }
                    }

                    // Reached when no config name was given. The first entry returned by
                    // GetConfigNames is used, so which config wins depends on the order that
                    // method returns.
                    if (config == null && ServerConfig.HasConfigs())
                    {
                        config = ServerConfig.Load(ServerConfig.GetConfigNames()[0]);
                    }

                    if (config == null)
                    {
                        MessageBox.Show(StringTable.Get(28778));
                        return false;
                    }

                    Kernel.ServerConfig = config;
                    Log.Write(LogCategory.System, StringTable.Get(28689) + config.Name);
                    ServerConfig.SetLastUsed(config.Name);
                    GlobalConfig.Save();
                }
                else
                {
                    // Cancelling the dialog, or confirming with no server chosen, aborts startup
                    // with false.
                    ServerConfigSelectorDialog selector = new ServerConfigSelectorDialog();
                    if (selector.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(selector.SelectedServer))
                    {
                        return false;
                    }

                    Kernel.ServerConfig = ServerConfig.Load(selector.SelectedServer);
                    ServerConfig.SetLastUsed(selector.SelectedServer);
                    GlobalConfig.Save();
                }
            }

            // Runs on every path that returns true, including the one where no config was loaded,
            // in which case it returns at once.
            ApplyServerConfig();

            ServerConfig current = Kernel.ServerConfig;
            // Both names fall back to "" so the emptiness check below treats a null config and a
            // null character the same way.
            string serverName = (current == null ? null : current.DisplayName) ?? "";
            string characterName = Kernel.SpecifiedCharacter ?? "";
            if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(characterName))
            {
                RememberLogin(serverName, characterName);
            }

            ServerConfig selected = Kernel.ServerConfig;
            Log.Write(LogCategory.System, StringTable.Get(29062) + ((selected == null ? null : selected.DisplayName) ?? StringTable.Get(29087)));
            return true;
        }

        /// <summary>
        /// Copies the active ServerConfig into GlobalConfig. Client path, proxy address and client
        /// version are written only when non-blank, so earlier values survive. Gateway and locale
        /// fall back to fixed defaults when blank.
        /// </summary>
        private static void ApplyServerConfig()
        {
            ServerConfig config = Kernel.ServerConfig;
            if (config == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(config.ClientPath))
            {
                GlobalConfig.Set<string>(StringTable.Get(29640), config.ClientPath);
            }

            GlobalConfig.Set<string>(StringTable.Get(29481), string.IsNullOrWhiteSpace(config.GatewayAddress) ? StringTable.Get(29441) : config.GatewayAddress);
            // Enum.Parse throws if ClientType is null or is not a GameClientType name, and the
            // exception leaves this method for the caller.
            GlobalConfig.Set<GameClientType>(StringTable.Get(29458), Enum.Parse<GameClientType>(config.ClientType));
            GlobalConfig.Set<string>(StringTable.Get(29549), string.IsNullOrWhiteSpace(config.Locale) ? StringTable.Get(29553) : config.Locale);
            GlobalConfig.Set<bool>(StringTable.Get(29562), config.UseProxy);

            if (!string.IsNullOrWhiteSpace(config.ProxyAddress))
            {
                GlobalConfig.Set<string>(StringTable.Get(29534), config.ProxyAddress);
            }

            if (!string.IsNullOrWhiteSpace(config.ClientVersion))
            {
                GlobalConfig.Set<string>(StringTable.Get(29879), config.ClientVersion);
            }
        }

        private static void OnStartupStep(string step, bool succeeded)
        {
        }

        private static void RememberLogin(string serverName, string characterName)
        {
        }

        internal sealed class EventHandlers
        {
            public static readonly EventHandlers Instance = new EventHandlers();

            /// <summary>
            /// The whole body is wrapped so a failure while logging or terminating cannot raise a
            /// second exception from inside the handler.
            /// </summary>
            internal void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                try
                {
                    Exception exception = e.ExceptionObject as Exception;
                    if (exception != null)
                    {
                        Log.Exception(exception);
                    }
                    else
                    {
                        // ExceptionObject can be any object, so non-Exception values are logged
                        // through their string form.
                        Log.Write(LogLevel.Error, $"[UnhandledException] Non-exception object: {e.ExceptionObject}");
                    }

                    // Flushes first so buffered log lines are written before Kernel.Terminate
                    // runs.
                    Log.Flush();
                    Kernel.Terminate();
                }
                catch
                {
                }
            }

            /// <summary>
            /// Writes a crash entry and ends the process with exit code 1 without calling
            /// Kernel.Shutdown.
            /// </summary>
            internal void OnSecurityAlert(string message)
            {
                Log.Crash("[Security] " + message);
                Environment.Exit(1);
            }

            internal void OnApplicationExit(object sender, EventArgs e)
            {
                Kernel.Shutdown();
            }

            internal bool IsManagedArgument(string argument)
            {
                return string.Equals(argument, "--managed", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Throttles repeated UI-thread exceptions. A second exception of the same type within 30
        /// seconds of the last fully logged one is counted and not logged, except that every 100th
        /// repeat writes a summary line.
        /// </summary>
        internal sealed class ThreadExceptionHandler
        {
            /// <summary>
            /// Holds the full type name of the exception, not its message text.
            /// </summary>
            public string LastMessage;

            /// <summary>
            /// Updated only when an exception is fully logged. The 30-second window therefore runs
            /// from the first of a burst, not from the latest repeat.
            /// </summary>
            public DateTime LastTime;

            public int RepeatCount;

            internal void OnThreadException(object sender, ThreadExceptionEventArgs e)
            {
                try
                {
                    string key = e.Exception.GetType().FullName;
                    DateTime now = DateTime.Now;
                    bool sameError = string.Equals(key, LastMessage, StringComparison.Ordinal);
                    // Example: first NullReferenceException at 0 s is logged and RepeatCount
                    // becomes 0. The same type at 10 s and 20 s raises it to 1 and 2 and is
                    // suppressed. The same type at 31 s is outside the window, so it is logged in
                    // full and the count resets.
                    bool recent = (now - LastTime).TotalSeconds < 30d;

                    if (sameError & recent)
                    {
                        RepeatCount++;
                        // The count starts at 0 after a full log, so the summary appears at
                        // repeats 100, 200 and so on within one window.
                        if (RepeatCount % 100 == 0)
                        {
                            string message = $"[ThreadException] {key} repeated {RepeatCount} times (suppressed), last: {e.Exception.Message}";
                            Log.Crash(message);
                            Log.Write(LogLevel.Error, message);
                        }
                        return;
                    }

                    LastMessage = key;
                    LastTime = now;
                    RepeatCount = 0;
                    Log.Crash($"[ThreadException] {e.Exception}");
                    Log.Write(LogLevel.Error, $"[ThreadException] {e.Exception}");
                }
                catch
                {
                }
            }
        }
    }
}
