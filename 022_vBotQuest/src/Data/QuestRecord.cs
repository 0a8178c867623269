/*
 * Converts a quest record to and from one '|'-separated line of ten fields, running from id to
 * repeat flag, so that records can be stored as text. Parse requires the first seven fields and
 * treats the last three as optional. When those are absent or unreadable, it keeps the defaults:
 * level -1, experience 0 and repeatable true.
 */
using System;

namespace vBot.Quest.Data;

public sealed class QuestRecord
{
    public uint Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public float X { get; set; }
    public float Y { get; set; }
    /// <summary>
    /// Construction stamps the current UTC time; Parse overwrites it with the stored ticks, read
    /// back as UTC.
    /// </summary>
    public DateTime CompletedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Parse keeps -1 when the eighth field is missing or is not an integer.
    /// </summary>
    public int Level { get; set; } = -1;
    public uint Experience { get; set; }
    public bool IsRepeatable { get; set; } = true;

    public string Serialize()
    {
        // X and Y use round-trip format with invariant culture, so Parse reads back the same float
        // on any locale; the flag is written as 1 or 0.
        return string.Join("|", new string[]
        {
            Id.ToString(),
            Name,
            Category,
            Summary,
            X.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Y.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            CompletedAt.Ticks.ToString(),
            Level.ToString(),
            Experience.ToString(),
            IsRepeatable ? "1" : "0"
        });
    }

    public static QuestRecord? Parse(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        var items = raw.Split('|');
        // The id, name, category, summary, X, Y and ticks fields are mandatory; for example,
        // "5|A|B|C|1|2" gives six items and returns null.
        if (items.Length < 7)
            return null;

        // A bad number, an overflow or out-of-range ticks in the mandatory fields throws here and
        // is reported as null.
        try
        {
            var entry = new QuestRecord
            {
                Id = uint.Parse(items[0]),
                Name = items[1],
                Category = items[2],
                Summary = items[3],
                X = float.Parse(items[4], System.Globalization.CultureInfo.InvariantCulture),
                Y = float.Parse(items[5], System.Globalization.CultureInfo.InvariantCulture),
                CompletedAt = new DateTime(long.Parse(items[6]), DateTimeKind.Utc)
            };

            if (items.Length >= 8 && int.TryParse(items[7], out var level))
                entry.Level = level;

            if (items.Length >= 9 && uint.TryParse(items[8], out var experience))
                entry.Experience = experience;

            // Any nonzero integer counts as repeatable, so "2" reads as true; a non-numeric value
            // leaves the default true.
            if (items.Length >= 10 && int.TryParse(items[9], out var repeatable))
                entry.IsRepeatable = repeatable != 0;

            return entry;
        }
        catch
        {
            return null;
        }
    }
}
