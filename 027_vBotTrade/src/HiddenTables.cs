// Stand-ins for the hidden tables of this part. They are not decoded: each hands back a value
// made from the id alone (the string table returns the id as text, the number tables the id as
// that number type).

namespace vBot.Trade;

internal static class Strings
{
    internal static string Get(int id) => id.ToString();
}

internal static class Constants
{
    internal static int Get(int id) => id;

    internal static float GetFloat(int id) => id;
}
