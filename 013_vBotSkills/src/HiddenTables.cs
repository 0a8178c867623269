// Stand-ins for the hidden tables of this part. They are not decoded: each hands back a value
// made from the id alone (a string table returns the id as text, a number table the id as that
// number type).

namespace vBot.Skills
{
    internal static class StringResources
    {
        internal static string GetString(int id) => id.ToString();
    }

    internal static class ArrayData
    {
        internal static int GetInt32(int id) => id;
    }

    /// <summary>The skills' message resource, whose values are gone: each returns its name.</summary>
    internal static class Strings
    {
        internal static class Skills
        {
            internal static string SkillError_02 => nameof(SkillError_02);
            internal static string SkillError_03 => nameof(SkillError_03);
            internal static string SkillError_05 => nameof(SkillError_05);
            internal static string SkillError_07 => nameof(SkillError_07);
            internal static string SkillError_08 => nameof(SkillError_08);
            internal static string SkillError_09 => nameof(SkillError_09);
            internal static string SkillError_10 => nameof(SkillError_10);
            internal static string SkillError_11 => nameof(SkillError_11);
            internal static string SkillError_12 => nameof(SkillError_12);
            internal static string SkillError_13 => nameof(SkillError_13);
        }
    }
}
