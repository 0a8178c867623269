/*
 * Saves and restores named configuration profiles as single JSON snapshot files in a folder under
 * the user's application data directory, with one folder per install directory and user name. Each
 * snapshot wraps the main config file and the UI config file under properties named after them,
 * plus an optional "_extra" object holding sibling files that plugins registered by key. Applying
 * a profile first saves the outgoing active profile, then writes the stored JSON over the live
 * files, reloads both config systems, and records the new name in an "_active.txt" marker. Most
 * operations report failure by logging and returning false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using vBot.Core.Logging;
using System.Text.Json.Nodes;

namespace vBot.Core;

public static class ProfileManager
{
    /// <summary>
    /// Comments in read JSON are skipped, and every node written back to a live config file or
    /// snapshot is compact, so applied config files lose any indentation they had.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new()
    {
        ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        WriteIndented = false
    };

    // ─── Sibling-config registry ─────────────────────────────────────────
    // Plugins can register additional JSON config files that should travel
    // with the active profile. The listed files are captured into every
    // profile snapshot and written back when a profile is applied.
    //
    // The registry stores the plugin-supplied key (used as the JSON wrapper
    // property name) plus a callback returning the current absolute path of
    // the sibling file. Path is queried lazily each time so plugins can
    // pick up moved/renamed config dirs without re-registering.
    private static readonly System.Collections.Generic.List<(string Key, Func<string> GetPath, Action? OnApplied)> _extraConfigs = new();

    /// <summary>
    /// Register an optional sibling JSON config file to be captured/restored
    /// alongside the active profile. Safe to call once at plugin startup.
    /// </summary>
    public static void RegisterExtraConfigFile(string key, Func<string> getPath, Action? onApplied = null)
    {
        if (string.IsNullOrWhiteSpace(key)) return;
        if (getPath == null) return;
        // Duplicate keys are not rejected. When snapshotting, a later registration with the same
        // key replaces the earlier one's content in "_extra". On apply, each registration writes
        // that one stored node to its own path.
        _extraConfigs.Add((key, getPath, onApplied));
    }

    /// <summary>
    /// Every profile operation except name validation, reading the active name and export checks
    /// this first.
    /// </summary>
    public static bool IsAvailable => EnvironmentHelper.IsWindows;

    // ─── Name helpers ────────────────────────────────────────────────────

    private static string SanitizeName(string name)
    {
        // Each invalid character becomes an underscore, e.g. "C:\Apps\vBot\" + "_alice" becomes
        // "C__Apps_vBot__alice", so the whole install path fits in one folder name.
        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name;
    }

    // ─── Directory / File paths ──────────────────────────────────────────

    private static string GetProfileDirectory()
    {
        // Combining the install directory with the user name keeps separate profile sets for
        // different installs and for different Windows accounts.
        var appDir = AppContext.BaseDirectory;
        var userName = Environment.UserName;
        var safePath = SanitizeName(appDir + "_" + userName);
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var userDir = System.IO.Path.Combine(appData, "vBot", "profiles", safePath);

        var serverConfig = ServerConfigs.GetLastUsed();
        var profile = ServerConfigs.GetLastUsed();
        // The older server-keyed folder, built from the last-used server config's identity key
        // plus the user name, serves only as the source of the one-time copy below.
        var idKey = profile == null ? null : ServerConfigHelper.GetIdentityKey(profile);
        var safeServer = SanitizeName(ServerConfigHelper.GetIdentityKey(serverConfig, idKey) + "_" + userName);
        var agentDir = System.IO.Path.Combine(appData, "vBot", "profiles", safeServer);

        // This runs only while the per-install folder does not exist yet, before it is created, so
        // later deletes and renames are not undone. Existing files are never overwritten.
        if (!Directory.Exists(userDir))
            CopyDirectoryFilesIfMissing(agentDir, userDir);
        // Creates the folder even when no migration source existed or the copy failed. Every path
        // helper calls this method, so each profile operation recomputes the folder and touches
        // the disk.
        Directory.CreateDirectory(userDir);

        return userDir;
    }

    private static void CopyDirectoryFilesIfMissing(string? sourceDir, string? targetDir)
    {
        // Copying is skipped when a path is missing or both resolve to the same folder. The
        // case-insensitive comparison matches Windows path rules.
        if (string.IsNullOrEmpty(sourceDir) || string.IsNullOrEmpty(targetDir) ||
            string.Equals(Path.GetFullPath(sourceDir), Path.GetFullPath(targetDir),
                          StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        if (!Directory.Exists(sourceDir)) return;

        try
        {
            Directory.CreateDirectory(targetDir);

            // Files are collected recursively and later placed by relative path, so subfolder
            // layout is preserved in the target.
            var sourceFiles = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);
            foreach (var filePath in sourceFiles)
            {
                var relativePath = Path.GetRelativePath(sourceDir, filePath);
                var destinationPath = Path.Combine(targetDir, relativePath);
                var destinationParent = Path.GetDirectoryName(destinationPath);
                if (!string.IsNullOrWhiteSpace(destinationParent))
                    Directory.CreateDirectory(destinationParent);

                // Existing files are kept; overwrite false also makes a file appearing between the
                // check and the copy throw instead of being replaced.
                if (!File.Exists(destinationPath))
                    File.Copy(filePath, destinationPath, overwrite: false);
            }
        }
        catch (Exception ex)
        {
            // Any exception stops the remaining copies but is only logged, so folder setup
            // continues with whatever was copied.
            NnLogger.Warn(LogCategory.AppStart, "Failed to migrate profiles from " + sourceDir + ": " + ex.Message);
        }
    }
    /// <summary>
    /// The name is used as given; validation is done by the callers that accept new names.
    /// </summary>
    private static string GetProfileFilePath(string profileName)
        => Path.Combine(GetProfileDirectory(), profileName + ".json");

    private static string GetActiveFilePath()
        => Path.Combine(GetProfileDirectory(), "_active.txt");

    /// <summary>The active profile's name (another name of GetActiveProfileName).</summary>
    public static string SelectedProfile => GetActiveProfileName();

    /// <summary>
    /// Falls back to "Normal" when the marker is missing, blank or unreadable. The result is not
    /// checked against existing files, so it can name a profile that no longer exists.
    /// </summary>
    public static string GetActiveProfileName()
    {
        try
        {
            var filePath = GetActiveFilePath();
            if (!File.Exists(filePath))
                return "Normal";
            // Trim drops surrounding whitespace such as a trailing newline in a hand-edited
            // marker.
            var name = File.ReadAllText(filePath).Trim();
            return string.IsNullOrWhiteSpace(name) ? "Normal" : name;
        }
        catch
        {
            return "Normal";
        }
    }

    private static void SetActiveProfileName(string name)
    {
        try
        {
            // Write failures are swallowed, so the marker can silently keep its previous name.
            File.WriteAllText(GetActiveFilePath(), name);
        }
        catch
        {
            // Ignore
        }
    }

    // ─── Queries ─────────────────────────────────────────────────────────

    public static IReadOnlyList<string> GetProfiles()
    {
        if (!IsAvailable)
            return Array.Empty<string>();
        var dir = GetProfileDirectory();
        // Each .json file stem is a profile name, sorted case-insensitively. The "_active.txt"
        // marker and ".tmp" files from WriteAtomically don't match the pattern.
        return Directory.GetFiles(dir, "*.json")
                        .Select(Path.GetFileNameWithoutExtension)
                        .Where(n => !string.IsNullOrWhiteSpace(n))
                        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                        .ToList()!;
    }

    public static bool ProfileExists(string name)
        => IsAvailable && File.Exists(GetProfileFilePath(name));

    /// <summary>
    /// Validate a profile name before using it as a filename. Rejects empty,
    /// too-long (Windows path limit), filesystem-invalid characters, the
    /// reserved "_last_played" key, and Windows reserved device names
    /// (CON, PRN, AUX, NUL, COM0-9, LPT0-9) which silently create unusable
    /// files. All callers that allow user input should pass it through this
    /// before CreateProfile / RenameProfile / DuplicateProfile / ImportProfile.
    /// </summary>
    public static bool IsValidProfileName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        // A 100-character limit keeps the full "<name>.json" path within Windows path limits.
        if (name.Length > 100) return false;                  // leave headroom for "<name>.json"
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
        if (string.Equals(name, "_last_played", StringComparison.OrdinalIgnoreCase)) return false;
        // Windows reserved device names — these exact stems (case-insensitive)
        // are unusable as plain filenames even with an extension attached.
        if (System.Text.RegularExpressions.Regex.IsMatch(
                name,
                @"^(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9])(\.|$)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            return false;
        // Names such as "CONSOLE" pass because the regex needs a dot or the end right after the
        // device name, while "com1.old" was rejected above.
        return true;
    }

    // ─── Mutations ───────────────────────────────────────────────────────

    public static bool CreateProfile(string name)
    {
        if (!IsAvailable || !IsValidProfileName(name)) return false;
        // Unlike SaveProfile, creation refuses to overwrite an existing snapshot.
        if (ProfileExists(name)) return false;
        return SnapshotToFile(GetProfileFilePath(name));
    }

    public static bool SaveProfile(string name)
    {
        if (!IsAvailable || !IsValidProfileName(name)) return false;
        // Overwrites any existing file of that name with the current live configuration.
        return SnapshotToFile(GetProfileFilePath(name));
    }

    /// <summary>
    /// Flushes both config systems first so the disk files reflect in-memory state, then wraps them
    /// in one object. Missing or unparseable files become empty objects through ReadJsonNode, so a
    /// snapshot is still written. Returns false only when flushing, serializing or writing throws.
    /// </summary>
    private static bool SnapshotToFile(string destPath)
    {
        try
        {
            ConfigManager.FlushNow();
            UIConfig.Save();

            var root = new JsonObject();

            var config = ReadJsonNode(ConfigManager.GetUserConfigPath());
            root["config.json"] = config;

            var uiConfig = ReadJsonNode(UIConfig.GetUserConfigPath());
            root["uiconfig.json"] = uiConfig;

            // "_extra" is omitted when no sibling is registered or none could be read;
            // ApplyProfile then restores no siblings.
            if (_extraConfigs.Count > 0)
            {
                var extras = new JsonObject();
                foreach (var (key, getPath, _) in _extraConfigs)
                {
                    try
                    {
                        var srcPath = getPath();
                        // A missing sibling file is skipped rather than stored as empty. Applying
                        // this profile later leaves that sibling's current contents alone.
                        if (string.IsNullOrWhiteSpace(srcPath) || !File.Exists(srcPath)) continue;
                        extras[key] = ReadJsonNode(srcPath);
                    }
                    catch { /* skip unreadable extras silently */ }
                }
                if (extras.Count > 0)
                    root["_extra"] = extras;
            }

            // The whole snapshot is serialized before the write, and the temp-file move means a
            // failure never leaves a half-written profile.
            WriteAtomically(destPath, System.Text.Json.JsonSerializer.Serialize(root, _jsonOptions));
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to save profile to " + destPath + ": " + ex.Message);
            return false;
        }
    }

    public static bool ApplyProfile(string name)
    {
        if (!IsAvailable)
            return false;
        if (!File.Exists(GetProfileFilePath(name)))
            return false;

        try
        {
            // A parse error, or a root that is not an object (AsObject throws), is caught below
            // and returns false before any live file changes.
            var snapshotNode = JsonNode.Parse(File.ReadAllText(GetProfileFilePath(name)));
            var snapshot = snapshotNode?.AsObject();

            if (snapshot == null)
            {
                NnLogger.Error("Profile '" + name + "' is empty or corrupted.");
                return false;
            }

            var configNode = snapshot["config.json"];
            var uiConfigNode = snapshot["uiconfig.json"];

            // Both sections are serialized up front. A section missing from the snapshot stays
            // null, and its live file is then left untouched.
            var configJson = configNode != null ? configNode.ToJsonString(_jsonOptions) : null;
            var uiConfigJson = uiConfigNode != null ? uiConfigNode.ToJsonString(_jsonOptions) : null;

            // When switching to a different profile, the outgoing profile's file is refreshed so
            // edits since its last save are kept. When reapplying the same profile, or when the
            // outgoing file is gone, the flush is all that happens, and the writes below replace
            // those settings.
            var currentActive = GetActiveProfileName();
            if (!string.Equals(currentActive, name, StringComparison.OrdinalIgnoreCase)
                && File.Exists(GetProfileFilePath(currentActive)))
            {
                // The result is ignored: a failed save of the outgoing profile does not stop the
                // switch.
                SnapshotToFile(GetProfileFilePath(currentActive));
            }
            else
            {
                ConfigManager.FlushNow();
                UIConfig.Save();
            }

            var configPath = ConfigManager.GetUserConfigPath();
            var uiConfigPath = UIConfig.GetUserConfigPath();

            if (configJson != null)
            {
                if (!string.IsNullOrWhiteSpace(configPath))
                    WriteAtomically(configPath, configJson);
            }

            if (uiConfigJson != null)
            {
                if (!string.IsNullOrWhiteSpace(uiConfigPath))
                    WriteAtomically(uiConfigPath, uiConfigJson);
            }

            // Both systems reload only after the restored files are in place, so in-memory
            // settings match the applied profile.
            ConfigManager.ReloadFromDisk();
            UIConfig.Init();

            var extrasNode = snapshot["_extra"];
            // Siblings are restored after the main reload. Keys absent from the snapshot are
            // skipped, and each entry's failure is caught on its own, so one bad sibling does not
            // abort the switch. onApplied runs only after its own file was written.
            if (_extraConfigs.Count > 0 && extrasNode is JsonObject extrasObj)
            {
                foreach (var (key, getPath, onApplied) in _extraConfigs)
                {
                    try
                    {
                        var destPath = getPath();
                        if (string.IsNullOrWhiteSpace(destPath)) continue;
                        var extraNode = extrasObj[key];
                        if (extraNode == null) continue;
                        WriteAtomically(destPath, extraNode.ToJsonString(_jsonOptions));
                        if (onApplied != null) SentinelSafe.SafeCall(onApplied);
                    }
                    catch { /* don't fail profile load on a single sibling config */ }
                }
            }

            // The marker changes only after all writes succeeded. An exception earlier leaves the
            // old name recorded even if some live files were already overwritten.
            SetActiveProfileName(name);
            NnLogger.Info("Configuration reloaded from profile.");
            NnLogger.Info("UI configuration reloaded from profile.");
            NnLogger.Info(LogCategory.General, "Profile applied: " + name);
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to apply profile '" + name + "': " + ex.Message);
            return false;
        }
    }

    public static bool RenameProfile(string oldName, string newName)
    {
        if (!IsAvailable)
            return false;
        if (!IsValidProfileName(newName)) return false;
        if (!ProfileExists(oldName))
            return false;
        // On a case-insensitive file system, a change of letter case only, such as "normal" to
        // "Normal", finds the existing file and is refused.
        if (ProfileExists(newName))
            return false;
        try
        {
            var oldPath = GetProfileFilePath(oldName);
            var newPath = GetProfileFilePath(newName);
            File.Move(oldPath, newPath);

            if (string.Equals(GetActiveProfileName(), oldName, StringComparison.OrdinalIgnoreCase))
                SetActiveProfileName(newName);

            NnLogger.Info("Profile renamed to '" + newName + "'.");
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to rename profile '" + oldName + "': " + ex.Message);
            return false;
        }
    }

    public static bool DuplicateProfile(string sourceName, string newName)
    {
        if (!IsAvailable) return false;
        if (!IsValidProfileName(newName)) return false;
        if (!ProfileExists(sourceName)) return false;
        if (ProfileExists(newName)) return false;

        try
        {
            var sourcePath = GetProfileFilePath(sourceName);
            var destPath = GetProfileFilePath(newName);
            // A byte-for-byte copy; the active profile is not changed.
            File.Copy(sourcePath, destPath, overwrite: false);
            NnLogger.Info("Profile duplicated as '" + newName + "'.");
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to duplicate profile '" + sourceName + "': " + ex.Message);
            return false;
        }
    }

    public static bool DeleteProfile(string name)
    {
        if (!IsAvailable)
            return false;
        var path = GetProfileFilePath(name);
        if (!File.Exists(path))
            return false;
        try
        {
            File.Delete(path);

            // When the active profile is deleted, the first remaining name alphabetically becomes
            // active without being applied. For example, deleting active "Farm" with "Alpha" and
            // "Zed" left marks "Alpha". If none remain, the live configuration is saved as a fresh
            // "Normal" profile.
            if (string.Equals(GetActiveProfileName(), name, StringComparison.OrdinalIgnoreCase))
            {
                var remaining = GetProfiles();
                if (remaining.Count > 0)
                {
                    SetActiveProfileName(remaining[0]);
                }
                else
                {
                    SnapshotToFile(GetProfileFilePath("Normal"));
                    SetActiveProfileName("Normal");
                }
            }

            NnLogger.Info("Profile '" + name + "' deleted.");
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to delete profile '" + name + "': " + ex.Message);
            return false;
        }
    }

    // ─── Export / Import ─────────────────────────────────────────────────

    public static bool ExportProfile(string name, string destPath)
    {
        if (!ProfileExists(name))
            return false;
        try
        {
            // Copies the snapshot unchanged, replacing any file already at destPath.
            File.Copy(GetProfileFilePath(name), destPath, true);
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to export profile '" + name + "': " + ex.Message);
            return false;
        }
    }

    public static bool ImportProfile(string srcPath, string newName)
    {
        if (!IsAvailable) return false;
        if (!IsValidProfileName(newName)) return false;
        if (ProfileExists(newName))
            return false;
        if (!File.Exists(srcPath))
            return false;
        try
        {
            var test = JsonNode.Parse(File.ReadAllText(srcPath))?.AsObject();
            // The file is accepted only if its root is an object with at least one of the two
            // config sections; a file holding only "_extra" is refused. The original text is then
            // copied as is, not re-serialized.
            if (test == null || (test["config.json"] == null && test["uiconfig.json"] == null))
                return false;

            File.Copy(srcPath, GetProfileFilePath(newName), false);
            return true;
        }
        catch (Exception ex)
        {
            NnLogger.Error("Failed to import profile from '" + srcPath + "': " + ex.Message);
            return false;
        }
    }

    // ─── Default profile bootstrap ───────────────────────────────────────

    public static void EnsureDefaultProfile()
    {
        if (!IsAvailable)
            return;
        // The profile listing also triggers folder creation and migration, so migrated profiles
        // prevent a new "Normal" from being created.
        if (GetProfiles().Count > 0)
            return;
        SnapshotToFile(GetProfileFilePath("Normal"));
        SetActiveProfileName("Normal");
        NnLogger.Info("Created default profile 'Normal'.");
    }

    // ─── Helpers ─────────────────────────────────────────────────────────

    private static void WriteAtomically(string targetPath, string content)
    {
        var dir = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);

        // The process id in the temp name keeps two running instances from writing the same temp
        // file. The move with overwrite replaces the target in one step, so readers see either the
        // old or the new content. Exceptions propagate to the caller.
        var tempPath = $"{targetPath}.{Environment.ProcessId}.tmp";
        File.WriteAllText(tempPath, content);
        File.Move(tempPath, targetPath, true);
    }

    private static JsonNode? ReadJsonNode(string path)
    {
        // Never returns null: a blank path, a missing file, parse failure or a JSON null all yield
        // an empty object.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return new JsonObject();

        try
        {
            return JsonNode.Parse(File.ReadAllText(path)) ?? new JsonObject();
        }
        catch
        {
            return new JsonObject();
        }
    }
}
