// Stand-in for the core's hidden string table: the real texts are not in the checkout, so each
// entry is returned as its id written as text (Get(36453) gives "36453").
namespace vBot.Core;

public static class StringTable
{
    public static string Get(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static string ndx(int id) => Get(id);
}
