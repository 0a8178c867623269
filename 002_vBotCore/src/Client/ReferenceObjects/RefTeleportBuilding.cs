/*
 * Loads a teleport building reference row keyed by ID. It first reads Service, ID and CodeName and
 * rejects the row if any of those reads fails or if Service is zero. It then reads the spawn
 * coordinates, region, radius and fortress name from fixed column positions, using Next to skip
 * the columns in between. GetPosition combines the stored region and coordinates into a Position.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Broker.Pipeline;
using vBot.Core.Broker.Pipeline.Elements;
using vBot.Core.Objects;
using vBot.Core.Scheduling;
using vBot.Core.Utilities;
using vBot.Core.Utilities.Extensions;

namespace vBot.Core.Client.ReferenceObjects;

public class RefTeleportBuilding : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string CodeName;
    public string NPCRef;
    public ushort GenRegionID;
    public short GenPos_X, GenPos_Y, GenPos_Z;
    public short BCRadius;
    public string FortressName;

    public bool Load(ReferenceParser parser)
    {
        // Only these first three reads can make Load return false; the reads after them are not
        // checked.
        if (!parser.Read(ReferenceObjectFields.General.Service, out Service) || Service == 0)  return false;
        if (!parser.Read(ReferenceObjectFields.Database.ID, out ID)) return false;
        if (!parser.Read(ReferenceObjectFields.Database.CodeName, out CodeName)) return false;

        parser.ReadOrEnd(ReferenceObjectFields.Tables.NPCRef, out NPCRef);
        // Each Next skips exactly one column, so the number of Next calls between reads fixes
        // which column each field receives. Z is read before X here, so the order of these lines
        // must match the column layout.
        parser.Next(); parser.Next(); parser.Next();
        parser.Read(ReferenceObjectFields.TeleportBuilding.GenPos_Z, out GenPos_Z);
        parser.Read(ReferenceObjectFields.TeleportBuilding.GenPos_X, out GenPos_X);
        parser.Next();
        parser.Read(ReferenceObjectFields.TeleportBuilding.GenRegionID, out GenRegionID);
        parser.Next();
        parser.Read(ReferenceObjectFields.TeleportBuilding.GenPos_Y, out GenPos_Y);
        parser.Next();
        parser.Next(); parser.Next();
        parser.Read(ReferenceObjectFields.TeleportBuilding.BCRadius, out BCRadius);
        parser.Next();
        parser.ReadOrEnd(ReferenceObjectFields.TeleportBuilding.FortressName, out FortressName);
        return true;
    }

    /// <summary>
    /// Passes RegionCodeX of GenRegionID, together with the stored X, Y and Z values, to Position.
    /// </summary>
    public Position GetPosition() => new Position(Regions.Extractor.RegionCodeX(GenRegionID), 
        GenPos_X, GenPos_Y, GenPos_Z);

    public uint PrimaryKey => ID;
}
