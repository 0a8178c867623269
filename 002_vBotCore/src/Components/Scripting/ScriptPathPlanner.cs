/*
 * Turns script text into Position values and measures horizontal distance to a path segment.
 * TryParseMoveLine checks and tokenizes a whole line, then hands everything after the keyword to
 * TryParseArguments, which builds the Position. DistanceToSegment works on Position values alone
 * and does not depend on the parsers.
 */
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting;

/// <summary>
/// Helpers for parsing script argument strings into Position values.
/// </summary>
public static class ScriptPathPlanner
{
    /// <summary>
    /// Parses a movement script line. The first token must be the position keyword;
    /// the remaining tokens are handed to <see cref="TryParseArguments"/>.
    /// </summary>
    public static bool TryParseMoveLine(string scriptLine, out Position position)
    {
        position = default;

        if (string.IsNullOrWhiteSpace(scriptLine))
            return false;

        string sanitized = scriptLine.Trim();
        // Any line that reads a member of the keyword, such as "varPlayerPos.X", is rejected
        // before tokenizing.
        if (sanitized.Contains("varPlayerPos.X") || sanitized.Contains("varPlayerPos."))
            return false;

        // Semicolons act as separators, so "varPlayerPos 100.5 -20;" gives three tokens and then
        // two arguments.
        string[] tokens = sanitized.Split([' ', ';'], StringSplitOptions.RemoveEmptyEntries);
        // At least two coordinates must follow the keyword, which is matched case-insensitively.
        if (tokens.Length < 3 || !tokens[0].Equals("varPlayerPos", StringComparison.OrdinalIgnoreCase))
            return false;

        return TryParseArguments(tokens.Skip(1).ToArray(), out position);
    }

    /// <summary>
    /// Parses an argument list, either <c>x y z direction region</c> or
    /// <c>x y [z]</c>.
    /// </summary>
    public static bool TryParseArguments(string[] args, out Position position)
    {
        position = default;

        if (args == null)
            return false;

        // Only the first five arguments are read and any extra ones are ignored. Direction and
        // region must parse as bytes (0 to 255).
        if (args.Length >= 5)
        {
            if (float.TryParse(args[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float x)
                && float.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float y)
                && float.TryParse(args[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float z)
                && byte.TryParse(args[3], out byte direction)
                && byte.TryParse(args[4], out byte region))
            {
                position = new Position(direction, region, x, y, z);
                return true;
            }

            return false;
        }

        // A count of exactly four, or of fewer than two, falls through and returns false.
        bool hasHorizontalCoordinates = args.Length == 2 || args.Length == 3;

        if (hasHorizontalCoordinates)
        {
            if (!float.TryParse(args[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float gx) ||
                !float.TryParse(args[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float gy))
            {
                return false;
            }

            // The horizontal form has no region or direction, so it uses a default Region and Z is
            // set afterwards only if given.
            position = new Position(gx, gy, default(Region));
            if (args.Length == 3)
            {
                if (!float.TryParse(args[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float gz))
                    return false;

                position.SetZ(gz);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Distance from <paramref name="point"/> to the segment
    /// <paramref name="a"/>..<paramref name="b"/> in the (X, Y) horizontal plane.
    /// </summary>
    public static double DistanceToSegment(Position point, Position a, Position b)
    {
        double ax = a.X, az = a.Y;
        double dx = b.X - ax, dz = b.Y - az;
        double segLen2 = dx * dx + dz * dz;

        if (segLen2 <= 1e-6)
            return point.DistanceToPosition(a);

        // For a=(0,0), b=(10,0) and point (15,3), t = 150/100 = 1.5 and is clamped to 1.
        double t = ((point.X - ax) * dx + (point.Y - az) * dz) / segLen2;
        t = Math.Clamp(t, 0.0, 1.0);

        double px = ax + t * dx;
        double pz = az + t * dz;

        // In that example the nearest point is (10,0), so the result is sqrt(25+9) ≈ 5.83.
        return Math.Sqrt((point.X - px) * (point.X - px) + (point.Y - pz) * (point.Y - pz));
    }

    public const double MaxSegmentLength = 140.0;
}
