/*
 * Compiles C# script files (.csx) from one directory with Roslyn, caches each emitted assembly on
 * disk under the SHA-256 of its source, loads it from bytes and runs its submission entry point.
 * Each result is recorded as a ScriptInfo in a dictionary keyed by file name. A FileSystemWatcher
 * on the directory drives load, reload and unload as files are created, changed, renamed or
 * deleted. A per-name SemaphoreSlim serializes loads and reloads of the same script, while
 * _scriptsLock guards the script and gate maps and _reloadLock guards the debounce and
 * reload-count maps. Initialize must run first, since it sets the directory, checks the cache
 * stamp and starts the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using vBot.Core;
using global::vBot.Scripting.API;

namespace vBot.Scripting
{
    /// <summary>
    /// Script engine for loading, running, and managing scripts with hot reload support.
    /// Each load gets the script's assembly from bytes; unloading drops the engine's references.
    /// </summary>
    public class ScriptEngine
    {
        /// <summary>
        /// Created lazily by Instance under _lock.
        /// </summary>
        private static ScriptEngine? _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Guards _loadedScripts and _scriptGates. C# forbids await inside a lock, so it is only
        /// ever held for short synchronous sections.
        /// </summary>
        private readonly object _scriptsLock = new object();

        /// <summary>
        /// Built once by EnsureScriptOptions and reused by every later compilation.
        /// </summary>
        private Microsoft.CodeAnalysis.Scripting.ScriptOptions? _scriptOptions;

        private bool _scriptOptionsBuilt = false;

        // Hot reload state
        private FileSystemWatcher? _fileWatcher;
        /// <summary>
        /// Keyed by bare file name with the default, case-sensitive comparer. Failed scripts
        /// (CompileError, RuntimeError) also stay here, so a later LoadScriptAsync of the same name
        /// returns the stored entry until UnloadScript removes it.
        /// </summary>
        private readonly Dictionary<string, ScriptInfo> _loadedScripts = new Dictionary<string, ScriptInfo>();
        /// <summary>
        /// One semaphore of count 1 per file name, matched case-insensitively, so loads and reloads
        /// of one name run one at a time.
        /// </summary>
        private readonly Dictionary<string, SemaphoreSlim> _scriptGates = new(StringComparer.OrdinalIgnoreCase); // C35: per-script gate

        /// <summary>
        /// Gets the singleton instance of the ScriptEngine.
        /// </summary>
        public static ScriptEngine Instance
        {
            // Double-checked creation: the outer check skips the lock once the instance exists,
            // and the inner check stops two racing threads from both constructing one.
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ScriptEngine();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets or sets whether hot reload is enabled.
        /// </summary>
        public bool HotReloadEnabled { get; set; } = true;

        /// <summary>
        /// Gets the scripts directory path.
        /// </summary>
        public string ScriptsDirectory { get; private set; } = "";

        /// <summary>
        /// Event fired when a script is loaded.
        /// </summary>
        public event Action<ScriptInfo>? ScriptLoaded;

        /// <summary>
        /// Event fired when a script's status changes: loaded, failed to compile or run, unloaded.
        /// </summary>
        public event Action<ScriptInfo>? ScriptStatusChanged;

        /// <summary>
        /// Time of the last accepted Changed event per file name, read and written by
        /// OnScriptFileChanged.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastReloadTimes = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Per-name reload counter, used only to label memory-log phases and removed again by
        /// UnloadScript.
        /// </summary>
        private readonly Dictionary<string, int> _reloadCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly object _reloadLock = new object();
        /// <summary>
        /// A Changed event within 500 ms of the last accepted one for the same name is dropped.
        /// Example: events at 0 ms and 300 ms give one reload, and a further event at 600 ms gives
        /// another.
        /// </summary>
        private const int RELOAD_DEBOUNCE_MS = 500;

        private void Log(string message)
        {
            Core.Log.Debug($"[ScriptEngine] {message}");
        }

        /// <summary>
        /// A missing key leaves count at 0, so the first call for a name returns 1.
        /// </summary>
        private int IncrementReloadCount(string fileName)
        {
            lock (_reloadLock)
            {
                _reloadCounts.TryGetValue(fileName, out var count);
                count++;
                _reloadCounts[fileName] = count;
                return count;
            }
        }

        private void LogMemory(string phase, bool forceGc = false) { }

        private static void AppendBuildMemoryLog(string fileName, string line) { }

        private static readonly object _memoryLogFileLock = new();

        /// <summary>
        /// Removes ScriptLoaded subscriptions whose handlers live in the given script assembly.
        /// </summary>
        private void ScrubScriptLoadedEvent(Assembly? alc)
        {
            if (alc == null) return;

            // The delegate is copied to a local so the loop walks a fixed invocation list while
            // handlers are removed from the event.
            var handlers = ScriptLoaded;
            if (handlers == null) return;

            foreach (var handler in handlers.GetInvocationList())
            {
                // An instance handler is judged by its target's type and a static one by its
                // declaring type, so a lambda defined in a script, whose closure class lives in
                // the script assembly, also matches.
                var ownerType = handler.Target?.GetType() ?? handler.Method?.DeclaringType;
                if (ownerType == null || ownerType.Assembly == null) continue;

                try
                {
                    // A handler whose target or method lives in the script's assembly would keep
                    // running the unloaded script, so such handlers are removed here.
                    if (ownerType.Assembly == alc)
                    {
                        // Safe inside the loop because GetInvocationList returned a separate
                        // array.
                        ScriptLoaded -= (Action<ScriptInfo>)handler;
                    }
                }
                catch { }
            }
        }

        #region Compilation Cache

        /// <summary>
        /// The cache sits inside ScriptsDirectory, but the watcher does not include subdirectories
        /// and filters on *.csx, so writing .dll files here triggers no reloads.
        /// </summary>
        private string CacheDirectory => Path.Combine(ScriptsDirectory, ".cache");

        /// <summary>
        /// Only the source text goes into the hash, so two files with identical code share one
        /// cache entry. Host changes are handled separately by the host stamp.
        /// </summary>
        private static string ComputeHash(string content)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(content);
            var hash = System.Security.Cryptography.SHA256.HashData(bytes);
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Gives &lt;ScriptsDirectory&gt;/.cache/&lt;64 lowercase hex chars&gt;.dll.
        /// </summary>
        private string GetCacheFilePath(string hash) => Path.Combine(CacheDirectory, hash + ".dll");

        /// <summary>
        /// Clears all cached compilation artifacts.
        /// </summary>
        public void InvalidateCache()
        {
            // Deletes the whole folder recursively, host.stamp included. Failures such as a locked
            // file are logged and swallowed.
            try
            {
                var dir = CacheDirectory;
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                    Log("Compilation cache cleared");
                }
            }
            catch (Exception ex)
            {
                Log($"Failed to clear cache: {ex.Message}");
            }
        }

        /// <summary>
        /// Invalidates the compilation cache when the live host assemblies have
        /// changed since the last run (MVIDs recorded in `<cache>/host.stamp`).
        ///
        /// Cached script DLLs are compiled against a specific build of the host;
        /// after the host is rebuilt they may no longer load or run correctly,
        /// so the whole cache is retired the moment the host changes.
        /// </summary>
        private void InvalidateCacheOnHostChange()
        {
            try
            {
                // Computed from the running host, so it always reflects the assemblies actually
                // loaded.
                var stamp = ComputeHostStamp();
                var cacheDir = CacheDirectory;
                var stampFile = Path.Combine(cacheDir, "host.stamp");

                string? previous = null;
                if (File.Exists(stampFile))
                {
                    // An unreadable stamp file is treated like a missing one and leads to
                    // invalidation.
                    try { previous = File.ReadAllText(stampFile).Trim(); } catch { }
                }

                // On the first run previous is null, which never equals the stamp, so the cache is
                // cleared and a stamp is written.
                if (string.Equals(previous, stamp, StringComparison.Ordinal))
                    return; // host unchanged — keep the warm cache

                InvalidateCache();
                // InvalidateCache removed the folder, so it is recreated before the stamp is
                // written into it.
                Directory.CreateDirectory(cacheDir);
                File.WriteAllText(stampFile, stamp);
                Log("Compilation cache invalidated (host assembly identity changed)");
            }
            catch (Exception ex)
            {
                Log($"Host-stamp cache check failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Identity of the host code the script Submission IL was compiled
        /// against. Uses ScriptEngine + Game MVIDs.
        /// </summary>
        private static string ComputeHostStamp()
        {
            // An MVID changes whenever a module is recompiled, so rebuilding either this assembly
            // or the one holding Game changes the stamp.
            var engineMvid = typeof(ScriptEngine).Assembly.ManifestModule.ModuleVersionId;
            var gameMvid = typeof(vBot.Core.Game).Assembly.ManifestModule.ModuleVersionId;
            // Two GUIDs in "N" format, 32 hex digits each, joined by "|".
            return string.Join("|", engineMvid.ToString("N"), gameMvid.ToString("N"));
        }

        #endregion Compilation Cache

        /// <summary>
        /// Initializes the script engine and prepares the scripts directory.
        /// </summary>
        /// <param name="scriptsDirectory">The directory containing script files.</param>
        public void Initialize(string scriptsDirectory)
        {
            LogMemory("Initialize:Start");
            this.ScriptsDirectory = scriptsDirectory;

            // FileSystemWatcher throws for a directory that does not exist, so it is created
            // before the watcher is set up.
            if (!Directory.Exists(ScriptsDirectory))
            {
                Directory.CreateDirectory(ScriptsDirectory);
            }

            // Invalidate the persistent compile cache before the file watcher starts:
            // cache entries were emitted against a specific build of the host.
            // Cheap MVID-stamp check; cleared only on mismatch.
            InvalidateCacheOnHostChange();

            // Disposes any earlier watcher, so calling Initialize again moves hot reload to the
            // new directory.
            SetupFileWatcher();

            Log($"ScriptEngine initialized (lightweight). Scripts directory: {scriptsDirectory}");
            LogMemory("Initialize:End");
        }

        /// <summary>
        /// Lazily builds the Roslyn script options on first compile.
        /// </summary>
        private Microsoft.CodeAnalysis.Scripting.ScriptOptions EnsureScriptOptions()
        {
            // Once built, the same options object is returned, so the reference and import lists
            // below are fixed for the life of the process.
            if (_scriptOptionsBuilt) return _scriptOptions!;
            LogMemory("EnsureScriptOptions:Start");

            // References offered to scripts: core library, LINQ, IO, networking, WinForms,
            // Drawing, the dynamic binder that the dynamic keyword needs, this assembly
            // (ScriptGlobals and the API) and the assembly holding Game.
            var assemblies = new[]
            {
                typeof(object).Assembly,
                typeof(System.Console).Assembly,
                typeof(System.Linq.Enumerable).Assembly,
                typeof(System.IO.File).Assembly,
                typeof(System.Collections.Generic.List<>).Assembly,
                typeof(System.Uri).Assembly,
                typeof(System.Net.Http.HttpClient).Assembly,
                typeof(System.Windows.Forms.Control).Assembly,
                typeof(System.Drawing.Color).Assembly,
                typeof(System.Drawing.Font).Assembly,
                typeof(System.Runtime.CompilerServices.DynamicAttribute).Assembly,
                typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly,
                typeof(System.ComponentModel.IComponent).Assembly,
                Assembly.GetExecutingAssembly(),
                typeof(vBot.Core.Game).Assembly
            };

            // Dedupe — several types share the same assembly.
            var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Assemblies with a file on disk become file-based metadata references.
            var paths = new List<MetadataReference>();
            var inMemAssemblies = new List<Assembly>();
            foreach (var asm in assemblies)
            {
                if (asm is null) continue;
                // Several listed types share one assembly. For example, object and List<> both
                // come from the core library, so the second is skipped by FullName.
                if (!unique.Add(asm.FullName!)) continue;
                // An assembly loaded from bytes has an empty Location, so it is passed to
                // AddReferences as an Assembly object instead.
                if (!string.IsNullOrEmpty(asm.Location) && File.Exists(asm.Location))
                {
                    paths.Add(MetadataReference.CreateFromFile(asm.Location));
                }
                else
                {
                    inMemAssemblies.Add(asm);
                }
            }

            // WithReferences replaces the default reference set, and AddReferences then appends
            // the in-memory ones. The imports let scripts use those namespaces without using
            // directives, and debug information is turned off for the emit.
            _scriptOptions = Microsoft.CodeAnalysis.Scripting.ScriptOptions.Default
                .WithReferences(paths)
                .AddReferences(inMemAssemblies.ToArray())
                .WithImports(
                    "System",
                    "System.Collections.Generic",
                    "System.Linq",
                    "System.IO",
                    "System.Threading.Tasks",
                    "System.Windows.Forms",
                    "vBot.Scripting.API"
                )
                .WithEmitDebugInformation(false);

            // Set only after _scriptOptions is assigned, so the early return above never sees a
            // null options object.
            _scriptOptionsBuilt = true;
            LogMemory("EnsureScriptOptions:End");

            return _scriptOptions!;
        }

        private void SetupFileWatcher()
        {
            // Disposing the old watcher stops its events from reaching these handlers a second
            // time.
            if (_fileWatcher != null)
            {
                _fileWatcher.Dispose();
            }

            // Watches only the top level of the directory. FileName covers create, delete and
            // rename, and LastWrite covers Changed.
            _fileWatcher = new FileSystemWatcher(ScriptsDirectory)
            {
                Filter = "*.csx",
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
                EnableRaisingEvents = true
            };

            _fileWatcher.Changed += OnScriptFileChanged;
            _fileWatcher.Created += OnScriptFileCreated;
            _fileWatcher.Deleted += OnScriptFileDeleted;
            _fileWatcher.Renamed += OnScriptFileRenamed;

            Log("Hot reload file watcher started");
        }

        /// <summary>
        /// Being async void, an exception escaping after an await could not be caught by any
        /// caller, so the reload is wrapped in try/catch. A single save often raises several
        /// Changed events, and the debounce below absorbs them.
        /// </summary>
        private async void OnScriptFileChanged(object sender, FileSystemEventArgs e)
        {
            if (!HotReloadEnabled) return;

            var fileName = Path.GetFileName(e.FullPath);
            var now = DateTime.Now;

            lock (_reloadLock)
            {
                if (_lastReloadTimes.TryGetValue(fileName, out var lastReload))
                {
                    // The return exits the lock normally, and a dropped event leaves the stored
                    // time unchanged.
                    if ((now - lastReload).TotalMilliseconds < RELOAD_DEBOUNCE_MS)
                        return;
                }
                _lastReloadTimes[fileName] = now;
            }

            Log($"File changed: {fileName}, reloading...");

            // A short pause gives the writing program time to finish before the file is read.
            await Task.Delay(100);

            try
            {
                // ReloadScriptAsync only acts on names already in _loadedScripts, so a change to a
                // script never loaded does nothing.
                await ReloadScriptAsync(fileName);
            }
            catch (Exception ex)
            {
                Log($"Hot reload failed for {fileName}: {ex.Message}");
            }
        }

        private async void OnScriptFileCreated(object sender, FileSystemEventArgs e)
        {
            if (!HotReloadEnabled) return;

            var fileName = Path.GetFileName(e.FullPath);
            Log($"New script detected: {fileName}, loading...");

            // Waits for the new file to be fully written. If the name is already loaded,
            // LoadScriptAsync returns the existing entry unchanged.
            await Task.Delay(200);

            try
            {
                await LoadScriptAsync(e.FullPath);
            }
            catch (Exception ex)
            {
                Log($"Hot load failed for {fileName}: {ex.Message}");
            }
        }

        private void OnScriptFileDeleted(object sender, FileSystemEventArgs e)
        {
            if (!HotReloadEnabled) return;

            var fileName = Path.GetFileName(e.FullPath);
            Log($"Script deleted: {fileName}, unloading...");
            // Runs synchronously; unloading an unknown name only clears its gate and reload
            // bookkeeping.
            UnloadScript(fileName);
        }

        private async void OnScriptFileRenamed(object sender, RenamedEventArgs e)
        {
            if (!HotReloadEnabled) return;

            var oldName = Path.GetFileName(e.OldFullPath);
            var newName = Path.GetFileName(e.FullPath);

            Log($"Script renamed: {oldName} -> {newName}");

            // The old name is always unloaded, so renaming a script to a non-.csx name just
            // removes it.
            UnloadScript(oldName);

            if (newName.EndsWith(".csx", StringComparison.OrdinalIgnoreCase))
            {
                await Task.Delay(100);

                try
                {
                    await LoadScriptAsync(e.FullPath);
                }
                catch (Exception ex)
                {
                    Log($"Hot load failed for {newName}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Loads all scripts from the scripts directory.
        /// </summary>
        public async Task LoadAllScriptsAsync()
        {
            LogMemory("LoadAll:Start");
            if (!Directory.Exists(ScriptsDirectory))
            {
                Log("Scripts directory does not exist");
                LogMemory("LoadAll:MissingScriptsDirectory");
                return;
            }

            // Top-level files only, loaded one after another so each compile and run finishes
            // before the next begins.
            var scripts = Directory.GetFiles(ScriptsDirectory, "*.csx");
            Log($"Found {scripts.Length} script(s) to load");
            LogMemory($"LoadAll:AfterEnumerate:{scripts.Length}");

            foreach (var script in scripts)
            {
                try
                {
                    await LoadScriptAsync(script);

                    // Forces a blocking, compacting full collection after each load, runs pending
                    // finalizers, then collects generation 0 to reclaim anything those finalizers
                    // released. A load that throws skips this.
                    GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
                    GC.WaitForPendingFinalizers();
                    GC.Collect(0, GCCollectionMode.Forced);
                    LogMemory($"LoadAll:AfterGC:{Path.GetFileName(script)}");
                }
                catch (Exception ex)
                {
                    Log($"Failed to load script {Path.GetFileName(script)}: {ex.Message}");
                }
            }
            LogMemory("LoadAll:End", forceGc: true);
        }

        private SemaphoreSlim GetGate(string fileName)
        {
            lock (_scriptsLock)
            {
                // Created on first use under _scriptsLock, so concurrent callers with the same
                // name (any case) get the same semaphore while it stays in the map.
                if (!_scriptGates.TryGetValue(fileName, out var gate))
                {
                    gate = new SemaphoreSlim(1, 1);
                    _scriptGates[fileName] = gate;
                }
                return gate;
            }
        }

        /// <summary>
        /// Loads a single script from a file.
        /// C35: serialized per-script via a SemaphoreSlim gate; same-name concurrent loads queue up.
        /// </summary>
        public async Task<ScriptInfo> LoadScriptAsync(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            var gate = GetGate(fileName);
            // ConfigureAwait(false) means the rest of the load, including running the script, may
            // continue on a thread-pool thread.
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // ReloadScriptAsync calls LoadScriptCoreAsync directly because it already holds
                // this gate, and SemaphoreSlim is not reentrant.
                return await LoadScriptCoreAsync(filePath).ConfigureAwait(false);
            }
            finally
            {
                // Released in finally so a failed load does not block later loads of the same
                // name.
                gate.Release();
            }
        }

        /// <summary>
        /// Steps are: check for an existing entry, read the source, find cached bytes or compile
        /// and emit them, load the bytes, run the submission, record the result and raise events.
        /// Every path records an entry in _loadedScripts.
        /// </summary>
        private async Task<ScriptInfo> LoadScriptCoreAsync(string filePath)
        {
            var fileName = Path.GetFileName(filePath);

            lock (_scriptsLock)
            {
                // The stored entry is returned whatever its status, and no events are raised.
                if (_loadedScripts.ContainsKey(fileName))
                {
                    Log($"Script {fileName} is already loaded. Unload it first.");
                    return _loadedScripts[fileName];
                }
            }

            Log($"Loading script: {fileName}");
            LogMemory($"Load:{fileName}:BeforeRead");

            var scriptInfo = new ScriptInfo
            {
                FileName = fileName,
                FilePath = filePath,
                Status = ScriptStatus.Loading
            };

            try
            {
                // Single code read — used for both hash and compilation fallback
                string code = await File.ReadAllTextAsync(filePath).ConfigureAwait(false);
                scriptInfo.Code = code;
                LogMemory($"Load:{fileName}:AfterRead");

                // The hash depends only on the file text, so an edit that restores earlier text
                // hits the earlier cache entry.
                string hash = ComputeHash(code);
                string cacheFile = GetCacheFilePath(hash);
                byte[]? assemblyBytes = null;

                // On a cache hit Roslyn is never touched, so a session with only hits never builds
                // the script options.
                if (File.Exists(cacheFile))
                {
                    try
                    {
                        assemblyBytes = await File.ReadAllBytesAsync(cacheFile).ConfigureAwait(false);
                        Log($"Script {fileName}: loaded from cache (skipped Roslyn compilation)");
                        LogMemory($"Load:{fileName}:CacheHit");
                    }
                    catch
                    {
                        // An unreadable cache file is deleted if possible, and the code falls
                        // through to a fresh compile.
                        assemblyBytes = null;
                        try { File.Delete(cacheFile); } catch { }
                    }
                }

                if (assemblyBytes == null)
                {
                    // Fresh Roslyn compilation
                    Microsoft.CodeAnalysis.Scripting.ScriptOptions scriptOptions;
                    scriptOptions = EnsureScriptOptions();

                    // Using ScriptGlobals as the globals type lets script code reach its members
                    // without qualification.
                    var script = CSharpScript.Create(code, scriptOptions, typeof(ScriptGlobals));
                    // Taking the Compilation and emitting it here yields raw assembly bytes that
                    // can be written to the cache.
                    var compilation = ((Microsoft.CodeAnalysis.Scripting.Script)script).GetCompilation();
                    LogMemory($"Load:{fileName}:AfterCompile");

                    using (var ms = new MemoryStream())
                    {
                        // Only error diagnostics count; warnings do not stop the load.
                        var emitResult = compilation.Emit(ms);
                        var errors = emitResult.Diagnostics
                            .Where(d => d.Severity == DiagnosticSeverity.Error)
                            .ToList();

                        // A compile error keeps Code for diagnostics, is recorded, and raises only
                        // ScriptStatusChanged, not ScriptLoaded. Nothing is cached for failing
                        // source.
                        if (errors.Any())
                        {
                            scriptInfo.Status = ScriptStatus.CompileError;
                            scriptInfo.ErrorMessage = string.Join("\n", errors.Select(e => e.GetMessage()));
                            Log($"Script {fileName} has compilation errors: {scriptInfo.ErrorMessage}");

                            lock (_scriptsLock)
                            {
                                _loadedScripts[fileName] = scriptInfo;
                            }
                            try { ScriptStatusChanged?.Invoke(scriptInfo); } catch { }
                            return scriptInfo;
                        }

                        // Copies the emitted image out of the stream so it can be cached and
                        // loaded after the stream is disposed.
                        assemblyBytes = ms.ToArray();
                        compilation = null!; // free Roslyn compilation — no longer needed

                        try
                        {
                            // A failed cache write only costs a recompile next time, so it is
                            // logged and the load goes on.
                            Directory.CreateDirectory(Path.GetDirectoryName(cacheFile)!);
                            await File.WriteAllBytesAsync(cacheFile, assemblyBytes).ConfigureAwait(false);
                            Log($"Script {fileName}: compilation cached");
                        }
                        catch (Exception ex)
                        {
                            Log($"Script {fileName}: failed to cache compilation: {ex.Message}");
                        }
                        LogMemory($"Load:{fileName}:CacheMiss:Compiled");
                    }
                }

                // net48 has no collectible load context: the assembly is loaded from its bytes,
                // each load a fresh copy, and unloading drops the engine's references to it.
                using (var asmStream = new MemoryStream(assemblyBytes))
                {
                    // Loading from a byte array gives a new assembly on every call, even for
                    // identical bytes, so each reload brings fresh types.
                    var assembly = Assembly.Load(asmStream.ToArray());
                    // Held weakly so the ScriptInfo does not keep the assembly reachable.
                    // UnloadScript reads it to scrub event handlers.
                    scriptInfo.LoadContext = new WeakReference<Assembly>(assembly);
                    assemblyBytes = null; // raw bytes no longer needed - IL is in ALC
                    LogMemory($"Load:{fileName}:AfterALCLoad");

                    var globals = new ScriptGlobals();
                    // Roslyn names the first submission class "Submission#0". The fallback looks
                    // for any type with a public static <Factory> method.
                    var submissionType = assembly.GetType("Submission#0");

                    if (submissionType == null)
                    {
                        submissionType = assembly.GetTypes()
                            .FirstOrDefault(t => t.GetMethod("<Factory>", BindingFlags.Static | BindingFlags.Public) != null);
                    }

                    if (submissionType != null)
                    {
                        var factoryMethod = submissionType.GetMethod(
                            "<Factory>",
                            BindingFlags.Static | BindingFlags.Public
                        );

                        if (factoryMethod != null)
                        {
                            using (vBot.Core.Event.EventManager.BeginOwnerScope(fileName))
                            using (GUI.BeginScriptScope(fileName))
                            {
                                // The factory takes the submission array, with globals in slot 0
                                // and a slot for this submission's result. Awaiting its Task means
                                // top-level script code, awaits included, finishes before the load
                                // completes. The owner scopes tag event subscriptions and GUI
                                // elements made meanwhile with the file name, so UnloadScript can
                                // remove them.
                                await ((Task)factoryMethod.Invoke(null, new object[] { new object?[] { globals, null } })!).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            Log($"Script {fileName}: <Factory> method not found in submission type");
                        }
                    }
                    else
                    {
                        Log($"Script {fileName}: Submission type not found in compiled assembly");
                    }
                    LogMemory($"Load:{fileName}:AfterRun");

                    // Reached even when the submission type or factory was not found; those cases
                    // are only logged.
                    scriptInfo.Status = ScriptStatus.Loaded;
                    scriptInfo.Globals = globals;
                    // Release Code string after successful execution.
                    // Error paths keep Code for diagnostics.
                    scriptInfo.Code = null;
                    Log($"Script {fileName} loaded successfully");
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading, loading or running the script ends here, and Code is
                // kept for diagnostics.
                scriptInfo.Status = ScriptStatus.RuntimeError;
                scriptInfo.ErrorMessage = ex.Message;
                Log($"Script {fileName} runtime error: {ex.Message}");
            }

            lock (_scriptsLock)
            {
                _loadedScripts[fileName] = scriptInfo;
            }

            // ScriptLoaded fires for both Loaded and RuntimeError entries. Subscriber exceptions
            // are swallowed so one handler cannot fail the load.
            try { ScriptLoaded?.Invoke(scriptInfo); } catch { }
            try { ScriptStatusChanged?.Invoke(scriptInfo); } catch { }
            LogMemory($"Load:{fileName}:Completed");

            return scriptInfo;
        }

        /// <summary>
        /// Unloads a script from the engine.
        /// </summary>
        public void UnloadScript(string fileName)
        {
            LogMemory($"Unload:{fileName}:Start");
            ScriptInfo? script;

            lock (_scriptsLock)
            {
                // The entry is removed first so later FireEvent snapshots no longer include it.
                _loadedScripts.TryGetValue(fileName, out script);
                if (script != null)
                {
                    _loadedScripts.Remove(fileName);
                }
            }

            if (script != null)
            {
                try
                {
                    // Lets the script run its own shutdown handlers while its registrations still
                    // exist; the owner cleanups follow.
                    script.Globals?.RaiseFinished();
                }
                catch (Exception ex)
                {
                    Log($"Error while unloading {fileName}: {ex.Message}");
                }
                // Each cleanup has its own try, so one failure does not skip the rest.
                try { global::vBot.Scripting.API.Packets.ClearForOwner(fileName); } catch { }
                try { global::vBot.Scripting.API.GUI.RemovePanelsForOwner(fileName); } catch { }
                // Flush any pending UI-thread mutations queued by this script's shutdown.
                try { global::vBot.Scripting.API.GUI.DrainUiQueue(); } catch { }
                try { vBot.Core.Event.EventManager.UnsubscribeByOwner(fileName); } catch { }
                // Release the script's persistent store.
                try { global::vBot.Scripting.API.Config.ClearForOwner(fileName); } catch { }
                // Clears references the removed ScriptInfo still holds, since callers may keep the
                // object.
                script.Code = null;
                script.ErrorMessage = null;
                script.Globals = null;

                // Drop the script's assembly (net48 cannot unload it from the domain).
                Assembly? ctx = null;
                // TryGetTarget fails once the assembly has been collected; ctx then stays null and
                // the scrub returns at once.
                script.LoadContext?.TryGetTarget(out ctx);
                script.LoadContext = null;

                // scrub any ScriptLoaded subscriptions pinned by this assembly
                try { ScrubScriptLoadedEvent(ctx); } catch { }

                Log($"Script {fileName} unloaded");
                // Subscribers get the removed ScriptInfo with status Unloaded.
                script.Status = ScriptStatus.Unloaded;
                try { ScriptStatusChanged?.Invoke(script); } catch { }
            }

            // An idle gate is removed, and later GetGate calls create a new semaphore. A gate
            // still held by a caller is kept so later callers wait on that same instance.
            lock (_scriptsLock)
            {
                // CurrentCount 0 means a caller holds the gate. During a reload, ReloadScriptAsync
                // holds it, so it is kept and waiting callers stay queued on that same instance.
                if (_scriptGates.TryGetValue(fileName, out var heldGate) && heldGate.CurrentCount > 0)
                    _scriptGates.Remove(fileName);
            }

            // Clearing the debounce time lets the next Changed event for this name through at
            // once. Because reloads also pass here, the reload count restarts each time.
            lock (_reloadLock)
            {
                _lastReloadTimes.Remove(fileName);
                _reloadCounts.Remove(fileName);
            }
            LogMemory($"Unload:{fileName}:AfterCleanup", forceGc: true);
        }

        /// <summary>
        /// Reloads a script (unloads and loads again).
        /// </summary>
        public async Task<ScriptInfo?> ReloadScriptAsync(string fileName)
        {
            // The gate is held across the whole unload and load, so a concurrent LoadScriptAsync
            // of the same name waits until the reload ends.
            var gate = GetGate(fileName);
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
            var reloadCount = IncrementReloadCount(fileName);
            LogMemory($"Reload:{fileName}:Begin#{reloadCount}");

            string? filePath;
            lock (_scriptsLock)
            {
                // The stored FilePath is used, so the script reloads from where it was first
                // loaded.
                _loadedScripts.TryGetValue(fileName, out var script);
                filePath = script?.FilePath;
            }

            // Any tracked entry qualifies, including CompileError and RuntimeError ones, which
            // gives failed scripts a retry when their file changes.
            if (filePath != null)
            {
                UnloadScript(fileName);

                // Aggressive GC cycles per reload
                GC.Collect(2, GCCollectionMode.Forced, blocking: true, compacting: true);
                GC.WaitForPendingFinalizers();
                GC.Collect(0, GCCollectionMode.Forced);
                LogMemory($"Reload:{fileName}:AfterUnload#{reloadCount}", forceGc: true);

                // The entry was just removed, so the already-loaded check inside does not
                // short-circuit.
                var info = await LoadScriptCoreAsync(filePath).ConfigureAwait(false);
                LogMemory($"Reload:{fileName}:AfterLoad#{reloadCount}", forceGc: true);

                // OnHotReloaded is raised only after a successful reload and without the owner
                // scopes that FireEvent below sets up.
                if (info != null && info.Status == ScriptStatus.Loaded)
                {
                    try
                    {
                        info.Globals?.FireEvent("OnHotReloaded");
                    }
                    catch (Exception ex)
                    {
                        Core.Log.Debug($"[Script] OnHotReloaded handler error: {ex.Message}");
                    }
                }

                return info;
            }
            LogMemory($"Reload:{fileName}:SkippedNotLoaded#{reloadCount}");
            // Names not in _loadedScripts are not loaded from disk here.
            return null;
            }
            finally { gate.Release(); }
        }

        /// <summary>
        /// Gets all loaded scripts.
        /// </summary>
        public IEnumerable<ScriptInfo> GetLoadedScripts()
        {
            lock (_scriptsLock)
            {
                // Copies the values so callers can enumerate without the lock; the ScriptInfo
                // objects themselves are the live ones.
                return _loadedScripts.Values.ToList();
            }
        }

        /// <summary>
        /// Gets a loaded script by name.
        /// </summary>
        public ScriptInfo? GetScript(string fileName)
        {
            lock (_scriptsLock)
            {
                // Lookup uses the map's case-sensitive comparer.
                return _loadedScripts.TryGetValue(fileName, out var script) ? script : null;
            }
        }

        /// <summary>
        /// Fires an event on all loaded scripts that have event handlers.
        /// </summary>
        public void FireEvent(string eventName, params object[] args)
        {
            List<ScriptInfo> scripts;
            lock (_scriptsLock)
            {
                // Only Loaded scripts get events; the snapshot is taken under the lock and
                // handlers run outside it, so loads and unloads on other threads are not blocked
                // by script code.
                scripts = _loadedScripts.Values.Where(s => s.Status == ScriptStatus.Loaded).ToList();
            }

            foreach (var script in scripts)
            {
                try
                {
                    // Scopes tag anything a handler registers with the script's file name, the
                    // same way as during the initial run.
                    using (vBot.Core.Event.EventManager.BeginOwnerScope(script.FileName))
                    using (GUI.BeginScriptScope(script.FileName))
                    {
                        script.Globals?.FireEvent(eventName, args);
                    }
                }
                catch (Exception ex)
                {
                    // One failing script is logged and the loop moves on to the rest.
                    Log($"Error in script {script.FileName} event {eventName}: {ex.Message}");
                }
            }
        }
    }
}
