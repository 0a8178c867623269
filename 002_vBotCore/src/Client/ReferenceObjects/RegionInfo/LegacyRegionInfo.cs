/*
 * Loads a legacy region-info row into a sector X/Y pair, a world-space bounding rectangle and a
 * region type string. It exposes the sector pair as a Region.
 */
using System.Runtime.CompilerServices;
using vBot.Core.Broker.Pipeline;
using vBot.Core.Broker.Pipeline.Elements;
using vBot.Core.Objects;
using vBot.Core.Scheduling;
using vBot.Core.Utilities;
using vBot.Core.Utilities.Extensions;
using vBot.NavMeshApi.Mathematics;

namespace vBot.Core.Client.ReferenceObjects.RegionInfo;

public class LegacyRegionInfo : ILoadable
{
    public byte XSector, YSector;
    /// <summary>
    /// Starts as an empty string, so the field is not null before Load runs.
    /// </summary>
    public string RegionType = string.Empty;
    public RectangleF Bounds;

    public bool Load(ReferenceParser parser)
    {
        float L, T, R, B;
        parser.Read(ReferenceObjectFields.RegionInfo.X, out XSector);
        parser.Read(ReferenceObjectFields.RegionInfo.Y, out YSector);
        parser.Read(ReferenceObjectFields.RegionInfo.WorldX, out L);
        parser.Read(ReferenceObjectFields.RegionInfo.WorldZ, out T);
        parser.Read(ReferenceObjectFields.RegionInfo.WorldR, out R);
        parser.Read(ReferenceObjectFields.RegionInfo.WorldB, out B);
        parser.Read(ReferenceObjectFields.RegionInfo.RegionType, out RegionType);
        // The four floats are passed unchanged, in the order they were read: WorldX, WorldZ,
        // WorldR, WorldB.
        Bounds = new RectangleF(L, T, R, B);
        return true;
    }

    /// <summary>
    /// A new Region is built from the two sector bytes on each access.
    /// </summary>
    public Region Region => new Region(XSector, YSector);
}
