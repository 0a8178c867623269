using System;
using System.Collections.Generic;
using System.Globalization;
using vBot.Core.Objects;

namespace vBot.Core.Client
{
    /// <summary>
    ///     Parses pipe-delimited columns from raw reference file lines.
    ///     Column boundaries are indexed once on construction; TryParse methods slice into those
    ///     boundaries via MemoryExtensions.AsSpan and parse directly from the underlying char span.
    /// </summary>
    public sealed partial class ReferenceParser
    {
        /// <summary>
        ///     A shared string dictionary that maps frequently used and repetitive string values
        ///     (such as map labels, biome names, and type keywords) into unique instance references.
        ///     This avoids per-object heap overhead and ensures fast identity comparisons.
        /// </summary>
        public static readonly Dictionary<string, string> StringCache = [];

        private readonly string _line;
        private readonly int _columnCount;

        /// <summary>
        ///     Thread-local scratch buffer the column starts are gathered in each time a new
        ///     ReferenceParser is instantiated; each parser then copies out only its own columns.
        /// </summary>
        [ThreadStatic]
        private static int[]? t_colBuf;

        /// <summary>
        /// This line's column starts, copied out of the thread's scratch buffer.
        /// </summary>
        private readonly int[] _colStarts;

        /// <summary>
        ///     Constructs a parser for a pipe-delimited reference block.
        ///     On construction, the start indices of all column fields are indexed by scanning for the separator characters.
        ///     Empty columns (e.g. trailing pipes or multiple consecutive pipe characters) are preserved to maintain
        ///     semantic alignment with columns.
        /// </summary>
        /// <param name="line">The raw string line to index columns for.</param>
        public ReferenceParser(string line)
        {
            _line = line;

            // ------------------------------------------------------------------ //
            // Acquire or reuse the thread-local column-index buffer.
            // Columns beyond the buffer's capacity are not indexed.
            // ------------------------------------------------------------------ //
            int[] buf = t_colBuf ?? new int[128];
            // Storing the buffer lets later parsers on this thread gather into it again. Because
            // it is thread-static, each thread gets its own buffer.
            t_colBuf = buf;

            // ------------------------------------------------------------------ //
            // Single O(n) forward pass records the start index of every column.
            // ------------------------------------------------------------------ //
            int count = 0;
            // Column 0 always starts at offset 0, so every line has at least one column. An empty
            // line yields one empty column.
            buf[count++] = 0;

            for (int p = 0, length = line.Length; p < length; p++)
            {
                // Once the buffer is full, further pipes are skipped. The last indexed column then
                // runs to the end of the line and includes those remaining separators.
                if (line[p] == '|' && count < buf.Length)
                {
                    buf[count++] = p + 1;
                }
            }

            // The parser keeps its own copy, so a later parser on this thread cannot overwrite it.
            _colStarts = buf.AsSpan(0, count).ToArray();
            _columnCount = count;
        }

        /// <summary>
        ///     Returns the number of columns found in this line.
        /// </summary>
        /// <returns>Count of columns.</returns>
        public int GetColumnCount() => _columnCount;

        /// <summary>
        ///     Gets the sub-span of characters within the bound line belonging to the given column (0-based index).
        /// </summary>
        /// <param name="index">Zero-based column position.</param>
        /// <returns>A read-only span of the requested column text, or empty if out of bounds.</returns>
        private ReadOnlySpan<char> GetColumnSpan(int index)
        {
            // Casting to uint makes a negative index wrap to a large value, so one comparison
            // rejects both negative and too-large indexes. Any out-of-range column reads as an
            // empty span, which every numeric reader treats as a failure.
            if ((uint)index >= (uint)_columnCount)
            {
                return ReadOnlySpan<char>.Empty;
            }

            int start = _colStarts[index];
            // The next column's start minus one is the pipe that ends this column. For example,
            // "a||bc" gives starts [0, 2, 3], so column 0 is "a", column 1 is the empty span from
            // 2 to 2, and column 2 runs from 3 to the line end as "bc".
            int end = index + 1 < _columnCount
                ? _colStarts[index + 1] - 1  // subtract the '|' separator itself
                : _line.Length;

            // Slicing into the original line avoids copying the text. End is never below start,
            // because every start after the first sits just past a pipe.
            return _line.AsSpan(start, end - start);
        }

        /// <summary>
        ///     Attempts to parse column at index into an instance of type TEnum using Enum.TryParse.
        /// </summary>
        /// <typeparam name="TEnum">The enum type.</typeparam>
        /// <param name="index">Column index.</param>
        /// <param name="result">The parsed enum value.</param>
        /// <returns>True if successfully parsed as TEnum; otherwise, false.</returns>
        /// <exception cref="ArgumentException">If TEnum is not an enum.</exception>
        public bool TryParse<TEnum>(int index, out TEnum result)
            where TEnum : struct
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // IsWhiteSpace is true for an empty span, so missing, empty and blank columns fail
            // here without calling the parser. Enum.TryParse accepts member names or numeric text,
            // and the name match is case-sensitive.
            if (!span.IsWhiteSpace() && Enum.TryParse(span.ToString(), out result))
            {
                return true;
            }

