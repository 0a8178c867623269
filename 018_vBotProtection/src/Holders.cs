using vBot.Core.Client.ReferenceObjects;

// Helpers the Protection files call under short or made-up names. LocalText and ConstantProvider
// stand in for hidden tables: LocalText hands back the id as text, ConstantProvider the id as the
// number. The others forward to the class they stand for or have the plainest body their callers need.
namespace vBot.Protection.Views
{
    internal static class LocalText
    {
        internal static string bnn(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    internal static class ConstantProvider
    {
        internal static int bnu(int id) => id;
    }

    internal static class MessageSender
    {
        internal static void clm(Control control, string message) => vBot.Core.Log.Debug($"[{control.Name}] {message}");
    }

    internal static class MonsterReferenceExtensions
    {
        /// <summary>Monsters are type 1/2/1; any other character (NPC, guard, structure) cannot be attacked.</summary>
        internal static bool IsUnattackableBionic(this RefObjChar character) => character.TypeID3 != 1;

        internal static bool IsClone(this RefObjChar character) => character.CodeName?.EndsWith("_CLON", StringComparison.OrdinalIgnoreCase) == true;
    }
}

namespace vBot.Core.Client
{
    internal static class ClientManager
    {
        internal static ReferenceManager ReferenceManager => Client.ReferenceManager.ReferenceManagerInstance;
    }
}

namespace vBot.Language
{
    /// <summary>The translation table is a stand-in that keeps the texts as they are, so there is nothing to apply.</summary>
    internal static class Lang
    {
        internal static void TranslateDirectory(Control view, Control source) { }
    }
}
