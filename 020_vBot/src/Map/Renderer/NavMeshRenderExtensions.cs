using System.Drawing;
using vBot.NavMeshApi;
using vBot.NavMeshApi.Edges;

namespace Map.Renderer;

/// <summary>
/// Edge pens and index colours for the map view. Each pen returned is a new Pen, which the caller
/// owns and must dispose.
/// </summary>
public static class NavMeshRenderExtensions
{
    /// <summary>
    /// Chooses pen colors based on edge flags
    /// </summary>
    public static Pen GetEdgePen(this NavMeshEdgeFlag flags)
    {
        // Checked before the door flags, so an edge carrying both a teleporter flag and a door
        // flag is drawn cyan.
        if ((flags & (NavMeshEdgeFlag.Switchable | NavMeshEdgeFlag.Advertising)) != 0)
            return new Pen(Color.Cyan, 2f); // Teleporter
        if ((flags & (NavMeshEdgeFlag.Closed | NavMeshEdgeFlag.TwoWayDoor)) != 0)
            return new Pen(Color.Orange, 2f); // Door
        return new Pen(Color.Magenta, 2f); // Normal
    }

    /// <summary>
    /// Bits 0 to 5 of the index pick one of four levels per channel, so colours repeat every 64
    /// indices. For example, index 1 gives (40, 40, 120).
    /// </summary>
    internal static Color ToColor(this int index)
    {
        if (index == 0)
        {
            // Index 0 is drawn black. Every other index gives each channel at least 40.
            return Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
        }

        // otherwise each channel is built from two bits of the index
        int red = (SignExtendBits(index, 4) + SignExtendBits(index, 1) * 2 + 1) * 40;
        // (bit + 2 * bit + 1) * 40 can only be 40, 80, 120 or 160.
        int green = (SignExtendBits(index, 3) + SignExtendBits(index, 2) * 2 + 1) * 40;
        int blue = (SignExtendBits(index, 5) + SignExtendBits(index, 0) * 2 + 1) * 40;
        return Color.FromArgb(0xFF, red, green, blue);
    }

    // Extracts a single bit from a value using regular binary representation
    internal static int SignExtendBits(int value, int index)
    {
        // { abcd efgh }  &  meaning.   { 0000 0001 } = {0000 000h }
        // meaning = meaning >> 0.      meaning >>= 0
        // {0000 000h } ------------->  { 0000 000h }

        // { abcd efgh }  &  meaning.   { 0000 1000 } = {0000 d000 }
        // meaning = meaning >> 3.      meaning >>= 3
        // {0000 d000 } ------------->  { 0000 000d }

        // Extracts the bit from the value
        return (value & (1 << index)) >> index;
    }
}
