// Stand-in for the translation table, whose texts are not in the checkout: a key is returned as
// its own text.
namespace vBot.Core;

public static class Language
{
    public static string GetString(string key, params object[] args) => key;

    /// <summary>The text of a key, here its fallback, given by the caller.</summary>
    public static string Get(string key, string fallback) => fallback;

    /// <summary>The language code of the user interface, e.g. "en".</summary>
    public static string Current => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
}
