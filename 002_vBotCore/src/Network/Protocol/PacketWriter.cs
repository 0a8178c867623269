/*
 * Collects written values in memory for retrieval as a byte array.
 */
using System.IO;

namespace vBot.Core.Network.Protocol
{
    internal class PacketWriter : BinaryWriter
    {
        private readonly MemoryStream _stream;
        public PacketWriter() : base()
        {
            _stream = new MemoryStream();
            // The parameterless base constructor writes to a null stream, so output is redirected
            // here.
            OutStream = _stream;
        }

        public byte[] GetBytes()
        {
            return _stream.ToArray();
        }
    }
}
