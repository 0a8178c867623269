using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using vBot.Core.Logging;
using vBot.FileSystem;

namespace vBot.Core.Client
{
    /// <summary>
    /// Loads and caches region textdata to resolve region IDs to continent names and vice versa,
    /// including area names, coordinates and battlefield/town classification.
    /// </summary>
    public static class RefRegionManager
    {
        private const string ServerDep = "server_dep\\silkroad\\textdata\\regionname.txt";

        // region ID -> continent name
        private static readonly Dictionary<ushort, string> _regionContinents = new();
        // region ID -> is battlefield
        private static readonly Dictionary<ushort, bool> _regionIsBattlefield = new();
        // region ID -> area name
        private static readonly Dictionary<ushort, string> _regionAreaNames = new();

        // region ID -> (x, y) coordinates
        private static readonly Dictionary<ushort, (byte X, byte Y)> _regionCoords = new();

        /// <summary>
        /// This becomes true as soon as any row is stored, including rows kept from a path that
        /// later failed.
        /// </summary>
        public static bool IsLoaded => _regionContinents.Count > 0;

        /// <summary>
        /// Tries the known textdata locations in order and stops at the first one that loads.
        ///
        /// File format (TAB-separated):
        ///   REGIONID  X  Y  CONTINENT_NAME  [AREA_NAME]  [BATTLEFIELD_FLAG]
        /// </summary>
        public static void Load()
        {
            var fs = FileSystemRegistry.Base;
            // With no file system, nothing is loaded and IsLoaded stays false. Callers get null,
            // Unknown or battlefield answers.
            if (fs == null)
            {
                BotCore.LogReportError("RefRegionManager: No file system available (maybe no silkroad?).");
                return;
            }

            string[] paths = { ServerDep, "regionname.txt", "REGION_PATH_3", "REGION_PATH_4", "REGION_PATH_5" };
            foreach (var path in paths)
            {
                BotCore.LogReportDebug($"RefRegionManager: Looking for textdata at Media/{path}");
                // TryLoadFromPath returns false when a file parses zero rows, so the next path is
                // tried. Rows read from a path that later threw stay cached and are merged with
                // the next path's rows, because nothing is cleared between attempts.
                if (TryLoadFromPath(path)) return;
            }

            BotCore.LogReportError("RefRegionManager: No regionname.txt found in any known location.");
        }

