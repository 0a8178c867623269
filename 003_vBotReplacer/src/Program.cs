/*
 * Updates an installed vBot folder from an update package, given the running app's process id, the
 * package path, the target folder and the app to restart. Main runs a fixed order: close every
 * vBot/VManager process in the target, extract a zip to temp, back up each file about to be
 * overwritten, copy package files in, run DELETE post-commands, then hash-verify and repair. The
 * backup and temp artifacts are removed and the app restarted only after verification passes.
 * Status goes to an optional splash form on its own STA thread, and failures are logged to Dump
 * and return exit code 1.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using vBot.Update.Core.Models;
using vBot.Update.Core.Services;

namespace vBot.Replacer;

class Program
{
    /// <summary>
    /// The graceful phase polls once per second and asks windows to close for up to 15 s. The force
    /// phase then kills the remaining processes and waits up to 20 s for them to exit.
    /// </summary>
    private const int GracefulProcessCloseTimeoutMs = 15000;
    private const int ForceProcessCloseTimeoutMs = 20000;
    /// <summary>
    /// This counts verification passes, not repairs: verify, repair, verify, repair, verify, so at
    /// most two repair rounds run before the update is declared failed.
    /// </summary>
    private const int VerificationRepairAttempts = 3;
    /// <summary>
    /// Copy and delete use 20 attempts. The growing delay of 250 + i*150 ms over the 19 retries
    /// adds up to about 30.4 s of waiting.
    /// </summary>
    private const int CopyRetryAttempts = 20;
    
    /// <summary>
    /// This stays null in headless mode. UpdateStatus, UpdateProgress and CloseSplashForm do
    /// nothing while it is null.
    /// </summary>
    private static UpdateSplashForm? _splashForm;
    private static Thread? _uiThread;
    private static readonly string BackupFolder = "_backup";
    /// <summary>
    /// Package files under these top-level folders are never copied into the target. This keeps
    /// user data, logs, the Dump log and the backup itself from being overwritten by an update.
    /// </summary>
    private static readonly string[] ProtectedFolders = new[] { "User", "Logs", "Dump", BackupFolder };
    /// <summary>
    /// Matching is case-insensitive, and enums are read from their string names, so a manifest can
    /// give an action such as "Delete" as text.
    /// </summary>
    private static readonly JsonSerializerOptions ManifestJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// CanRepair is false only for a manifest entry with an unusable hash. Such an entry fails on
    /// every pass and so always ends in the final verification error.
    /// </summary>
    private sealed record UpdateVerificationFailure(UpdateFile File, string RelativePath, string Message, bool CanRepair);

    static async Task<int> Main(string[] args)
    {
        // HasSwitch scans every argument, including the four positional ones. The switches may
        // therefore appear anywhere on the command line.
        bool headless = HasSwitch(args, "--headless") || HasSwitch(args, "--no-ui");
        bool skipRestart = HasSwitch(args, "--no-restart");
        
        // Start UI on a separate thread unless running headless.
        if (!headless)
            StartSplashForm();
        
        // The target path is captured before argument validation so that a failure in parsing,
        // such as a non-numeric process id, can still be logged into the target's Dump folder.
        string? targetPathForLog = args.Length >= 3 ? args[2] : null;
        
        try
        {
            if (args.Length < 4)
                throw new ArgumentException("Usage: replacer.exe <processId> <updatePackagePath> <targetPath> <appToRestart>");

            int processId = int.Parse(args[0]);
            string updatePackagePath = args[1];
            string targetPath = args[2];
            string appToRestart = args[3];
            targetPathForLog = targetPath;
            // The manifest path comes only from an optional "--manifest <path>" pair after the
            // four positional arguments.
            string? manifestPath = FindManifestArg(args);

            UpdateStatus("Closing vBot/VManager processes...");
            // Processes must be stopped before anything is copied, because files loaded by a
            // running vBot or VManager would stay locked. This step throws if any process
            // survives.
            await StopApplicationProcessesAsync(targetPath, processId);

            string packageFolder = updatePackagePath;
            // A path that is not an existing .zip file is treated as an already extracted folder.
            // A zip is unpacked into a new GUID-named folder under the temp directory, which
            // TryDeleteTempPath later recognises by its "vBot_Update" prefix.
            if (File.Exists(updatePackagePath) && updatePackagePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                UpdateStatus("Extracting update...");
                packageFolder = Path.Combine(Path.GetTempPath(), "vBot_Update_Extracted_" + Guid.NewGuid().ToString("N"));
                ZipFile.ExtractToDirectory(updatePackagePath, packageFolder);
            }
            // This may be null. Verification then falls back to hashing the package's own files.
            var manifest = LoadManifest(manifestPath, packageFolder);

            UpdateStatus("Creating backup...");
            string backupPath = Path.Combine(targetPath, BackupFolder);
            
            // Any backup from an earlier run is discarded, so _backup only ever holds the files
            // overwritten by this run.
            if (Directory.Exists(backupPath)) Directory.Delete(backupPath, true);
            Directory.CreateDirectory(backupPath);

            UpdateStatus("Applying updates...");
            await ApplyUpdateAsync(packageFolder, targetPath, backupPath);
            // Post-commands run after the copy so that a DELETE of an obsolete file is not undone.
            // They are read only from the --manifest file, not from a manifest inside the package.
            ProcessPostCommands(args, targetPath);
            TryDeleteNavgraph(packageFolder, targetPath);

            UpdateStatus("Verifying installed files...");
            // This throws an IOException when files still fail after the repair passes. Control
            // then goes to the catch, so cleanup and restart are skipped.
            await VerifyAndRepairInstalledFilesAsync(manifest, packageFolder, targetPath);
            TryDeleteLegacyUpdateReleaseMarker(targetPath);
            TryWritePendingChangelog(manifest, targetPath);

            UpdateStatus("Cleaning up...");
            
            // The backup is deleted only on success. On failure the catch below leaves _backup in
            // the target folder.
            try { Directory.Delete(backupPath, true); } catch { }
            TryDeleteUpdateArtifacts(updatePackagePath, packageFolder, manifestPath);

            UpdateStatus("Starting application...");
            
            string appPath = Path.Combine(targetPath, appToRestart);
            // --no-restart or a missing executable skips the launch, but the run still reports
            // success with exit code 0.
            if (!skipRestart && File.Exists(appPath))
            {
                var startInfo = new ProcessStartInfo { FileName = appPath, WorkingDirectory = targetPath, UseShellExecute = true };
                // UseShellExecute starts the app as an independent process with the target folder
                // as its working directory.
                Process.Start(startInfo);
            }

            CloseSplashForm();
            return 0;
        }
        catch (Exception ex)
        {
            // The full exception, including the stack trace, goes to the log. The message box
            // shows only the message text.
            TryWriteLog(targetPathForLog, "Update failed: " + ex);
            if (!headless)
                ShowError("Update failed: " + ex.Message);
            CloseSplashForm();
            return 1;
        }
    }

    private static bool HasSwitch(string[] args, string switchName)
    {
        return args.Any(arg => string.Equals(arg, switchName, StringComparison.OrdinalIgnoreCase));
    }

    private static async Task StopApplicationProcessesAsync(string targetPath, int launchedProcessId)
    {
        // The process that launched the update is handled first by id, because it may not carry
        // one of the two names GetRelatedProcesses searches for.
        await StopLaunchedProcessAsync(launchedProcessId);

        var gracefulDeadline = DateTime.UtcNow.AddMilliseconds(GracefulProcessCloseTimeoutMs);
        while (DateTime.UtcNow < gracefulDeadline)
        {
            // The list is rebuilt on each round because closed processes drop out and new ones may
            // start. Each round's Process objects are disposed before the delay.
            var processes = GetRelatedProcesses(targetPath, launchedProcessId).ToList();
            try
            {
                if (processes.Count == 0)
                    return;

                // While processes remain, they are asked to close once per second until the
                // deadline. Those without a main window get no request and are left for the force
                // phase.
                UpdateStatus($"Closing {processes.Count} vBot/VManager process(es)...");
                foreach (var process in processes)
                    TryRequestProcessClose(process);
            }
            finally
            {
                DisposeProcesses(processes);
            }

            await Task.Delay(1000);
        }

        {
            // Whatever survived the graceful deadline is killed together with its child processes.
            // All kills are awaited in parallel for up to 20 s.
            var processesToKill = GetRelatedProcesses(targetPath, launchedProcessId).ToList();
            if (processesToKill.Count > 0)
            {
                try
                {
                    UpdateStatus($"Forcing {processesToKill.Count} vBot/VManager process(es) to close...");
                    foreach (var process in processesToKill)
                        TryKillProcess(process);

                    await WaitForProcessesToExitAsync(processesToKill, ForceProcessCloseTimeoutMs);
                }
                finally
                {
                    DisposeProcesses(processesToKill);
                }
            }
        }

        // A last scan decides the outcome. Any survivor aborts the update with a message listing
        // distinct "name (id)" entries before any file is touched.
        var remainingProcesses = GetRelatedProcesses(targetPath, launchedProcessId).ToList();
        if (remainingProcesses.Count > 0)
        {
            try
            {
                var details = remainingProcesses
                    .Select(process => $"{process.ProcessName} ({process.Id})")
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                throw new IOException("Update cannot continue because these applications are still running from this folder: " + string.Join(", ", details));
            }
            finally
            {
                DisposeProcesses(remainingProcesses);
            }
        }
    }

    private static async Task StopLaunchedProcessAsync(int processId)
    {
        // Zero and negative ids are skipped, which is how the repair pass in
        // VerifyAndRepairInstalledFilesAsync calls this with 0. The replacer's own id is also
        // skipped.
        if (processId <= 0 || processId == Environment.ProcessId)
            return;

        Process? process = null;
        try
        {
            process = Process.GetProcessById(processId);
            if (process.HasExited)
                return;

            // The launcher first gets five seconds to exit on its own. After that it is asked to
            // close its window, and then killed if it still runs.
            if (process.WaitForExit(5000))
                return;

            TryRequestProcessClose(process);
            if (await WaitForProcessToExitAsync(process, GracefulProcessCloseTimeoutMs))
                return;

            TryKillProcess(process);
            await WaitForProcessToExitAsync(process, ForceProcessCloseTimeoutMs);
        }
        catch
        {
            // The process may have already exited.
        }
        finally
        {
            process?.Dispose();
        }
    }

    /// <summary>
    /// The search returns only processes named vBot or VManager whose executable lies inside the
    /// target folder. The caller owns the returned Process objects and must dispose them, while
    /// every rejected one is disposed here.
    /// </summary>
    private static IEnumerable<Process> GetRelatedProcesses(string targetPath, int launchedProcessId)
    {
        var processes = new List<Process>();
        var currentProcessId = Environment.ProcessId;
        // The trailing separator makes the prefix test match folder boundaries: with target
        // C:\vBot, "C:\vBot\vBot.exe" matches but "C:\vBot2\vBot.exe" does not.
        var fullTargetPath = Path.GetFullPath(targetPath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string[] possibleAppNames = ["vBot", "VManager"];

        foreach (var appName in possibleAppNames)
        {
            foreach (var process in Process.GetProcessesByName(appName))
            {
                if (process.Id == currentProcessId)
                {
                    process.Dispose();
                    continue;
                }

                try
                {
                    // Reading MainModule can throw for processes this one is not allowed to
                    // inspect. The catch treats those as unrelated.
                    var processPath = process.MainModule?.FileName;
                    if (string.IsNullOrWhiteSpace(processPath))
                    {
                        process.Dispose();
                        continue;
                    }

                    var fullProcessPath = Path.GetFullPath(processPath);
                    if (fullProcessPath.StartsWith(fullTargetPath, StringComparison.OrdinalIgnoreCase))
                    {
                        processes.Add(process);
                    }
                    else
                    {
                        process.Dispose();
                    }
                }
                catch
                {
                    process.Dispose();
                }
            }
        }

        return processes;
    }

    private static void TryRequestProcessClose(Process process)
    {
        try
        {
            if (process.HasExited)
                return;

            // CloseMainWindow only posts a close request to the window, so the caller has to poll
            // or wait to learn whether the process actually exited.
            if (process.MainWindowHandle != IntPtr.Zero)
                process.CloseMainWindow();
        }
        catch
        {
            // The process may not own a visible window or may have exited already.
        }
    }

    private static void TryKillProcess(Process process)
    {
        try
        {
            if (!process.HasExited)
                process.Kill(entireProcessTree: true);
        }
        catch
        {
            // The process may have already exited.
        }
    }

    private static async Task WaitForProcessesToExitAsync(IEnumerable<Process> processes, int timeoutMilliseconds)
    {
        await Task.WhenAll(processes.Select(process => WaitForProcessToExitAsync(process, timeoutMilliseconds)));
    }

    private static async Task<bool> WaitForProcessToExitAsync(Process process, int timeoutMilliseconds)
    {
        try
        {
            // WaitForExit blocks, so it runs on a pool thread to let several processes be awaited
            // at once. It returns false on timeout.
            return await Task.Run(() => process.WaitForExit(timeoutMilliseconds));
        }
        catch
        {
            // A failure while waiting is reported as exited, so the caller moves on instead of
            // escalating.
            return true;
        }
    }

    private static void DisposeProcesses(IEnumerable<Process> processes)
    {
        foreach (var process in processes)
        {
            try
            {
                process.Dispose();
            }
            catch
            {
                // Ignore disposal errors.
            }
        }
    }

    private static async Task ApplyUpdateAsync(string sourceFolder, string targetPath, string backupPath)
    {
        // Every file in the package is listed up front so progress can be measured against the
        // total, including files that are skipped.
        var files = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories);
        int total = files.Length;
        int current = 0;

        foreach (var file in files)
        {
            var relativePath = Path.GetRelativePath(sourceFolder, file);
            
            // Skipped paths still advance the counter but report no progress. The next copied
            // file's percent includes them.
            if (ShouldSkipPackagePath(relativePath))
            {
                current++;
                continue;
            }

            // The target path is computed first, so a package entry escaping the target throws
            // before any backup or copy is made for it.
            var destFile = GetSafeTargetPath(targetPath, relativePath);
            var backupFile = Path.Combine(backupPath, relativePath);

            // Only files that already exist are backed up, into the same relative layout under
            // _backup. New files have nothing to back up.
            if (File.Exists(destFile))
            {
                var backupDir = Path.GetDirectoryName(backupFile);
                if (!string.IsNullOrEmpty(backupDir))
                    Directory.CreateDirectory(backupDir);
                File.Copy(destFile, backupFile, true);
            }

            var destDir = Path.GetDirectoryName(destFile);
            if (!string.IsNullOrEmpty(destDir))
                Directory.CreateDirectory(destDir);
            
            await CopyFileWithRetryAsync(file, destFile);
            current++;
            // The percent is computed in floating point and truncated, so after 3 of 8 files it
            // reports 37.
            var percent = (int)(current * 100.0 / total);
            UpdateProgress(percent);
        }
    }
    
    private static void TryDeleteNavgraph(string packageFolder, string targetPath)
    {
        try
        {
            var packageNavdata = Path.Combine(packageFolder, "navdata");
            // The cache is removed only when the package actually carries at least one file under
            // navdata. An empty or absent navdata folder leaves it alone.
            if (!Directory.Exists(packageNavdata) || !Directory.EnumerateFiles(packageNavdata, "*", SearchOption.AllDirectories).Any())
                return;

            var navgraphPath = Path.Combine(targetPath, "navdata", "navgraph.ngbin");
            if (File.Exists(navgraphPath))
            {
                File.Delete(navgraphPath);
                UpdateStatus("Deleted navgraph cache for rebuild from updated navdata");
            }
        }
        catch
        {
            // ignore
        }
    }

    private static UpdateManifest? LoadManifest(string? manifestPath, string? packageFolder = null)
    {
        try
        {
            // An explicit --manifest path wins. update-manifest.json at the package root is used
            // only when that path is blank or missing.
            if (string.IsNullOrWhiteSpace(manifestPath) || !File.Exists(manifestPath))
            {
                if (!string.IsNullOrWhiteSpace(packageFolder))
                {
                    var packageManifest = Path.Combine(packageFolder, "update-manifest.json");
                    if (File.Exists(packageManifest))
                        manifestPath = packageManifest;
                }
            }

            if (string.IsNullOrWhiteSpace(manifestPath) || !File.Exists(manifestPath))
                return null;

            return JsonSerializer.Deserialize<UpdateManifest>(File.ReadAllText(manifestPath), ManifestJsonOptions);
        }
        catch
        {
            return null;
        }
    }

    private static async Task VerifyAndRepairInstalledFilesAsync(UpdateManifest? manifest, string packageFolder, string targetPath)
    {
        var files = GetVerificationFiles(manifest, packageFolder);
        if (files.Count == 0)
            return;

        IReadOnlyList<UpdateVerificationFailure>? failures = null;

        for (var attempt = 1; attempt <= VerificationRepairAttempts; attempt++)
        {
            // Every pass re-checks the full file list, not just the previous failures. A repair
            // that damages another file is therefore still caught.
            failures = GetVerificationFailures(files, targetPath);
            if (failures.Count == 0)
                return;

            if (attempt == VerificationRepairAttempts)
                break;

            UpdateStatus($"Repairing {failures.Count} update file(s)...");
            // Processes are stopped again before repairing, since a restarted or late process
            // could hold the files that failed.
            await StopApplicationProcessesAsync(targetPath, 0);
            await RepairFailedFilesAsync(packageFolder, targetPath, failures);
        }

        // The error lists at most 12 messages. With 15 failures it shows 12 lines plus "... and 3
        // more file(s)".
        var details = string.Join(Environment.NewLine, failures!.Take(12).Select(failure => failure.Message));
        if (failures.Count > 12)
            details += Environment.NewLine + $"... and {failures.Count - 12} more file(s)";

        throw new IOException("Update verification failed after repair attempts:" + Environment.NewLine + details);
    }

    private static List<UpdateFile> GetVerificationFiles(UpdateManifest? manifest, string packageFolder)
    {
        // A non-empty manifest file list is used exactly as given, with its own actions and
        // hashes.
        if (manifest?.Files is { Count: > 0 })
            return manifest.Files;

        if (!Directory.Exists(packageFolder))
            return new List<UpdateFile>();

        // Without a manifest, the expected state is built by hashing every package file that
        // ApplyUpdateAsync would have copied. This checks that each copy matches its source. Paths
        // use forward slashes and are sorted for a stable report order.
        return Directory.GetFiles(packageFolder, "*", SearchOption.AllDirectories)
            .Select(path => new
            {
                FullPath = path,
                RelativePath = Path.GetRelativePath(packageFolder, path)
            })
            .Where(file => !ShouldSkipPackagePath(file.RelativePath))
            .Select(file =>
            {
                var info = new FileInfo(file.FullPath);
                return new UpdateFile
                {
                    RelativePath = file.RelativePath.Replace('\\', '/'),
                    Hash = HashService.ComputeFileHash(file.FullPath),
                    Size = info.Length,
                    Action = UpdateAction.Add
                };
            })
            .OrderBy(file => file.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<UpdateVerificationFailure> GetVerificationFailures(IEnumerable<UpdateFile> files, string targetPath)
    {
        var failures = new List<UpdateVerificationFailure>();

        foreach (var file in files)
        {
            // Manifest paths may use either slash and a leading separator. Normalizing keeps
            // Path.Combine from treating "/bin/a.dll" as rooted.
            var relativePath = NormalizeRelativePath(file.RelativePath);
            if (string.IsNullOrWhiteSpace(relativePath))
                continue;

            var targetFilePath = GetSafeTargetPath(targetPath, relativePath);
            // A Delete entry passes only when the file is absent. Its hash is never checked.
            if (file.Action == UpdateAction.Delete)
            {
                if (File.Exists(targetFilePath))
                    failures.Add(new UpdateVerificationFailure(file, relativePath, $"{relativePath} still exists", CanRepair: true));
                continue;
            }

            // Any hash that is blank or not 64 characters long is marked unrepairable, because
            // there is nothing to compare the installed file against.
            if (string.IsNullOrWhiteSpace(file.Hash) || file.Hash.Length != 64)
            {
                failures.Add(new UpdateVerificationFailure(file, relativePath, $"{relativePath} has an invalid manifest hash", CanRepair: false));
                continue;
            }

            if (!File.Exists(targetFilePath))
            {
                failures.Add(new UpdateVerificationFailure(file, relativePath, $"{relativePath} is missing", CanRepair: true));
                continue;
            }

            try
            {
                var actualHash = HashService.ComputeFileHash(targetFilePath);
                // Hashes are compared case-insensitively, so upper- and lower-case hex strings of
                // the same value match.
                if (!string.Equals(actualHash, file.Hash, StringComparison.OrdinalIgnoreCase))
                    failures.Add(new UpdateVerificationFailure(file, relativePath, $"{relativePath} hash mismatch", CanRepair: true));
            }
            catch (Exception ex)
            {
                // A file that cannot be read, for example because it is locked, counts as
                // repairable. The next pass re-copies it and checks again.
                failures.Add(new UpdateVerificationFailure(file, relativePath, $"{relativePath} could not be verified: {ex.Message}", CanRepair: true));
            }
        }

        return failures;
    }

    private static async Task RepairFailedFilesAsync(string packageFolder, string targetPath, IEnumerable<UpdateVerificationFailure> failures)
    {
        foreach (var failure in failures)
        {
            if (!failure.CanRepair)
                continue;

            var targetFilePath = GetSafeTargetPath(targetPath, failure.RelativePath);
            if (failure.File.Action == UpdateAction.Delete)
            {
                await DeleteFileWithRetryAsync(targetFilePath);
                continue;
            }

            // Repairs copy from the extracted package. When the package lacks the file, nothing is
            // done and the next pass reports the same failure again.
            var sourceFilePath = GetSafePackagePath(packageFolder, failure.RelativePath);
            if (File.Exists(sourceFilePath))
                await CopyFileWithRetryAsync(sourceFilePath, targetFilePath);
        }
    }

    private static string NormalizeRelativePath(string? relativePath)
    {
        // Both slash kinds become the platform separator and leading separators are stripped. On
        // Windows "/User/x" becomes "User\x".
        return (relativePath ?? string.Empty)
            .Replace('/', Path.DirectorySeparatorChar)
            .Replace('\\', Path.DirectorySeparatorChar)
            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    private static string GetSafeTargetPath(string targetPath, string relativePath)
    {
        var fullTargetPath = Path.GetFullPath(targetPath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // Relative segments are resolved before the prefix test. With target C:\vBot,
        // "..\other\x.dll" resolves to C:\other\x.dll and is rejected with an exception.
        var fullOutputPath = Path.GetFullPath(Path.Combine(fullTargetPath, relativePath));
        if (!fullOutputPath.StartsWith(fullTargetPath, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Unsafe update path: " + relativePath);
        return fullOutputPath;
    }

    private static string GetSafePackagePath(string packageFolder, string relativePath)
    {
        var fullPackagePath = Path.GetFullPath(packageFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // This applies the same containment rule to the package folder, so a repair can only read
        // files from inside the extracted package.
        var fullSourcePath = Path.GetFullPath(Path.Combine(fullPackagePath, relativePath));
        if (!fullSourcePath.StartsWith(fullPackagePath, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Unsafe update package path: " + relativePath);
        return fullSourcePath;
    }
    
    private static bool ShouldSkipPackagePath(string relativePath)
    {
        var normalized = NormalizeRelativePath(relativePath);
        if (string.IsNullOrWhiteSpace(normalized))
            return true;
        // Only the manifest at the package root is skipped. A file of that name in a subfolder is
        // still copied.
        if (normalized.Equals("update-manifest.json", StringComparison.OrdinalIgnoreCase))
            return true;
        return IsProtectedRelativePath(normalized);
    }

    private static bool IsProtectedRelativePath(string relativePath)
    {
        var normalizedRelativePath = NormalizeRelativePath(relativePath);
        foreach (var protectedFolder in ProtectedFolders)
        {
            // A folder matches exactly or as a path prefix followed by a separator. "User" and
            // "User\cfg.json" are protected, while "UserData\cfg.json" is not.
            if (normalizedRelativePath.Equals(protectedFolder, StringComparison.OrdinalIgnoreCase) ||
                normalizedRelativePath.StartsWith(protectedFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
    
    private static void TryDeleteLegacyUpdateReleaseMarker(string targetPath)
    {
        try
        {
            // This runs after verification. Since User is a protected folder, no package copy
            // could have replaced the file in the meantime.
            var releaseMarkerPath = Path.Combine(targetPath, "User", "update-release.json");
            if (File.Exists(releaseMarkerPath))
                File.Delete(releaseMarkerPath);
        }
        catch
        {
            // ignore
        }
    }

    private static void TryWritePendingChangelog(UpdateManifest? manifest, string targetPath)
    {
        try
        {
            if (manifest == null) return;
            // No file is written when there is no manifest or its release notes are blank. A
            // missing version is written as "Unknown".
            if (string.IsNullOrWhiteSpace(manifest.ReleaseNotes)) return;
            var data = new
            {
                version = manifest.Version ?? "Unknown",
                releaseNotes = manifest.ReleaseNotes
            };
            var json = System.Text.Json.JsonSerializer.Serialize(data, new System.Text.Json.JsonSerializerOptions
            {
                WriteIndented = true
            });
            File.WriteAllText(Path.Combine(targetPath, "pending-changelog.json"), json);
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>Copies a file to its destination through a temporary file and a move, retrying while the file is locked.</summary>
    private static async Task CopyFileWithRetryAsync(string source, string dest)
    {
        // Files can be briefly locked by other processes. Because the retried
        // operation is Copy+Move, a retry recovers once the lock clears.
        // Declared outside the loop so the catch can delete the partial copy left by the failed
        // attempt.
        string? tempFile = null;

        for (int i = 0; i < CopyRetryAttempts; i++)
        {
            try
            {
                var destDir = Path.GetDirectoryName(dest);
                if (!string.IsNullOrEmpty(destDir))
                    Directory.CreateDirectory(destDir);

                TryMakeWritable(dest);
                // The temporary file sits in the destination folder, so the final Move is a
                // same-volume rename. A GUID keeps parallel or leftover temp names apart.
                tempFile = Path.Combine(destDir ?? Path.GetTempPath(), Path.GetFileName(dest) + ".vbot-update-" + Guid.NewGuid().ToString("N") + ".tmp");
                File.Copy(source, tempFile, true);
                // Copied files keep the source's attributes, so a read-only source would otherwise
                // carry that flag onto the installed file.
                TryMakeWritable(tempFile);
                File.Move(tempFile, dest, true);
                return;
            }
            catch (Exception ex) when (IsRetryableFileException(ex) && i < CopyRetryAttempts - 1)
            {
                TryDeleteFile(tempFile);
                // Forcing collection and finalizers lets this process release any file handles it
                // still holds before the next try.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                await Task.Delay(250 + (i * 150));
            }
        }

        // Retries exhausted — still try a plain overwrite.
        File.Copy(source, dest, true);
    }

    private static async Task DeleteFileWithRetryAsync(string path)
    {
        // A file that is already gone counts as success. Read-only deletes are retried after
        // clearing the flag, with the same delay schedule as copying.
        for (int i = 0; i < CopyRetryAttempts; i++)
        {
            try
            {
                if (!File.Exists(path))
                    return;

                TryMakeWritable(path);
                File.Delete(path);
                return;
            }
            catch (Exception ex) when (IsRetryableFileException(ex) && i < CopyRetryAttempts - 1)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                await Task.Delay(250 + (i * 150));
            }
        }

        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// These two exception types cover locked files and files denied because of the read-only flag,
    /// which the retry loops wait out or clear.
    /// </summary>
    private static bool IsRetryableFileException(Exception ex)
    {
        return ex is IOException || ex is UnauthorizedAccessException;
    }

    private static void TryMakeWritable(string? path)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
        }
        catch
        {
            // Verification and retries handle files that remain locked.
        }
    }

    private static void TryDeleteFile(string? path)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Temporary update files should not block the final file write.
        }
    }

    private static void TryDeleteUpdateArtifacts(string updatePackagePath, string packageFolder, string? manifestPath)
    {
        // Each path is deleted only if it passes the temp-folder and name checks in
        // TryDeleteTempPath. Passing all three here is therefore harmless.
        TryDeleteTempPath(packageFolder);
        TryDeleteTempPath(updatePackagePath);

        if (!string.IsNullOrWhiteSpace(manifestPath))
            TryDeleteTempPath(Path.GetDirectoryName(manifestPath));
    }

    private static void TryDeleteTempPath(string? path)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            var fullPath = Path.GetFullPath(path);
            var tempRoot = Path.GetFullPath(Path.GetTempPath());
            // Deletion is limited to paths under the temp root that also contain "vBot_Update". A
            // package zip or manifest kept elsewhere, or in a temp folder without that name, is
            // left in place.
            if (!fullPath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                return;
            if (!fullPath.Contains("vBot_Update", StringComparison.OrdinalIgnoreCase))
                return;

            if (File.Exists(fullPath))
                File.Delete(fullPath);
            else if (Directory.Exists(fullPath))
                Directory.Delete(fullPath, recursive: true);
        }
        catch
        {
            // Cleanup is best-effort after the update has already been verified.
        }
    }

    private static void TryWriteLog(string? targetPath, string message)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(targetPath))
                return;

            // The log lives in Dump, which is a protected folder. Updates never overwrite it, and
            // entries from earlier runs accumulate.
            var dumpDir = Path.Combine(targetPath, "Dump");
            Directory.CreateDirectory(dumpDir);
            File.AppendAllText(
                Path.Combine(dumpDir, "update-replacer.log"),
                $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}Z] {message}{Environment.NewLine}");
        }
        catch
        {
            // Logging is best-effort when the target path or permissions are invalid.
        }
    }

    private static void ProcessPostCommands(string[] args, string targetPath)
    {
        try
        {
            var manifestFile = FindManifestArg(args);
            if (manifestFile == null || !File.Exists(manifestFile))
                return;

            var json = File.ReadAllText(manifestFile);
            using var doc = JsonDocument.Parse(json);
            // Only a "PostCommands" array of strings is read. A missing property or any other
            // shape means there is nothing to run.
            if (!doc.RootElement.TryGetProperty("PostCommands", out var cmds) || cmds.ValueKind != JsonValueKind.Array)
                return;

            foreach (var item in cmds.EnumerateArray())
            {
                var cmd = item.GetString();
                if (string.IsNullOrWhiteSpace(cmd)) continue;

                if (cmd.StartsWith("DELETE:", StringComparison.OrdinalIgnoreCase))
                {
                    // "DELETE: bin/old.dll" yields "bin/old.dll". Other command prefixes are
                    // ignored.
                    var relativePath = cmd.Substring("DELETE:".Length).Trim();
                    if (string.IsNullOrEmpty(relativePath)) continue;
                    // An unsafe or rooted path throws out of the loop. The outer catch then ends
                    // processing of all remaining commands.
                    var target = GetSafeTargetPath(targetPath, relativePath);
                    try
                    {
                        if (File.Exists(target))
                        {
                            File.Delete(target);
                            UpdateStatus("Deleted obsolete file: " + relativePath);
                        }
                    }
                    catch { }
                }
            }
        }
        catch
        {
            // keep update path resilient if postcommands are malformed
        }
    }

    private static string? FindManifestArg(string[] args)
    {
        // The search starts after the four positional arguments and stops one short of the end. A
        // trailing "--manifest" with no value is therefore ignored.
        for (int i = 4; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], "--manifest", StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        }
        return null;
    }

    private static void StartSplashForm()
    {
        // WinForms needs its own STA thread with a message loop, so the form is created and run
        // there while Main continues on the caller's thread.
        _uiThread = new Thread(() =>
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            _splashForm = new UpdateSplashForm();
            Application.Run(_splashForm);
        });
        _uiThread.SetApartmentState(ApartmentState.STA);
        _uiThread.Start();
        // The half-second pause gives the form time to be assigned. Status calls made before that
        // find the field null and are skipped.
        Thread.Sleep(500); // Wait for form to initialize
    }

    private static void UpdateStatus(string status)
    {
        // Invoke marshals the call onto the UI thread and blocks until it completes, because the
        // form may only be touched from the thread that created it.
        _splashForm?.Invoke(() => _splashForm.SetStatus(status));
    }

    private static void UpdateProgress(int percent)
    {
        _splashForm?.Invoke(() => _splashForm.SetProgress(percent));
    }

    private static void CloseSplashForm()
    {
        // Closing the form ends Application.Run, which lets the UI thread finish.
        _splashForm?.Invoke(() => _splashForm.Close());
    }

    private static void ShowError(string message)
    {
        // The message box is shown on the calling thread, independently of the splash form's UI
        // thread.
        MessageBox.Show(message, "Update Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}
