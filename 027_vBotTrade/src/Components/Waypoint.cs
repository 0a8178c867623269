/*
 * Holds one waypoint as a map, a destination and an optional label, and converts lists of
 * waypoints to and from the delimited string that PlayerSettings.Waypoints stores. The static
 * constructor builds four lookup tables once. Codes is an array with six slots set at indexes
 * taken from Constants.Get. Positions maps twelve keys to a region plus three float coordinates.
 * LocalizedNames and NamesById each map the same six codes to another string. All three
 * dictionaries match keys ordinally, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core.Objects;

namespace vBot.Trade.Components;

public sealed class Waypoint
{
    private string map = "";

    private string destination = "";

    /// <summary>
    /// Unlike map and destination, label starts as null, and parsing leaves it null when the third
    /// field is empty or absent.
    /// </summary>
    private string label;

    public static readonly string[] Codes;

    public static readonly Dictionary<string, string> NamesById;

    public static readonly Dictionary<string, string> LocalizedNames;

    public static readonly Dictionary<string, Position> Positions;

    static Waypoint()
    {
        // The array length and every index come from Constants.Get; slots not assigned below stay
        // null.
        var codes = new string[Constants.Get(18)];
        codes[Constants.Get(0)] = Strings.Get(10629);
        codes[Constants.Get(2)] = Strings.Get(10519);
        codes[Constants.Get(1)] = Strings.Get(12099);
        codes[Constants.Get(8)] = Strings.Get(12121);
        codes[Constants.Get(9)] = Strings.Get(12115);
        codes[Constants.Get(16)] = Strings.Get(12066);
        Codes = codes;

        // Each Position pairs a Region built from a ushort constant with three coordinates from
        // Constants.GetFloat; a repeated key would make Add throw and fail the whole type
        // initializer.
        var positions = new Dictionary<string, Position>(StringComparer.OrdinalIgnoreCase);
        positions.Add(Strings.Get(12093), new Position(new Region((ushort)Constants.Get(78)), Constants.GetFloat(7), Constants.GetFloat(8), Constants.GetFloat(9)));
        positions.Add(Strings.Get(8416), new Position(new Region((ushort)Constants.Get(79)), Constants.GetFloat(10), Constants.GetFloat(11), Constants.GetFloat(12)));
        positions.Add(Strings.Get(8447), new Position(new Region((ushort)Constants.Get(80)), Constants.GetFloat(13), Constants.GetFloat(14), Constants.GetFloat(3)));
        positions.Add(Strings.Get(8206), new Position(new Region((ushort)Constants.Get(81)), Constants.GetFloat(15), Constants.GetFloat(16), Constants.GetFloat(17)));
        positions.Add(Strings.Get(8221), new Position(new Region((ushort)Constants.Get(82)), Constants.GetFloat(18), Constants.GetFloat(19), Constants.GetFloat(20)));
        positions.Add(Strings.Get(8685), new Position(new Region((ushort)Constants.Get(83)), Constants.GetFloat(21), Constants.GetFloat(22), Constants.GetFloat(23)));
        positions.Add(Strings.Get(8701), new Position(new Region((ushort)Constants.Get(84)), Constants.GetFloat(24), Constants.GetFloat(25), Constants.GetFloat(26)));
        positions.Add(Strings.Get(8614), new Position(new Region((ushort)Constants.Get(85)), Constants.GetFloat(27), Constants.GetFloat(28), Constants.GetFloat(29)));
        positions.Add(Strings.Get(8589), new Position(new Region((ushort)Constants.Get(86)), Constants.GetFloat(30), Constants.GetFloat(31), Constants.GetFloat(32)));
        positions.Add(Strings.Get(8604), new Position(new Region((ushort)Constants.Get(87)), Constants.GetFloat(33), Constants.GetFloat(34), Constants.GetFloat(35)));
        positions.Add(Strings.Get(8546), new Position(new Region((ushort)Constants.Get(88)), Constants.GetFloat(36), Constants.GetFloat(37), Constants.GetFloat(38)));
        positions.Add(Strings.Get(8521), new Position(new Region((ushort)Constants.Get(89)), Constants.GetFloat(39), Constants.GetFloat(40), Constants.GetFloat(41)));
        Positions = positions;

        // Maps each of the six codes used in Codes to a display string; two of the codes map to
        // themselves.
        var localizedNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        localizedNames.Add(Strings.Get(10629), Strings.Get(10629));
        localizedNames.Add(Strings.Get(10519), Strings.Get(8482));
        localizedNames.Add(Strings.Get(12099), Strings.Get(8510));
        localizedNames.Add(Strings.Get(12121), Strings.Get(12121));
        localizedNames.Add(Strings.Get(12115), Strings.Get(8932));
        localizedNames.Add(Strings.Get(12066), Strings.Get(8921));
        LocalizedNames = localizedNames;

        // Every target here is also a key in Positions, so a code can be turned into coordinates
        // by looking it up in NamesById and then in Positions.
        var namesById = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        namesById.Add(Strings.Get(10629), Strings.Get(8447));
        namesById.Add(Strings.Get(10519), Strings.Get(8416));
        namesById.Add(Strings.Get(12099), Strings.Get(12093));
        namesById.Add(Strings.Get(12121), Strings.Get(8701));
        namesById.Add(Strings.Get(12115), Strings.Get(8589));
        namesById.Add(Strings.Get(12066), Strings.Get(8604));
        NamesById = namesById;
    }

    public string Map
    {
        get => map;
        set => map = value;
    }

    public string Destination
    {
        get => destination;
        set => destination = value;
    }

    public string Label
    {
        get => label;
        set => label = value;
    }

    /// <summary>
    /// Empty input gives an empty list. Reads what SerializeWaypoints writes: entries joined by its
    /// separator, fields map|destination|label; an entry needs at least map and destination.
    /// </summary>
    public static List<Waypoint> ParseWaypoints(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
            return new List<Waypoint>();
        var list = new List<Waypoint>();
        string[] entries = data.Split(new[] { Strings.Get(10278) }, StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < entries.Length; index++)
        {
            // For example, "A|B" gives map A, destination B and a null label, "A|B|C|D" ignores D,
            // and an entry with only one field is dropped.
            string[] parts = entries[index].Split('|');
            if (parts.Length >= 2)
            {
                var waypoint = new Waypoint();
                waypoint.Map = parts[0];
                waypoint.Destination = parts[1];
                waypoint.Label = (parts.Length > 2 && !string.IsNullOrEmpty(parts[2])) ? parts[2] : null;
                list.Add(waypoint);
            }
        }

        return list;
    }

    public static string SerializeWaypoints(List<Waypoint> data)
    {
        if (data == null || data.Count == 0)
            return "";

        // A null label is written as an empty third field, which ParseWaypoints turns back into
        // null, so labels survive a round trip.
        return string.Join(Strings.Get(10278), data.Select(waypoint => $"{waypoint.Map}|{waypoint.Destination}|{waypoint.Label ?? ""}"));
    }
}
