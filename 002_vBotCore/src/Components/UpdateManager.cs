/*
 * Works out whether a newer core is available, fetches its files and hands them to an external
 * replacer process that installs them. CheckForUpdateAsync asks UpdateChecker, then hides an
 * offered update whose listed files already match on disk. DownloadAndApplyUpdateAsync takes one
 * of two paths: in Local mode it copies a package from the configured folder, and otherwise it
 * downloads one zip or each changed file into a temp_update folder under the base path. It then
 * starts the replacer with that package path. The class reports progress only through its two
 * events, and the replacer is left running when the method returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using vBot.Update.Core.Models;
using vBot.Update.Core.Services;

namespace vBot.Core.Components
{
    public class UpdateManager
    {
        private readonly string _basePath;
        private readonly UpdateConfig _config;
        private readonly UpdateChecker _checker;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Tracing is on only when the variable is exactly "1", and it is read again on every call,
        /// so it can be switched on while the process runs.
        /// </summary>
        private static bool IsDebugLogEnabled => Environment.GetEnvironmentVariable("QUAMEMEX_UPDATER_DEBUG") == "1";

        /// <summary>
        /// Appends one timestamped line to logs/updater_debug.log under the base path, and creates
        /// the folder first if it is missing.
        /// </summary>
        private void DebugLog(string message)
        {
            if (!IsDebugLogEnabled)
                return;

            try
            {
                string debugDir = Path.Combine(_basePath, "logs");
                Directory.CreateDirectory(debugDir);
                string finfile = Path.Combine(debugDir, "updater_debug.log");
                string content =
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";
                File.AppendAllText(finfile, content);
            }
            catch
            {
                // Debug logging failures should never block updater flow.
            }
        }

        public event Action<int, long, long> OnDownloadProgress; // percentage, downloaded, total
        /// <summary>
        /// Receives short human-readable stage and failure messages; it is the only way a failure
        /// reason reaches callers, since the public methods return only results or booleans.
        /// </summary>
        public event Action<string> OnStatusChanged;

        /// <summary>
        /// Loads the update settings from the base path once, so Mode, LocalCorePath and SourceUrl
        /// stay fixed for the life of this instance. The single HttpClient is reused for every
        /// download.
        /// </summary>
        public UpdateManager(string basePath)
        {
            _basePath = basePath;
            _config = UpdateConfig.Load(basePath);
            _checker = new UpdateChecker(_config);
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromMinutes(10);
        }

        /// <summary>
        /// Preferred replacer location; LegacyReplacerPath under libs is used only when this file
        /// is absent.
        /// </summary>
        public string ReplacerPath => Path.Combine(_basePath, "vBot.Replacer.exe");
        private string LegacyReplacerPath => Path.Combine(_basePath, "libs", "vBot.Replacer.exe");

        /// <summary>
        /// True when the replacer exists at either location, matching the lookup order
        /// LaunchReplacer uses.
        /// </summary>
        public bool IsReplacerAvailable =>
            !string.IsNullOrWhiteSpace(ReplacerPath) && File.Exists(ReplacerPath) ||
            !string.IsNullOrWhiteSpace(LegacyReplacerPath) && File.Exists(LegacyReplacerPath);

        public string ReplacerMissingMessage =>
            "Updater helper not found: " + ReplacerPath + "\n\nAlso checked: " + LegacyReplacerPath;

        /// <summary>
        /// Checks for core updates and returns the result.
        /// </summary>
        /// <param name="currentVersion">The current semantic version of the running client.</param>
        /// <returns>An <see cref="UpdateCheckResult"/> containing update status.</returns>
        public async Task<UpdateCheckResult> CheckForUpdateAsync(string currentVersion)
        {
            OnStatusChanged?.Invoke("Checking for updates...");

            DebugLog($"[Updater] Checking with current version: {currentVersion}, Mode: {_config.Mode}");

            // In Manual mode the checker is never called and no network request is made.
            if (_config.Mode == UpdateMode.Manual)
            {
                DebugLog("[Updater] Manual mode - returning no-update result");
                var result = new UpdateCheckResult();
                result.CheckCore(currentVersion);
                return result;
            }

            var checkResult = await _checker.CheckAsync(currentVersion);
            if (!string.IsNullOrWhiteSpace(checkResult.Error))
            {
                DebugLog($"[Updater] Check returned error: {checkResult.Error}");
            }
            else
            {
                // Manifest may be null on a successful check, so its fields are read with
                // null-propagation for the log line only.
                var coreVersion = checkResult.Manifest?.CoreVersion ?? "";
                var coreRequired = checkResult.Manifest?.CoreRequired;
                DebugLog($"[Updater] Check succeeded: Available={checkResult.IsUpdateAvailable}, Version={coreVersion}, Required={coreRequired}");
            }

            // An update whose files are already installed is not offered again
            if (checkResult.IsUpdateAvailable && checkResult.Manifest != null &&
                HasVerifiableInstallState(checkResult.Manifest) &&
                IsUpdateAlreadyApplied(checkResult.Manifest))
            {
                // Only the availability flag is cleared; the manifest and the rest of the result
                // are returned unchanged to the caller.
                checkResult.IsUpdateAvailable = false;
            }

            return checkResult;
        }

        /// <summary>
        /// Checks if an update has already been applied by comparing manifest with local state.
        /// </summary>
        private bool IsUpdateAlreadyApplied(UpdateManifest manifest)
        {
            // Returns true only when every listed file already matches on disk. An Update entry
            // must hash to its manifest SHA-256, and a Delete entry must be absent. Any other tag
            // is ignored. Any exception, including a missing file that File.OpenRead cannot open,
            // ends in false.
            try
            {
                if (manifest.Files == null || manifest.Files.Count == 0)
                    return false; // No files to verify, assume not applied

                foreach (var file in manifest.Files)
                {
                    string safeRelativePath = file.RelativePath ?? string.Empty;
                    // Both slash styles are mapped to the local separator and the leading one is
                    // removed, so Path.Combine does not treat the entry as rooted. For example,
                    // "/libs\a.dll" becomes "libs\a.dll" on Windows.
                    string normalized = safeRelativePath
                        .Replace('/', Path.DirectorySeparatorChar)
                        .Replace('\\', Path.DirectorySeparatorChar)
                        .TrimStart(Path.DirectorySeparatorChar);
                    if (string.IsNullOrWhiteSpace(normalized))
                        continue;

                    string fullPath = Path.Combine(_basePath, normalized);

                    if (file.Tag == UpdateAction.Update)
                    {
                        // A SHA-256 digest in hex is 64 characters long, so an empty or
                        // differently sized hash cannot prove the file is current, and the update
                        // stays offered.
                        if (string.IsNullOrWhiteSpace(file.Hash) || file.Hash.Length != 64)
                        {
                            Logger3.Log($"[Updater] File {file.RelativePath} has no valid hash ({file.Hash ?? "none"}). Update not verified.");
                            return false;
                        }

                        // The using declaration closes this stream at the end of each loop pass,
                        // not when the method returns.
                        using var stream = File.OpenRead(fullPath);
                        string fileHash = vBot.Update.Core.Services.HashUtility.GetSHA256Hash(stream);
                        // The comparison ignores case, so upper- and lower-case hex digests of the
                        // same bytes match.
                        if (!string.Equals(fileHash, file.Hash, StringComparison.OrdinalIgnoreCase))
                            return false;
                    }
                    else if (file.Tag == UpdateAction.Delete)
                    {
                        // A file scheduled for deletion must already be gone
                        if (File.Exists(fullPath))
                            return false;
                    }
                }

                return true;
            }
            catch
            {
                return false; // On error, assume not applied to be safe
            }
        }

        /// <summary>
        /// True only for a manifest with at least one file entry. It guards the already-applied
        /// check and also decides whether the replacer is asked for --atomic.
        /// </summary>
        private static bool HasVerifiableInstallState(UpdateManifest manifest)
        {
            if (manifest.Files == null)
                return false;

            return manifest.Files.Count > 0;
        }

        /// <summary>
        /// Downloads and applies an update using the Replacer process.
        /// </summary>
        /// <param name="manifest">The update manifest containing files to download.</param>
        /// <param name="appExecutable">The path to the application executable to launch after update.</param>
        /// <returns>True if the update was successful; otherwise, false.</returns>
        public async Task<bool> DownloadAndApplyUpdateAsync(UpdateManifest manifest, string appExecutable)
        {
            // Downloads and copies always land in temp_update under the base path, and this method
            // does not delete that folder afterwards.
            string tempFolder = Path.Combine(_basePath, "temp_update");

            try
            {
                OnStatusChanged?.Invoke("Preparing download...");
                Directory.CreateDirectory(tempFolder);
                string packagePath;

                // Check if this is a local path update (copy from local folder)
                if (_config.Mode == UpdateMode.Local)
                {
                    // An empty path from either source means nothing usable was produced; the
                    // helpers have already sent the specific reason before the generic skip
                    // message.
                    packagePath = await CopyLocalPackageAsync(manifest, tempFolder);
                    if (string.IsNullOrEmpty(packagePath))
                    {
                        OnStatusChanged?.Invoke("Update skipped: a newer package is already in progress.");
                        return false;
                    }
                }
                else
                {
                    // Download from URL
                    packagePath = await DownloadRemotePackageAsync(manifest, tempFolder);
                    if (string.IsNullOrEmpty(packagePath))
                    {
                        OnStatusChanged?.Invoke("Update skipped: a newer package is already in progress.");
                        return false;
                    }
                }

                OnStatusChanged?.Invoke("Preparing update...");

                // Trigger Replacer
                LaunchReplacer(packagePath, appExecutable, HasVerifiableInstallState(manifest), Path.Combine(_basePath, "version.txt"));
                // True means the replacer was started, not that the files were installed. The
                // method does not wait for the process to finish.
                return true;
            }
            catch (Exception ex)
            {
                // Network, HTTP status, file and replacer-launch exceptions all end here as a
                // status message and a false result.
                OnStatusChanged?.Invoke($"Update Failed: {ex.Message}");
                return false;
            }
        }

        private async Task<string> CopyLocalPackageAsync(UpdateManifest manifest, string tempFolder)
        {
            OnStatusChanged?.Invoke("Copying local update...");

            // Sources are tried in a fixed order: a core subfolder, then a core.zip file, then the
            // whole configured folder. The first one that exists wins, so a core subfolder takes
            // precedence over a zip beside it.
            string sourceCoreFolder = Path.Combine(_config.LocalCorePath, "core");
            string sourcePackageFile = Path.Combine(_config.LocalCorePath, "core.zip");

            if (Directory.Exists(sourceCoreFolder))
            {
                string destPackage = Path.Combine(tempFolder, "core");
                CopyDirectory(sourceCoreFolder, destPackage);
                return destPackage;
            }

            if (File.Exists(sourcePackageFile))
            {
                string destPackageFile = Path.Combine(tempFolder, "core.zip");
                // File.Copy is called without overwrite, so a core.zip left in the temp folder by
                // an earlier run makes this throw, and the caller turns that into a failed update.
                File.Copy(sourcePackageFile, destPackageFile);
                return destPackageFile;
            }

            if (Directory.Exists(_config.LocalCorePath))
            {
                string coreDest = Path.Combine(tempFolder, "core");
                CopyDirectory(_config.LocalCorePath, coreDest);
                return coreDest;
            }

            OnStatusChanged?.Invoke("Local update path not found or no core to update.");
            await Task.CompletedTask;
            return string.Empty;
        }

        private async Task<string> DownloadRemotePackageAsync(UpdateManifest manifest, string tempFolder)
        {
            // A manifest with a CoreUrl is fetched as one package, and its per-file list is not
            // used for downloading.
            if (!string.IsNullOrEmpty(manifest.CoreUrl))
            {
                OnStatusChanged?.Invoke("Downloading update package...");
                string zipPath = Path.Combine(tempFolder, "update.zip");

                // Download to temporary location
                using (var response = await _httpClient.GetAsync(manifest.CoreUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    long? downloadLength = response.Content.Headers?.ContentLength;
                    // The server's Content-Length is preferred. When that header is absent, the
                    // manifest's DownloadSize is the denominator for progress.
                    long total = downloadLength.HasValue
                        ? downloadLength.Value
                        : manifest.DownloadSize;
                    long downloaded = 0;

                    using (var streamToRead = await response.Content.ReadAsStreamAsync())
                    using (var streamToWrite = await OpenWriteStreamWithRetriesAsync(zipPath))
                    {
                        var buffer = new byte[8192];
                        int bytesRead;

                        while ((bytesRead = await streamToRead.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await streamToWrite.WriteAsync(buffer, 0, bytesRead);
                            downloaded += bytesRead;

                            // Multiplying before dividing keeps whole-number precision; for
                            // example, 250,000 of 1,000,000 bytes gives 25. A zero total reports 0
                            // instead of dividing by zero.
                            int progress = total > 0 ? (int)((downloaded * 100) / total) : 0;
                            OnDownloadProgress?.Invoke(progress, downloaded, total);
                        }
                    }
                }

                return zipPath;
            }

            // Without a CoreUrl the manifest's file list is the only source; an empty list
            // produces no package.
            if (manifest.Files == null || manifest.Files.Count == 0)
            {
                OnStatusChanged?.Invoke("Remote manifest has no files. Nothing to download.");
                return string.Empty;
            }

            OnStatusChanged?.Invoke("Downloading changed files...");
            string extractedFilesRoot = Path.Combine(tempFolder, "extracted_files");
            Directory.CreateDirectory(extractedFilesRoot);

            // Progress is measured against the summed sizes of all entries, and bytes accumulate
            // across files, so the percentage covers the whole batch rather than each file.
            long totalFilesSize = manifest.Files.Sum(f => f.Size);
            long filesDownloaded = 0;

            foreach (var file in manifest.Files)
            {
                // Deletions need no download; the replacer run and the already-applied check deal
                // with them.
                if (file.Tag == UpdateAction.Delete)
                    continue;

                string relative = file.RelativePath ?? string.Empty;
                string relativePath = relative
                    .Replace('\\', '/')
                    .TrimStart('/');

                if (string.IsNullOrWhiteSpace(relativePath))
                    continue;

                // Each file URL is the configured SourceUrl plus the entry's forward-slash
                // relative path.
                Uri fileUri = CombineUri(_config.SourceUrl, relativePath);
                string localDestination = Path.Combine(extractedFilesRoot, relativePath.Replace('/', Path.DirectorySeparatorChar));

                // Rejects entries such as "../x.dll" that would resolve outside extracted_files.
                // The whole download stops with an empty result, and files already written stay in
                // temp.
                if (!IsPathInsideFolder(extractedFilesRoot, localDestination))
                {
                    ErrorLogger.Log($"[Updater] Invalid file path in manifest: {relativePath}");
                    OnStatusChanged?.Invoke("Update failed: invalid file path " + relativePath + ".");
                    return string.Empty;
                }

                string localDir = Path.GetDirectoryName(localDestination);
                if (!string.IsNullOrEmpty(localDir))
                    Directory.CreateDirectory(localDir);

                using (var response = await _httpClient.GetAsync(fileUri, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    using (var streamToRead = await response.Content.ReadAsStreamAsync())
                    {
                        using (var streamToWrite = await OpenWriteStreamWithRetriesAsync(localDestination))
                        {
                            var buffer = new byte[8192];
                            int bytesRead;

                            while ((bytesRead = await streamToRead.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await streamToWrite.WriteAsync(buffer, 0, bytesRead);

                                filesDownloaded += bytesRead;
                                int percentage = totalFilesSize > 0
                                    ? (int)((filesDownloaded * 100) / totalFilesSize)
                                    : 0;

                                OnDownloadProgress?.Invoke(percentage, filesDownloaded, totalFilesSize);
                            }

                            // The data is flushed and the write stream is disposed before the file
                            // is reopened for hashing, so the hash covers everything written.
                            await streamToWrite.FlushAsync();
                        }

                        await Task.Delay(100);

                        // An entry with no hash is accepted without verification. A present hash
                        // must be 64 characters and must match the downloaded bytes, or the whole
                        // download is abandoned.
                        if (!string.IsNullOrWhiteSpace(file.Hash))
                        {
                            if (file.Hash.Length != 64)
                            {
                                ErrorLogger.Log($"[Updater] Invalid hash length for {relativePath}: {file.Hash.Length}");
                                OnStatusChanged?.Invoke("Update failed: invalid hash for " + relativePath + ".");
                                return string.Empty;
                            }

                            try
                            {
                                string actualHash;
                                using (var hashStream = File.OpenRead(localDestination))
                                {
                                    actualHash = HashUtility.GetSHA256Hash(hashStream);
                                }

                                if (!string.Equals(actualHash, file.Hash, StringComparison.OrdinalIgnoreCase))
                                {
                                    ErrorLogger.Log($"[Updater] Hash mismatch for {relativePath}. Expected {file.Hash}, got {actualHash}.");
                                    OnStatusChanged?.Invoke("Update failed: hash mismatch for " + relativePath + ".");
                                    return string.Empty;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogger.Log("[Updater] Failed to verify " + relativePath + ": " + ex.Message);
                                OnStatusChanged?.Invoke("Update failed: could not verify " + relativePath + ".");
                                return string.Empty;
                            }
                        }
                    }
                }
            }

            // The caller passes this folder to the replacer in place of a zip; it mirrors the
            // manifest's relative layout.
            return extractedFilesRoot;
        }

        /// <summary>
        /// Opens a file for exclusive asynchronous writing, retrying when the path is briefly
        /// locked or denied. Waits double after each failure: 250, 500, 1000, up to 16000 ms, which
        /// is about 31.75 s in total across eight attempts. The eighth failure rethrows the
        /// original exception.
        /// </summary>
        private static async Task<FileStream> OpenWriteStreamWithRetriesAsync(string path)
        {
            const int maxRetries = 8;
            const int baseDelayMs = 250;
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so a leftover from an earlier
                    // attempt is replaced rather than appended to.
                    return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
                }
                catch (IOException)
                {
                    if (attempt == maxRetries - 1)
                        throw;
                }
                catch (UnauthorizedAccessException)
                {
                    if (attempt == maxRetries - 1)
                        throw;
                }

                int delay = baseDelayMs * (int)Math.Pow(2, attempt);
                await Task.Delay(delay);
            }

            throw new InvalidOperationException($"Unable to open write stream for {path} after {maxRetries} retries.");
        }

        private static bool IsPathInsideFolder(string folder, string candidatePath)
        {
            // A trailing separator is added to the root so a sibling like "extracted_files2" does
            // not pass a plain prefix test against "extracted_files".
            string root = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before the prefix comparison, so traversal in the
            // relative path is seen in the final location.
            string fullPath = Path.GetFullPath(candidatePath);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private static Uri CombineUri(string baseUrl, string relativePath)
        {
            string normalizedBase = baseUrl.TrimEnd('/') + "/";

            return new Uri(new Uri(normalizedBase), relativePath);
        }

        /// <summary>
        /// Launches the QuamemexReplacer process to apply the downloaded update.
        /// </summary>
        /// <param name="packagePath">Path to the downloaded update package.</param>
        /// <param name="appExecutable">Path to the executable to run after update completion.</param>
        /// <param name="requestAtomicSwap">Whether to request an atomic swap operation.</param>
        /// <param name="manifestPath">Optional manifest path passed to the replacer when the file exists.</param>
        private void LaunchReplacer(string packagePath, string appExecutable, bool requestAtomicSwap, string manifestPath)
        {
            // The primary location is tried first, then the legacy libs folder. If neither exists,
            // the throw is caught by DownloadAndApplyUpdateAsync as a failure.
            string replacerSourceExe = File.Exists(ReplacerPath) ? ReplacerPath : LegacyReplacerPath;
            if (!File.Exists(replacerSourceExe))
            {
                throw new FileNotFoundException("Updater helper not found: " + replacerSourceExe);
            }

            // Copy Replacer to temp to avoid locking issues
            string tempDir = Path.GetTempPath();
            // A fresh GUID-named folder per launch keeps separate runs from sharing or overwriting
            // each other's replacer copies.
            string replacerTempDir = Path.Combine(tempDir, $"Quamemex_Replacer_{Guid.NewGuid():N}");
            Directory.CreateDirectory(replacerTempDir);

            string replacerExe = Path.Combine(replacerTempDir, Path.GetFileName(replacerSourceExe));
            try
            {
                string sourceDir = Path.GetDirectoryName(replacerSourceExe) ?? _basePath;
                string replacerName = Path.GetFileNameWithoutExtension(replacerSourceExe);
                // The .dll and .runtimeconfig.json beside the exe are copied explicitly, and the
                // loop below then copies every file in that folder. A file that fails to copy
                // there is skipped, while a failure in these first copies triggers the fallback.
                string[] companionFiles =
                {
                    Path.Combine(sourceDir, replacerName + ".dll"),
                    Path.Combine(sourceDir, replacerName + ".runtimeconfig.json")
                };
                File.Copy(replacerSourceExe, replacerExe, true);

                foreach (string companion in companionFiles)
                {
                    if (File.Exists(companion))
                        File.Copy(companion, Path.Combine(replacerTempDir, Path.GetFileName(companion)), true);
                }

                // Overwrite is allowed, so the companion files copied just above are simply copied
                // again here.
                foreach (string file in Directory.GetFiles(sourceDir, "*.*"))
                {
                    string destFile = Path.Combine(replacerTempDir, Path.GetFileName(file));
                    try
                    {
                        File.Copy(file, destFile, true);
                    }
                    catch
                    {
                        // Files that cannot be copied are skipped.
                    }
                }
            }
            catch
            {
                // Fall back to running the replacer from its own folder when the temp copy fails.
                replacerTempDir = Path.GetDirectoryName(replacerSourceExe) ?? _basePath;
                // On fallback the replacer runs from, and in, its own install folder.
                replacerExe = replacerSourceExe;
            }

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = replacerExe,
                UseShellExecute = false,
                WorkingDirectory = replacerTempDir,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            var arguments = new System.Collections.Generic.List<string>();
            // Positional order is fixed: this process id, package path, install base path, and the
            // executable to relaunch. Optional flags follow.
            arguments.Add(Environment.ProcessId.ToString());
            arguments.Add(packagePath);
            arguments.Add(_basePath);
            arguments.Add(appExecutable);

            // Atomic mode is requested whenever the manifest lists any files.
            if (requestAtomicSwap)
            {
                arguments.Add("--atomic");
            }

            // The manifest path passed by DownloadAndApplyUpdateAsync is version.txt under the
            // base path, and it is added only when that file exists.
            if (!string.IsNullOrWhiteSpace(manifestPath) && File.Exists(manifestPath))
            {
                arguments.Add("--manifest");
                arguments.Add(manifestPath);
            }

            // net48 has no ArgumentList: each argument is quoted (a trailing backslash doubled).
            psi.Arguments = string.Join(" ", arguments.Select(a => "\"" + (a.EndsWith("\\") ? a + "\\" : a) + "\""));
            // The process handle is not kept, and nothing here waits for the replacer or reads its
            // exit code.
            Process.Start(psi);
        }

        /// <summary>
        /// Recursively mirrors a folder tree, creating each destination folder and overwriting
        /// files that already exist there. Files only present in the destination are left alone.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);

            // Copy files
            string[] files = Directory.GetFiles(sourceDir);
            foreach (string file in files)
            {
                string destFile = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            // Copy subdirectories recursively
            string[] subDirs = Directory.GetDirectories(sourceDir);
            foreach (string subDir in subDirs)
            {
                string destSubDir = Path.Combine(destDir, Path.GetFileName(subDir));
                CopyDirectory(subDir, destSubDir);
            }
        }
    }
}
