/*
 * Reads ASCII strings with a length prefix, and vectors and rectangles stored as consecutive
 * floats, consuming fields in the order shown.
 */
using System.IO;
using System.Numerics;
using System.Text;
using vBot.Core.Objects;

namespace vBot.Core.Extensions;

public static class BinaryReaderExtensions
{
    public static string ReadJoymaxString(this BinaryReader reader)
    {
        // The prefix is an unsigned 16-bit byte count, so a string holds at most 65535 bytes.
        int count = reader.ReadUInt16();
        return Encoding.ASCII.GetString(reader.ReadBytes(count));
    }

    public static Vector3 ReadVector3(this BinaryReader reader)
    {
        return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    public static Vector2 ReadVector2(this BinaryReader reader)
    {
        return new Vector2(reader.ReadSingle(), reader.ReadSingle());
    }

    public static System.Drawing.RectangleF ReadRectangleF(this BinaryReader reader)
    {
        // The rectangle is stored as four edges, and its width and height are derived from them.
        // For example, left 2 and right 5 give a width of 3.
        float left = reader.ReadSingle();
        float top = reader.ReadSingle();
        float right = reader.ReadSingle();
        float bottom = reader.ReadSingle();
        return new System.Drawing.RectangleF(left, top, right - left, bottom - top);
    }
}
