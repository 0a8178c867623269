/*
 * Maps a region ID to an integer travel zone, using the continent name that PathProvider reports
 * once TMS data is loaded, and caches the results per region in a dictionary shared under one
 * lock. GetZone checks the cache, resolves misses through ContinentToZone and stores them with
 * CacheZone. RequiresTeleport compares continent names directly and does not use zones or the
 * cache. GetZoneName turns a zone number back into a display name, and ClearCache empties the
 * shared cache.
 */
using System;
using System.Collections.Generic;
using vBot.Core.Navigation.Paths;

namespace vBot.Core.Navigation
{
    /// <summary>
    /// Travel Zones (Continents/Landmasses)
    /// </summary>
    public static class TravelZones
    {
        /// <summary>
        /// Guards every read and write of _regionZoneCache, including its lazy creation.
        /// </summary>
        private static readonly object _cacheLock = new object();

        // Zone Constants
        public const int ZONE_UNKNOWN = 0;
        public const int ZONE_CHINA = 1;
        public const int ZONE_WEST_CHINA = 2;
        public const int ZONE_OASIS_KINGDOM = 3;
        public const int ZONE_ROC = 4;
        public const int ZONE_AM = 5;
        public const int ZONE_CA = 6;
        public const int ZONE_EU = 7;
        public const int ZONE_SD = 8;
        public const int ZONE_DELTA = 9;
        public const int ZONE_ARABIA = 10;
        public const int ZONE_KINGSVALLEY = 11;
        public const int ZONE_PHARAOH = 12;
        /// <summary>
        /// These aliases reuse numbers already given above, so ZONE_JANGAN and ZONE_CHINA are both
        /// 1 and compare equal.
        /// </summary>
        public const int ZONE_JANGAN = 1;
        public const int ZONE_DONWHANG = 2;
        public const int ZONE_HOTAN = 3;
        public const int ZONE_SAMARKAND = 6;
        public const int ZONE_CONSTANTINOPLE = 7;
        public const int ZONE_ALEXANDRIA = 9;
        public const int ZONE_BAGHDAD = 10;

        /// <summary>
        /// Stays null until CacheZone first stores a value.
        /// </summary>
        private static Dictionary<ushort, int> _regionZoneCache;

        /// <summary>
        /// Gets the travel zone for a specific region ID
        /// </summary>
        public static int GetZone(ushort regionId)
        {
            lock (_cacheLock)
            {
                // The lock is released before the PathProvider lookup, so two threads can resolve
                // the same region at once; the second CacheZone call just overwrites the entry.
                if (_regionZoneCache != null && _regionZoneCache.TryGetValue(regionId, out int cachedZone))
                    return cachedZone;
            }

            int zone = ZONE_UNKNOWN;
            string continent = null;

            if (PathProvider.Instance.IsTmsLoaded)
            {
                continent = PathProvider.Instance.GetContinentByRegion(regionId);
                
                if (!string.IsNullOrEmpty(continent))
                {
                    zone = ContinentToZone(continent);
                }
            }

            // Only regions with a non-empty continent are cached, so a lookup made before TMS
            // loads returns ZONE_UNKNOWN without caching it and can resolve on a later call. A
            // non-empty but unrecognised continent is cached as ZONE_UNKNOWN.
            if (!string.IsNullOrEmpty(continent))
            {
                CacheZone(regionId, zone);
            }

            return zone;
        }

