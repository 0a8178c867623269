/*
 * Loads one group of legacy region records. Load reads the group header from a parser,
 * ParseEntries then fills Regions from the text lines that follow, and GetRegionInfo looks a
 * record up by region, giving null when it is absent.
 */
using System.Collections.Generic;
using System.IO;
using vBot.Core.Objects;

namespace vBot.Core.Client.ReferenceObjects.RegionInfo;

public class LegacyRegionInfoGroup : IReferenceRecord
{
    public string Type;
    public string Name;
    public string DungeonName = string.Empty;

    public Dictionary<Region, LegacyRegionInfo> Regions = new(150);

    /// <summary>
    /// Only Cmd 6 ends the loop, so Load always returns true. Cmd 1 reads Cmd again, and any
    /// unlisted value goes to AssertCmd.
    /// </summary>
    public bool Load(ReferenceParser parser)
    {
        parser.LoadString(1, out Type);
        while (true)
        {
            switch (parser.Cmd)
            {
                case 1: continue;
                case 0:
                    parser.LoadString(0, out Name);
                    break;
                case 5:
                    parser.LoadString(6, out DungeonName);
                    break;
                case 6:
                    return true;
                default:
                    parser.AssertCmd();
                    break;
            }
        }
    }

    public string ParseEntries(StreamReader reader)
    {
        var currentLine = reader.ReadLine();

        // Returns the '#' line that stopped the loop, or null at end of stream, so the caller can
        // go on from that line.
        while (currentLine != null && !currentLine.StartsWith('#'))
        {
            if (!string.IsNullOrWhiteSpace(currentLine))
            {
                LegacyRegionInfo legacyRegionInfo = new();
                legacyRegionInfo.Load(new ReferenceParser(currentLine.Trim()));
                // Add throws if two lines share a Region.
                Regions.Add(legacyRegionInfo.Region, legacyRegionInfo);
            }
            currentLine = reader.ReadLine();
        }

        return currentLine;
    }

    public LegacyRegionInfo GetRegionInfo(Region region)
    {
        return Regions.TryGetValue(region, out var regionInfo) ? regionInfo : null;
    }
}
