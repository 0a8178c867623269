// Stand-ins for hidden tables whose values are not in the code: each hands back a value made from
// the id alone (a number table returns the id as that number, a string table returns the id as text).

namespace vBot.Core.Client.ReferenceObjects
{
    internal static class FieldKeyTable { internal static int ned(int id) => id; }

    internal static class StringPool { internal static string ndx(int id) => id.ToString(); }
}
