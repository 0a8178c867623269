using System.Globalization;

namespace vBot.Core.Objects;

/// <summary>
/// A training (cavebot) area: a named spot, the radius to hunt in, the radius to pick items up in,
/// and the script that walks there.
/// </summary>
public class Area
{
    public string Name { get; set; }

    public Position Position { get; set; }

    public int Radius { get; set; }

    public int PickupRadius { get; set; }

    public string ScriptFile { get; set; }

    /// <summary>
    /// Reads the fields name|region|x|y|z|radius[|pickup radius[|script]] (x, y, z the offsets in
    /// the region, invariant culture); false when one of the first six does not read.
    /// </summary>
    public static bool TryParse(string[] fields, out Area area)
    {
        area = null;
        if (fields == null || fields.Length < 6
            || !ushort.TryParse(fields[1], out var region)
            || !float.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
            || !float.TryParse(fields[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)
            || !float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var z)
            || !int.TryParse(fields[5], out var radius))
            return false;

        area = new Area
        {
            Name = fields[0],
            Position = new Position(new Region(region), x, y, z),
            Radius = radius,
            PickupRadius = fields.Length > 6 && int.TryParse(fields[6], out var pickup) ? pickup : radius,
            ScriptFile = fields.Length > 7 ? fields[7] : null
        };
        return true;
    }
}
