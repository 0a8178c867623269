using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using vBot.Core.Theming;

namespace renlaTra.Helper.Components
{
    /// <summary>A help language file shipped in the assembly (Resources/help.*.json).</summary>
    public sealed class ResourceFile
    {
        public ResourceFile(string fileName, string name, string code, bool isRightToLeft = false)
        {
            FileName = fileName;
            Name = name;
            Code = code;
            IsRightToLeft = isRightToLeft;
        }

        public string FileName { get; }
        public string Name { get; }
        public string Code { get; }
        public bool IsRightToLeft { get; }
    }

    public sealed class HelpTexts
    {
        public string AssistantName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Welcome { get; set; } = string.Empty;
        public string SendButton { get; set; } = string.Empty;
        public string ChangeLanguageButton { get; set; } = string.Empty;
        public string TopicsTitle { get; set; } = string.Empty;
        public string? InputPlaceholder { get; set; }
        public string? Thinking { get; set; }
        public string NoMatchAnswer { get; set; } = string.Empty;
        public string ServiceUnavailable { get; set; } = string.Empty;
        public string RelatedTopics { get; set; } = string.Empty;
    }

    public sealed class HelpEntry
    {
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Answer { get; set; } = string.Empty;
        /// <summary>Answered when asked, but not listed among the topics.</summary>
        public bool Hidden { get; set; }
        [JsonIgnore] public bool IsHidden => Hidden;
        public List<string> Keywords { get; set; } = new();
    }

    /// <summary>A lookup's result: the entry that answers the question (or null) and related entries.</summary>
    public sealed class HelpNode
    {
        public HelpEntry? Match { get; set; }
        public List<HelpEntry> Related { get; } = new();
    }

    public sealed class HelpKnowledge
    {
        private const int MaxRelated = 3;

        public HelpTexts Texts { get; set; } = new();
        public List<HelpEntry> Entries { get; set; } = new();

        /// <summary>
        /// The entry with the most keywords (or aliases, by entry id) found as whole words in the
        /// question answers it; ties go to the first. Related are up to three other listed entries
        /// sharing a word of four or more letters of their title or keywords with the question.
        /// </summary>
        public HelpNode Find(string question, Dictionary<string, List<string>>? aliases)
        {
            string text = " " + Normalize(question) + " ";
            var node = new HelpNode();
            int bestScore = 0;
            foreach (HelpEntry entry in Entries)
            {
                IEnumerable<string> keys = entry.Keywords;
                if (aliases != null && aliases.TryGetValue(entry.Id, out var extra))
                    keys = keys.Concat(extra);
                int score = keys.Count(k => Normalize(k).Length > 0 && text.Contains(" " + Normalize(k) + " "));
                if (score > bestScore)
                {
                    bestScore = score;
                    node.Match = entry;
                }
            }

            var words = new HashSet<string>(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (HelpEntry entry in Entries)
            {
                if (node.Related.Count == MaxRelated)
                    break;
                if (entry == node.Match || entry.IsHidden)
                    continue;
                if (Normalize(entry.Title + " " + string.Join(" ", entry.Keywords)).Split(' ').Any(w => w.Length >= 4 && words.Contains(w)))
                    node.Related.Add(entry);
            }

            return node;
        }

        /// <summary>Lower case, letters and digits only, single spaces.</summary>
        internal static string Normalize(string text)
        {
            var builder = new StringBuilder();
            foreach (char c in (text ?? string.Empty).ToLowerInvariant())
                builder.Append(char.IsLetterOrDigit(c) ? c : ' ');
            return string.Join(" ", builder.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public static class HelpKnowledgeLoader
    {
        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        public static ResourceFile[] Cultures { get; } =
        {
            new ResourceFile("help.en.json", "English", "en"),
            new ResourceFile("help.hu.json", "Magyar", "hu"),
        };

        public static ResourceFile? FindCulture(string fileName) =>
            Cultures.FirstOrDefault(c => string.Equals(c.FileName, fileName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads a language file from the assembly; throws when it is missing or unreadable.</summary>
        public static HelpKnowledge Load(string fileName)
        {
            using var stream = typeof(HelpKnowledgeLoader).Assembly.GetManifestResourceStream("renlaTra.Helper.Resources." + fileName)
                ?? throw new FileNotFoundException("No help resource " + fileName);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return JsonSerializer.Deserialize<HelpKnowledge>(reader.ReadToEnd(), Options) ?? throw new InvalidDataException("Empty help resource " + fileName);
        }

        /// <summary>The English keywords and title of each entry, by entry id, so English questions find entries of other languages.</summary>
        public static Dictionary<string, List<string>> LoadEnglishAliases() =>
            Load("help.en.json").Entries.ToDictionary(e => e.Id, e => e.Keywords.Concat(new[] { e.Title }).ToList());
    }

    public enum SlotKind
    {
        Answered,
        Unavailable,
        NoMatch,
    }

    public sealed class LookupResult
    {
        public SlotKind Kind { get; set; }
        public string Answer { get; set; } = string.Empty;
    }

    /// <summary>
    /// Asks the helper web service: POST of {"question", "language", "user"} as JSON with the secret
    /// in the X-Api-Secret header; the answer is {"answer": text}, null or empty when it has none.
    /// A failed request (no service, an error status) is Unavailable.
    /// </summary>
    public static class HelpApiClient
    {
        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };

        public static async Task<LookupResult> AskAsync(string url, string? secret, string question, string cultureFile, string userName)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("X-Api-Secret", secret ?? string.Empty);
                string body = JsonSerializer.Serialize(new Dictionary<string, string> { ["question"] = question, ["language"] = cultureFile, ["user"] = userName });
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using var response = await Client.SendAsync(request).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return new LookupResult { Kind = SlotKind.Unavailable };
                using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                string? answer = doc.RootElement.TryGetProperty("answer", out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
                return string.IsNullOrWhiteSpace(answer) ? new LookupResult { Kind = SlotKind.NoMatch } : new LookupResult { Kind = SlotKind.Answered, Answer = answer! };
            }
            catch (Exception)
            {
                return new LookupResult { Kind = SlotKind.Unavailable };
            }
        }
    }
}

namespace renlaTra.Helper
{
    /// <summary>The theme the help view reads: the core's dark palette, or a light one.</summary>
    internal static class RenlaTraThemeManager
    {
        public static bool FormContext => VBotThemeManager.IsDarkMode;
        public static VBotThemePalette Dark => VBotThemeManager.Dark;
        public static readonly VBotThemePalette Light = new()
        {
            Background = SystemColors.Window,
            PanelBackground = SystemColors.Window,
            Border = Color.FromArgb(228, 228, 228),
            Accent = Color.FromArgb(0, 120, 215),
            Danger = Color.FromArgb(202, 80, 16),
        };
    }

    internal static class RenlaTraTheme
    {
        public static ThemeColors Colors(VBotThemePalette palette) => new(palette);

        internal sealed class ThemeColors
        {
            private readonly VBotThemePalette palette;
            public ThemeColors(VBotThemePalette palette) => this.palette = palette;
            public Color ContentBackground => palette.Background;
            public Color PanelBackground => palette.PanelBackground;
            public Color Border => palette.Border;
            public Color AccentStrong => palette.Accent;
            public Color Warning => palette.Danger;
        }
    }
}