        // ----- private loader -----------------------------------------------
        /// <summary>
        /// Tries to load region data from a specific file path within Media/.
        /// Returns true if the file was found and at least one region was parsed.
        /// </summary>
        private static bool TryLoadFromPath(string path)
        {
            try
            {
                if (!FileSystemRegistry.Base.TryGetFile(path, out var file))
                    return false;

                using var stream = file.OpenRead();
                // An open that yields no stream counts as "not found", and Load moves on to the
                // next path.
                if (stream == null)
                    return false;

                using var reader = new StreamReader(stream);
                int loaded = 0;

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var parts = line.Split('\t');
                    if (parts.Length < 4) continue;
                    // Header or comment lines whose first column is not an integer are skipped
                    // here. Negative IDs are also skipped.
                    if (!int.TryParse(parts[0], out var id) || id < 0) continue;

                    ushort rid = (ushort)id;

                    // [1] = X coordinate, [2] = Y coordinate
                    if (!byte.TryParse(parts[1], out var coordX) ||
                        !byte.TryParse(parts[2], out var coordY))
                        continue;

                    // [3] = continent name, [4] = area name, [5] = battlefield flag (0 = town).
                    string continent = (parts[3] ?? "").Trim();
                    // A row with a blank continent is dropped, so every cached region has a
                    // non-empty continent name.
                    if (string.IsNullOrWhiteSpace(continent)) continue;
                    string areaName = parts.Length > 4 ? (parts[4] ?? "").Trim() : "";
                    // Rows with no sixth column, or one that does not parse as an integer, count
                    // as battlefields. Only an explicit 0 marks a town, so "5\t1\t2\tX" loads as a
                    // battlefield.
                    bool isBattlefield = true;
                    if (parts.Length > 5 && int.TryParse(parts[5], out var flag))
                        isBattlefield = flag != 0;

                    // A repeated region ID overwrites the continent, coordinates and flag of the
                    // earlier row. The last row for an ID wins.
                    _regionContinents[rid] = continent;
                    _regionCoords[rid] = (coordX, coordY);
                    _regionIsBattlefield[rid] = isBattlefield;

                    // Cache area names for interpretation
                    if (!string.IsNullOrWhiteSpace(areaName))
                    {
                        _regionAreaNames[rid] = areaName;
                    }

                    // Only rows that passed every check are counted. The path counts as loaded
                    // only if this ends above zero.
                    loaded++;
                }

                BotCore.LogReportDebug($"RefRegionManager: Loaded regions from {path}: {loaded}");
                return loaded > 0;
            }
            catch (Exception ex)
            {
                // Returning false here lets Load fall through to the next path instead of stopping
                // on a read error.
                BotCore.LogReportError($"RefRegionManager: Error loading {path}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Enumerates parsed textdata rows.
        /// </summary>
        public static IEnumerable<RefRegionEntry> EnumerateEntries()
        {
            foreach (var kvp in _regionContinents)
            {
                ushort regionId = kvp.Key;
                string continent = kvp.Value;

                _regionAreaNames.TryGetValue(regionId, out var area);
                _regionIsBattlefield.TryGetValue(regionId, out var isBattlefield);

                // Missing area names become an empty string, so consumers of an entry never see
                // null text.
                yield return new RefRegionEntry(regionId, continent ?? string.Empty, area ?? string.Empty, isBattlefield);
            }
        }

        public static string? GetContinent(ushort regionId)
        {
            if (_regionContinents.TryGetValue(regionId, out var continent))
                return continent;
            return null;
        }

        public static string GetContinentOrDefault(ushort regionId, string defaultValue = "Unknown")
        {
            return GetContinent(regionId) ?? defaultValue;
        }

        /// <summary>
        /// Returns (x, y) coordinates for a given raw region ID, or null if not found.
        /// </summary>
        public static (byte X, byte Y)? GetCoordinates(ushort regionId)
        {
            if (_regionCoords.TryGetValue(regionId, out var coords))
                return coords;
            return null;
        }

        /// <summary>
        /// Gets the number of loaded region mappings.
        /// </summary>
        public static int Count => _regionContinents.Count;

        /// <summary>
        /// Clears all cached region mappings.
        /// </summary>
        public static void Clear()
        {
            // All four maps are cleared together, so no lookup can mix data from a previous load.
            _regionContinents.Clear();
            _regionIsBattlefield.Clear();
            _regionAreaNames.Clear();
            _regionCoords.Clear();
        }

        /// <summary>
        /// Checks if a region ID represents a town (known region whose battlefield flag is zero).
        /// </summary>
        public static bool IsTown(ushort regionId)
        {
            // This is true only for a loaded region whose flag is explicitly false. An unknown ID
            // gives false.
            return _regionIsBattlefield.TryGetValue(regionId, out var isBattlefield) && !isBattlefield;
        }

        /// <summary>
        /// Checks if a region ID represents a battlefield (inverse of IsTown).
        /// </summary>
        public static bool IsBattlefield(ushort regionId)
        {
            // This is the exact negation of IsTown. An unknown or unloaded region ID reports as a
            // battlefield, never as a town.
            return !_regionIsBattlefield.TryGetValue(regionId, out var isBattlefield) || isBattlefield;
        }

        /// <summary>
        /// Gets the loaded area name for a region, if present.
        /// </summary>
        public static string? GetAreaName(ushort regionId)
        {
            if (_regionAreaNames.TryGetValue(regionId, out var area))
                return area;
            return null;
        }

        /// <summary>
        /// Determines the region type based on loaded data.
        /// Priority:
        /// 1. Area-name matches (BattleZone, CaptureTheFlag, Occupy)
        /// 2. Battlefield flag (false = town)
        /// 3. Normal if an area name is known, otherwise Unknown
        /// </summary>
        public static RegionType GetRegionType(ushort regionId)
        {
            bool hasArea = _regionAreaNames.TryGetValue(regionId, out var area);
            if (hasArea)
            {
                if (area != null)
                {
                    // The checks run in this order and the first match wins, so an area name
                    // containing both "BattleZone" and "Occupy" is a BattleArena.
                    if (area.Contains("BattleZone", StringComparison.OrdinalIgnoreCase))
                        return RegionType.BattleArena;
                    if (area.Contains("CaptureTheFlag", StringComparison.OrdinalIgnoreCase))
                        return RegionType.CapturetheFlag;
                    if (area.Contains("Occupy", StringComparison.OrdinalIgnoreCase))
                        return RegionType.Occupy;
                }
            }

            if (_regionIsBattlefield.TryGetValue(regionId, out var isBattlefield))
            {
                return isBattlefield ? RegionType.Normal : RegionType.Town;
            }

            // The loader always stores a flag for every region it keeps, so this line is reached
            // only for IDs the loader never stored.
            return hasArea ? RegionType.Normal : RegionType.Unknown;
        }

        /// <summary>
        /// Checks if a region ID represents an event area (BattleArena, CTF, or Occupy).
        /// </summary>
        public static bool IsEventRegion(ushort regionId)
        {
            var type = GetRegionType(regionId);
            return type == RegionType.BattleArena
                || type == RegionType.CapturetheFlag
                || type == RegionType.Occupy;
        }

        /// <summary>
        /// Gets all region IDs that are towns.
        /// </summary>
        public static List<ushort> GetAllTownRegions()
        {
            // Only regions with a flag of 0 in the file appear here.
            return _regionIsBattlefield
                .Where(kvp => !kvp.Value) // false = town, true = battlefield
                .Select(kvp => kvp.Key)
                .ToList();
        }

        /// <summary>
        /// Gets town IDs for a specific continent.
        /// </summary>
        public static List<ushort> GetTownRegionsForContinent(string continentName)
        {
            var result = new List<ushort>();

            foreach (var kvp in _regionContinents)
            {
                // A region must match the continent and be an explicit town. Regions with no flag
                // entry are excluded.
                if (string.Equals(kvp.Value, continentName, StringComparison.OrdinalIgnoreCase) &&
                    _regionIsBattlefield.TryGetValue(kvp.Key, out var isBattlefield) && !isBattlefield)
                {
                    result.Add(kvp.Key);
                }
            }

            return result;
        }

        public static Dictionary<string, List<ushort>> GetRegionsByContinent()
        {
            // Keys compare case-insensitively, so "Europe" and "EUROPE" share one list. The key
            // keeps the spelling seen first.
            var result = new Dictionary<string, List<ushort>>(StringComparer.OrdinalIgnoreCase);

            foreach (var kvp in _regionContinents)
            {
                var continent = kvp.Value;
                if (!result.ContainsKey(continent))
                    result[continent] = new List<ushort>();

                result[continent].Add(kvp.Key);
            }

            return result;
        }

        /// <summary>
        /// Gets all loaded continents.
        /// </summary>
        public static IEnumerable<string> GetAllContinents()
        {
            // The case-insensitive set collapses continent names that differ only in case.
            var continents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var continent in _regionContinents.Values)
                continents.Add(continent);
            return continents;
        }

        /// <summary>
        /// Gets region IDs for a specific continent.
        /// </summary>
        public static List<ushort> GetRegionsForContinent(string continentName)
        {
            var result = new List<ushort>();
            foreach (var kvp in _regionContinents)
            {
                if (string.Equals(kvp.Value, continentName, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(kvp.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps a region ID to its town script name.
        /// Returns null if no town script is known for the region.
        /// </summary>
        public static string? GetTownScriptName(ushort regionId)
        {
            // The switch uses the world name from RegionNameProvider, not the area names cached by
            // this class.
            string worldName = RegionNameProvider.GetName(regionId);
            if (string.IsNullOrWhiteSpace(worldName)) return null;

            // Upper-casing with the invariant culture lets the switch match names regardless of
            // case, independent of the current culture.
            string canonical = worldName.ToUpperInvariant();

            return canonical switch
            {
                "JANGAN"          => "Jangan_City",
                "BANDIT_CAMP"     => "Jangan_City",

                "DONWHANG"        => "Donwhang_City",
                "REGION_KEY_04"   => "Donwhang_City",

                "HOTAN"           => "Hotan",
                "REGION_KEY_06"   => "Hotan",
                "REGION_KEY_07"   => "Hotan",

                "REGION_KEY_08"   => "TownScript_4",
                "REGION_KEY_09"   => "TownScript_4",

                "REGION_KEY_10"   => "TownScript_5",
                "REGION_KEY_11"   => "TownScript_5",

                "REGION_KEY_12"   => "TownScript_6",
                "REGION_KEY_13"   => "TownScript_6",

                "REGION_KEY_14"   => "TownScript_7",
                "REGION_KEY_15"   => "TownScript_7",

                "REGION_KEY_16"   => "TownScript_8",

                "REGION_KEY_17"   => ResolveAlexandriaScript(regionId),

                _ => null,
            };
        }

        private static string ResolveAlexandriaScript(ushort regionId)
        {
            var coords = RefRegionManager.GetCoordinates(regionId);
            // Alexandria is split on column 54: X = 54 or more gives Top, and X = 53 gives Bottom.
            // A region without loaded coordinates always resolves to Bottom.
            if (coords != null && coords.Value.X >= 54) return "Alexandria_Top";
            return "Alexandria_Bottom";
        }
        // ----- Nested types -------------------------------------------------
        public readonly record struct RefRegionEntry(ushort RegionId, string ContinentName, string AreaName, bool IsBattlefield);

        public enum RegionType
        {
            Normal,
            Town,
            BattleArena,
            CapturetheFlag,
            Occupy,
            Unknown
        }
    }
}
