/*
 * Gives the program one static entry point for reading and writing configuration by routing each
 * key to one of several stores. Reads check a fixed in-code table first, then an in-memory table
 * for keys that IsServerDerivedKey recognises, then the character store for character keys, and
 * finally application settings. Writes follow the same routing, except that fixed keys are ignored
 * and recognised keys stay in memory. Load must run first: it loads application settings, runs a
 * one-time import from a legacy JSON file and loads character settings when that mode is on. The
 * secure helpers wrap Set and Get with ConfigEncryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using vBot.Core.Protocol.Shared;

namespace vBot.Core
{
    public static class GlobalConfig
    {
        static GlobalConfig()
        {
            // Values here win over every other store: Get returns them before looking anywhere
            // else, and Set and SetArray silently drop writes to these keys.
            _hardcoded = new()
            {
                [DeobfStrings.pr11] = false,
                [DeobfStrings.pr12] = false,
                [DeobfStrings.pr13] = true,
                [DeobfStrings.pr14] = false,
                [DeobfStrings.pr15] = 11,
                [DeobfStrings.pr16] = 18,
                [DeobfStrings.pr17] = 25,
                [DeobfStrings.pr18] = true,
                [DeobfStrings.pr19] = false,
                [DeobfStrings.pr20] = false,
                [DeobfStrings.pr21] = false,
                [DeobfStrings.pr22] = false,
                [DeobfStrings.pr23] = true,
                [DeobfStrings.pr24] = true,
                [DeobfStrings.pr25] = true,
                [DeobfStrings.pr26] = false,
            };
        }

        /// <summary>
        /// Set only by the parameterless Load; until then, Exists will not consult application
        /// settings for server-derived keys.
        /// </summary>
        private static bool _initialized;

        private static readonly Dictionary<string, object> _hardcoded;

        /// <summary>
        /// Holds values for keys that IsServerDerivedKey accepts; Set writes here instead of to a
        /// persistent store, and nothing in this class saves it.
        /// </summary>
        private static readonly Dictionary<string, object> _serverDerivedRuntime = new();

        public static void Load()
        {
            // Application settings must be loaded before the flag is raised and before the
            // migration, which reads and writes them.
            AppSettingsManager.Load();
            _initialized = true;
            MigrateSettingsJsonOnce();
            if (BotCharConfig.IsEnabled)
            {
                BotCharConfig.Load();
            }
        }

        /// <summary>
        /// Loads only application settings from the given path; it does not raise _initialized, run
        /// the migration or load character settings.
        /// </summary>
        public static void Load(string filePath)
        {
            AppSettingsManager.Load(filePath);
        }

        public static bool Exists(string key)
        {
            // Fixed keys always count as present, whatever the other stores hold.
            if (_hardcoded.ContainsKey(key))
                return true;

            if (IsServerDerivedKey(key))
            {
                if (_serverDerivedRuntime.ContainsKey(key))
                    return true;
                // Before Load, a server-derived key counts as present only if it was Set at
                // runtime.
                if (!_initialized)
                    return false;
                return AppSettingsManager.TryGetNestedValue(key, out _);
            }

            // With character mode on, character settings are consulted first; other keys fall
            // through to application settings, as in Get.
            if (BotCharConfig.IsEnabled)
            {
                if (BotCharConfig.Exists(key))
                    return true;
            }

            return AppSettingsManager.Exists(key);
        }

        public static T Get<T>(string key, T defaultValue = default)
        {
            // Lookup order is fixed, runtime server-derived, character, then application settings.
            // A failed conversion in an earlier step falls through to the next one rather than
            // returning the default.
            if (TryGetHardcoded<T>(key, out var hc))
                return hc;

            if (TryGetServerDerived<T>(key, out var sv))
                return sv;

            // Character keys never reach application settings: with character mode off they yield
            // defaultValue even if application settings hold the key.
            if (BotCharConfig.IsCharacterKey(key))
            {
                if (BotCharConfig.IsEnabled)
                    return BotCharConfig.Get(key, defaultValue);
                return defaultValue;
            }

            return AppSettingsManager.Get<T>(key, defaultValue);
        }

        public static TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default)
            where TEnum : struct
        {
            // Unlike Get, this does not consult the fixed table; it starts with runtime
            // server-derived values.
            if (TryGetServerDerivedEnum<TEnum>(key, out var se))
                return se;

            if (BotCharConfig.IsCharacterKey(key))
            {
                if (BotCharConfig.IsEnabled)
                    return BotCharConfig.GetEnum(key, defaultValue);
                return defaultValue;
            }

            return AppSettingsManager.GetEnum(key, defaultValue);
        }

        public static void Set<T>(string key, T value)
        {
            if (_hardcoded.ContainsKey(key))
                return;

            // Server-derived values are kept only in memory, so they are lost when the process
            // ends.
            if (IsServerDerivedKey(key))
            {
                _serverDerivedRuntime[key] = value;
                return;
            }

            // With character mode off, writes to character keys are dropped rather than sent to
            // application settings.
            if (BotCharConfig.IsCharacterKey(key))
            {
                if (BotCharConfig.IsEnabled)
                    BotCharConfig.Set(key, value);
                return;
            }

            AppSettingsManager.Set(key, value);
        }

        public static T[] GetArray<T>(string key, char delimiter = ',',
            StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            // Array reads skip both the fixed and server-derived tables; only character routing
            // applies.
            if (BotCharConfig.IsCharacterKey(key))
            {
                if (BotCharConfig.IsEnabled)
                    return BotCharConfig.GetArray<T>(key, delimiter, options);
                return Array.Empty<T>();
            }

            return AppSettingsManager.GetArray<T>(key, delimiter, options);
        }

        public static void SetArray<T>(string key, IEnumerable<T> values, string delimiter = ",")
        {
            if (_hardcoded.ContainsKey(key))
                return;
            if (BotCharConfig.IsCharacterKey(key))
            {
                if (BotCharConfig.IsEnabled)
                    BotCharConfig.SetArray(key, values, delimiter);
                return;
            }

            AppSettingsManager.SetArray(key, values, delimiter);
        }

        public static void Save()
        {
            SettingsManager.Save();
            FileManager.Save();
            Logger.Info(DeobfStrings.pr27);
        }

        private static bool TryGetHardcoded<T>(string key, out T result)
        {
            // Returns false on a miss or a failed conversion so that Get moves on to the next
            // store. Example: a stored int 11 read as long gives 11L via ChangeType, read as
            // string gives "11", and read as bool gives true because the value is nonzero.
            result = default;
            if (!_hardcoded.TryGetValue(key, out var val))
                return false;

            if (val is T tVal)
            {
                result = tVal;
                return true;
            }

            // Strings get their own path so that any stored value can be read as text without
            // relying on ChangeType.
            if (typeof(T) == typeof(string))
            {
                result = (T)(object)(Convert.ToString(val) ?? "");
                return true;
            }

            try
            {
                result = (T)Convert.ChangeType(val, typeof(T));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TryGetServerDerived<T>(string key, out T result)
        {
            result = default;
            if (!IsServerDerivedKey(key))
                return false;
            // A key may be recognised yet have no runtime value; returning false lets Get fall
            // through to the persistent stores.
            if (!_serverDerivedRuntime.TryGetValue(key, out var val))
                return false;
            if (val is T tVal)
            {
                result = tVal;
                return true;
            }

            try
            {
                // A stored null is treated as absent instead of letting ChangeType produce a
                // default for value types.
                if (val is null) return false;

                result = (T)Convert.ChangeType(val, typeof(T));
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool TryGetServerDerivedEnum<TEnum>(string key, out TEnum result)
            where TEnum : struct
        {
            result = default;
            if (!IsServerDerivedKey(key))
                return false;

            if (!_serverDerivedRuntime.TryGetValue(key, out var val) || val is null)
                return false;

            if (val is TEnum e)
            {
                result = e;
                return true;
            }

            // Text values are parsed without regard to case, so "Foo" and "foo" give the same
            // member.
            if (val is string s && Enum.TryParse(s, true, out e))
            {
                result = e;
                return true;
            }

            try
            {
                // Numeric values are first converted to the enum's underlying type. Example: a
                // stored long 2 for an int-based enum becomes int 2 and then (TEnum)2, whether or
                // not 2 is a defined member.
                var underlyingType = Enum.GetUnderlyingType(typeof(TEnum));
                var converted = Convert.ChangeType(val, underlyingType);
                if (converted != null)
                {
                    result = (TEnum)Enum.ToObject(typeof(TEnum), converted);
                    return true;
                }
            }
            catch
            {
                // Ignore
            }

            return false;
        }

        public static void SetSecure(string key, string value)
        {
            // Null or empty input is stored as a plain empty string and is not encrypted, which
            // GetSecure then reads as missing.
            if (StringUtils.IsNullOrEmpty(value))
            {
                Set(key, string.Empty);
                return;
            }

            string encryptedValue = ConfigEncryption.Encrypt(value);
            Set(key, encryptedValue);
        }

        /// <summary>The folder the program writes its own files under (its base folder).</summary>
        public static string GetFilesDirectory() => Kernel.BasePath;

        public static string GetSecure(string key, string defaultValue = "")
        {
            string encryptedValue = Get<string>(key, defaultValue);
            // An empty stored value is returned as the caller's default and is not decrypted.
            if (StringUtils.IsNullOrEmpty(encryptedValue))
                return defaultValue;

            return ConfigEncryption.Decrypt(encryptedValue);
        }

        public static void MigrateToSecure(string key)
        {
            string value = Get<string>(key, "");
            if (StringUtils.IsNullOrEmpty(value))
                return;

            // Values that are already encrypted are left alone, so repeated calls do not encrypt
            // twice.
            if (ConfigEncryption.IsEncrypted(value))
                return;

            string encrypted = ConfigEncryption.Encrypt(value);
            Set(key, encrypted);
            // Persists immediately instead of waiting for the next Save.
            AppSettingsManager.Save();
        }

        private static void MigrateSettingsJsonOnce()
        {
            // The marker key records that the import has run; once it exists in application
            // settings the import is skipped.
            if (AppSettingsManager.Exists(DeobfStrings.pr29))
                return;

            var jsonPath = Path.Combine(PathManager.Paths.GetAppDataPath(), DeobfStrings.pr30,
                DeobfStrings.pr31);

            // With no legacy file there is nothing to import, so the marker is set and saved to
            // stop later checks.
            if (!FileManager.Exists(jsonPath))
            {
                AppSettingsManager.Set(DeobfStrings.pr29, true);
                SettingsManager.Save();
                return;
            }

            try
            {
                var legacyConfig = new JsonConfig(jsonPath);
                var keys = legacyConfig.GetKeys();
                int count = 0;

                foreach (var key in keys)
                {
                    // Server-derived keys are never imported, and keys that already exist in
                    // application settings keep their current values.
                    if (IsServerDerivedKey(key))
                        continue;

                    if (AppSettingsManager.Exists(key))
                        continue;

                    // Every legacy value is read and stored as a string, whatever its original
                    // type.
                    var value = legacyConfig.Get<string>(key, null);
                    if (value is null)
                        continue;

                    AppSettingsManager.Set(key, value);
                    count += 1;
                }

                AppSettingsManager.Set(DeobfStrings.pr29, true);
                SettingsManager.Save();

                if (count > 0)
                    Logger.Debug(DeobfStrings.pr32 + $"({count}).");
            }
            catch (Exception ex)
            {
                Logger.Warn(StringUtils.Concat(DeobfStrings.pr33, ex.Message));
                // On failure the marker is set after this save, so it persists only if a later
                // save writes it; either way, no retry happens for the rest of this run.
                SettingsManager.Save();
                AppSettingsManager.Set(DeobfStrings.pr29, true);
            }
        }

        private static bool IsServerDerivedKey(string key)
        {
            if (key is null) return false;
            // A cheap filter that checks the key's exact length and its last character before
            // running StartsWith against the prefix for that length. Example: a 5-character key
            // ending in 'g' is checked only against pr36, and one ending in 'r' only against pr37.
            switch (key.Length)
            {
                case 10:
                    if (key[9] != 'g' && key[9] != 'r')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr34))
                            return true;
                        break;
                    }
                case 11:
                    if (key[10] != 'g' && key[10] != 'r')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr35))
                            return true;
                        break;
                    }
                case 5:
                    switch (key[4])
                    {
                        case 'g':
                            if (key.StartsWith(DeobfStrings.pr36))
                                return true;
                            break;
                        case 'r':
                            if (key.StartsWith(DeobfStrings.pr37))
                                return true;
                            break;
                    }

                    break;
                case 19:
                    if (key[18] != 'l')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr38))
                            return true;
                        break;
                    }
                case 21:
                    if (key[20] != 'e')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr39))
                            return true;
                        break;
                    }
                case 16:
                    if (key[15] != 'g')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr40))
                            return true;
                        break;
                    }
                case 17:
                    if (key[16] != 'g')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr41))
                            return true;
                        break;
                    }
                case 15:
                    if (key[14] != 'l')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr42))
                            return true;
                        break;
                    }
                case 9:
                    if (key[8] != 'g')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr43))
                            return true;
                        break;
                    }
                case 13:
                    if (key[12] != 'l')
                        break;
                    {
                        if (key.StartsWith(DeobfStrings.pr44))
                            return true;
                        break;
                    }
            }

            // Null keys, lengths not listed and any failed check all count as not server-derived.
            return false;
        }
    }
}
