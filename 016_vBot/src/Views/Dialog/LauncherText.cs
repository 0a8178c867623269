using System.Windows.Forms;

namespace vBot.Resources
{
    public enum LauncherLanguage
    {
        Chinese,
        English
    }

    /// <summary>The start dialogs' language: English unless the user's culture is Chinese.</summary>
    public static class LauncherRuntimeText
    {
        public static LauncherLanguage CurrentLanguage =>
            System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("zh") ? LauncherLanguage.Chinese : LauncherLanguage.English;

        /// <summary>The dialogs' designer texts are the English ones; no other language ships.</summary>
        public static string Refresh => "Refresh";

        public static string Start => "Start";

        public static void ApplyTo(Form form, LauncherLanguage language)
        {
        }
    }

    public static class LauncherUiText
    {
        public static string Pick(string language, string zhCn, string en) => language == "en" ? en : zhCn;

        public static string Fmt(string text, object[] args) => string.Format(text, args);
    }
}