            result = default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a string.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed string.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out string? result)
        {
            // This repeats GetColumnSpan's bounds check because a missing column and an empty
            // column both produce an empty span. Only this check tells them apart, so an empty
            // column still succeeds with "".
            if ((uint)index < (uint)_columnCount)
            {
                result = GetColumnSpan(index).ToString();
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a string with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed string.</param>
        /// <param name="default">Default string fallback.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out string? result, string? @default)
        {
            if ((uint)index < (uint)_columnCount)
            {
                // The fallback is used only when the column does not exist. An existing empty
                // column returns "" and true.
                result = GetColumnSpan(index).ToString();
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a boolean.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed boolean value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out bool result)
        {
            result = false;
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && byte.TryParse(span, out byte byteValue))
            {
                // A flag is stored as a number. Only 1 gives true; any other value from 0 to 255
                // gives false but still counts as a successful read. For example, "2" yields false
                // and returns true, while "true" fails because it is not numeric.
                result = byteValue == 1;
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a boolean with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed boolean value.</param>
        /// <param name="default">Default fallback value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out bool result, bool @default)
        {
            // The inner call sets result to false on failure, and that value is then replaced by
            // the fallback. The fallback is used for missing, blank or non-numeric columns.
            if (TryParse(index, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a byte.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed byte value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out byte result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // Values must fit 0 to 255, so "256" and "-1" fail. Integer reads allow a leading sign
            // and surrounding whitespace, and they use the current culture.
            if (!span.IsWhiteSpace() && byte.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a byte with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed byte value.</param>
        /// <param name="default">Fallback byte value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out byte result, byte @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && byte.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a short.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed short value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out short result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && short.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a short with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed short value.</param>
        /// <param name="default">Fallback short value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out short result, short @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && short.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned short.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed unsigned short value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out ushort result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // Negative text such as "-1" fails for ushort rather than wrapping around.
            if (!span.IsWhiteSpace() && ushort.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned short with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed unsigned short value.</param>
        /// <param name="default">Fallback unsigned short value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out ushort result, ushort @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && ushort.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a Region object.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed Region value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out Region result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && Region.TryParse(span, out result))
            {
                return true;
            }

            // Every failed read produces this same new Region(0) value rather than
            // default(Region).
            result = new Region(0);
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a Region object with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed Region value.</param>
        /// <param name="default">Fallback Region value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out Region result, Region @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && Region.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an int.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed int value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out int result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && int.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an int with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed int value.</param>
        /// <param name="default">Fallback int value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out int result, int @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && int.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned int.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed uint value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out uint result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // uint accepts 0 to 4294967295. Negative or larger text fails.
            if (!span.IsWhiteSpace() && uint.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned int with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed uint value.</param>
        /// <param name="default">Fallback uint value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out uint result, uint @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && uint.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a long.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed long value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out long result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && long.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a long with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed long value.</param>
        /// <param name="default">Fallback long value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out long result, long @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && long.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned long.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed unsigned long value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out ulong result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // ulong rejects any negative text, so "-0" is the only signed form that can succeed.
            if (!span.IsWhiteSpace() && ulong.TryParse(span, out result))
            {
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into an unsigned long with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed unsigned long value.</param>
        /// <param name="default">Fallback unsigned long value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out ulong result, ulong @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && ulong.TryParse(span, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a float.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed float value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out float result)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            // The invariant culture makes '.' the decimal separator on every machine.
            // NumberStyles.Float allows a sign, an exponent and surrounding whitespace but not
            // group separators, so "1.5e2" gives 150 while "1,5" and "1,000" fail.
            if (!span.IsWhiteSpace() && float.TryParse(span, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            result = 0f;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a float with a default fallback.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed float value.</param>
        /// <param name="default">Fallback float value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParse(int index, out float result, float @default)
        {
            ReadOnlySpan<char> span = GetColumnSpan(index);

            if (!span.IsWhiteSpace() && float.TryParse(span, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            result = @default;
            return false;
        }

        /// <summary>
        ///     Attempts to parse column at index into a string using the string cache to intern strings.
        /// </summary>
        /// <param name="index">Column index.</param>
        /// <param name="result">Parsed string value.</param>
        /// <returns>True if successful.</returns>
        public bool TryParseInterned(int index, out string? result)
        {
            if ((uint)index < (uint)_columnCount)
            {
                ReadOnlySpan<char> span = GetColumnSpan(index);
                // A fresh string is built even when a cached instance exists, because the
                // dictionary lookup needs a string key. That fresh copy is dropped on a cache hit.
                string text = span.ToString();

                // The first string seen for a given text is stored as both key and value, and
                // every later equal text returns that same instance. The cache is static, so it is
                // shared by all parsers and keeps each distinct value once added.
                lock (StringCache)
                {
                    if (StringCache.TryGetValue(text, out string? interned))
                    {
                        result = interned;
                        return true;
                    }

                    StringCache.Add(text, text);
                }
                result = text;
                return true;
            }

            result = null;
            return false;
        }

    }
}
