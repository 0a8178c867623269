// Stand-ins for the hidden tables of this part. They are not decoded: each hands back a value
// made from the id alone (a string table returns the id as text, a number table the id as that
// number type).

namespace vBot.Default
{
    internal static class LocalizedStrings
    {
        internal static string cwo(int id) => id.ToString();

        internal static string Get(int id) => id.ToString();
    }

    internal static class IntDecoder
    {
        internal static int cwu(int id) => id;

        internal static float cww(int id) => id;

        internal static double cwx(int id) => id;

        internal static int Decode(int id) => id;
    }
}

// Namespaces the part's files name; their members are in this part (vBot.Default).
namespace vBot.Core.Notifications { }

namespace vBot.Core.Constants { }
