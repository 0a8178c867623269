using System.Text.Json;
using System.Text.Json.Nodes;

namespace vBot.Core;

public partial class JsonConfig
{
    private readonly string _path;
    private JsonObject _root;
    private bool _isLoaded;
    private readonly object _saveLock = new();
    /// <summary>
    /// Guards _root and _isLoaded. Every public member takes this lock, and GetNode and SetInternal
    /// assume it is already held.
    /// </summary>
    private readonly object _stateLock = new();

    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="JsonConfig"/> class using the specified file path.
    /// </summary>
    /// <param name="file">The path to the JSON file to load or manage.</param>
    public JsonConfig(string file)
    {
        _path = file;
        _root = new JsonObject();
        _isLoaded = false;
        // Load never throws, so construction always succeeds. The instance may still be unloaded.
        Load();
    }

    #region File Operations

    private void Load()
    {
        lock (_stateLock)
        {
            try
            {
                EnsurePathExists();

                if (File.Exists(_path))
                {
                    // FileShare.ReadWrite lets the read succeed while another handle has the file
                    // open for writing.
                    using var stream = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    using var reader = new StreamReader(stream);
                    var content = reader.ReadToEnd();

                    // An empty or whitespace-only file loads as an empty configuration and still
                    // counts as loaded.
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        // A top-level array or scalar makes AsObject throw, and the catch below
                        // then leaves the instance unloaded. Only the literal null falls back to
                        // an empty object.
                        _root = JsonNode.Parse(content)?.AsObject() ?? new JsonObject();
                    }
                }

                // Set before cleanup. Cleanup swallows its own errors, so it can never undo a
                // successful load.
                _isLoaded = true;
                CleanupOrphanedTempFiles();
                Logger.Debug($"Loaded configuration file {Path.GetFileName(_path)}");
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to load configuration file {_path}: {ex.Message}");
                // After a failed load every reader returns its default or an empty result, every
                // writer does nothing, and Exists is false.
                _root = new JsonObject();
                _isLoaded = false;
            }
        }
    }

    private void EnsurePathExists()
    {
        var directory = Path.GetDirectoryName(_path);
        if (!Directory.Exists(directory) && !string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Removes temporary files associated with the configuration path left over from previous atomic save operations.
    /// </summary>
    /// <remarks>
    /// This method deletes .tmp files unless the process whose id is part of the file name is still running. It is called after the configuration has been loaded. Errors encountered while deleting files are silently ignored.
    /// </remarks>
    private void CleanupOrphanedTempFiles()
    {
        try
        {
            var directory = Path.GetDirectoryName(_path);
            var fileName = Path.GetFileName(_path);

            // A bare file name has an empty directory part, so no cleanup happens for a file
            // addressed relative to the current directory.
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(fileName))
                return;

            foreach (var tempFile in Directory.GetFiles(directory, $"{fileName}.*.tmp"))
            {
                try
                {
                    var tempFileName = Path.GetFileName(tempFile);
                    // The name has the form "<fileName>.<pid>.tmp". For "config.json.1234.tmp" the
                    // suffix is "1234.tmp", and the next line turns it into the number 1234.
                    var suffix = tempFileName.Substring(fileName.Length + 1);

                    // A file whose middle part is not a number is deleted without any process
                    // check.
                    if (int.TryParse(suffix.Substring(0, suffix.Length - ".tmp".Length), out int pid))
                    {
                        try
                        {
                            // Any running process with that id keeps the file, even an unrelated
                            // one that reuses the id. GetProcessById throws ArgumentException when
                            // no such process is running.
                            System.Diagnostics.Process.GetProcessById(pid);
                            continue;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }

                    // A failed delete is swallowed per file, so one locked file does not stop the
                    // remaining ones from being cleaned up.
                    File.Delete(tempFile);
                    Logger.Debug($"Deleted orphaned config temp file: {tempFileName}");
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

    #endregion

    /// <summary>
    /// Determines whether the specified configuration key exists in the loaded JSON data.
    /// </summary>
    /// <param name="key">The case-sensitive key to check for existence in the configuration.</param>
    /// <returns>true if the key exists in the configuration; otherwise, false.</returns>
    public bool Exists(string key)
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return false;
            return GetNode(key) != null;
        }
    }

    /// <summary>
    /// Retrieves the value associated with the specified key, converting it to the specified type.
    /// </summary>
    /// <remarks>If the configuration is not loaded, returns the provided default value. If the key does not exist, sets the configuration value to the default and returns it. Conversion failures also return the default value.</remarks>
    /// <typeparam name="T">The type to which the value should be converted.</typeparam>
    /// <param name="key">The configuration key for which to retrieve the value. Cannot be null or empty.</param>
    /// <param name="defaultValue">The value to return if the key does not exist or conversion fails. Defaults to the default value for type T.</param>
    /// <returns>The value associated with the specified key converted to type T, or defaultValue if the key is not found or conversion is not possible.</returns>
    public T Get<T>(string key, T defaultValue = default)
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return defaultValue;
            try
            {
                var node = GetNode(key);
                if (node == null)
                {
                    // A missing key is written back with the default. This means Get changes the
                    // tree, even though it only reads from the caller's point of view. A key whose
                    // value is JSON null also counts as missing and is overwritten.
                    SetInternal(key, defaultValue);
                    return defaultValue;
                }
                return ConvertFromNode<T>(node, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// Retrieves the value associated with the specified key from the configuration and converts it to an enum of type TEnum.
    /// </summary>
    /// <typeparam name="TEnum">The enum type to which the configuration value will be converted.</typeparam>
    /// <param name="key">The configuration key whose value will be retrieved.</param>
    /// <param name="defaultValue">The value to return if the key does not exist or conversion fails.</param>
    /// <returns>The enum value corresponding to the configuration value for the specified key, or the default value if conversion is not possible.</returns>
    public TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default) where TEnum : struct
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return defaultValue;
            try
            {
                var node = GetNode(key);
                if (node == null)
                {
                    SetInternal(key, defaultValue);
                    return defaultValue;
                }
                // A JSON number makes GetValue<string> throw, which returns the default. A numeric
                // string such as "3" does parse, even to a value the enum does not define.
                var str = node.GetValue<string>();
                if (Enum.TryParse<TEnum>(str, true, out var result))
                {
                    return result;
                }
                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }

    /// <summary>
    /// Adds or updates the specified key-value pair in the configuration.
    /// </summary>
    /// <remarks>If the configuration is not loaded, this method has no effect. Keys are case-sensitive.</remarks>
    /// <typeparam name="T">The type of the value to set.</typeparam>
    /// <param name="key">The key to associate with the value. Cannot be null or empty.</param>
    /// <param name="value">The value to associate with the key.</param>
    public void Set<T>(string key, T value)
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return;
            SetInternal(key, value);
        }
    }

    /// <summary>
    /// Callers must already hold _stateLock. A failure is logged and swallowed, so the caller
    /// cannot tell that nothing was written.
    /// </summary>
    private void SetInternal<T>(string key, T value)
    {
        try
        {
            // Keys are split on every dot with no escaping, so a property name that contains a dot
            // cannot be addressed. Empty segments, as in "a..b", become empty property names.
            var parts = key.Split('.', StringSplitOptions.None);
            JsonObject current = _root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                var part = parts[i];
                // Any existing value at an intermediate segment that is not an object is replaced,
                // and the old value is discarded. With "a": 5, Set("a.b", 1) leaves "a": {"b": 1}.
                if (!(current[part] is JsonObject next))
                {
                    next = new JsonObject();
                    current[part] = next;
                }
                current = next;
            }
            var finalKey = parts[parts.Length - 1];
            current[finalKey] = ConvertToNode(value);
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to set configuration value for key '{key}': {ex.Message}");
        }
    }
    /// <summary>
    /// Retrieves an array of values of type T from the configuration for the specified key, parsing the value using the given delimiter.
    /// </summary>
    /// <remarks>If the configuration is not loaded or the key does not exist, returns an empty array. If the value is a JSON array, each element is converted to type T. If the value is a string, it is split using the specified delimiter and split options, then each part is parsed to type T using the invariant culture. If a string part cannot be converted, an empty array is returned.</remarks>
    /// <typeparam name="T">The type of elements to return in the resulting array. Must be a type that supports conversion from string or JSON node.</typeparam>
    /// <param name="key">The configuration key whose value will be parsed into an array.</param>
    /// <param name="delimiter">The character used to separate values in a string-based array. Defaults to ','.</param>
    /// <param name="options">Options that control how the value is split and empty entries are handled. Defaults to removing empty entries.</param>
    /// <returns>An array of type T containing the parsed values from the configuration, or an empty array if the key does not exist or the value cannot be parsed.</returns>
    public T[] GetArray<T>(string key, char delimiter = ',', StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return Array.Empty<T>();
            try
            {
                var node = GetNode(key);
                if (node == null) return Array.Empty<T>();
                if (node is JsonArray jsonArray)
                {
                    // A JSON array element that fails to convert becomes default(T) instead of
                    // emptying the result.
                    return jsonArray.Select(n => ConvertFromNode<T>(n, default)).ToArray();
                }
                // A number or bool value throws here, and the result is an empty array.
                var str = node.GetValue<string>();
                if (string.IsNullOrEmpty(str)) return Array.Empty<T>();
                return str.Split(new[] { delimiter }, options).Select(s =>
                {
                    // One unconvertible part empties the whole result. RemoveEmptyEntries keeps
                    // whitespace-only parts, so "1, ,2" read as int gives an empty array.
                    return (T)Convert.ChangeType(s.Trim(), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }).ToArray();
            }
            catch
            {
                return Array.Empty<T>();
            }
        }
    }

    /// <summary>
    /// Sets an array of values under the specified configuration key.
    /// </summary>
    /// <remarks>If the configuration is not loaded or values is null, the method returns without making changes. The values are stored as a JSON array. This method is thread-safe.</remarks>
    /// <typeparam name="T">The type of elements to include in the array. Each value is converted to a JSON node.</typeparam>
    /// <param name="key">The configuration key under which to store the array. Cannot be null or empty.</param>
    /// <param name="values">The collection of values to store as an array. Cannot be null.</param>
    /// <param name="delimiter">Not used; the values are stored as a JSON array.</param>
    public void SetArray<T>(string key, IEnumerable<T> values, string delimiter = ",")
    {
        lock (_stateLock)
        {
            if (!_isLoaded || values == null) return;
            try
            {
                var parts = key.Split('.', StringSplitOptions.None);
                JsonObject current = _root;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    var part = parts[i];
                    if (!(current[part] is JsonObject next))
                    {
                        next = new JsonObject();
                        current[part] = next;
                    }
                    current = next;
                }
                var finalKey = parts[parts.Length - 1];
                // The array is built completely before it is assigned, so a conversion failure
                // keeps the old value. Intermediate objects created above remain in place.
                var array = new JsonArray();
                foreach (var value in values)
                {
                    array.Add(ConvertToNode(value));
                }
                current[finalKey] = array;
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to set array value for key '{key}': {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Retrieves an array of enumeration values from the configuration data using the specified key and delimiter.
    /// </summary>
    /// <remarks>If the configuration is not loaded or the key does not exist, an empty array is returned. Values are parsed in a case-insensitive manner. Individual values that cannot be parsed as the specified enum type are returned as the default value of the enum. If the loaded value is a JSON array, each element is parsed as a string and converted to the enum type.</remarks>
    /// <typeparam name="TEnum">The enum type to which each value will be converted. Must be a value type.</typeparam>
    /// <param name="key">The configuration key whose value will be parsed into an array of enum values.</param>
    /// <param name="delimiter">The character used to separate values in the configuration string. Defaults to ','.</param>
    /// <returns>An array of TEnum representing the parsed values associated with the specified key; returns an empty array if the key does not exist or the value is empty.</returns>
    public TEnum[] GetEnums<TEnum>(string key, char delimiter = ',') where TEnum : struct
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return Array.Empty<TEnum>();
            try
            {
                var node = GetNode(key);
                if (node == null) return Array.Empty<TEnum>();
                if (node is JsonArray jsonArray)
                {
                    return jsonArray.Select(n =>
                    {
                        // Null elements become default. A non-string element throws and empties
                        // the whole result.
                        if (Enum.TryParse<TEnum>(n?.GetValue<string>(), true, out var result))
                        {
                            return result;
                        }
                        return default;
                    }).ToArray();
                }
                var str = node.GetValue<string>();
                if (string.IsNullOrEmpty(str)) return Array.Empty<TEnum>();
                // Whitespace-only entries survive the split and become default(TEnum). "A, ,B"
                // gives [A, default, B].
                var parts = str.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                return parts.Select(s =>
                {
                    if (Enum.TryParse<TEnum>(s.Trim(), true, out var result))
                    {
                        return result;
                    }
                    return default;
                }).ToArray();
            }
            catch
            {
                return Array.Empty<TEnum>();
            }
        }
    }
    #region Section Utilities

    /// <summary>
    /// Retrieves a dictionary of key-value pairs from the specified configuration section, converting each value to type T.
    /// </summary>
    /// <remarks>If the configuration is not loaded or the section does not exist, an empty dictionary is returned. Values that cannot be converted are stored as the default value of T.</remarks>
    /// <typeparam name="T">The type to which each value in the section is converted.</typeparam>
    /// <param name="sectionKey">The key that identifies the configuration section to retrieve. This value cannot be null or empty.</param>
    /// <returns>A dictionary containing the keys and converted values from the specified section. If the section does not exist or cannot be parsed, an empty dictionary is returned.</returns>
    public Dictionary<string, T> GetSection<T>(string sectionKey)
    {
        var dict = new Dictionary<string, T>();


        lock (_stateLock)
        {
            if (!_isLoaded) return dict;

            try
            {
                var node = GetNode(sectionKey);
                // A missing key or a non-object value gives an empty dictionary. Only direct
                // children are read, and nested objects become default unless T is string.
                if (node is JsonObject obj)
                {
                    foreach (var kvp in obj)
                    {
                        dict[kvp.Key] = ConvertFromNode<T>(kvp.Value, default);
                    }
                }
            }
            catch { }
        }


        return dict;
    }

    /// <summary>
    /// Sets all key-value pairs in the specified section, prefixing each key with the provided section key.
    /// </summary>
    /// <remarks>If the configuration is not loaded or the values dictionary is null, no changes are made. This method is thread-safe and respects the current state of the configuration.</remarks>
    /// <typeparam name="T">The type of the values to set in the configuration section.</typeparam>
    /// <param name="sectionKey">The key that identifies the section where the values will be set. Cannot be null or empty.</param>
    /// <param name="values">A dictionary containing the key-value pairs to set within the specified section. Cannot be null.</param>
    public void SetSection<T>(string sectionKey, Dictionary<string, T> values)
    {
        lock (_stateLock)
        {
            if (!_isLoaded || values == null) return;

            foreach (var kvp in values)
            {
                // Entries are written one at a time, and each key is split on dots again. A dotted
                // entry key therefore nests further, and an empty sectionKey produces an
                // empty-name parent.
                SetInternal($"{sectionKey}.{kvp.Key}", kvp.Value);
            }
        }
    }

    /// <summary>
    /// Returns a list of all configuration keys in flattened dot-notation format.
    /// </summary>
    /// <remarks>If the configuration is not loaded, the returned list will be empty. Keys are flattened using dot notation to represent nested configuration sections.</remarks>
    /// <returns>A list of strings containing all configuration keys, with nested keys represented using dot notation.</returns>
    public List<string> GetAllFlattenedKeys()
    {
        var keys = new List<string>();
        lock (_stateLock)
        {
            if (!_isLoaded) return keys;
            FlattenKeys(_root, "", keys);
        }
        return keys;
    }

    private static void FlattenKeys(JsonObject obj, string prefix, List<string> keys)
    {
        foreach (var kvp in obj)
        {
            var key = string.IsNullOrEmpty(prefix) ? kvp.Key : $"{prefix}.{kvp.Key}";
            // Arrays and nulls are leaves. An empty object contributes no key at all, so
            // {"a":{"b":1,"c":{}},"d":[1]} gives "a.b" and "d".
            if (kvp.Value is JsonObject nested)
            {
                FlattenKeys(nested, key, keys);
            }
            else
            {
                keys.Add(key);
            }
        }
    }
    #endregion

    /// <summary>
    /// Removes the configuration entry identified by the specified key.
    /// </summary>
    /// <remarks>Removing a key deletes its value from the configuration. If the configuration is not loaded, the method returns false and performs no action.</remarks>
    /// <param name="key">The key of the configuration entry to remove. Cannot be null or empty.</param>
    /// <returns>true if the configuration entry was found and removed; otherwise, false.</returns>
    public bool Remove(string key)
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return false;
            var parts = key.Split('.', StringSplitOptions.None);
            JsonObject current = _root;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                // Unlike SetInternal, no missing parents are created. A missing or non-object
                // segment returns false, and parents left empty by the removal stay in place.
                if (current[parts[i]] is JsonObject obj)
                {
                    current = obj;
                }
                else
                {
                    return false;
                }
            }
            return current.Remove(parts[parts.Length - 1]);
        }
    }

    #region Helper Methods

    private JsonNode GetNode(string key)
    {
        // The key must not be null. The readers catch the resulting exception and return defaults,
        // but Exists does not catch it.
        var parts = key.Split('.', StringSplitOptions.None);
        JsonNode current = _root;
        for (int i = 0; i < parts.Length; i++)
        {
            var part = parts[i];
            if (current is JsonObject obj)
            {
                if (!obj.TryGetPropertyValue(part, out var next))
                {
                    return null;
                }
                current = next;
            }
            else
            {
                return null;
            }
        }
        return current;
    }

    private static T ConvertFromNode<T>(JsonNode node, T defaultValue)
    {
        if (node == null) return defaultValue;

        try
        {
            var targetType = typeof(T);
            var underlyingType = Nullable.GetUnderlyingType(targetType) ?? targetType;

            // Only scalar values ever reach the deserializer at the end. An object or array
            // converts only to string, as compact JSON text, and yields defaultValue for every
            // other target type, including classes and collections.
            if (node is JsonObject || node is JsonArray)
            {
                if (underlyingType == typeof(string))
                    return (T)(object)JsonSerializer.Serialize(node);

                return defaultValue;
            }

            string strValue = null;
            // For a JSON string, ToString gives the text without quotes. For a number or bool it
            // gives the JSON literal. The typed branches use this as their parse fallback when
            // GetValue fails.
            try { if (node is JsonValue val) strValue = val.ToString(); } catch { }

            if (underlyingType == typeof(string))
                return (T)(object)((node as JsonValue)?.ToString() ?? string.Empty);

            if (underlyingType == typeof(bool))
            {
                try { return (T)(object)node.GetValue<bool>(); }
                catch 
                {
                    if (strValue != null)
                    {
                        if (bool.TryParse(strValue, out var b)) return (T)(object)b;
                        // bool.TryParse already accepts "true" and "false" in any case, so this
                        // line only adds "1" and "0". Because strValue is the raw JSON text, a
                        // JSON number 1 also reads as true.
                        if (strValue.Equals("true", StringComparison.OrdinalIgnoreCase) || strValue.Equals("1")) return (T)(object)true;
                        if (strValue.Equals("false", StringComparison.OrdinalIgnoreCase) || strValue.Equals("0")) return (T)(object)false;
                    }
                }
                return defaultValue;
            }

            if (underlyingType == typeof(int))
            {
                // GetValue<int> throws on a JSON string or a fractional number, so the fallback
                // parses the text with NumberStyles.Any in the invariant culture. "1,000" gives
                // 1000, "(5)" gives -5 and "3.0" gives 3, but "3.5" and out-of-range text fall
                // back to defaultValue. The other numeric branches below follow the same pattern.
                try { return (T)(object)node.GetValue<int>(); }
                catch
                {
                    if (strValue != null && int.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(long))
            {
                try { return (T)(object)node.GetValue<long>(); }
                catch
                {
                    if (strValue != null && long.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(float))
            {
                try { return (T)(object)node.GetValue<float>(); }
                catch
                {
                    if (strValue != null && float.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(double))
            {
                try { return (T)(object)node.GetValue<double>(); }
                catch
                {
                    if (strValue != null && double.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(byte))
            {
                try { return (T)(object)node.GetValue<byte>(); }
                catch
                {
                    if (strValue != null && byte.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(ushort))
            {
                try { return (T)(object)node.GetValue<ushort>(); }
                catch
                {
                    if (strValue != null && ushort.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            if (underlyingType == typeof(uint))
            {
                try { return (T)(object)node.GetValue<uint>(); }
                catch
                {
                    if (strValue != null && uint.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var val))
                        return (T)(object)val;
                }
                return defaultValue;
            }

            // This covers enums, decimal and any other type. The serializer is called without
            // options, so an enum must be stored as a number here. GetEnum is the method that
            // reads names.
            var deserialized = JsonSerializer.Deserialize<T>(node);
            return deserialized != null ? deserialized : defaultValue;
        }
        catch (Exception ex)
        {
            Logger.Error($"Failed to convert JsonNode: {ex.Message}");
            return defaultValue;
        }
    }
    #endregion
}
