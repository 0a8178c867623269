/*
 * Reads binary values from a byte array, whole or the count-byte slice starting at index.
 */
using System.IO;

namespace vBot.Core.Network.Protocol
{
    internal class PacketReader : BinaryReader
    {
        public PacketReader(byte[] input) : base(new MemoryStream(input))
        {
        }

        public PacketReader(byte[] input, int index, int count) : base(new MemoryStream(input, index, count))
        {
        }
    }
}
