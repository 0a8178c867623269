// Stand-ins for the hidden tables of this part. They are not decoded: each hands back a value
// made from the id alone (a string table returns the id as text, a number table the id as that
// number type).

namespace vBot.Alchemy
{
    internal static class StringTable
    {
        internal static string Get(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);

        internal static string dsv(int id) => Get(id);
    }

    internal static class ConstantProvider
    {
        internal static int Get(int id) => id;

        /// <summary>The id as a value of the enum; an id that names none of its values gives the enum's default.</summary>
        internal static T Get<T>(int id) where T : struct, System.Enum => System.Enum.IsDefined(typeof(T), id) ? (T)(object)id : default;

        internal static int dtb(int id) => id;

        internal static double dte(int id) => id;
    }
}
