using System.Text;
using vBot.Core.Client;

// Helper classes the extension methods call under made-up names; each forwards to what its
// callers show it stands for.

namespace vBot.Core.Extensions;

internal static class SingletonHolder2682
{
    /// <summary>The translation of key in the reference data; the key itself without one.</summary>
    public static string zmh(ReferenceManager references, string key) => references?.GetTranslation(key) ?? key;
}

internal static class SingletonHolder2702
{
    /// <summary>Hex dump: 16 bytes a line, offset, hex, then the printable characters.</summary>
    public static string zml(byte[] buffer, int offset, int count)
    {
        var text = new StringBuilder();
        for (int line = offset; line < offset + count; line += 16)
        {
            int length = Math.Min(16, offset + count - line);
            text.Append((line - offset).ToString("X8")).Append("  ");
            for (int i = 0; i < 16; i++)
                text.Append(i < length ? buffer[line + i].ToString("X2") + " " : "   ");
            text.Append(' ');
            for (int i = 0; i < length; i++)
                text.Append(buffer[line + i] is >= 32 and < 127 ? (char)buffer[line + i] : '.');
            text.AppendLine();
        }
        return text.ToString();
    }
}
