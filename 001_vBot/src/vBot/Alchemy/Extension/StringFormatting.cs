/*
 * Extension methods that fill one, two or three placeholders in a string, in order, using each
 * value's ToString(). Every "%s" is first rewritten to "{}", so both spellings are accepted and
 * may be mixed.
 */
namespace vBot.Alchemy.Extension;

internal static class StringFormatting
{
    public static string FormatOne<TValue>(
        this string value,
        TValue insertValue
    )
    {
        var stringBuilder = new System.Text.StringBuilder(value);

        stringBuilder = stringBuilder.Replace("%s", "{}");
        // The count IndexOf+2 limits Replace to the first "{}" only; non-empty text with no
        // placeholder comes back unchanged. A null value throws from ToString().
        stringBuilder = stringBuilder.Replace("{}", insertValue!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);

        return stringBuilder.ToString();
    }

    public static string FormatTwo<TValue1, TValue2>(
        this string value, 
        TValue1 insertValue1, 
        TValue2 insertValue2
    )
    {
        var stringBuilder = new System.Text.StringBuilder(value);

        stringBuilder = stringBuilder.Replace("%s", "{}");
        // Example: "%s of %s" with 3 and 5 becomes "{} of {}", then "3 of {}", then "3 of 5".
        // Leftover placeholders stay as "{}", not "%s".
        stringBuilder = stringBuilder.Replace("{}", insertValue1!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);
        stringBuilder = stringBuilder.Replace("{}", insertValue2!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);

        return stringBuilder.ToString();
    }

    public static string FormatThree<TValue1, TValue2, TValue3>(
        this string value,
        TValue1 insertValue1, 
        TValue2 insertValue2, 
        TValue3 insertValue3
    )
    {
        var stringBuilder = new System.Text.StringBuilder(value);

        stringBuilder = stringBuilder.Replace("%s", "{}");
        stringBuilder = stringBuilder.Replace("{}", insertValue1!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);
        stringBuilder = stringBuilder.Replace("{}", insertValue2!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);
        stringBuilder = stringBuilder.Replace("{}", insertValue3!.ToString(), 0, stringBuilder.ToString().IndexOf("{}") + 2);

        return stringBuilder.ToString();
    }
}
