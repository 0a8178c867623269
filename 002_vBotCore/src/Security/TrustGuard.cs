/*
 * Decides whether files in the process can be trusted and reports those that cannot.
 * InitializeDetection builds sets of known paths under one lock: system, runtime and selected
 * program directories, a few files next to the application, registry-listed provider servers,
 * loaded assemblies and modules from ImageLoader's cache. IsTrustedFile and QueueScan check a path
 * against those sets first, and run a WinVerifyTrust signature check on unknown paths, caching the
 * result. QueueScan feeds one background worker that reports untrusted files through
 * InfringementSubmitter. Before initialization, or with detection disabled, IsTrustedFile answers
 * true and QueueScan does nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace vBot.Core.Security
{
    internal static class TrustGuard
    {
        /// <summary>
        /// Guards every collection and flag below except the queue, signal and stopWorker;
        /// InitializeDetection and Shutdown hold it for their whole run.
        /// </summary>
        private static readonly object StateLock = new object();
        /// <summary>
        /// Module paths taken from ImageLoader's cache; detection is enabled only when this set is
        /// non-empty after initialization.
        /// </summary>
        private static readonly HashSet<string> TrustedModulePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<string> LoadedAssemblyPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Exact paths treated as trusted: files found in RequiredFiles, registry provider servers,
        /// files that passed signature checks and the path IsPathAllowed rejects.
        /// </summary>
        private static readonly HashSet<string> TrustedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Remembers both positive and negative signature results, so each path reaches
        /// WinVerifyTrust about once per initialization.
        /// </summary>
        private static readonly Dictionary<string, bool> TrustCache = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Directories whose whole subtree counts as known; filled only through AddBaseDirectory,
        /// so entries exist on disk and are unique.
        /// </summary>
        private static readonly List<string> BaseDirectories = new List<string>();
        /// <summary>
        /// File names resolved against the application base directory; only those present at
        /// initialization are added to TrustedPaths.
        /// </summary>
        private static readonly string[] RequiredFiles =
        {
            StringTable.Get(44172),
            StringTable.Get(44277),
            StringTable.Get(44838)
        };

        /// <summary>
        /// Paths already handed to the worker; entries are removed only by InitializeDetection or
        /// Shutdown, so a path is queued at most once per run.
        /// </summary>
        private static readonly HashSet<string> QueuedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentQueue<ScanRequest> ScanQueue = new ConcurrentQueue<ScanRequest>();
        private static readonly AutoResetEvent ScanSignal = new AutoResetEvent(false);
        private static Thread workerThread;
        /// <summary>
        /// Volatile because WorkerLoop reads it outside StateLock.
        /// </summary>
        private static volatile bool stopWorker;
        private static string baseDirectory;
        private static bool initialized;
        private static bool detectionEnabled;
        /// <summary>
        /// Explains why detection is off; null while it is on.
        /// </summary>
        private static string disabledReason;

        [DllImport("kernel32.dll", EntryPoint = "GetLongPathNameW", CharSet = CharSet.Unicode)]
        private static extern uint GetLongPathName(string shortPath, StringBuilder longPath, uint bufferLength);

        [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, SetLastError = true)]
        private static extern int WinVerifyTrust(IntPtr window, ref Guid actionId, ref TrustData data);

        /// <summary>
        /// One unit of work for WorkerLoop: a display name and an already normalized path.
        /// </summary>
        internal readonly struct ScanRequest
        {
            internal ScanRequest(string name, string filePath)
            {
                Name = name;
                FilePath = filePath;
            }

            internal string Name { get; }
            internal string FilePath { get; }
        }

        /// <summary>
        /// Mirrors the Win32 WINTRUST_FILE_INFO layout, so field order must not change; a zero
        /// FileHandle makes the API open the file by path.
        /// </summary>
        private struct FileTrustInfo
        {
            internal uint StructSize;
            internal IntPtr FilePathPtr;
            internal IntPtr FileHandle;
            internal IntPtr SubjectGuidPtr;
        }

        /// <summary>
        /// Mirrors the Win32 WINTRUST_DATA layout field for field; reordering or resizing fields
        /// would break the call.
        /// </summary>
        internal struct TrustData
        {
            internal uint StructSize;
            internal IntPtr PolicyCallbackData;
            internal IntPtr ClientData;
            internal uint UiChoice;
            internal uint RevocationChecks;
            internal uint UnionChoice;
            internal IntPtr FileInfo;
            internal uint StateAction;
            internal IntPtr StateData;
            internal IntPtr UrlReference;
            internal uint ProvFlags;
            internal uint UiContext;
        }

        internal static void InitializeDetection()
        {
            // Repeat calls return at once, because initialized is set even when detection ends up
            // disabled, so a failed setup is not retried until Shutdown.
            bool lockTaken = false;
            try
            {
                Monitor.Enter(StateLock, ref lockTaken);
                if (initialized)
                {
                    return;
                }

                baseDirectory = NormalizePath(AppContext.BaseDirectory);
                TrustedModulePaths.Clear();
                LoadedAssemblyPaths.Clear();
                TrustedPaths.Clear();
                TrustCache.Clear();
                BaseDirectories.Clear();
                QueuedPaths.Clear();
                disabledReason = null;

                AddBaseDirectory(Environment.SystemDirectory);
                string runtimeDirectory = NormalizePath(RuntimeEnvironment.GetRuntimeDirectory());
                // The runtime directory is skipped when it lies inside the application folder, so
                // a self-contained deployment does not make the whole application folder trusted
                // by directory.
                if (!string.IsNullOrEmpty(runtimeDirectory) && !IsUnderDirectory(runtimeDirectory, baseDirectory))
                {
                    AddBaseDirectory(runtimeDirectory);
                }

                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                AddBaseDirectory(Path.Combine(programFiles, "Mozilla Firefox"));
                AddBaseDirectory(Path.Combine(programFiles, "WindowsPowerShell"));

                foreach (string file in RequiredFiles)
                {
                    string path = NormalizePath(Path.Combine(baseDirectory, file));
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        TrustedPaths.Add(path);
                    }
                }

                // Runs under StateLock, so the registry results land in TrustedPaths before any
                // check can read it.
                CollectRegisteredProviders();

                // Subscribes before scanning current assemblies so none loaded in between is
                // missed; the handler blocks on StateLock until this method finishes, and Monitor
                // is reentrant, so InspectAssembly can take the same lock here.
                AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    InspectAssembly(assembly);
                }

                try
                {
                    foreach (var module in ImageLoader.GetCachedModules())
                    {
                        string modulePath = NormalizePath(module.FilePath);
                        if (!string.IsNullOrEmpty(modulePath))
                        {
                            TrustedModulePaths.Add(modulePath);
                        }
                    }

                    // An empty module cache disables detection rather than marking every module
                    // unknown.
                    detectionEnabled = TrustedModulePaths.Count > 0;
                    if (!detectionEnabled)
                    {
                        disabledReason = StringTable.Get(39658);
                    }
                }
                catch (Exception exc)
                {
                    detectionEnabled = false;
                    disabledReason = ExceptionFormatter.Format(exc);
                }

                initialized = true;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(StateLock);
                }
            }
        }

        /// <summary>
        /// Stops scanning and clears all state so InitializeDetection can rebuild it; the worker is
        /// not joined and exits once it sees stopWorker after the signal.
        /// </summary>
        internal static void Shutdown()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(StateLock, ref lockTaken);
                if (!initialized)
                {
                    return;
                }

                AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
                stopWorker = true;
                // Clearing the reference lets the next QueueScan after reinitialization start a
                // new worker.
                workerThread = null;

                try
                {
                    ScanSignal.Set();
                }
                catch
                {
                }

                ScanRequest ignored;
                // Pending requests are dropped unreported.
                while (ScanQueue.TryDequeue(out ignored))
                {
                }

                TrustedModulePaths.Clear();
                LoadedAssemblyPaths.Clear();
                TrustedPaths.Clear();
                TrustCache.Clear();
                BaseDirectories.Clear();
                QueuedPaths.Clear();
                baseDirectory = null;
                detectionEnabled = false;
                disabledReason = null;
                initialized = false;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(StateLock);
                }
            }
        }

        /// <summary>
        /// Returns false for exactly one file: the table-named path under the base directory, and
        /// only when it exists; every other path, and every call before initialization, is allowed.
        /// It does not check detectionEnabled. The rejected path is also added to TrustedPaths, so
        /// IsTrustedFile and QueueScan later treat it as known.
        /// </summary>
        internal static bool IsPathAllowed(string path)
        {
            string normalized = NormalizePath(path);
            lock (StateLock)
            {
                if (!initialized)
                {
                    return true;
                }

                if (string.IsNullOrEmpty(normalized) || string.IsNullOrEmpty(baseDirectory))
                {
                    return true;
                }

                string expected = NormalizePath(Path.Combine(baseDirectory, StringTable.Get(42191), StringTable.Get(42798), StringTable.Get(42938)));
                if (!string.Equals(normalized, expected, StringComparison.OrdinalIgnoreCase) || !File.Exists(normalized))
                {
                    return true;
                }

                TrustedPaths.Add(normalized);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        internal static bool IsTrustedFile(string filePath)
        {
            string normalized = NormalizePath(filePath);
            if (string.IsNullOrEmpty(normalized))
            {
                return true;
            }

            lock (StateLock)
            {
                if (!initialized || !detectionEnabled)
                {
                    return true;
                }

                if (IsKnownPath(normalized))
                {
                    return true;
                }

                if (TrustCache.TryGetValue(normalized, out bool cached))
                {
                    return cached;
                }
            }

            // Two threads can verify the same new path at the same time; both store their result
            // and the later write wins.
            bool trusted = VerifyFileSignature(normalized);
            lock (StateLock)
            {
                TrustCache[normalized] = trusted;
                if (trusted)
                {
                    TrustedPaths.Add(normalized);
                }
            }

            return trusted;
        }

        /// <summary>
        /// Caller must hold StateLock. A path is known if it matches a trusted set exactly or lies
        /// inside any base directory.
        /// </summary>
        private static bool IsKnownPath(string path)
        {
            if (TrustedModulePaths.Contains(path) || LoadedAssemblyPaths.Contains(path) || TrustedPaths.Contains(path))
            {
                return true;
            }

            foreach (string directory in BaseDirectories)
            {
                if (IsUnderDirectory(path, directory))
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void QueueScan(string name, string filePath)
        {
            try
            {
                string normalized = NormalizePath(filePath);
                if (string.IsNullOrEmpty(normalized))
                {
                    return;
                }

                lock (StateLock)
                {
                    if (!initialized || !detectionEnabled)
                    {
                        return;
                    }

                    if (IsKnownPath(normalized))
                    {
                        return;
                    }

                    if (!QueuedPaths.Add(normalized))
                    {
                        return;
                    }

                    EnsureWorkerStarted();
                }

                // With no name given, the file name of the path is used for reporting.
                ScanQueue.Enqueue(new ScanRequest(string.IsNullOrEmpty(name) ? Path.GetFileName(normalized) : name, normalized));
                ScanSignal.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Caller must hold StateLock so only one worker is created. The thread is a background
        /// thread, so it does not keep the process alive, and runs below normal priority.
        /// </summary>
        private static void EnsureWorkerStarted()
        {
            if (workerThread != null)
            {
                return;
            }

            stopWorker = false;
            Thread thread = new Thread(WorkerLoop);
            thread.IsBackground = true;
            thread.Name = StringTable.Get(42910);
            thread.Priority = ThreadPriority.BelowNormal;
            workerThread = thread;
            workerThread.Start();
        }

        /// <summary>
        /// Wakes on each signal or after a timeout from ConstantProvider, then drains the queue.
        /// The AutoResetEvent may merge several Set calls into one wake, which is why it drains
        /// with an inner loop. Each file that fails IsTrustedFile is reported; exceptions are
        /// swallowed so the loop keeps running.
        /// </summary>
        private static void WorkerLoop()
        {
            ScanRequest request;
            while (!stopWorker)
            {
                try
                {
                    ScanSignal.WaitOne(ConstantProvider.Get(95));
                    while (!stopWorker && ScanQueue.TryDequeue(out request))
                    {
                        if (IsTrustedFile(request.FilePath))
                        {
                            continue;
                        }

                        InfringementSubmitter.Send(StringTable.Get(42975), request.Name, request.FilePath);
                    }
                }
                catch
                {
                }
            }
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            InspectAssembly(args.LoadedAssembly);
        }

        /// <summary>
        /// Dynamic and in-memory assemblies have no file location and are skipped.
        /// </summary>
        private static void InspectAssembly(Assembly assembly)
        {
            try
            {
                if (assembly == null || assembly.IsDynamic || string.IsNullOrWhiteSpace(assembly.Location))
                {
                    return;
                }

                string location = NormalizePath(assembly.Location);
                if (string.IsNullOrEmpty(location))
                {
                    return;
                }

                lock (StateLock)
                {
                    LoadedAssemblyPaths.Add(location);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps only existing directories and ignores case-insensitive duplicates.
        /// </summary>
        private static void AddBaseDirectory(string path)
        {
            string directory = NormalizePath(path);
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return;
            }

            if (!BaseDirectories.Exists(existing => string.Equals(existing, directory, StringComparison.OrdinalIgnoreCase)))
            {
                BaseDirectories.Add(directory);
            }
        }

        /// <summary>
        /// A missing file counts as untrusted, so a queued path deleted before its scan is still
        /// reported.
        /// </summary>
        private static bool VerifyFileSignature(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return false;
                }

                return VerifyTrust(filePath);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Allocates unmanaged copies of the path and the file-info structure and frees both in
        /// finally after the synchronous call. Only a zero return from WinVerifyTrust counts as
        /// trusted; any error code or exception gives false.
        /// </summary>
        private static bool VerifyTrust(string filePath)
        {
            bool trusted;
            IntPtr pathPtr = IntPtr.Zero;
            IntPtr fileInfoPtr = IntPtr.Zero;
            try
            {
                pathPtr = Marshal.StringToHGlobalUni(filePath);

                FileTrustInfo fileInfo = default(FileTrustInfo);
                fileInfo.StructSize = (uint)Marshal.SizeOf<FileTrustInfo>();
                fileInfo.FilePathPtr = pathPtr;
                fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<FileTrustInfo>());
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                TrustData data = default(TrustData);
                data.StructSize = (uint)Marshal.SizeOf<TrustData>();
                // UI choice 2 suppresses all dialogs; union choice 1 says FileInfo points to a
                // file structure.
                data.UiChoice = 2;
                data.UnionChoice = 1;
                data.FileInfo = fileInfoPtr;
                data.ProvFlags = (uint)ConstantProvider.Get(137);

                Guid action = new Guid(StringTable.Get(42504));
                // A window handle of -1 tells WinVerifyTrust there is no interactive window.
                trusted = WinVerifyTrust(new IntPtr(-1), ref action, ref data) == 0;
            }
            catch
            {
                trusted = false;
            }
            finally
            {
                if (fileInfoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileInfoPtr);
                }

                if (pathPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pathPtr);
                }
            }

            return trusted;
        }

        private static void CollectRegisteredProviders()
        {
            // The registry view depends on whether the operating system is 64-bit, and both hives
            // are read with it.
            RegistryView view = (RegistryView)(Environment.Is64BitOperatingSystem ? ConstantProvider.Get(138) : ConstantProvider.Get(97));
            CollectProviders((RegistryHive)ConstantProvider.Get(152), view);
            CollectProviders((RegistryHive)ConstantProvider.Get(153), view);
        }

        /// <summary>
        /// Walks the GUID-named subkeys of a provider key and resolves each one's server file,
        /// first under the given hive and then under a second hive from ConstantProvider. Existing
        /// files join TrustedPaths. Non-GUID subkeys are skipped, and any registry error ends the
        /// walk but keeps paths already added.
        /// </summary>
        private static void CollectProviders(RegistryHive hive, RegistryView view)
        {
            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey classes = RegistryKey.OpenBaseKey((RegistryHive)ConstantProvider.Get(154), view))
                using (RegistryKey providers = root.OpenSubKey(StringTable.Get(42724)))
                {
                    if (providers == null)
                    {
                        return;
                    }

                    foreach (string providerId in providers.GetSubKeyNames())
                    {
                        if (!Guid.TryParse(providerId, out _))
                        {
                            continue;
                        }

                        string server = ReadDefaultValue(root, string.Concat(StringTable.Get(41248), providerId, StringTable.Get(41272)));
                        if (server == null)
                        {
                            server = ReadDefaultValue(classes, string.Concat(StringTable.Get(44094), providerId, StringTable.Get(41272)));
                        }

                        string serverPath = NormalizePath(server);
                        if (!string.IsNullOrEmpty(serverPath) && File.Exists(serverPath))
                        {
                            TrustedPaths.Add(serverPath);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the unnamed default value of a subkey; a missing key, a non-string value or an
        /// access error gives null.
        /// </summary>
        private static string ReadDefaultValue(RegistryKey root, string subKeyPath)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKeyPath))
                {
                    return (key != null ? key.GetValue(null) : null) as string;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Matches the directory itself or paths under it with a trailing separator added. Example:
        /// for C:\Windows\System32, C:\Windows\System32\a.dll matches but
        /// C:\Windows\System32Extra\a.dll does not, because the prefix is C:\Windows\System32\.
        /// </summary>
        private static bool IsUnderDirectory(string path, string directory)
        {
            if (string.Equals(path, directory, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string prefix = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Brings paths to one comparable form: expands environment variables, trims whitespace and
        /// a character from ConstantProvider, makes the path absolute and drops a trailing
        /// separator. Example: %SystemRoot%\System32\ becomes C:\Windows\System32 when SystemRoot
        /// is C:\Windows. Blank input or any exception gives null.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            try
            {
                string normalized = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Environment.ExpandEnvironmentVariables(path).Trim().Trim((char)ConstantProvider.Get(38))));
                StringBuilder longPath = new StringBuilder(ConstantProvider.Get(148));
                // Expands 8.3 short names so short and long spellings of one file compare equal;
                // when the call fails (for example for a missing file) or the result does not fit
                // the buffer, the GetFullPath result is kept.
                uint length = GetLongPathName(normalized, longPath, (uint)longPath.Capacity);
                if (length > 0 && length < (uint)longPath.Capacity)
                {
                    normalized = Path.TrimEndingDirectorySeparator(longPath.ToString());
                }

                return normalized;
            }
            catch
            {
                return null;
            }
        }
    }
}
