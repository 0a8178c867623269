/*
 * Keeps the application's settings in one shared JSON config read from a file in the application's
 * base directory, behind typed static get, set and remove wrappers. Load must run first: until it
 * does, the config and timer are null, so every getter returns its default or empty result and
 * every setter does nothing. Each change is made in memory and then restarts a one-shot 500 ms
 * timer, so a burst of changes ends in a single Save after the last one. Reload and the empty-node
 * pruning replace the config object with a fresh one read from disk. PruneDeadKeys removes a fixed
 * list of keys, saves, and then edits the file directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using vBot.Core.Utils;

namespace vBot.Core
{
    public static partial class AppSettingsManager
    {
        /// <summary>
        /// The in-memory settings. They stay null until Load runs, and every accessor below checks
        /// them first.
        /// </summary>
        private static JsonConfig? _config;
        private static string _configPath = "";
        /// <summary>
        /// One-shot debounce timer for saving. Without a SynchronizingObject, its Elapsed event
        /// runs on a thread-pool thread, not the caller's thread.
        /// </summary>
        private static System.Timers.Timer? _saveTimer;
        /// <summary>
        /// Serialises the Stop and Start pairs on the timer, so restarts from several threads don't
        /// interleave.
        /// </summary>
        private static readonly object _saveLock = new object();

        public static string ConfigPath => _configPath;

        public static string LastSelectedServerConfig
        {
            get
            {
                // Returns an empty string when the config isn't loaded or the key is missing, and
                // the coalesce also covers a stored null.
                string? v = _config?.Get<string>(Strings.LastSelectedServerConfig, "");
                return v ?? "";
            }
            set
            {
                _config?.Set(Strings.LastSelectedServerConfig, value);
                // Each assignment restarts the debounce, so the file is written 500 ms after the
                // last change.
                ScheduleSave();
            }
        }

        public static void Load()
        {
            // Determine the path for the JSON settings file
            _configPath = Path.Combine(AppContext.BaseDirectory, Strings.v_bot_json);

            // Initialize debounced save timer (500ms delay)
            _saveTimer = new System.Timers.Timer(500);
            // With AutoReset off, the timer fires once per Start, and ScheduleSave is what arms it
            // again.
            _saveTimer.AutoReset = false;
            _saveTimer.Elapsed += (s, e) => { Save(); };

            // Initialize JsonConfig from the file
            _config = new JsonConfig(_configPath);

            // Log settings load at debug level
            Logger.Debug(Strings.Settings_loaded_from_disk___);
        }

        /// <summary>
        /// Stopping and then starting resets the countdown to the full 500 ms. For example, changes
        /// at 0, 200 and 400 ms produce one save at about 900 ms.
        /// </summary>
        private static void ScheduleSave()
        {
            // Before Load there is no timer, so changes made then are never scheduled for writing.
            if (_saveTimer == null)
            {
                return;
            }

            lock (_saveLock)
            {
                _saveTimer.Stop();
                _saveTimer.Start();
            }
        }

        public static T? Get<T>(string key, T? defaultValue = default)
        {
            if (_config == null) return defaultValue;
            return _config.Get(key, defaultValue);
        }

        public static TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default) where TEnum : struct
        {
            if (_config == null) return defaultValue;
            return _config.GetEnum<TEnum>(key, defaultValue);
        }

        public static void Set<T>(string key, T value)
        {
            if (_config == null) return;
            _config.Set(key, value);

            ScheduleSave();
        }

        public static bool Exists(string key)
        {
            if (_config == null) return false;
            return _config.Exists(key);
        }

        public static T[] GetArray<T>(string key, char delimiter = ',', StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            // Returns an empty array, not null, before Load, so callers can iterate the result
            // without a check.
            if (_config == null) return Array.Empty<T>();
            return _config.GetArray<T>(key, delimiter, options);
        }

        public static void SetArray<T>(string key, IEnumerable<T> values, string delimiter = ",")
        {
            if (_config == null) return;
            _config.SetArray(key, values, delimiter);
            ScheduleSave();
        }

        public static bool Remove(string key)
        {
            if (_config == null) return false;
            // Only a real removal schedules a save, so removing a missing key leaves the file
            // untouched.
            bool removed = _config.Remove(key);
            if (removed) ScheduleSave();
            return removed;
        }

        // Persist current JSON configuration to disk
        public static void Save()
        {
            if (_config == null)
            {
                return;
            }

            // Writes straight away, whether or not a debounced save is pending. A pending timer
            // still fires afterwards and saves again.
            _config.Save();
        }

        // Reload settings from disk
        public static void Reload()
        {
            // Before Load the path is empty, so Reload does nothing.
            if (string.IsNullOrEmpty(_configPath))
            {
                return;
            }

            // Stopping a pending save drops changes that were not yet written, because the new
            // config is read from the file.
            lock (_saveLock)
            {
                _saveTimer?.Stop();
            }

            _config = new JsonConfig(_configPath);
            Logger.Debug(Strings.Settings_reloaded_from_disk___);
        }

        // Create default settings if missing
        public static void CreateDefaults()
        {
            if (_config == null)
            {
                return;
            }

            // Each default is written only when its key is missing, so existing user values
            // survive. No save is scheduled here, so the defaults stay in memory until something
            // else saves.
            if (!_config.Exists(Strings.GeneralProfilesDir))
            {
                _config.Set(Strings.GeneralProfilesDir, Strings.profiles);
            }

            if (!_config.Exists(Strings.GeneralPluginsDir))
            {
                _config.Set(Strings.GeneralPluginsDir, Strings.plugins);
            }

            if (!_config.Exists(Strings.BotPlayerFollowEntity))
            {
                _config.Set(Strings.BotPlayerFollowEntity, -1);
            }

            if (!_config.Exists(Strings.BotPlayerEntity))
            {
                _config.Set(Strings.BotPlayerEntity, 3);
            }

            _config.Normalize();
        }

        // Remove legacy settings keys and empty object nodes
        public static void PruneDeadKeys()
        {
            if (_config == null) return;

            // Known legacy keys to remove
            string[] keysToRemove = new[]
            {
                Strings.HudElementPositions,
                Strings.HudLab,
                Strings.HudTaskbar,
                Strings.CaveBotScriptAutoRestarter,
                Strings.CaveBotAutomaticFightingStart,
                Strings.CaveBotAutomaticFightingSoftStart,
                Strings.CaveBotAutomaticFightingHardStart,
                Strings.CaveBotAutomaticFightingDelay,
                Strings.TargetBotFollowPlayer,
                Strings.TargetBotFollowMe,
                Strings.TargetBotFollowText,
                Strings.TargetBotFollow,
                Strings.TargetBotDeadOnScreenTime,
                Strings.TargetBotClearDead,
                Strings.TargetBotDeadOnScreen,
                Strings.TargetBotIsCaveBotLooking,
                Strings.BotStarted,
                Strings.ExtendedOpcodesLoggingWhitelist,
                Strings.ExtendedOpcodesLoggingList,
                Strings.ExtendedOpcodesLooting,
                Strings.ExtendedOpcodesLoot255,
                Strings.ExtendedOpcodesItemBoxList,
                Strings.ExtendedOpcodesItemBox,
                Strings.ExtendedOpcodesTrackDmgWhiteName,
                Strings.ExtendedOpcodesTrackDmgBlackList,
                Strings.ExtendedOpcodesTrackDmgList,
                Strings.ExtendedOpcodesTrackOpcodes,
                Strings.ExtendedOpcodesAvailableList,
                Strings.ExtendedOpcodesMaping,
                Strings.ExtendedOpcodesAccept2,
                Strings.VipList,
                Strings.SqmList,
                Strings.DmgMonitor,
                Strings.Players,
                Strings.Monsters,
                Strings.Npcs,
                Strings.NpcBot,
                Strings.ExtendedOpcodesItemsInBags,
                Strings.ExtendedOpcodesItemRequestCache,
                Strings.TextEditorText,
                Strings.TextEditorBackup,
                Strings.HotkeysManager,
                Strings.TargetBotMonsterGroupPriorities,
                Strings.TargetBotMonsterBeamMissilePriorities,
                Strings.TargetBotBeamPriorities,
                Strings.TargetBotMonsterPriorities,
                Strings.CaveBotLockFailLimit,
                Strings.TargetBotPotionSnippets,
                Strings.PositionTrackerLogTeleport,
                Strings.PositionTrackerLogPZ,
                Strings.PositionTrackerLogFight,
                Strings.TargetBotAvoidWaves,
                Strings.RuleEngineRules,
                Strings.RuleEngineVariables,
                Strings.RuleEngineGlobalVariables,
                Strings.SpeedHackEnabled,
                Strings.SpeedHackSpeed,
                Strings.CaveBotTargetLimitMaxPlayers,
                Strings.CaveBotTargetLimitFromSqmScanNumber,
                Strings.PathFinderNumGroups,
                Strings.PathFinderNumWaypoints
            };

            // Counts only the keys that were actually present. This count decides both the save
            // and the final normalise and log.
            int removed = 0;
            foreach (var k in keysToRemove)
            {
                if (_config.Remove(k)) removed++;
            }

            // Write the removals to disk first, since empty-node pruning reloads from the file
            if (removed > 0) _config.Save();

            // Also prune empty object nodes
            RemoveEmptyNode(Strings.EmptyNodeKey1);
            // Each call separately reads, edits and rewrites the file, and reloads the config if
            // it removed something.
            RemoveEmptyNode(Strings.EmptyNodeKey2);
            RemoveEmptyNode(Strings.EmptyNodeKey3);
            RemoveEmptyNode(Strings.EmptyNodeKey4);

            // Normalising and logging happen only when legacy keys were removed. Empty-node
            // removals alone don't trigger them.
            if (removed <= 0) return;

            _config.Normalize();
            Logger.Debug(Strings.Pruned_legacy_config_keys_ + removed);
        }

        /// <summary>
        /// Treats the key as a colon-separated path. For example, "A:B:C" walks root["A"]["B"] and
        /// removes "C" only when it is an object with no properties. Arrays, values and non-empty
        /// objects are kept.
        /// </summary>
        private static void RemoveEmptyNode(string key)
        {
            try
            {
                string path = JsonConfig.DefaultPath();
                // A missing file, a null root, a missing path segment or any exception caught
                // below leaves both the file and the config unchanged.
                if (!File.Exists(path)) return;

                JsonNode? root = JsonNode.Parse(File.ReadAllText(path));
                if (root == null) return;

                // Empty segments are dropped, so "A::B" acts like "A:B". An empty key leaves no
                // parts, and the index below then throws into the empty catch.
                string[] parts = key.Split(':', StringSplitOptions.RemoveEmptyEntries);
                JsonNode? node = root;

                // Navigate to the parent of the target
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    // A segment that isn't an object ends the walk without any change.
                    node = node is JsonObject o ? o[parts[i]] : null;
                    if (node == null) return;
                }

                string last = parts[parts.Length - 1];
                if (node is JsonObject par && par[last] is JsonObject target && target.Count == 0)
                {
                    par.Remove(last);

                    var opts = new JsonSerializerOptions { WriteIndented = true };
                    File.WriteAllText(path, root.ToJsonString(opts));
                    // Rebuilds the config from the rewritten file, so memory matches what is on
                    // disk.
                    _config = new JsonConfig(path);
                }
            }
            catch { }
        }
    }
}
