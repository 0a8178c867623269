// The Map part's hidden tables and one-line helpers.
// Localizer, Constants: stand-ins for the hidden string and number tables; they are not decoded:
// a string id comes back as its text, a number id as that number (int, float or double).
using System.Globalization;
using vBot.Core;
using vBot.Core.Navigation;
using vBot.Core.Navigation.DynamicWorld;
using vBot.Core.Objects;
using vBot.NavMeshApi;
using Region = vBot.Core.Objects.Region;

namespace vBot.Map
{
    /// <summary>Stand-in for the hidden string table: the id as text.</summary>
    internal static class Localizer
    {
        internal static string chb(int id) => id.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Stand-in for the hidden number tables: the id as that number type.</summary>
    internal static class Constants
    {
        internal static int chh(int id) => id;
        internal static float chj(int id) => id;
        internal static double chk(int id) => id;
    }

    internal static class LogFormatting
    {
        internal static CultureInfo CreateIsoCultureInfo() => CultureInfo.InvariantCulture;
    }

    internal static class TranslationSource
    {
        internal static Control GetSource(vBot.Core.Plugins.IPlugin plugin) => plugin.View;
    }

    internal static class LanguageProvider
    {
        internal static string GetLanguage() => Thread.CurrentThread.CurrentUICulture.Name;
    }

    /// <summary>The dialogs' style: the program's theme.</summary>
    internal static class FormStyleExtensions
    {
        internal static void SetStyle(this Control control) => vBot.Core.Theming.VBotThemeManager.ApplyTheme(control);
    }

    /// <summary>The dialogs' colours: the system's.</summary>
    internal static class ThemeColors
    {
        internal static Color GridBackground() => SystemColors.Window;
    }

    /// <summary>One-line helpers the shop and storage dialogs call.</summary>
    internal static class DialogExtensions
    {
        internal static void ToggleControl(this Control control, bool enable) => control.Enabled = enable;

        internal static void ApplyTheme(this Control control) => vBot.Core.Theming.VBotThemeManager.ApplyTheme(control);

        /// <summary>The record's name, else its code name, else its id.</summary>
        internal static string GetNameOrId(this Core.Client.ReferenceObjects.RefObjCommon record, bool displayRarity) =>
            record == null ? string.Empty : record.GetRealName(displayRarity) is { Length: > 0 } name ? name : record.CodeName ?? record.ID.ToString();

        internal static Image GetIcon(this Core.Client.ReferenceObjects.RefObjCommon record) => (record as Core.Client.ReferenceObjects.RefObjItem)?.GetIcon();
    }

    /// <summary>The program loads no translation tables (Language hands keys back), so nothing is applied.</summary>
    internal static class Translator
    {
        internal static void Translate(Control view, string language)
        {
        }
    }
}

namespace vBot.Map.RoutePlanning
{
    /// <summary>The town graph, built from the town index and teleport graph on first use.</summary>
    internal static class Holder164
    {
        internal static TownGraph exj()
        {
            if (TownGraphManager.Current == null && Holder165.exl() != null && vBot.Core.Navigation.Autowalk.TeleportGraphService.GetOrBuild() != null)
                TownGraphManager.Rebuild();
            return TownGraphManager.Current;
        }
    }

    /// <summary>The town index, built from the loaded regions on first use.</summary>
    internal static class Holder165
    {
        internal static TownIndex exl()
        {
            if (TownIndexManager.Current == null)
                TownIndexManager.RebuildFromRefRegion();
            return TownIndexManager.Current;
        }
    }

    internal static class Holder244 { internal static Position fdn(NavMeshTransform t) => new(new Region(t.RegionId), t.Offset.X, t.Offset.Z, t.Offset.Y); }
}

namespace Map.Renderer
{
    /// <summary>Stand-in for the hidden number table: the id as that number.</summary>
    internal static class Constants
    {
        internal static int chh(int id) => id;
        internal static float chj(int id) => id;
    }
}
