using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace vBot.Core.Security.cz
{
    /// <summary>
    /// Holds a session secret as bytes; Dispose zeroes them. A null value stays null.
    /// </summary>
    public sealed class SecureBuffer : IDisposable
    {
        private byte[] _data;

        public SecureBuffer(string value) => _data = value == null ? null : Encoding.UTF8.GetBytes(value);

        public bool IsEmpty => _data == null || _data.Length == 0;

        public string Read() => _data == null ? null : Encoding.UTF8.GetString(_data);

        public void Dispose()
        {
            if (_data != null) Array.Clear(_data, 0, _data.Length);
            _data = null;
        }
    }

    /// <summary>
    /// A list of secrets (the session's feature names), each in a SecureBuffer.
    /// </summary>
    public sealed class SecureStringList : IDisposable
    {
        private List<SecureBuffer> _items;

        public SecureStringList(IEnumerable<string> items) => _items = items.Select(i => new SecureBuffer(i)).ToList();

        public bool Contains(string value) => _items != null && _items.Any(i => i.Read() == value);

        public void Dispose()
        {
            _items?.ForEach(i => i.Dispose());
            _items = null;
        }
    }
}
