/*
 * Keeps per-script key/value settings in memory and saves them as indented JSON files named by
 * script, active server and character. It also gives scripts read-only game facts and name
 * lookups. Load reads a script's file into its bucket, Get and Set work on that bucket under one
 * shared lock, and Save writes it back to the path resolved at save time. Resolving a path moves
 * older files forward: a file keyed only by character name is copied, and one left in the User
 * folder is moved. When a character loads, an event handler reloads scripts that loaded before any
 * name was known or under another character.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Event;

namespace vBot.Scripting.API
{
    public static class Config
    {
        /// <summary>
        /// Guards the three collections below; every method that reads or writes them takes this
        /// lock.
        /// </summary>
        private static readonly object _lock = new();
        /// <summary>
        /// Maps a script name to its settings bucket. A script has no bucket until Load or Set
        /// creates one, and until then Get returns defaults.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, object>> _scriptConfigs = new();
        /// <summary>
        /// Last non-blank player name seen. It stands in for the character whenever Game.Player has
        /// no name.
        /// </summary>
        private static string _lastKnownCharName;
        /// <summary>
        /// Set only after a successful subscription, so a failed attempt is retried on the next
        /// Load.
        /// </summary>
        private static bool _onLoadCharacterSubscribed;
        // Characters-screen scripts are loaded BEFORE the player has a name, so Load() falls back to "default".
        // The OnLoadCharacter event then re-Loads anything still pending now that the character is known.
        private static readonly HashSet<string> _scriptsAwaitingCharacter = new();
        /// <summary>
        /// Maps a script name to the character it was last loaded for; OnCharacterLoaded compares
        /// these against the newly loaded name.
        /// </summary>
        private static readonly Dictionary<string, string> _loadedCharPerScript = new();

        public static string ConfigDirectory
        {
            get
            {
                return Path.Combine(Kernel.BasePath, "User", "PluginConfig");
            }
        }
        
        public static string ScriptsDirectory
        {
            get
            {
                return Path.Combine(Kernel.BasePath, "Custom Plugins");
            }
        }
        
        public static string LogsDirectory
        {
            get
            {
                return Path.Combine(Kernel.BasePath, "Dump");
            }
        }

        /// <summary>
        /// Builds the per-server, per-character file path and, if that file is missing, seeds it by
        /// copying the older file keyed only by character name. For script "Farm.cs" on server "S1"
        /// with character "Knight", the new name is "script_Farm_" plus the sanitized "S1_Knight"
        /// plus ".json", and the old name uses the sanitized "Knight" alone. The old file stays in
        /// place, and the new path is returned whether or not a copy happened.
        /// </summary>
        public static string GetConfigPath(string scriptName)
        {
            string charName = ResolveCharacterName(out var oldCharName);
            string serverName = ServerConfigPathResolver.GetActiveStorageServerName();
            // Drops directory and extension, so script names that differ only in extension share
            // one config file.
            string scriptBaseName = Path.GetFileNameWithoutExtension(scriptName);

            string newConfigName = $"script_{scriptBaseName}_{ServerConfigPathResolver.SanitizeFileName(serverName + "_" + charName)}.json";
            string newPath = Path.Combine(ConfigDirectory, newConfigName);

            string oldConfigName = $"script_{scriptBaseName}_{ServerConfigPathResolver.SanitizeFileName(oldCharName)}.json";
            string oldPath = Path.Combine(ConfigDirectory, oldConfigName);

            // The equality check stops a file from being copied onto itself when both names
            // resolve to the same full path.
            if (!File.Exists(newPath) && !PathsEqual(newPath, oldPath) && File.Exists(oldPath))
            {
                TryCopyFileIfMissing(oldPath, newPath);
            }

            return newPath;
        }

        /// <summary>
        /// Returns the name for the new-style path and, through oldCharName, the key for the legacy
        /// path. Both use the current or last known player name. Only when neither exists does the
        /// legacy key fall back to the active server config's name, and whichever stays blank
        /// becomes "default". With no player ever seen and a server config named "S1", the result
        /// is "default" and oldCharName is "S1".
        /// </summary>
        private static string ResolveCharacterName(out string oldCharName)
        {
            string charName = Game.Player?.Name;
            // A script may run while the global character is unloaded (e.g., menu-abort freeze),
            // keep the last name we saw so per-char configs don't collapse to the default bucket.
            if (!string.IsNullOrWhiteSpace(charName))
            {
                _lastKnownCharName = charName;
            }
            else
            {
                charName = _lastKnownCharName;
            }

            oldCharName = charName;
            if (string.IsNullOrWhiteSpace(oldCharName))
            {
                // A failing server-config lookup is ignored, so the legacy key still ends up as
                // "default".
                try
                {
                    oldCharName = Kernel.ActiveServerConfig?.Name;
                }
                catch
                {
                }
            }

            if (string.IsNullOrWhiteSpace(charName))
            {
                charName = "default";
            }

            if (string.IsNullOrWhiteSpace(oldCharName))
            {
                oldCharName = "default";
            }

            return charName;
        }

        /// <summary>
        /// Compares full paths case-insensitively, so paths that differ only in letter case count
        /// as the same file.
        /// </summary>
        private static bool PathsEqual(string left, string right)
        {
            return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies without overwriting and re-checks both files first. Any failure, including
        /// creating the directory, is logged and swallowed, so path resolution still returns a
        /// path.
        /// </summary>
        private static void TryCopyFileIfMissing(string sourcePath, string targetPath)
        {
            try
            {
                if (!File.Exists(sourcePath))
                    return;

                if (File.Exists(targetPath))
                    return;

                string targetDir = Path.GetDirectoryName(targetPath);
                if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
                    Directory.CreateDirectory(targetDir);

                File.Copy(sourcePath, targetPath, false);
                Log.Debug($"Migrated config {Path.GetFileName(sourcePath)} to {Path.GetFileName(targetPath)}");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to migrate config path: {ex.Message}");
            }
        }

        /// <summary>
        /// Changes only the in-memory bucket, creating it if needed; nothing reaches disk until
        /// Save. A key set twice keeps its last value.
        /// </summary>
        public static void Set(string scriptName, string key, object value)
        {
            lock (_lock)
            {
                if (!_scriptConfigs.ContainsKey(scriptName))
                    _scriptConfigs[scriptName] = new Dictionary<string, object>();

                _scriptConfigs[scriptName][key] = value;
            }
        }

        /// <summary>
        /// Returns the stored value converted to T, or defaultValue when the bucket or key is
        /// missing or the conversion fails. Values read back from JSON arrive as Json.NET
        /// primitives (whole numbers as long) or as JToken for objects and arrays, hence the three
        /// paths. For example, a stored long 5 read as int fails the type test, is not a JToken,
        /// and Convert.ChangeType turns it into 5.
        /// </summary>
        public static T Get<T>(string scriptName, string key, T defaultValue = default)
        {
            lock (_lock)
            {
                if (_scriptConfigs.TryGetValue(scriptName, out var config))
                {
                    if (config.TryGetValue(key, out var value))
                    {
                        try
                        {
                            if (value is T typedValue)
                                return typedValue;
                            if (value is Newtonsoft.Json.Linq.JToken token)
                                return token.ToObject<T>();
                            return (T)Convert.ChangeType(value, typeof(T));
                        }
                        catch
                        {
                            // A failed conversion is handled like a missing key instead of
                            // throwing to the script.
                            return defaultValue;
                        }
                    }
                }
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the bucket to the path for the character active at save time, so a save after a
        /// character switch goes to the new character's file. A script with no bucket writes
        /// nothing, though the directory is still created. Errors are logged, not thrown.
        /// </summary>
        public static void Save(string scriptName)
        {
            lock (_lock)
            {
                try
                {
                    if (!Directory.Exists(ConfigDirectory))
                        Directory.CreateDirectory(ConfigDirectory);

                    if (_scriptConfigs.TryGetValue(scriptName, out var config))
                    {
                        string path = GetConfigPath(scriptName);
                        string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                        File.WriteAllText(path, json);
                        Log.Debug($"Saved config for {scriptName}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to save config for {scriptName}: {ex.Message}");
                }
            }
        }

        /// <summary>Removes the in-memory config bucket for a script before the next load.</summary>
        internal static void ClearForOwner(string scriptName)
        {
            if (string.IsNullOrWhiteSpace(scriptName))
                return;

            lock (_lock)
            {
                _scriptConfigs.Remove(scriptName);
            }
        }

        /// <summary>
        /// Replaces the script's bucket with the file's contents, discarding values that were set
        /// but not saved. The order matters: first the script is recorded as waiting or as loaded
        /// for a character, then the path is resolved (which may copy a legacy character-keyed
        /// file), then a same-named file left in the User folder is moved in, and only then is the
        /// file read.
        /// </summary>
        public static void Load(string scriptName)
        {
            // Runs before taking the lock, and the first Load of any script is what turns on the
            // reload when a character loads.
            EnsureCharacterLoadSubscription();

            lock (_lock)
            {
                try
                {
                    string activeChar = ResolveActiveCharacterOrNull();
                    if (activeChar == null)
                    {
                        // Character screen, no player yet. Fall back to "default" so the script still has
                        // a persistent bucket, and remember it so OnLoadCharacter can reload once the
                        // character is known.
                        _scriptsAwaitingCharacter.Add(scriptName);
                    }
                    else
                    {
                        _loadedCharPerScript[scriptName] = activeChar;
                    }

                    string path = GetConfigPath(scriptName);
                    if (!File.Exists(path))
                    {
                        // Legacy location: the same file name directly under User. It is moved,
                        // not copied, so it is picked up only once.
                        string oldPath = Path.Combine(Kernel.BasePath, "User", Path.GetFileName(path));
                        if (File.Exists(oldPath))
                        {
                            if (!Directory.Exists(ConfigDirectory))
                            {
                                Directory.CreateDirectory(ConfigDirectory);
                            }

                            File.Move(oldPath, path);
                            Log.Debug($"Migrated config {Path.GetFileName(path)} to PluginConfig folder");
                        }
                    }

                    if (File.Exists(path))
                    {
                        string json = File.ReadAllText(path);
                        var config = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                        // A file whose content is just null deserializes to null, so an empty
                        // bucket is used instead.
                        _scriptConfigs[scriptName] = config ?? new Dictionary<string, object>();
                    }
                    else
                    {
                        _scriptConfigs[scriptName] = new Dictionary<string, object>();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to load config for {scriptName}: {ex.Message}");
                    // A read or parse error still leaves an empty bucket, so Get returns defaults
                    // instead of failing.
                    _scriptConfigs[scriptName] = new Dictionary<string, object>();
                }
            }
        }

        /// <summary>Active player name only; null when no character is loaded yet.</summary>
        private static string ResolveActiveCharacterOrNull()
        {
            string playerName = Game.Player?.Name;
            if (!string.IsNullOrWhiteSpace(playerName))
            {
                return playerName;
            }

            // Once any name has been seen, that last name is returned, so later loads are recorded
            // under it instead of being queued for OnCharacterLoaded.
            return string.IsNullOrWhiteSpace(_lastKnownCharName) ? null : _lastKnownCharName;
        }

        private static void EnsureCharacterLoadSubscription()
        {
            if (_onLoadCharacterSubscribed)
            {
                return;
            }

            try
            {
                EventManager.SubscribeEvent("OnLoadCharacter", (Action) OnCharacterLoaded);
                _onLoadCharacterSubscribed = true;
            }
            catch (Exception ex)
            {
                Log.Debug("[Config] OnLoadCharacter subscription failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles the OnLoadCharacter event. Under the lock it collects every script waiting for a
        /// character plus every script last loaded for a different name. It then reloads each one
        /// and raises OnScriptConfigReloaded with the script name so scripts can reread their
        /// settings. A blank name at event time leaves the waiting set untouched for a later event.
        /// </summary>
        private static void OnCharacterLoaded()
        {
            string charName = Game.Player?.Name;
            if (string.IsNullOrWhiteSpace(charName))
            {
                return;
            }

            List<string> toReload;
            lock (_lock)
            {
                // Snapshot taken under the lock. Load runs only after this block ends, because
                // Load writes the _loadedCharPerScript dictionary that the loop below enumerates.
                toReload = new List<string>(_scriptsAwaitingCharacter);
                _scriptsAwaitingCharacter.Clear();

                // Scripts that already loaded but under a different character (e.g., an account change
                // with no intermediate characters-screen freeze) should also retarget the new bucket.
                foreach (KeyValuePair<string, string> kv in _loadedCharPerScript)
                {
                    // Names compare case-sensitively, and the Contains check keeps a script that
                    // is both waiting and mismatched from reloading twice.
                    if (!string.Equals(kv.Value, charName, StringComparison.Ordinal) &&
                        !toReload.Contains(kv.Key))
                    {
                        toReload.Add(kv.Key);
                    }
                }
            }

            foreach (string scriptName in toReload)
            {
                try
                {
                    // A failure is logged for that script alone and does not stop the remaining
                    // scripts from reloading.
                    Load(scriptName);
                    EventManager.FireEvent("OnScriptConfigReloaded", scriptName);
                    Log.Debug($"[Config] Auto-reloaded per-character config for script: {scriptName}");
                }
                catch (Exception ex)
                {
                    Log.Error($"[Config] Auto-reload failed for {scriptName}: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Thin read-only wrappers over Game, the reference data and the region tables. Lookups fall
    /// back to the input code name, an empty string or a generic label instead of returning null.
    /// </summary>
    public static class GameInfo
    {
        public static bool IsReady => Game.Ready;
        public static bool IsStarted => Game.Started;
        public static bool IsClientless => Game.Clientless;
        public static string Locale => Game.ClientType.ToString();
        public static int LocaleId => (int)Game.ClientType;
        public static string Version => typeof(Game).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        public static string[] CommandLineArgs => Environment.GetCommandLineArgs();

        /// <summary>
        /// An unknown code name or missing reference manager returns the code name itself, while
        /// the id-based lookups below return an empty string.
        /// </summary>
        public static string GetItemName(string codeName)
        {
            if (string.IsNullOrEmpty(codeName)) return string.Empty;
            var refMgr = Game.ReferenceManager;
            if (refMgr == null) return codeName;
            return refMgr.GetRefItem(codeName)?.GetRealName(false) ?? codeName;
        }

        public static string GetItemNameById(uint modelId)
        {
            var refMgr = Game.ReferenceManager;
            if (refMgr == null) return string.Empty;
            return refMgr.GetRefObjCommon(modelId)?.GetRealName(false) ?? string.Empty;
        }

        public static string GetMonsterName(string codeName)
        {
            if (string.IsNullOrEmpty(codeName)) return string.Empty;
            var refMgr = Game.ReferenceManager;
            if (refMgr == null) return codeName;
            return refMgr.GetRefObjChar(codeName)?.GetRealName(false) ?? codeName;
        }

        public static string GetSkillName(uint skillId)
        {
            var refMgr = Game.ReferenceManager;
            if (refMgr == null) return string.Empty;
            return refMgr.GetRefSkill(skillId)?.GetRealName() ?? string.Empty;
        }

        /// <summary>
        /// Tries in order: a translation keyed by the numeric id (ignored if it only echoes the id
        /// back), the translated area name, the raw area name, and the continent. If all fail it
        /// returns "Region " plus the id, such as "Region 42".
        /// </summary>
        public static string GetRegionName(ushort regionId)
        {
            var refMgr = Game.ReferenceManager;
            if (refMgr != null)
            {
                string translated = refMgr.GetTranslation(regionId.ToString());
                if (!string.IsNullOrEmpty(translated) && translated != regionId.ToString())
                    return translated;
            }

            string areaName = RefRegionManager.GetAreaName(regionId);
            if (!string.IsNullOrEmpty(areaName))
            {
                if (refMgr != null)
                {
                    string translated = refMgr.GetTranslation(areaName);
                    if (!string.IsNullOrEmpty(translated) && translated != areaName)
                        return translated;
                }

                return areaName;
            }

            string continent = RefRegionManager.GetContinent(regionId);
            if (!string.IsNullOrEmpty(continent))
                return continent;

            return $"Region {regionId}";
        }
        
        /// <summary>
        /// Rebuilt on every read with one GetRegionName call per entry; a repeated region id keeps
        /// the last name computed.
        /// </summary>
        public static Dictionary<ushort, string> RegionNames
        {
            get
            {
                var result = new Dictionary<ushort, string>();
                foreach (var entry in RefRegionManager.EnumerateEntries())
                {
                    result[entry.RegionId] = GetRegionName(entry.RegionId);
                }
                return result;
            }
        }
        
        /// <summary>Region classification bucket.</summary>
        public static RefRegionManager.RegionType GetRegionType(ushort regionId)
        {
            return RefRegionManager.GetRegionType(regionId);
        }

        public static bool IsTownRegion(ushort regionId)
        {
            return RefRegionManager.GetRegionType(regionId) == RefRegionManager.RegionType.Town;
        }

        /// <summary>Battle Arena PvP 区域。</summary>
        public static bool IsBattleArenaRegion(ushort regionId)
        {
            return RefRegionManager.GetRegionType(regionId) == RefRegionManager.RegionType.BattleArena;
        }

        /// <summary>CTF (Capture The Flag) 区域。</summary>
        public static bool IsCTFRegion(ushort regionId)
        {
            return RefRegionManager.GetRegionType(regionId) == RefRegionManager.RegionType.CapturetheFlag;
        }

        /// <summary>Event 地图区域。</summary>
        public static bool IsEventRegion(ushort regionId)
        {
            return RefRegionManager.IsEventRegion(regionId);
        }
        
        /// <summary>
        /// Each is false when no player exists; the region comes from the player's movement source.
        /// </summary>
        public static bool IsInBattleArena => Game.Player != null && IsBattleArenaRegion(Game.Player.Movement.Source.Region.Id);
        public static bool IsInCTF => Game.Player != null && IsCTFRegion(Game.Player.Movement.Source.Region.Id);
        public static bool IsInEvent => Game.Player != null && IsEventRegion(Game.Player.Movement.Source.Region.Id);
        
        // CTF (Capture the Flag)
        public static byte CTFTeam => Game.Player?.CtfTeam ?? 255;
        /// <summary>
        /// With no player, the team reads 255 and the team name "None".
        /// </summary>
        public static string CTFTeamName => Game.Player?.CtfTeamName ?? "None";

        public static bool IsTeleporting => Game.Player?.Teleportation?.IsTeleporting == true;

        /// <summary>
        /// Drops the proxy's server connection if one exists; failures are logged and swallowed.
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                if (Kernel.Proxy != null && Kernel.Proxy.Server != null)
                {
                    Kernel.Proxy.Server.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Disconnect failed: {ex.Message}");
            }
        }
    }
}
