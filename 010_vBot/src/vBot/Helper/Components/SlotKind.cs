/*
 * Defines three slot kinds, with explicit integer values zero through two.
 */
namespace vBot.Helper.Components
{
    public enum SlotKind
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2
    }
}
