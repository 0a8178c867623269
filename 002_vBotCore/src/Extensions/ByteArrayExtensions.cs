namespace vBot.Core.Extensions;

public static class ByteArrayExtensions
{
    public static string HexDump(this byte[] buffer)
    {
        // Passes the whole array, from offset zero to its length, to SingletonHolder2702.zml.
        return SingletonHolder2702.zml(buffer, 0, buffer.Length);
    }
}
