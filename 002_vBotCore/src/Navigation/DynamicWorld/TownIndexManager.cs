/*
 * Rebuilds the shared town index from region reference data, choosing from configuration which
 * area names count as towns: a regex first, then a prefix list, then the "Town_" default. Current
 * becomes null when no region data is loaded.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using vBot.Core.Client;

namespace vBot.Core.Navigation.DynamicWorld
{
    public static class TownIndexManager
    {
        public static TownIndex Current { get; private set; }

        public static void RebuildFromRefRegion()
        {
            if (!RefRegionManager.IsLoaded)
            {
                Current = null;
                return;
            }

            var pattern = GlobalConfig.Get<string>("NavGraphTown.ContinentRegex", string.Empty);
            // Comma-separated prefixes are trimmed and blank ones dropped, so "A_, B_," yields two
            // prefixes.
            var prefixes = GlobalConfig.GetArray<string>("NavGraphTown.ContinentPrefixes", ',', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p?.Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToArray();

            Func<string, bool> filter;
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                // The filter receives area names from TownIndex.BuildFromRefRegion. Matching
                // ignores case and finds the pattern anywhere in the name unless it is anchored.
                var re = new Regex(pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                filter = s => re.IsMatch(s);
            }
            else if (prefixes.Length > 0)
            {
                filter = s => prefixes.Any(p => s.StartsWith(p, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                filter = static s => s.StartsWith("Town_", StringComparison.OrdinalIgnoreCase);
            }

            Current = TownIndex.BuildFromRefRegion(filter);
            Logger.Info($"[TownIndex] Rebuilt from region data: {Current.TownCount} town areas.");
        }
    }
}
