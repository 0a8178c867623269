// Plain stand-in for a hidden table: the skill cipher's two key tables are not in the checkout
// and are not decoded. Each table is made from its id alone (table 1 -> { 1 }, table 2 -> { 2 }).

namespace vBot.Core.Cryptography
{
    internal static class Garbage
    {
        public static readonly byte[] SkillTable1 = { 1 };
        public static readonly byte[] SkillTable2 = { 2 };
    }
}
