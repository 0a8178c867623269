using System;
using System.IO;

namespace vBot.Core.Client
{
    /// <summary>
    /// Positional reading: a cursor walks the columns in order. Read takes the column at the cursor
    /// into the field it names (a <see cref="ReferenceObjectFields"/> id) and moves on, Next skips a
    /// column, ReadOrEnd reads the column when the line still has one. Records written as commands
    /// (the region info) hold a command number before each value: Cmd takes the next command,
    /// LoadString/LoadFloat/LoadByte its value, and AssertCmd rejects a command the record does not know.
    /// </summary>
    public sealed partial class ReferenceParser
    {
        private int _cursor;

        public bool Read(int field, out string value) => TryParse(_cursor++, out value);
        public bool Read(int field, out bool value) => TryParse(_cursor++, out value);
        public bool Read(int field, out byte value) => TryParse(_cursor++, out value);
        public bool Read(int field, out short value) => TryParse(_cursor++, out value);
        public bool Read(int field, out ushort value) => TryParse(_cursor++, out value);
        public bool Read(int field, out int value) => TryParse(_cursor++, out value);
        public bool Read(int field, out uint value) => TryParse(_cursor++, out value);
        public bool Read(int field, out long value) => TryParse(_cursor++, out value);
        public bool Read(int field, out float value) => TryParse(_cursor++, out value);
        public bool Read<TEnum>(int field, out TEnum value) where TEnum : struct, Enum => TryParse(_cursor++, out value);

        public void Next() => _cursor++;

        /// <summary>
        /// The last column of a record may be left off: then the value is empty and the read succeeds.
        /// </summary>
        public bool ReadOrEnd(int field, out string value)
        {
            if (_cursor < _columnCount)
                return Read(field, out value);
            value = string.Empty;
            return true;
        }

        /// <summary>
        /// The next command number; -1 when the line has ended or the column holds no number.
        /// </summary>
        public int Cmd => Read(0, out int cmd) ? cmd : -1;

        public bool LoadString(int field, out string value) => Read(field, out value);
        public bool LoadFloat(int field, out float value) => Read(field, out value);
        public bool LoadByte(int field, out byte value) => Read(field, out value);

        public void AssertCmd() => throw new InvalidDataException($"Unknown command in column {_cursor} of \"{_line}\"");
    }
}
