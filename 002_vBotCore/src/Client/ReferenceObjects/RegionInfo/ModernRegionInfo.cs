/*
 * Reads a modern region record from a parser into the fields it inherits from LegacyRegionInfo,
 * plus its own type and name, and builds the bounds rectangle from separately loaded coordinates.
 */
using System.Numerics;
using vBot.NavMeshApi.Mathematics;

namespace vBot.Core.Client.ReferenceObjects.RegionInfo;

public class ModernRegionInfo : LegacyRegionInfo, IReferenceRecord
{
    public string Type;
    public string Name;

    public bool Load(ReferenceParser parser)
    {
        // Coordinates start at zero, so any not loaded before Cmd 6 go into Bounds as 0.
        float x = 0, y = 0, w = 0, h = 0;
        parser.LoadString(1, out Type);
        while (true)
        {
            switch (parser.Cmd)
            {
                case 1: continue;
                case 0:
                    parser.LoadString(0, out Name);
                    break;
                case 2:
                    parser.LoadFloat(9, out x);
                    break;
                case 3:
                    parser.LoadFloat(10, out y);
                    break;
                case 4:
                    parser.LoadFloat(11, out w);
                    break;
                case 5:
                    parser.LoadFloat(12, out h);
                    break;
                case 6:
                    // Bounds uses the values read so far, so a coordinate loaded after Cmd 6 does
                    // not reach it unless Cmd 6 comes again.
                    Bounds = new RectangleF(x, y, w, h);
                    break;
                case 7:
                    parser.LoadByte(6, out XSector);
                    break;
                case 8:
                    parser.LoadByte(7, out YSector);
                    break;
                // Cmd 9 is the only exit, so Load always returns true.
                case 9:
                    return true;
                case 13:
                    parser.LoadString(8, out RegionType);
                    break;
                default:
                    parser.AssertCmd();
                    break;
            }
        }
    }
}
