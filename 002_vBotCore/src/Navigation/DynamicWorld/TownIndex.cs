/*
 * Groups region IDs from the loaded region reference data into town areas, each keyed by continent
 * and area name, and maps every region back to its town's ID. BuildFromRefRegion does the grouping
 * once, and the instance is read-only afterward. TryResolveTownAreaForRegion extends the direct
 * lookup by falling back to the nearest town that shares the region's area name, measured on wide
 * map positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core.Client;

namespace vBot.Core.Navigation.DynamicWorld
{
    public sealed class TownIndex
    {
        /// <summary>
        /// Town IDs start at 1, so 0 is never a valid ID and serves as "not found" in the lookups.
        /// </summary>
        private readonly Dictionary<int, TownArea> _townAreasById;
        private readonly Dictionary<ushort, int> _regionToTownAreaId;

        private TownIndex(Dictionary<int, TownArea> townAreasById, Dictionary<ushort, int> regionToTownAreaId)
        {
            _townAreasById = townAreasById;
            _regionToTownAreaId = regionToTownAreaId;
        }

        public int TownCount => _townAreasById.Count;

        /// <summary>
        /// Sorted by ID on every enumeration, so callers see towns in build order.
        /// </summary>
        public IEnumerable<TownArea> TownAreas => _townAreasById.Values.OrderBy(t => t.Id);

        public bool TryGetTownAreaId(ushort regionId, out int townAreaId)
        {
            return _regionToTownAreaId.TryGetValue(regionId, out townAreaId);
        }

        /// <summary>
        /// Returns the direct mapping if the region belongs to a town. Otherwise, among towns whose
        /// area name matches the region's (ignoring case), it picks the one with the smallest
        /// Manhattan distance from the region's wide position to any of that town's regions. On a
        /// tie, it keeps whichever town the loop meets first.
        /// </summary>
        public bool TryResolveTownAreaForRegion(ushort regionId, out int townAreaId)
        {
            if (TryGetTownAreaId(regionId, out townAreaId))
            {
                return true;
            }

            var areaName = NtwMapStore.GetAreaNameForRegion(regionId);
            if (string.IsNullOrWhiteSpace(areaName))
            {
                townAreaId = 0;
                return false;
            }

            var sourcePos = NtwMapStore.GetWidePosition(regionId);
            if (!sourcePos.HasValue)
            {
                townAreaId = 0;
                return false;
            }

            var bestId = 0;
            var bestDist = int.MaxValue;

            foreach (var town in _townAreasById.Values)
            {
                if (!string.Equals(areaName, town.AreaName, StringComparison.OrdinalIgnoreCase)) continue;

                var dist = MinManhattanDistanceToTown(sourcePos.Value.x, sourcePos.Value.z, town.Regions);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestId = town.Id;
                }
            }

            // bestId stays 0 only when no town shares the area name; a matching town whose regions
            // lack positions still scores 255 and can be chosen.
            if (bestId == 0)
            {
                townAreaId = 0;
                return false;
            }

            townAreaId = bestId;
            return true;
        }

        /// <summary>
        /// Example: from (10,4) to town regions at (12,4) and (9,7) the distances are 2 and 4, so 2
        /// is returned. It stops early at 0 and returns 255 when no region has a position.
        /// </summary>
        private static int MinManhattanDistanceToTown(byte fromX, byte fromZ, IReadOnlyCollection<ushort> townRegions)
        {
            var best = int.MaxValue;
            foreach (var region in townRegions)
            {
                var pos = NtwMapStore.GetWidePosition(region);
                if (!pos.HasValue)
                {
                    continue;
                }

                var dx = Math.Abs(pos.Value.x - fromX);
                var dz = Math.Abs(pos.Value.z - fromZ);
                var dist = dx + dz;
                if (dist < best)
                {
                    best = dist;
                }

                if (best == 0)
                {
                    return 0;
                }
            }

            return best == int.MaxValue ? 255 : best;
        }

        public bool TryGetTownArea(int townAreaId, out TownArea townArea)
        {
            return _townAreasById.TryGetValue(townAreaId, out townArea);
        }

        /// <summary>
        /// When no region data is loaded, it returns an empty index rather than null. The default
        /// filter accepts area names starting with "Town_", ignoring case.
        /// </summary>
        public static TownIndex BuildFromRefRegion(Func<string, bool> isTownAreaName = null)
        {
            if (!RefRegionManager.IsLoaded)
            {
                return new TownIndex(new Dictionary<int, TownArea>(), new Dictionary<ushort, int>());
            }

            if (isTownAreaName == null)
            {
                isTownAreaName = static areaName =>
                    areaName.StartsWith("Town_", StringComparison.OrdinalIgnoreCase);
            }

            // Grouping by continent and area together means the same area name on two continents
            // becomes two separate towns.
            var regionsByArea = new Dictionary<(string ContinentName, string AreaName), List<ushort>>();
            foreach (var entry in RefRegionManager.EnumerateEntries())
            {
                if (entry == default)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(entry.ContinentName) || string.IsNullOrWhiteSpace(entry.AreaName))
                {
                    continue;
                }

                if (!isTownAreaName(entry.AreaName))
                {
                    continue;
                }

                var key = (entry.ContinentName, entry.AreaName);
                if (!regionsByArea.TryGetValue(key, out var list))
                {
                    list = new List<ushort>();
                    regionsByArea[key] = list;
                }

                list.Add(entry.RegionId);
            }

            var townAreasById = new Dictionary<int, TownArea>();
            var regionToTownAreaId = new Dictionary<ushort, int>();

            var nextTownAreaId = 0;
            // Ordinal sorting by continent then area makes IDs repeatable for the same data. For
            // example, continents "A" and "B" give A's towns IDs 1 upward before any of B's.
            foreach (var item in regionsByArea
                         .OrderBy(k => k.Key.ContinentName, StringComparer.Ordinal)
                         .ThenBy(k => k.Key.AreaName, StringComparer.Ordinal))
            {
                var continentName = item.Key.ContinentName;
                var areaName = item.Key.AreaName;

                // Duplicate region entries collapse here, and regions are stored in ascending
                // order.
                var regions = item.Value
                    .Distinct()
                    .OrderBy(r => r)
                    .ToArray();

                var townArea = new TownArea(
                    Id: ++nextTownAreaId,
                    ContinentName: continentName,
                    AreaName: areaName,
                    Key: $"{continentName}:{areaName}",
                    Regions: regions);

                townAreasById[townArea.Id] = townArea;

                // If one region appears under two groups, the later group in sort order wins the
                // reverse mapping.
                foreach (var region in regions)
                {
                    regionToTownAreaId[region] = townArea.Id;
                }
            }

            return new TownIndex(townAreasById, regionToTownAreaId);
        }

        public sealed record TownArea(int Id, string ContinentName, string AreaName, string Key, IReadOnlyCollection<ushort> Regions);
    }
}
