using System.Text.RegularExpressions;
using vBot.Core.Client.ReferenceObjects;

namespace vBot.Default.Components
{
    internal partial class CustomQuestCommand
    {
        /// <summary>The menu entry's text without its markup: tags such as &lt;color=...&gt;.</summary>
        private static string StripQuestMenuMarkup(string menuContent) =>
            Regex.Replace(menuContent ?? string.Empty, @"<[^>]*>", string.Empty).Trim();

        private static string GetQuestDisplayName(RefQuest quest) => quest.NameString;
    }
}