        private static int ContinentToZone(string continent)
        {
            // Callers must pass a non-null name, because ToLowerInvariant runs before any check.
            string cNorm = continent.ToLowerInvariant();

            switch (cNorm)
            {
                case "jangan": return ZONE_JANGAN;
                case "donwhang": return ZONE_DONWHANG;
                case "hotan": return ZONE_HOTAN;
                case "yutz":
                case "roc": return ZONE_ROC;
                case "dunhung":
                case "dunhuang": return ZONE_AM;
                case "samarkand": return ZONE_SAMARKAND;
                case "constantinople": return ZONE_CONSTANTINOPLE;
                case "senkadra":
                case "xenkadra": return ZONE_CA;
                case "giza": return ZONE_DELTA;
                case "alexandria": return ZONE_ARABIA;
                case "baghdad": return ZONE_BAGHDAD;
                case "kingsvalley": return ZONE_KINGSVALLEY;
                case "pallas": return ZONE_PHARAOH;
                case "quantao": return ZONE_WEST_CHINA;
                default:
                    // Any otherwise unmatched name containing "jango" maps to ZONE_SD (8);
                    // everything else maps to 0.
                    if (cNorm.Contains("jango")) return ZONE_SD;
                    return ZONE_UNKNOWN;
            }
        }
        
        private static void CacheZone(ushort regionId, int zone)
        {
            lock (_cacheLock)
            {
                if (_regionZoneCache == null) _regionZoneCache = new Dictionary<ushort, int>();
                _regionZoneCache[regionId] = zone;
            }
        }

        /// <summary>
        /// Checks if two regions require teleport to travel between them
        /// </summary>
        public static bool RequiresTeleport(ushort fromRegion, ushort toRegion)
        {
            // Without TMS data, or when either continent is empty, the answer is false, meaning no
            // teleport is needed.
            if (!PathProvider.Instance.IsTmsLoaded)
                return false;

            string cFrom = PathProvider.Instance.GetContinentByRegion(fromRegion);
            string cTo = PathProvider.Instance.GetContinentByRegion(toRegion);

            if (string.IsNullOrEmpty(cFrom) || string.IsNullOrEmpty(cTo))
                return false;

            // Continent names are compared ignoring case, so "Hotan" and "hotan" count as the same
            // continent.
            if (string.Equals(cFrom, cTo, StringComparison.OrdinalIgnoreCase))
                return false;

            // For example, "Jangan" to "Hotan" returns true, while "Giza" to "Alexandria" returns
            // false through AreContinentsConnected.
            if (AreContinentsConnected(cFrom, cTo))
                return false;

            return true;
        }

        private static bool AreContinentsConnected(string from, string to)
        {
            string fromLower = from.ToLowerInvariant();
            string toLower = to.ToLowerInvariant();
            
            // Giza and Alexandria, in either order, are the only pair treated as connected.
            if ((fromLower == "giza" && toLower == "alexandria") ||
                (fromLower == "alexandria" && toLower == "giza"))
                return true;

            return false;
        }

        public static string GetZoneName(int zoneId)
        {
            // The switch is keyed on numbers, so an alias prints the name of its case, as in
            // ZONE_SAMARKAND (6) giving "Samarkand" through the ZONE_CA case.
            switch (zoneId)
            {
                case ZONE_JANGAN: return "Jangan";
                case ZONE_DONWHANG: return "Donwhang";
                case ZONE_HOTAN: return "Hotan";
                case ZONE_ROC: return "Yutz";
                case ZONE_AM: return "Dunhung";
                case ZONE_CA: return "Samarkand";
                case ZONE_EU: return "Constantinople";
                case ZONE_SD: return "Jango";
                case ZONE_DELTA: return "Giza";
                case ZONE_ARABIA: return "Alexandria";
                case ZONE_KINGSVALLEY: return "Kingsvalley";
                case ZONE_PHARAOH: return "Pallas";
                default: return "Unknown";
            }
        }

        public static string GetZoneNameFromContinent(string continent)
        {
            if (string.IsNullOrEmpty(continent)) return "Unknown";
            // For example, "Constantinople" maps to 7 and comes back as "Constantinople".
            // Unmatched names give "Unknown".
            return GetZoneName(ContinentToZone(continent));
        }

        public static void ClearCache()
        {
            lock (_cacheLock)
            {
                // The dictionary is emptied but kept; the null check covers a cache that was never
                // created.
                _regionZoneCache?.Clear();
            }
        }
    }
}
