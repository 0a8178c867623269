// Stand-in for the translation table, whose texts are not in the checkout: a key is returned as
// its own text.
namespace vBot.Core;

public static class Language
{
    public static string GetString(string key, params object[] args) => key;
}
