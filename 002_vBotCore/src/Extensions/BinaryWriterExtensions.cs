/*
 * Writes ASCII strings with a length prefix and copies the buffer of a writer backed by memory.
 */
using System.IO;
using System.Text;

namespace vBot.Core.Extensions;

public static class BinaryWriterExtensions
{
    public static void WriteAscii(this BinaryWriter writer, string value)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(value);
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    public static byte[] GetSnapshot(this BinaryWriter binary)
    {
        // This only works when the writer wraps a MemoryStream, because any other stream makes the
        // cast throw.
        return ((MemoryStream)binary.BaseStream).ToArray();
    }
}
