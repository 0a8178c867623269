/*
 * Provides static helpers used by the script commands. They rebuild an argument string from a
 * start index, parse and format floats with the invariant culture, resolve a name to an absolute
 * file path, and test a text file's first entry against a value. The commands join their raw
 * argument array with JoinArgumentsFrom before any further parsing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using vBot.Core;

namespace vBot.Default.Components
{
    internal static class CommandArguments
    {
        /// <summary>
        /// Each access returns a fresh dictionary, so one command adding keys cannot affect
        /// another.
        /// </summary>
        public static Dictionary<string, string> EmptyArguments => new Dictionary<string, string>();

        /// <summary>
        /// Null args, or a start index at or past the end, gives an empty string. Otherwise the
        /// elements from argIndex onward are joined with single spaces and trimmed, so
        /// ["a","b","c"] with index 1 gives "b c".
        /// </summary>
        public static string JoinArgumentsFrom(string[]? args, int argIndex = 0)
        {
            int num;
            if (args != null)
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if (num != 0 || args!.Length <= argIndex)
            {
                return string.Empty;
            }
            return string.Join(" ", Enumerable.Skip(args, argIndex)).Trim();
        }

        public static bool TryParseSingle(string? input, out float result)
        {
            // The invariant-culture parse runs first; NumberParser is tried only when it fails,
            // and its output then becomes the result.
            if (!float.TryParse(input, (NumberStyles)IntDecoder.Decode(33), CultureInfo.InvariantCulture, out result))
            {
                return NumberParser.TryParse(input, out result);
            }
            return true;
        }

        public static string FormatSingle(float value)
        {
            // Keeps one decimal place with a period separator, so 3.14159f becomes "3.1".
            return value.ToString("F1", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A blank name gives an empty string. Otherwise the name is trimmed of whitespace and of a
        /// decoded character at both ends. A relative path is resolved against
        /// AppContext.BaseDirectory, and GetFullPath also collapses "." and ".." segments.
        /// </summary>
        public static string NormalizeName(string? name)
        {
            if (TextValidator.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            string text = name!.Trim().Trim((char)IntDecoder.Decode(72));
            if (!Path.IsPathRooted(text))
            {
                return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, text));
            }
            return Path.GetFullPath(text);
        }

        public static bool HasMatchingEntry(string? filePath, string? value)
        {
            if (TextValidator.IsNullOrWhiteSpace(filePath) || TextValidator.IsNullOrWhiteSpace(value) || !File.Exists(filePath))
            {
                return false;
            }
            try
            {
                // The loop returns on the first line that is neither empty nor starts with one of
                // the two localized prefixes, so no later line is ever compared. That line's key
                // is its text up to the first separator character, or the whole line.
                foreach (string rawLine in File.ReadLines(filePath!))
                {
                    string line = rawLine.Trim();
                    if (string.IsNullOrEmpty(line) || line.StartsWith(LocalizedStrings.Get(20065)) || line.StartsWith(LocalizedStrings.Get(20034)))
                    {
                        continue;
                    }
                    char[] separators = new char[IntDecoder.Decode(1)];
                    separators[0] = (char)IntDecoder.Decode(21);
                    separators[1] = (char)IntDecoder.Decode(17);
                    int index = line.IndexOfAny(separators);
                    return string.Equals(index < 0 ? line : line.Substring(0, index), value, (StringComparison)IntDecoder.Decode(12));
                }
            }
            catch (Exception ex)
            {
                Log.Debug(string.Concat(LocalizedStrings.Get(20044), Path.GetFileName(filePath), LocalizedStrings.Get(22864), ex.Message));
            }
            return false;
        }

        /// <summary>
        /// A numeric name is first tried as a zero-based index and then as a one-based one; with 3
        /// entries, "0" gives 0 and "3" gives 2. Otherwise the result is the first entry whose
        /// first split field equals the name, or -1.
        /// </summary>
        private static int FindEntryIndex(string[] entries, string name)
        {
            if (int.TryParse(name, out int index))
            {
                if (index >= 0 && index < entries.Length)
                {
                    return index;
                }
                int oneBasedIndex = index - 1;
                if (oneBasedIndex >= 0 && oneBasedIndex < entries.Length)
                {
                    return oneBasedIndex;
                }
            }
            for (int i = 0; i < entries.Length; i++)
            {
                string[] parts = entries[i].Split((char)IntDecoder.Decode(3), StringSplitOptions.None);
                if (parts.Length != 0 && string.Equals(parts[0], name, (StringComparison)IntDecoder.Decode(12)))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
