// Stand-ins for the hidden tables of this part (one table under two names each). They are not
// decoded: each hands back a value made from the id alone (the string table returns the id as
// text, the number table the id as that number type).

namespace vBot.Party
{
    internal static class StringLookup
    {
        internal static string Get(int id) => id.ToString();

        internal static string bum(int id) => id.ToString();
    }

    internal static class ValueLookup
    {
        internal static int Get(int id) => id;

        internal static int bus(int id) => id;
    }
}
