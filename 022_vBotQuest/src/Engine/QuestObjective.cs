/*
 * Holds an immutable quest objective, made of an id, a level, a 3D point and a radius, and
 * converts it to and from a six-field '|'-separated line. Serialize writes every number with
 * invariant culture, and writes the floats in round-trip form, so TryParse reads the same values
 * back on any locale.
 */
using System;

namespace vBot.Quest.Engine;

public sealed class QuestObjective
{
    public QuestObjective(
        uint id,
        ushort level,
        float x,
        float y,
        float z,
        int radius)
    {
        Id = id;
        Level = level;
        X = x;
        Y = y;
        Z = z;
        Radius = radius;
    }

    public uint Id { get; }
    public ushort Level { get; }
    public float X { get; }
    public float Y { get; }
    public float Z { get; }
    public int Radius { get; }

    public string Serialize()
    {
        return string.Join("|", new[]
        {
            Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Level.ToString(System.Globalization.CultureInfo.InvariantCulture),
            X.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Y.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Z.ToString("R", System.Globalization.CultureInfo.InvariantCulture),
            Radius.ToString(System.Globalization.CultureInfo.InvariantCulture)
        });
    }

    public static bool TryParse(string raw, out QuestObjective objective)
    {
        // On every false return the out value is null, so callers must check the result before
        // using it.
        objective = null!;

        if (string.IsNullOrWhiteSpace(raw))
            return false;

        // Trimming lets spaces around separators pass the numeric parses.
        var items = raw.Split('|').Select(item => item.Trim()).ToArray();
        // Fields after the sixth are ignored; fewer than six fail.
        if (items.Length < 6)
            return false;

        if (!uint.TryParse(items[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var id))
            return false;

        // Level must fit a ushort, so "70000" or "-1" fails the whole parse.
        if (!ushort.TryParse(items[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var level))
            return false;

        if (!float.TryParse(items[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x))
            return false;

        if (!float.TryParse(items[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
            return false;

        if (!float.TryParse(items[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var z))
            return false;

        // Radius is a signed int, so a negative value such as "-5" parses.
        if (!int.TryParse(items[5], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var radius))
            return false;

        // This is reached only when all six fields parse, so a partly valid line never yields an
        // objective.
        objective = new QuestObjective(id, level, x, y, z, radius);
        return true;
    }
}
